// Stand-in for the PrimeTween package: tweens of a value, a scale, a colour or angles over time,
// with the standard easing curves. The player advances every running tween once a frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PrimeTween
{
    public enum Ease { Linear, OutQuad, OutCubic, OutBack, InBack }

    /// <summary>A handle on a running tween; the default handle stands for none.</summary>
    public struct Tween
    {
        internal static readonly List<Runner> Running = new List<Runner>();
        readonly Runner _runner;

        Tween(Runner runner) { _runner = runner; }

        /// <summary>Stops the tween where it is; its OnComplete never runs.</summary>
        public void Stop()
        {
            if (_runner != null) Running.Remove(_runner);
        }

        public Tween OnComplete(Action onComplete)
        {
            if (_runner != null) _runner.onComplete += onComplete;
            return this;
        }

        /// <summary>Stops every running tween on the target, without their OnComplete; returns how many.</summary>
        public static int StopAll(object onTarget) => Running.RemoveAll(runner => ReferenceEquals(runner.target, onTarget));

        public static Tween Custom(float startValue, float endValue, float duration, Action<float> onValueChange, Ease ease = Ease.OutQuad) =>
            Start(duration, ease, t => onValueChange(Mathf.LerpUnclamped(startValue, endValue, t)));

        public static Tween Scale(Transform target, float startValue, float endValue, float duration, Ease ease = Ease.OutQuad) =>
            Start(duration, ease, t => target.localScale = Vector3.one * Mathf.LerpUnclamped(startValue, endValue, t), target);

        /// <summary>Shakes the scale by up to strength, frequency half-waves, fading out to the start scale.</summary>
        public static Tween PunchScale(Transform target, Vector3 strength, float duration, float frequency = 10, bool easeBetweenShakes = true)
        {
            var start = target.localScale;
            return Start(duration, Ease.Linear, t => target.localScale = start + strength * (Mathf.Sin(t * frequency * Mathf.PI) * (1f - t)), target);
        }

        public static Tween Color(Graphic target, UnityEngine.Color startValue, UnityEngine.Color endValue, float duration, Ease ease = Ease.OutQuad) =>
            Start(duration, ease, t => target.color = UnityEngine.Color.LerpUnclamped(startValue, endValue, t), target);

        public static Tween LocalEulerAngles(Transform target, Vector3 startValue, Vector3 endValue, float duration, Ease ease = Ease.OutQuad) =>
            Start(duration, ease, t => target.localEulerAngles = Vector3.LerpUnclamped(startValue, endValue, t), target);

        static Tween Start(float duration, Ease ease, Action<float> apply, object target = null)
        {
            var runner = new Runner { duration = duration, ease = ease, apply = apply, target = target };
            Running.Add(runner);
            return new Tween(runner);
        }

        /// <summary>Moves every running tween on by deltaTime; a finished one is removed, then completed.</summary>
        internal static void AdvanceAll(float deltaTime)
        {
            foreach (var runner in Running.ToArray())
            {
                if (!Running.Contains(runner)) continue;
                runner.elapsed += deltaTime;
                var t = runner.duration > 0f ? Math.Min(1f, runner.elapsed / runner.duration) : 1f;
                runner.apply(Evaluate(runner.ease, t));
                if (t < 1f) continue;
                Running.Remove(runner);
                runner.onComplete?.Invoke();
            }
        }

        static float Evaluate(Ease ease, float t)
        {
            const float c1 = 1.70158f, c3 = c1 + 1f;
            float u = 1f - t;
            switch (ease)
            {
                case Ease.OutQuad: return 1f - u * u;
                case Ease.OutCubic: return 1f - u * u * u;
                case Ease.OutBack: return 1f + c3 * (t - 1f) * (t - 1f) * (t - 1f) + c1 * (t - 1f) * (t - 1f);
                case Ease.InBack: return c3 * t * t * t - c1 * t * t;
                default: return t;
            }
        }

        internal sealed class Runner
        {
            internal float duration, elapsed;
            internal Ease ease;
            internal Action<float> apply;
            internal Action onComplete;
            internal object target;
        }
    }
}
