// Stand-in for the Input System package's UnityEngine.InputSystem.Controls namespace: one key of
// the keyboard, held down by the player for one frame.
namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        internal void Press() => isPressed = wasPressedThisFrame = true;

        internal void Release() => isPressed = wasPressedThisFrame = false;
    }
}
