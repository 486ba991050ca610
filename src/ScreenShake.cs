using CalculatorGame.Core;
using PrimeTween;
using UnityEngine;

/// <summary>
/// Full-screen error shake, driven by Prime Tween.
///
/// KEY: shake the CONTENT (the Game container and everything inside it: the
/// expression box, the keys, the calculator), NOT a separate overlay ON TOP of
/// them. Shaking just a box leaves the keys on top with the box visibly
/// jumping underneath; shaking the whole Game keeps every key locked above it.
/// Why a transform shake instead of a texture: no art, scales to any resolution,
/// themeable (strength / duration are Inspector vars).
///
/// Setup: put THIS script on the "Game" object itself (it only ever touches its
/// own RectTransform position, so hanging it on the root is harmless) and leave
/// Target empty, OR drag the Game RectTransform into Target explicitly. Either
/// way it is the container that actually moves.
/// </summary>
public class ScreenShake : MonoBehaviour
{
    [SerializeField] private RectTransform target;
    [SerializeField] private float defaultStrength = 20f;
    [SerializeField] private float defaultDuration = 0.3f;

    private Tween _tween;
    private Vector2 _base;
    private bool _hasBase;

    private void Awake()
    {
        // The only mistake that kills the effect is a null Target.
        if (target == null) target = transform as RectTransform;
        if (target == null)
            Debug.LogWarning("[ScreenShake] No Target assigned - set it to the UI container you want to shake (e.g. Game).", this);
    }

    /// <summary>Shake with the designer's defaults.</summary>
    public void Shake() => Shake(defaultStrength, defaultDuration);

    public void Shake(float strength, float duration)
    {
        if (target == null) return;            // nothing to shake (see Awake warning)
        // The rest position is captured only on the first shake, so later moves of the container
        // are undone when a shake ends.
        if (!_hasBase) { _base = target.anchoredPosition; _hasBase = true; }
        _tween.Stop();                          // restart cleanly on rapid errors
        // Snap back first so an interrupted shake's offset never becomes the next shake's start.
        target.anchoredPosition = _base;

        _tween = Tween.Custom(1f, 0f, duration, t =>
            {
                if (target == null) return;
                // With strength 20 at t = 0.5, each frame jumps to a random point within 10 units
                // of the rest position.
                target.anchoredPosition = _base + Random.insideUnitCircle * (strength * t);
            })
            .OnComplete(() =>
            {
                // Ends exactly at rest; otherwise the random offset from the last update would
                // remain.
                if (target != null) target.anchoredPosition = _base;
            });
    }
}
