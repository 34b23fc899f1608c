using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A toggle showing an icon (build menu, top bar); the icon follows the style's icon colour block
/// and turns to the counter toggle-on colour while on.
/// </summary>
public class FlatImageToggleButton : BasicToggleButton
{
    public ImageWrapper icon;
    TextWrapper plus;
    ColorBlock iconColorBlock;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out icon).Anchor(UIAnchor.Center).Finish();
    }

    public override void Style()
    {
        iconColorBlock = style.iconColorBlock;
        base.Style();
    }

    public FlatImageToggleButton Image(string spriteName, float scale = 1)
    {
        icon.Image(spriteName, scale);
        return this;
    }

    public new FlatImageToggleButton SetToggleGroup(ToggleGroup group)
    {
        base.SetToggleGroup(group);
        return this;
    }

    public new FlatImageToggleButton OnValueChanged(System.Action<bool> onValueChanged)
    {
        base.OnValueChanged(onValueChanged);
        return this;
    }

    /// <summary>
    /// Adds a "+" badge in the top right corner (a tool that opens more choices).
    /// </summary>
    public FlatImageToggleButton AddPlus()
    {
        if (plus == null) {
            Add(out plus).Text("+").Alignment(TextAlignmentOptions.TopRight).Margin(0, 8, 4, 0).Anchor(UIAnchor.Stretch, false).Finish();
        }
        return this;
    }

    protected override void ShowState()
    {
        base.ShowState();
        Color color = isOn && showOnGraphic ? counterToggleOnColor : FlatTextButton.StateColor(iconColorBlock, interactable, isHovered);
        icon.Color(color);
        if (plus != null) {
            plus.Color(color);
        }
    }
}
