using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A widget that lays its children out in a row (Horizontal) or a column (Vertical) and, through its
/// content size fitter, takes the preferred size of what it holds. Until Horizontal or Vertical is
/// called the setters work on a vertical group.
/// </summary>
public class Layout : UIObject
{
    HorizontalOrVerticalLayoutGroup layoutGroup;

    public override void CreateUI()
    {
        Pivot(UIAnchor.LowerLeft);
        contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    public override void Style()
    {
        // A layout draws nothing itself; its children took their styles when they were finished.
    }

    HorizontalOrVerticalLayoutGroup group
    {
        get {
            if (layoutGroup == null) {
                Vertical();
            }
            return layoutGroup;
        }
    }

    /// <summary>
    /// Switching between Horizontal and Vertical replaces the group and resets its settings.
    /// </summary>
    public override Layout Vertical()
    {
        if (!(layoutGroup is VerticalLayoutGroup)) {
            RemoveGroup();
            layoutGroup = gameObject.AddComponent<VerticalLayoutGroup>();
        }
        return this;
    }

    public Layout Horizontal()
    {
        if (!(layoutGroup is HorizontalLayoutGroup)) {
            RemoveGroup();
            layoutGroup = gameObject.AddComponent<HorizontalLayoutGroup>();
        }
        return this;
    }

    void RemoveGroup()
    {
        if (layoutGroup != null) {
            Object.DestroyImmediate(layoutGroup);
            layoutGroup = null;
        }
    }

    public Layout Spacing(float spacing)
    {
        // The gap runs along the group's direction, so it is scaled on that axis.
        if (group is VerticalLayoutGroup) {
            layoutGroup.spacing = UIKit.ScaleYDimension(spacing);
        } else {
            layoutGroup.spacing = UIKit.ScaleXDimension(spacing);
        }
        return this;
    }

    /// <summary>
    /// Inner margins in native units, each scaled on its own axis.
    /// </summary>
    public Layout Padding(float left, float right, float top, float bottom)
    {
        return PaddingFixed(UIKit.ScaleXDimension(left), UIKit.ScaleXDimension(right), UIKit.ScaleYDimension(top), UIKit.ScaleYDimension(bottom));
    }

    public Layout PaddingFixed(float left, float right, float top, float bottom)
    {
        group.padding = new RectOffset(Mathf.RoundToInt(left), Mathf.RoundToInt(right), Mathf.RoundToInt(top), Mathf.RoundToInt(bottom));
        return this;
    }

    public Layout ChildAlignment(TextAnchor alignment)
    {
        group.childAlignment = alignment;
        return this;
    }

    public Layout DisableChildForceExpandWidth()
    {
        group.childForceExpandWidth = false;
        return this;
    }

    public Layout DisableChildForceExpandHeight()
    {
        group.childForceExpandHeight = false;
        return this;
    }

    public Layout DisableControlChildWidth()
    {
        group.childControlWidth = false;
        return this;
    }

    /// <summary>
    /// Keeps the Layout type so a chain can go on with layout settings (LevelUpWindow).
    /// </summary>
    public new Layout Width(float width)
    {
        base.Width(width);
        return this;
    }
}
