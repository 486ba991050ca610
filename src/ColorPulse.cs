using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Quick color flash on a UI <see cref="Graphic"/> that tweens back to its base color.
/// Call <see cref="Pulse()"/> to flash, <see cref="SetColor(Color)"/> to change the resting color.
/// </summary>
public class ColorPulse : MonoBehaviour
{
    [SerializeField] private Graphic target;
    [SerializeField] private Color pulseColor = Color.white;
    [SerializeField] private float duration = 0.3f;
    [SerializeField] private PrimeTween.Ease ease = PrimeTween.Ease.OutQuad;

    private Color _base;
    private PrimeTween.Tween _tween;

    private void Awake()
    {
        if (target == null)
            target = GetComponent<Graphic>();
        // The resting colour is whatever the target has at Awake until SetColor changes it.
        if (target != null)
            _base = target.color;
    }

    public void Pulse()
    {
        Pulse(pulseColor);
    }

    public void Pulse(Color color)
    {
        if (target == null) return;
        // Stopping first keeps two tweens from writing the colour at once. Each flash jumps to the
        // colour and fades back to _base.
        _tween.Stop();
        target.color = color;
        _tween = PrimeTween.Tween.Color(target, color, _base, duration, ease);
    }

    public void SetColor(Color color)
    {
        if (target == null) return;
        // Stopped so a running fade cannot end on the old base colour.
        _tween.Stop();
        _base = color;
        target.color = color;
    }
}
