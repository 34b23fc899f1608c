using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button showing a centred icon tinted through the style's icon colour block.
/// </summary>
public class FlatImageButton : BasicButton
{
    public ImageWrapper icon;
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

    /// <summary>
    /// The icon takes the sprite's pixel size times scale.
    /// </summary>
    public FlatImageButton Image(string spriteName, float scale = 1)
    {
        icon.Image(spriteName, scale);
        return this;
    }

    protected override void ShowState()
    {
        base.ShowState();
        icon.Color(FlatTextButton.StateColor(iconColorBlock, interactable, isHovered));
    }
}
