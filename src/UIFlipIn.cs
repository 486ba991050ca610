using CalculatorGame.Core;
using PrimeTween;
using UnityEngine;

/// <summary>
/// Procedural, Telegram-style panel open/close: the panel rotates from a hidden
/// edge to flat (local Euler angles instead of a texture animation; scales to
/// any resolution, is themeable, and needs no art). One script covers all 4
/// edges: pick HingeEdge in the Inspector (which hinge the panel swings around),
/// the pivot snaps to that edge automatically, the direction comes from the
/// start angle sign. The start pose is set explicitly at play time and the
/// panel settles at exactly zero.
///
/// Setup per panel (Settings / Leaderboard / <your new panel>):
///   - HingeEdge in Inspector: Left | Right | Top | Bottom  (default Left)
///   - Pivot is moved to that edge automatically (set SetPivotToEdge off if you
///     set the pivot yourself in the Inspector)
///   - PlayOnEnable = panel starts hidden / SetActive(false) until "open"
/// To close, call PlayOut(() => gameObject.SetActive(false)) instead of
/// disabling directly.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class UIFlipIn : MonoBehaviour
{
    public enum Edge { Left, Right, Top, Bottom }

    [SerializeField] private Edge hingeEdge = Edge.Left;
    [SerializeField] private float startAngle = 90f;          // degrees around the edge
    [SerializeField] private float duration   = 0.4f;
    [SerializeField] private Ease ease        = Ease.OutCubic; // settles without overshoot
    [SerializeField] private bool playOnEnable = true;
    [Tooltip("Move the pivot to the edge automatically. Turn off if you set the pivot yourself.")]
    [SerializeField] private bool setPivotToEdge = true;

    /// <summary>
    /// Shared scratch buffer for GetWorldCorners, so pivot moves allocate nothing; all instances
    /// reuse it.
    /// </summary>
    private static readonly Vector3[] Corners = new Vector3[4];

    private RectTransform _rt;
    private Tween _tween;
    /// <summary>
    /// The pivot is applied once per instance; changing hingeEdge or setPivotToEdge after the first
    /// play does not move it again.
    /// </summary>
    private bool _pivotApplied;

    private void OnEnable()
    {
        // Replays the open flip on every activation, so a panel disabled by PlayOut's callback
        // opens again when re-enabled.
        if (playOnEnable) Play();
    }

    /// <summary>Play the open animation (rotate from the edge to flat).</summary>
    public void Play()
    {
        if (_rt == null) _rt = transform as RectTransform;
        ApplyEdgePivot();

        _tween.Stop();
        var start = StartEuler();
        // Pose reset at Play time so the tween always starts from the edge pose.
        _rt.localEulerAngles = start;
        _tween = Tween.LocalEulerAngles(
            _rt, start, Vector3.zero,
            duration, ease);
    }

    /// <summary>Play the close animation (rotate from flat to the edge). Call
    /// this instead of SetActive(false) and disable inside onComplete; the
    /// angles settle exactly at the edge pose.</summary>
    public void PlayOut(System.Action onComplete = null)
    {
        if (_rt == null) _rt = transform as RectTransform;
        ApplyEdgePivot();
        _tween.Stop();
        // Starts from the current angles, so closing mid-open continues from where the panel is
        // instead of jumping to flat. They read back within 0..360 (-45 as 315), so they are made
        // signed first, or the panel would turn nearly a full circle to a negative edge pose.
        var from = _rt.localEulerAngles;
        _tween = Tween.LocalEulerAngles(
                _rt, new Vector3(Mathf.DeltaAngle(0f, from.x), Mathf.DeltaAngle(0f, from.y), Mathf.DeltaAngle(0f, from.z)), StartEuler(),
                duration, ease)
            .OnComplete(() => onComplete?.Invoke());
    }

    /// <summary>Move the pivot to the hinge edge without moving the panel.</summary>
    private void ApplyEdgePivot()
    {
        if (!setPivotToEdge || _pivotApplied) return;
        var pivot = PivotFor(hingeEdge);
        if (_rt.pivot == pivot) { _pivotApplied = true; return; }
        _rt.GetWorldCorners(Corners);
        // Corners 0 and 2 are diagonally opposite (bottom-left and top-right), so their midpoint
        // is the rect's centre.
        Vector3 before = (Corners[0] + Corners[2]) * 0.5f;   // centre before the pivot move
        _rt.pivot = pivot;
        _rt.GetWorldCorners(Corners);
        Vector3 after = (Corners[0] + Corners[2]) * 0.5f;    // centre after the pivot move
        // Changing the pivot shifts the rect around its position; moving by the centre difference
        // cancels that shift.
        _rt.position += before - after;                      // keep it visually in place
        _pivotApplied = true;
    }

    // EulerAngles (degrees) the panel STARTS at; rotating around the hinge edge
    private Vector3 StartEuler()
    {
        // Left and Right use opposite signs on Y, and Top and Bottom on X; a negative startAngle
        // reverses the swing.
        switch (hingeEdge)
        {
            case Edge.Right:  return new Vector3(0f, startAngle, 0f);       // around vertical, swing in
            case Edge.Top:    return new Vector3(startAngle, 0f, 0f);      // around horizontal, top comes in
            case Edge.Bottom: return new Vector3(-startAngle, 0f, 0f);     // around horizontal, bottom comes in
            default:          return new Vector3(0f, -startAngle, 0f);     // Left: around vertical, left edge swings in
        }
    }

    private static Vector2 PivotFor(Edge e)
    {
        switch (e)
        {
            case Edge.Right:  return new Vector2(1f, 0.5f);
            case Edge.Top:    return new Vector2(0.5f, 1f);
            case Edge.Bottom: return new Vector2(0.5f, 0f);
            default:          return new Vector2(0f, 0.5f);   // Left
        }
    }
}
