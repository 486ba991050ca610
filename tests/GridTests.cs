/*
 * Drives FlexibleGridLayoutGroup through scene objects. Helpers build a sized grid and child cells
 * with span and pin settings, Player.Frame runs a layout pass, and Place reads each cell back as
 * left, top, width and height. Player.Reset runs before and after every test, so scene state never
 * carries between tests. The cases cover spans, gap filling, pinning, start corners, size modes,
 * alignment within padding and reparenting, plus a keypad scene laid out by the same grid.
 */
using System;
using StandIn;
using UnityEngine;
using UnityUtilities.FlexibleGridLayout;
using Xunit;
using static SceneTest;
using Mode = UnityUtilities.FlexibleGridLayout.FlexibleGridLayoutGroup.CellSizeMode;

public class FlexibleGridLayoutGroupTests : IDisposable
{
    public FlexibleGridLayoutGroupTests() => Player.Reset();

    public void Dispose() => Player.Reset();

    static FlexibleGridLayoutGroup Grid(float width, float height)
    {
        var go = new GameObject("Grid", typeof(RectTransform));
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return go.AddComponent<FlexibleGridLayoutGroup>();
    }

    /// <summary>
    /// Spans default to 1, and column and row default to -1.
    /// </summary>
    static Transform Cell(FlexibleGridLayoutGroup grid, int columnSpan = 1, int rowSpan = 1, int column = -1, int row = -1)
    {
        var go = new GameObject("Cell", typeof(RectTransform));
        go.transform.SetParent(grid.transform);
        var cell = go.AddComponent<FlexibleGridCell>();
        (cell.columnSpan, cell.rowSpan, cell.column, cell.row) = (columnSpan, rowSpan, column, row);
        return go.transform;
    }

    [Fact]
    public void SpansFillEarlierGapsOrFollowTheCursor()
    {
        var grid = Grid(400, 300);
        // With 100-unit cells, four columns fit in 400. Cell a takes three columns of row 0, and
        // b's two columns don't fit in the one left, so b goes to row 1. With gap filling, c
        // back-fills column 3 of row 0, and the two-row d sits at column 2 of rows 1 and 2, for a
        // height of 300. Without gap filling, c and d follow b along row 1.
        var (a, b, c, d) = (Cell(grid, 3), Cell(grid, 2), Cell(grid), Cell(grid, 1, 2));
        Player.Frame();
        Assert.Equal((0f, 0f, 300f, 100f), Place(a));
        Assert.Equal((0f, 100f, 200f, 100f), Place(b));
        Assert.Equal((300f, 0f, 100f, 100f), Place(c));
        Assert.Equal((200f, 100f, 100f, 200f), Place(d));
        Assert.Equal(300f, grid.preferredHeight);

        grid.fillGaps = false;
        Player.Frame();
        Assert.Equal((0f, 100f, 200f, 100f), Place(b));
        Assert.Equal((200f, 100f, 100f, 100f), Place(c));
        Assert.Equal((300f, 100f, 100f, 200f), Place(d));
    }

    [Fact]
    public void APinnedCellStaysInsideTheGridAndOthersGoAroundIt()
    {
        var grid = Grid(400, 300);
        // Column 5 with span 2 is pulled back to column 2, so the pinned cell ends at the right
        // edge. A cell with only a column set is placed by the flow at 0,0. Cell x takes the next
        // free slot, and y wraps to row 1.
        var (pinned, halfPinned, x, y) = (Cell(grid, 2, column: 5, row: 0), Cell(grid, column: 3), Cell(grid), Cell(grid));
        Player.Frame();
        Assert.Equal((200f, 0f, 200f, 100f), Place(pinned));
        Assert.Equal((0f, 0f), (Place(halfPinned).left, Place(halfPinned).top));
        Assert.Equal((100f, 0f), (Place(x).left, Place(x).top));
        Assert.Equal((0f, 100f), (Place(y).left, Place(y).top));
    }

    [Fact]
    public void TheStartCornerMirrorsColumnsAndRows()
    {
        var grid = Grid(400, 200);
        // Cells wide and one fill row 0, and the four-column full cell needs row 1. From
        // UpperRight, wide takes the right half and one sits left of it. From LowerLeft, rows
        // count up from the bottom of the 200 height.
        var (wide, one, full) = (Cell(grid, 2), Cell(grid), Cell(grid, 4));
        grid.startCorner = FlexibleGridLayoutGroup.Corner.UpperRight;
        Player.Frame();
        Assert.Equal((200f, 0f), (Place(wide).left, Place(wide).top));
        Assert.Equal((100f, 0f), (Place(one).left, Place(one).top));
        grid.startCorner = FlexibleGridLayoutGroup.Corner.LowerLeft;
        Player.Frame();
        Assert.Equal((0f, 100f), (Place(wide).left, Place(wide).top));
        Assert.Equal((0f, 0f), (Place(full).left, Place(full).top));
    }

