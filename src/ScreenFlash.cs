using CalculatorGame.Core;
using PrimeTween;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Procedural success/failure tint: a full-screen colour-to-alpha fade (Prime
/// Tween) instead of a texture. Add a full-screen UI Image (stretched to the
/// canvas, a "FlashOverlay" child is a good place) and assign it here.
///
/// Default ease is Out Quad; the curve is exposed so you can pick anything
/// from the Ease enum.
/// </summary>
public class ScreenFlash : MonoBehaviour
{

    /// <summary>
    /// Falls back to a Graphic on this object; when none is found, the flash methods do nothing.
    /// </summary>
    [SerializeField] private Graphic target;
    [SerializeField] private Color  defaultColor    = Color.white;
    [SerializeField, Range(0f, 1f)] private float defaultAlpha = 0.5f;
    [SerializeField] private float  defaultDuration = 0.25f;
    [SerializeField] private Ease ease            = Ease.OutQuad;

    private Tween _tween;

    private void Awake()
    {
        if (target == null) target = GetComponent<Graphic>();
        if (target != null)
        {
            target.raycastTarget = false; // purely decorative, never eats taps
            // The overlay starts invisible but stays active; only a finished flash deactivates it.
            SetAlpha(0f);
        }
    }

    /// <summary>Flash at the designer's defaults.</summary>
    public void Flash() => Flash(defaultColor, defaultAlpha, defaultDuration);
    public void Flash(Color color)  => Flash(color, defaultAlpha, defaultDuration);

    public void Flash(Color color, float alpha, float duration)
    {
        if (target == null) target = GetComponent<Graphic>();
        if (target == null) return;

        // The overlay may start inactive, so activate it here; the alpha fade
        // still hides it until Tween.Color drives it visible.
        var overlayGO = target.gameObject;
        // Needed because each finished fade deactivates the overlay in OnComplete.
        if (!overlayGO.activeSelf) overlayGO.SetActive(true);

        target.raycastTarget = false;
        // Stopping an unfinished flash does not run its OnComplete, so a restart never deactivates
        // the overlay mid-fade.
        _tween.Stop();

        Color peak = color;       peak.a = alpha;   // colour + alpha tween together
        Color clear = color;      clear.a = 0f;     // fully transparent
        // Set before tweening so the peak shows on the first frame.
        target.color = peak;
        _tween = Tween.Color(target, peak, clear, duration, ease)
            .OnComplete(() =>
            {
                // Hide fully once faded out (does NOT touch any other scale/
                // position tweens the game is also running).
                if (target != null) target.gameObject.SetActive(false);
            });
    }

    private void SetAlpha(float a)
    {
        Color c = target.color;
        c.a = a;
        target.color = c;
    }
}
