using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button with an icon on the left and a text beside it; icon and text follow the style's icon
/// and font colour blocks.
/// </summary>
public class FlatImageTextButton : BasicButton
{
    public TextWrapper textWrapper;
    public ImageWrapper icon;
    public ColorBlock iconColorBlock;
    ColorBlock fontColorBlock;
    /// <summary>
    /// While set, the icon is shown in its own colours instead of the icon colour block.
    /// </summary>
    public bool tempIgnoreColorBlock;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out icon).Anchor(UIAnchor.MiddleLeft).X(10).Finish();
        Add(out textWrapper).Alignment(TextAlignmentOptions.MidlineRight).Anchor(UIAnchor.MiddleRight).Pivot(UIAnchor.MiddleRight).Finish();
    }

    public override void Style()
    {
        iconColorBlock = style.iconColorBlock;
        fontColorBlock = style.fontColorBlock;
        base.Style();
    }

    public FlatImageTextButton Image(string spriteName, float scale = 1)
    {
        icon.Image(spriteName, scale);
        ShowState();
        return this;
    }

    public FlatImageTextButton Text(string text)
    {
        textWrapper.Text(text);
        return this;
    }

    protected override void ShowState()
    {
        base.ShowState();
        textWrapper.Color(FlatTextButton.StateColor(fontColorBlock, interactable, isHovered));
        if (tempIgnoreColorBlock) {
            icon.Color(Color.white);
        } else {
            icon.Color(FlatTextButton.StateColor(iconColorBlock, interactable, isHovered));
        }
    }
}
