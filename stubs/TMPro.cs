// Stand-in for the TextMeshPro package's TMPro namespace: UI text as a Graphic with its text and
// font size; the player prints it on the screen.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36f;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