    [Fact]
    public void ExpandPercentAndAspectSizeTheCells()
    {
        // Expand: 430 minus three 10-unit gaps leaves 400 for four columns, so each cell is 100.
        var grid = Grid(430, 300);
        grid.spacing = new Vector2(10, 10);
        var cell = Cell(grid);
        grid.widthMode = Mode.Expand;
        Player.Frame();
        Assert.Equal(100f, Place(cell).width);
        Assert.Equal((430f, 1f), (grid.preferredWidth, grid.flexibleWidth));

        (grid.widthMode, grid.heightMode, grid.cellPercent) = (Mode.Percent, Mode.Percent, new Vector2(25, 50));
        // Percent: 25% of 430 is 107.5 and 50% of 300 is 150.
        Player.Frame();
        Assert.Equal((107.5f, 150f), (Place(cell).width, Place(cell).height));

        (grid.cellSize, grid.widthMode, grid.heightMode) = (new Vector2(100, 50), Mode.Aspect, Mode.Expand);
        // With an expanded height of 300, an Aspect width follows the 100:50 ratio to give 600.
        // When both axes use Aspect, the cell uses the plain 100 by 50 size.
        Player.Frame();
        Assert.Equal((600f, 300f), (Place(cell).width, Place(cell).height));

        grid.heightMode = Mode.Aspect;
        Player.Frame();
        Assert.Equal((100f, 50f), (Place(cell).width, Place(cell).height));
    }

    [Fact]
    public void AlignmentPlacesTheGridInsideThePadding()
    {
        // The padding is 10 on the left, 20 on the right, 30 on top and 40 at the bottom, leaving
        // 470 by 430 around the 200-wide, 100-high block. Center gives 10+135 = 145 and Middle
        // gives 30+165 = 195. Right gives 280 and Bottom gives 360.
        var grid = Grid(500, 500);
        (grid.columns, grid.padding) = (2, new RectOffset(10, 20, 30, 40));
        var cell = Cell(grid);
        Player.Frame();
        Assert.Equal((10f, 30f), (Place(cell).left, Place(cell).top));
        (grid.horizontalAlign, grid.verticalAlign) = (FlexibleGridLayoutGroup.HorizontalAlign.Center, FlexibleGridLayoutGroup.VerticalAlign.Middle);
        Player.Frame();
        Assert.Equal((145f, 195f), (Place(cell).left, Place(cell).top));
        (grid.horizontalAlign, grid.verticalAlign) = (FlexibleGridLayoutGroup.HorizontalAlign.Right, FlexibleGridLayoutGroup.VerticalAlign.Bottom);
        Player.Frame();
        Assert.Equal((280f, 360f), (Place(cell).left, Place(cell).top));
    }

    [Fact]
    public void AReparentedCellIsLaidOutByItsNewGrid()
    {
        // After reparenting, the second grid's 50-unit cells make the two-column cell 100 by 50 at
        // the origin.
        var (first, second) = (Grid(400, 400), Grid(200, 200));
        second.cellSize = new Vector2(50, 50);
        var cell = Cell(first, 2);
        Player.Frame();
        cell.SetParent(second.transform);
        Player.Frame();
        Assert.Equal((0f, 0f, 100f, 50f), Place(cell));
    }
}

public class KeypadSceneTests : SceneTest
{
    [Fact]
    public void TheKeypadIsLaidOutByTheGridAndClosesTheGapOfADisabledKey()
    {
        // Keys are 80 by 60 with a spacing of 8, so "0" spans 168 and "=" spans two rows, 128
        // high. Disabling "0" lets "." move into column 0.
        Do("click Normal");
        Assert.Equal((0f, 0f, 80f, 60f), Place(Find("C").transform));
        Assert.Equal((0f, 272f, 168f, 60f), Place(Find("0").transform));
        Assert.Equal((176f, 272f, 80f, 60f), Place(Find(".").transform));
        Assert.Equal((88f, 340f, 80f, 128f), Place(Find("=").transform));
        Find("0").SetActive(false);
        Player.Frame();
        Assert.Equal((0f, 272f, 80f, 60f), Place(Find(".").transform));
    }
}
