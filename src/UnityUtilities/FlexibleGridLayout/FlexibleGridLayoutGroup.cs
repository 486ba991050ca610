/*
 * Lays out UI children on a grid with a set column count, where each child may cover several
 * columns and rows. The horizontal input pass first lets the base class collect the children, then
 * turns each child into a cell placement stored in m_Cells and m_Rows. The later passes read those
 * results, so placement must run first. The horizontal set pass only takes control of each child's
 * anchors, position and size. The vertical set pass works out cell size, alignment and corner
 * mirroring, then places children on both axes. m_Cells matches rectChildren by index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace UnityUtilities.FlexibleGridLayout
{
    /// <summary>
    /// A grid layout group whose children may span multiple columns and rows.
    /// </summary>
    [AddComponentMenu("Layout/Flexible Grid Layout Group")]
    public class FlexibleGridLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// The order of these values matters: an odd value means the grid starts at the right, and
        /// a value of 2 or more means it starts at the bottom.
        /// </summary>
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }

        /// <summary>
        /// Fixed uses m_CellSize. Expand shares the available space among the cells. Percent takes
        /// a share of the available space. Aspect derives this axis from the other one using the
        /// m_CellSize ratio.
        /// </summary>
        public enum CellSizeMode { Fixed, Expand, Aspect, Percent }

        public enum HorizontalAlign { Left, Center, Right }

        public enum VerticalAlign { Top, Middle, Bottom }

        #region SERIALIZED_FIELDS

        [SerializeField]                 protected Corner       m_StartCorner;

        [SerializeField]                 protected Vector2      m_CellSize    = new Vector2(100, 100);

        /// <summary>
        /// Percentages of the inner width and height, so 50 means half of the space left after
        /// padding.
        /// </summary>
        [SerializeField]                 protected Vector2      m_CellPercent = new Vector2(50, 50);

        [SerializeField]                 protected CellSizeMode m_WidthMode;

        [SerializeField]                 protected CellSizeMode m_HeightMode;

        [SerializeField]                 protected Vector2      m_Spacing     = Vector2.zero;

        /// <summary>
        /// The property setter clamps this to at least 1, and the placement and sizing code also
        /// guard it with Mathf.Max(1, ...).
        /// </summary>
        [SerializeField]                 protected int          m_Columns     = 4;

        /// <summary>
        /// When true, each automatic child searches from the top-left, so it can fill holes left by
        /// earlier spans. When false, it searches from a cursor just after the previous automatic
        /// child.
        /// </summary>
        [SerializeField]                 protected bool         m_FillGaps    = true;

        [SerializeField]                 protected HorizontalAlign  m_HorizontalAlign;

        [SerializeField]                 protected VerticalAlign    m_VerticalAlign;

        #endregion

        // Resolved placement for the current layout pass
        private readonly List<Cell> m_Cells   = new List<Cell>();

        /// <summary>
        /// Number of occupied grid rows from the last placement, never below 1. Read by the
        /// vertical input pass and by cell sizing.
        /// </summary>
        private int                 m_Rows    = 1;

        /// <summary>
        /// Logical position in the grid, counted from the upper-left before corner mirroring, with
        /// the spans after clamping.
        /// </summary>
        private struct Cell
        {
            public int col, row, wSpan, hSpan;
        }

        protected FlexibleGridLayoutGroup()
        {
        }

        #region PROPERTIES

        public Corner startCorner
        {
            get { return m_StartCorner; }
            set { SetProperty(ref m_StartCorner, value); }
        }

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { SetProperty(ref m_CellSize, value); }
        }

        public CellSizeMode widthMode
        {
            get { return m_WidthMode; }
            set { SetProperty(ref m_WidthMode, value); }
        }

        public CellSizeMode heightMode
        {
            get { return m_HeightMode; }
            set { SetProperty(ref m_HeightMode, value); }
        }

        public Vector2 cellPercent
        {
            get { return m_CellPercent; }
            set { SetProperty(ref m_CellPercent, value); }
        }

        public Vector2 spacing
        {
            get { return m_Spacing; }
            set { SetProperty(ref m_Spacing, value); }
        }

        public int columns
        {
            get { return m_Columns; }
            set { SetProperty(ref m_Columns, Mathf.Max(1, value)); }
        }

        public bool fillGaps
        {
            get { return m_FillGaps; }
            set { SetProperty(ref m_FillGaps, value); }
        }

        public HorizontalAlign horizontalAlign
        {
            get { return m_HorizontalAlign; }
            set { SetProperty(ref m_HorizontalAlign, value); }
        }

        public VerticalAlign verticalAlign
        {
            get { return m_VerticalAlign; }
            set { SetProperty(ref m_VerticalAlign, value); }
        }

        #endregion

        #region LAYOUT_OVERRIDES

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            // Must follow the base call, which fills rectChildren. The vertical input pass depends
            // on the m_Rows this produces.
            ComputePlacement();

            // Min and preferred sizes come from the configured cellSize, not the effective size.
            // For example, 4 columns of 100 with spacing 10 give 400 + 30 = 430, plus padding.
            var total = padding.horizontal + m_Columns * cellSize.x + ((m_Columns - 1) * spacing.x);
            // The flexible size is 1 only in Expand mode, so a parent layout can stretch the grid.
            // Otherwise it is -1.
            float flex = (m_WidthMode == CellSizeMode.Expand) ? 1f : -1f;
            SetLayoutInputForAxis(total, total, flex, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            // Relies on m_Rows set during the horizontal input pass. For example, 3 rows of 100
            // with spacing 10 give 320, plus padding.
            var total = padding.vertical + m_Rows * cellSize.y + ((m_Rows - 1) * spacing.y);
            float flex = (m_HeightMode == CellSizeMode.Expand) ? 1f : -1f;
            SetLayoutInputForAxis(total, total, flex, 1);
        }

        /// <summary>
        /// The horizontal pass only drives the anchors. Real placement waits for the vertical pass,
        /// when both axes are known.
        /// </summary>
        public override void SetLayoutHorizontal() => SetCellsAlongAxis(0);

        public override void SetLayoutVertical() => SetCellsAlongAxis(1);

        #endregion

        #region PLACEMENT

        /// <summary>
        /// Resolves each child's column/row span into an explicit cell placement.
        /// </summary>
        private void ComputePlacement()
        {
            m_Cells.Clear();
            var cols = Mathf.Max(1, m_Columns);
            var grid = new List<bool[]>();   // grid[row][col]

            int curCol = 0, curRow = 0;

            for (int i = 0; i < rectChildren.Count; i++)
            {
                var child = rectChildren[i];
                var def = child.GetComponent<FlexibleGridCell>();

                var w = 1;
                var h = 1;
                int fixedCol = -1, fixedRow = -1;

                if (def != null)
                {
                    // The column span is clamped to the column count so the child always fits in
                    // one row. The row span is only kept at 1 or more.
                    w = Mathf.Clamp(def.columnSpan, 1, cols);
                    h = Mathf.Max(1, def.rowSpan);
                    fixedCol = def.column;
                    fixedRow = def.row;
                }

                int col, row;

                // A fixed cell is not checked against occupied slots. It is still marked, so later
                // automatic children route around it, but earlier children may sit under it. The
                // column is clamped so the span fits: with 4 columns, span 2 and column 5, it
                // becomes 2.
                if (fixedCol >= 0 && fixedRow >= 0)
                {
                    col = Mathf.Clamp(fixedCol, 0, cols - w);
                    row = Mathf.Max(0, fixedRow);
                }
                else if (m_FillGaps)
                {
                    FindSlot(grid, cols, w, h, 0, 0, out col, out row);
                }
                else
                {
                    // The cursor moves to the column right after this child. For example, with 4
                    // columns, span 2 placed at column 2, the cursor reaches 4 and wraps to column
                    // 0 of the next row. Fixed cells never move the cursor.
                    FindSlot(grid, cols, w, h, curRow, curCol, out col, out row);
                    curRow = row;
                    curCol = col + w;
                    if (curCol >= cols)
                    {
                        curCol = 0;
                        curRow = row + 1;
                    }
                }

                MarkSlot(grid, cols, col, row, w, h);
                m_Cells.Add(new Cell { col = col, row = row, wSpan = w, hSpan = h });
            }

            // Counts every row touched by spans or fixed cells. With no children, the result is
            // still 1.
            m_Rows = Mathf.Max(1, grid.Count);
        }

        /// <summary>
        /// Scans rows from startRow, and columns left to right, for the first free w by h block. It
        /// begins at startCol only on the first row. The loop always ends: rows past the end of the
        /// grid count as free, and w is never more than cols, so column 0 fits there.
        /// </summary>
        private void FindSlot(List<bool[]> grid, int cols, int w, int h, int startRow, int startCol, out int col, out int row)
        {
            var r = Mathf.Max(0, startRow);

            while (true)
            {
                var cStart = (r == startRow) ? startCol : 0;

                for (var c = cStart; c <= cols - w; c++)
                {
                    if (SlotFree(grid, c, r, w, h))
                    {
                        col = c;
                        row = r;
                        return;
                    }
                }

                r++;
            }
        }

        /// <summary>
        /// Rows at or beyond grid.Count have nothing marked yet, so they are treated as free.
        /// Callers keep col + w within cols, so the inner index stays in range.
        /// </summary>
        private bool SlotFree(List<bool[]> grid, int col, int row, int w, int h)
        {
            for (var rr = row; rr < row + h; rr++)
            {
                if (rr < grid.Count)
                {
                    for (var cc = col; cc < col + w; cc++)
                    {
                        if (grid[rr][cc])
                            return false;
                    }
                }
            }

            return true;
        }

        private void MarkSlot(List<bool[]> grid, int cols, int col, int row, int w, int h)
        {
            // Grows the occupancy grid with empty rows so that row + h rows exist before marking.
            while (grid.Count < row + h)
                grid.Add(new bool[cols]);

            for (var rr = row; rr < row + h; rr++)
            {
                for (var cc = col; cc < col + w; cc++)
                    grid[rr][cc] = true;
            }
        }

        #endregion

        #region CELL_SIZING

        private void SetCellsAlongAxis(int axis)
        {
            var count = rectChildren.Count;

            if (axis == 0)
            {
                for (var i = 0; i < count; i++)
                {
                    var rt = rectChildren[i];
                    // Registers the driven properties so the editor locks them while this group
                    // controls the child.
                    m_Tracker.Add(this, rt,
                        DrivenTransformProperties.AnchoredPositionX | DrivenTransformProperties.AnchoredPositionY |
                        DrivenTransformProperties.AnchorMinX | DrivenTransformProperties.AnchorMinY |
                        DrivenTransformProperties.AnchorMaxX | DrivenTransformProperties.AnchorMaxY |
                        DrivenTransformProperties.SizeDeltaX | DrivenTransformProperties.SizeDeltaY);

                    // Anchors at the top-left (0,1), so the positions computed later are measured
                    // from the top-left corner.
                    rt.anchorMin = Vector2.up;
                    rt.anchorMax = Vector2.up;
                }
                return;
            }

            var cols = Mathf.Max(1, m_Columns);
            var rows = m_Rows;
            var cellActualSize = GetEffectiveCellSize(cols, rows);

            var totalWidth  = cols * cellActualSize.x + (cols - 1) * spacing.x;
            var totalHeight = rows * cellActualSize.y + (rows - 1) * spacing.y;
            // Alignment shifts the whole grid inside the padded area. For example, with 500
            // available, a 430 grid and Center, the grid starts at padding.left + 35.
            var origin      = new Vector2(AlignedOffset(0, totalWidth, AlignFactor(m_HorizontalAlign)),
                                          AlignedOffset(1, totalHeight, AlignFactor(m_VerticalAlign)));

            var isStartCornerX = (int)m_StartCorner % 2 == 1;
            var isStartCornerY = (int)m_StartCorner / 2 == 1;

            // The m_Cells.Count bound guards against rectChildren holding more entries than the
            // last placement produced.
            for (var i = 0; i < count && i < m_Cells.Count; i++)
            {
                var cell = m_Cells[i];

                var colIndex = cell.col;
                var rowIndex = cell.row;

                // Mirroring keeps spans inside the grid. With 4 columns, a cell at column 0
                // spanning 2 starts at column 2.
                if (isStartCornerX)
                    colIndex = cols - cell.wSpan - cell.col;
                if (isStartCornerY)
                    rowIndex = rows - cell.hSpan - cell.row;

                // A span also covers the gaps inside it. Two 100-wide columns with spacing 10 give
                // 210.
                var w = cell.wSpan * cellActualSize.x + (cell.wSpan - 1) * spacing.x;
                var h = cell.hSpan * cellActualSize.y + (cell.hSpan - 1) * spacing.y;

                // Each column step is cell plus spacing, so column 2 with size 100 and spacing 10
                // sits at origin + 220.
                var pos = origin.x + (cellActualSize.x + spacing.x) * colIndex;
                var posY = origin.y + (cellActualSize.y + spacing.y) * rowIndex;

                SetChildAlongAxis(rectChildren[i], 0, pos, w);
                SetChildAlongAxis(rectChildren[i], 1, posY, h);
            }
        }

        private Vector2 GetEffectiveCellSize(int cols, int rows)
        {
            var cx = m_CellSize.x;
            var cy = m_CellSize.y;
            var wMode = m_WidthMode;
            var hMode = m_HeightMode;

            // Both-Aspect can't be resolved from a single source value; fall back to fixed width
            if (wMode == CellSizeMode.Aspect && hMode == CellSizeMode.Aspect)
                wMode = CellSizeMode.Fixed;

            var rect = rectTransform.rect.size;
            var availW = rect.x - padding.horizontal;
            var availH = rect.y - padding.vertical;

            // Expand removes the gaps first, then divides the rest. With 430 available, 4 columns
            // and spacing 10, each cell is (430 - 30) / 4 = 100. A negative remainder gives 0.
            if (wMode == CellSizeMode.Expand)
            {
                var fitW = availW - ((cols - 1) * spacing.x);
                cx = (cols > 0) ? Mathf.Max(0, fitW) / cols : 0;
            }
            else if (wMode == CellSizeMode.Percent)
                cx = Mathf.Max(0, availW) * (m_CellPercent.x / 100f);

            if (hMode == CellSizeMode.Expand)
            {
                var fitH = availH - ((rows - 1) * spacing.y);
                cy = (rows > 0) ? Mathf.Max(0, fitH) / rows : 0;
            }
            else if (hMode == CellSizeMode.Percent)
                cy = Mathf.Max(0, availH) * (m_CellPercent.y / 100f);

            // Aspect runs after the other axis is resolved. For example, with cellSize 100x50 and
            // an expanded width of 200, the height becomes 100. If the ratio's divisor is 0, the
            // value from m_CellSize stays.
            if (wMode == CellSizeMode.Aspect && m_CellSize.y != 0)
                cx = cy * (m_CellSize.x / m_CellSize.y);

            if (hMode == CellSizeMode.Aspect && m_CellSize.x != 0)
                cy = cx * (m_CellSize.y / m_CellSize.x);

            return new Vector2(cx, cy);
        }

        /// <summary>
        /// Splits the leftover space by factor, so 0 keeps the grid at the start padding and 1
        /// pushes it to the end. If the grid is larger than the space, the offset goes below the
        /// padding.
        /// </summary>
        private float AlignedOffset(int axis, float requiredSize, float factor)
        {
            if (axis == 0)
            {
                var available = rectTransform.rect.size.x - padding.horizontal;
                return padding.left + ((available - requiredSize) * factor);
            }

            var availableY = rectTransform.rect.size.y - padding.vertical;
            return padding.top + ((availableY - requiredSize) * factor);
        }

        #endregion

        #region ALIGNMENT

        /// <summary>
        /// Left maps to 0, Center to 0.5, and Right to 1.
        /// </summary>
        private static float AlignFactor(HorizontalAlign a)
        {
            return (a == HorizontalAlign.Center) ? 0.5f : (a == HorizontalAlign.Left ? 0f : 1f);
        }

        /// <summary>
        /// Top maps to 0, Middle to 0.5, and Bottom to 1. The vertical offset is measured down from
        /// the top.
        /// </summary>
        private static float AlignFactor(VerticalAlign a)
        {
            return (a == VerticalAlign.Middle) ? 0.5f : (a == VerticalAlign.Top ? 0f : 1f);
        }

        #endregion
    }
}
