using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dropdown: a button showing the current option and, below it, a list of the options that opens
/// on a click of the button. Picking an option closes the list, shows the option and calls the
/// SetOnSelected actions with it. The button takes the dropdown-button style and the list entries
/// the item style, each on top of the styles open when they are made.
/// </summary>
public class DropdownWrapper : UIObject
{
    FlatTextButton topButton;
    Layout list;
    List<FlatTextButton> items = new List<FlatTextButton>();
    List<DropdownData> options = new List<DropdownData>();
    Action<DropdownData> selected;
    string dropdownButtonStyle;
    string itemStyle;
    float itemHeight = 40;

    public override void CreateUI()
    {
        Pivot(UIAnchor.LowerLeft);
        Add(out topButton).OnClick(() => SetOpen(!list.gameObject.activeSelf)).Anchor(UIAnchor.Stretch, false).Finish();
        Add(out list).Vertical().DisableChildForceExpandHeight().Anchor(UIAnchor.BottomStretch, false).Pivot(UIAnchor.TopCenter).Finish();
        list.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        list.gameObject.SetActive(false);
    }

    public override void Style()
    {
        if (dropdownButtonStyle != null) {
            OpenStyle(dropdownButtonStyle);
        }
        topButton.Style();
        if (dropdownButtonStyle != null) {
            CloseStyle();
        }
    }

    public DropdownWrapper SetDropdownButtonStyle(string styleName)
    {
        dropdownButtonStyle = styleName;
        return this;
    }

    public DropdownWrapper SetItemStyle(string styleName)
    {
        itemStyle = styleName;
        return this;
    }

    /// <summary>
    /// Height of each list entry in native units; applies to entries made after it.
    /// </summary>
    public DropdownWrapper SetItemHeight(int height)
    {
        itemHeight = height;
        return this;
    }

    public DropdownWrapper SetOnSelected(Action<DropdownData> onSelected)
    {
        selected += onSelected;
        return this;
    }

    /// <summary>
    /// Only the list shows (a menu opened elsewhere, such as DropdownAtHand).
    /// </summary>
    public DropdownWrapper HideTopBit()
    {
        topButton.gameObject.SetActive(false);
        return this;
    }

    /// <summary>
    /// Replaces the list entries with one per option, in order.
    /// </summary>
    public void SetOptions(List<DropdownData> options)
    {
        foreach (FlatTextButton item in items) {
            Destroy(item.gameObject);
        }
        items.Clear();
        this.options = new List<DropdownData>(options);
        if (itemStyle != null) {
            OpenStyle(itemStyle);
        }
        foreach (DropdownData option in this.options) {
            DropdownData picked = option;
            FlatTextButton item = list.Add<FlatTextButton>().Text(option.text);
            item.OnClick(() => Select(picked)).Height(itemHeight).Finish();
            if (option.font != null) {
                item.textWrapper.SetFont(option.font);
            }
            items.Add(item);
        }
        if (itemStyle != null) {
            CloseStyle();
        }
    }

    /// <summary>
    /// Shows an option on the button without calling the selected actions.
    /// </summary>
    public void SetCurrentDropdownData(DropdownData data)
    {
        topButton.Text(data.text);
        if (data.font != null) {
            topButton.textWrapper.SetFont(data.font);
        }
    }

    public void SetOpen(bool open)
    {
        list.gameObject.SetActive(open);
    }

    /// <summary>
    /// The open list's height in screen units: one item height per option.
    /// </summary>
    public float GetHeightOfDropdown()
    {
        return options.Count * UIKit.ScaleYDimension(itemHeight);
    }

    void Select(DropdownData data)
    {
        SetCurrentDropdownData(data);
        SetOpen(false);
        if (selected != null) {
            selected(data);
        }
    }
}
