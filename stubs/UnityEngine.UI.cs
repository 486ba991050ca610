// Stand-in for the Unity engine's UnityEngine.UI namespace: graphics, buttons, sliders, and the
// layout group base with the rebuild that the player runs once a frame for each marked group.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic { }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    /// <summary>A 0..1 slider; a change of value raises onValueChanged.</summary>
    public class Slider : MonoBehaviour
    {
        float _value;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get => _value;
            set
            {
                value = Mathf.Clamp01(value);
                if (_value == value) return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetValueWithoutNotify(float input) => _value = Mathf.Clamp01(input);
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        protected DrivenRectTransformTracker m_Tracker = new DrivenRectTransformTracker();
        readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        readonly float[] m_TotalMin = new float[2], m_TotalPreferred = new float[2], m_TotalFlexible = new float[2];

        public RectOffset padding { get => m_Padding; set => SetProperty(ref m_Padding, value); }
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>The active children with a RectTransform, in order, as of the last horizontal input pass.</summary>
        protected List<RectTransform> rectChildren => m_RectChildren;

        public float minWidth => m_TotalMin[0];
        public float preferredWidth => m_TotalPreferred[0];
        public float flexibleWidth => m_TotalFlexible[0];
        public float minHeight => m_TotalMin[1];
        public float preferredHeight => m_TotalPreferred[1];
        public float flexibleHeight => m_TotalFlexible[1];

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            foreach (var child in transform.children)
                if (child.gameObject.activeInHierarchy && child is RectTransform rect) m_RectChildren.Add(rect);
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMin[axis] = totalMin;
            m_TotalPreferred[axis] = totalPreferred;
            m_TotalFlexible[axis] = totalFlexible;
        }

        /// <summary>Anchors the child at the group's top-left and puts its edge pos from the
        /// group's left (axis 0) or top (axis 1) edge, sized size along that axis.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            if (axis == 0)
            {
                rect.sizeDelta = new Vector2(size, rect.sizeDelta.y);
                rect.anchoredPosition = new Vector2(pos + size * rect.pivot.x, rect.anchoredPosition.y);
            }
            else
            {
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, size);
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -pos - size * (1f - rect.pivot.y));
            }
        }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue)) return;
            currentValue = newValue;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        protected virtual void OnEnable() => LayoutRebuilder.MarkLayoutForRebuild(rectTransform);

        protected virtual void OnDisable() => m_Tracker.Clear();
    }

    public class LayoutRebuilder
    {
        static readonly List<LayoutGroup> Marked = new List<LayoutGroup>();

        /// <summary>Marks the layout group on this rect, if it has one, for the next rebuild.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            var group = rect != null ? rect.GetComponent<LayoutGroup>() : null;
            if (group != null && !Marked.Contains(group)) Marked.Add(group);
        }

        /// <summary>Runs the four layout passes on each marked group that is active.</summary>
        internal static void RebuildMarked()
        {
            var groups = Marked.ToArray();
            Marked.Clear();
            foreach (var group in groups)
            {
                if (group == null || !group.gameObject.activeInHierarchy) continue;
                group.CalculateLayoutInputHorizontal();
                group.SetLayoutHorizontal();
                group.CalculateLayoutInputVertical();
                group.SetLayoutVertical();
            }
        }

        internal static void Clear() => Marked.Clear();
    }
}
