using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A widget laying its children out in a grid (GridLayoutGroup) and growing to the grid's height.
/// CellSize, ScaledSpacing, Padding and ColumnsAndWidth take native units; CellSizeAlreadyScaled
/// and Spacing take screen units.
/// </summary>
public class GridLayoutWrapper : UIObject
{
    public GridLayoutGroup grid;

    public override void CreateUI()
    {
        Pivot(UIAnchor.LowerLeft);
        grid = AddComponent<GridLayoutGroup>();
        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    public override void Style()
    {
        // The grid draws nothing itself; its cells took their styles when they were finished.
    }

    public GridLayoutWrapper CellSize(float width, float height)
    {
        return CellSizeAlreadyScaled(UIKit.ScaleXDimension(width), UIKit.ScaleYDimension(height));
    }

    public GridLayoutWrapper CellSizeAlreadyScaled(float width, float height)
    {
        grid.cellSize = new Vector2(width, height);
        return this;
    }

    public GridLayoutWrapper Spacing(float x, float y)
    {
        grid.spacing = new Vector2(x, y);
        return this;
    }

    public GridLayoutWrapper ScaledSpacing(float x, float y)
    {
        return Spacing(UIKit.ScaleXDimension(x), UIKit.ScaleYDimension(y));
    }

    public GridLayoutWrapper Padding(float left, float right, float top, float bottom)
    {
        grid.padding = new RectOffset(
            Mathf.RoundToInt(UIKit.ScaleXDimension(left)), Mathf.RoundToInt(UIKit.ScaleXDimension(right)),
            Mathf.RoundToInt(UIKit.ScaleYDimension(top)), Mathf.RoundToInt(UIKit.ScaleYDimension(bottom)));
        return this;
    }

    /// <summary>
    /// Fixes the number of columns or rows (by the constraint) to count.
    /// </summary>
    public GridLayoutWrapper Contraint(GridLayoutGroup.Constraint constraint, int count)
    {
        grid.constraint = constraint;
        grid.constraintCount = count;
        return this;
    }

    public GridLayoutWrapper ChildAlignment(TextAnchor alignment)
    {
        grid.childAlignment = alignment;
        return this;
    }

    /// <summary>
    /// The given number of square columns filling the given width (spacing and padding aside).
    /// </summary>
    public GridLayoutWrapper ColumnsAndWidth(int columns, float width)
    {
        float cell = UIKit.ScaleXDimension(width) / columns;
        Contraint(GridLayoutGroup.Constraint.FixedColumnCount, columns);
        return CellSizeAlreadyScaled(cell, cell);
    }
}
