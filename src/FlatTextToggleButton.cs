using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A toggle labelled with a text (tabs, presets, list switches). The label follows the style's
/// font colour block and turns to the counter toggle-on colour (or SetToggleOnFontColor's) while
/// on; an optional bar on the left edge shows only while on.
/// </summary>
public class FlatTextToggleButton : BasicToggleButton
{
    public TextWrapper textWrapper;
    ImageWrapper leftBar;
    ColorBlock fontColorBlock;
    bool fontColorBlockSet;
    Color? toggleOnFontColor;
    bool borderOnlyOnHover;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out textWrapper).Alignment(TextAlignmentOptions.Midline).Anchor(UIAnchor.Stretch, false).Finish();
    }

    public override void Style()
    {
        if (!fontColorBlockSet) {
            fontColorBlock = style.fontColorBlock;
        }
        base.Style();
    }

    public FlatTextToggleButton Text(string text)
    {
        textWrapper.Text(text);
        return this;
    }

    public FlatTextToggleButton Margin(float left, float right, float top, float bottom)
    {
        textWrapper.Margin(left, right, top, bottom);
        return this;
    }

    public new FlatTextToggleButton SetToggleGroup(ToggleGroup group)
    {
        base.SetToggleGroup(group);
        return this;
    }

    /// <summary>
    /// Takes a UnityAction too (KeyButton passes one on).
    /// </summary>
    public FlatTextToggleButton OnValueChanged(UnityAction<bool> onValueChanged)
    {
        base.OnValueChanged(value => onValueChanged(value));
        return this;
    }

    public new FlatTextToggleButton SetOn()
    {
        base.SetOn();
        return this;
    }

    /// <summary>
    /// A bar of the given width (native units) down the left edge, shown while the toggle is on.
    /// </summary>
    public FlatTextToggleButton LeftBar(int width)
    {
        if (leftBar == null) {
            Add(out leftBar).Anchor(UIAnchor.WestStretch, false).Pivot(UIAnchor.MiddleLeft).Finish();
        }
        leftBar.Width(width);
        ShowState();
        return this;
    }

    public FlatTextToggleButton SetFontColorBlock(ColorBlock colorBlock)
    {
        fontColorBlockSet = true;
        fontColorBlock = colorBlock;
        ShowState();
        return this;
    }

    public FlatTextToggleButton SetToggleOnFontColor(Color color)
    {
        toggleOnFontColor = color;
        ShowState();
        return this;
    }

    /// <summary>
    /// Under the pointer only the background's frame is drawn.
    /// </summary>
    public FlatTextToggleButton SetBorderOnlyOnHover()
    {
        borderOnlyOnHover = true;
        background.sprite = UIKit.GetSprite("2pxborder");
        background.type = UnityEngine.UI.Image.Type.Sliced;
        return this;
    }

    protected override void ShowState()
    {
        base.ShowState();
        bool on = isOn && showOnGraphic;
        Color onColor = toggleOnFontColor ?? counterToggleOnColor;
        textWrapper.Color(on ? onColor : FlatTextButton.StateColor(fontColorBlock, interactable, isHovered));
        if (leftBar != null) {
            leftBar.gameObject.SetActive(on);
            leftBar.Color(onColor);
        }
        if (borderOnlyOnHover) {
            background.fillCenter = !isHovered;
        }
    }
}
