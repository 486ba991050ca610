/*
 * Holds one child's grid settings: how many columns and rows it covers, and an optional fixed
 * cell. Whenever the child is enabled, disabled or moved to another parent, it asks the parent
 * layout to rebuild.
 */
using UnityEngine;
using UnityEngine.UI;


namespace UnityUtilities.FlexibleGridLayout
{
    [AddComponentMenu("Layout/Flexible Grid Cell")]
    [RequireComponent(typeof(RectTransform))]
    [ExecuteAlways]
    public class FlexibleGridCell : MonoBehaviour
    {
        [Min(1)] public int columnSpan = 1;

        [Min(1)] public int rowSpan = 1;

        /// <summary>
        /// The layout group uses the fixed cell only when both column and row are 0 or more. If
        /// either is negative, the child is placed automatically.
        /// </summary>
        [Header("Fixed position (-1 = automatic)")]
        public int column = -1;

        public int row = -1;

#pragma warning disable IDE0051                                                 // Unity event callbacks — invoked by the engine by name; never called in source
        private void OnEnable() => MarkParentDirty();

        private void OnDisable() => MarkParentDirty();

        private void OnTransformParentChanged() => MarkParentDirty();
#pragma warning restore IDE0051

        private void MarkParentDirty()
        {
            if (transform.parent != null)
                LayoutRebuilder.MarkLayoutForRebuild(transform.parent as RectTransform);
        }
    }
}
