using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button labelled with a centred text; the label takes the style's font colour block
/// (normal, highlighted under the pointer, disabled when not interactable).
/// </summary>
public class FlatTextButton : BasicButton
{
    public TextWrapper textWrapper;
    ColorBlock fontColorBlock;
    bool fontColorBlockSet;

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

    public FlatTextButton Text(string text)
    {
        textWrapper.Text(text);
        return this;
    }

    /// <summary>
    /// The same inner margin on all four sides of the label.
    /// </summary>
    public FlatTextButton Margin(float margin)
    {
        textWrapper.Margin(margin, margin, margin, margin);
        return this;
    }

    public FlatTextButton SetFontColorBlock(ColorBlock colorBlock)
    {
        fontColorBlockSet = true;
        fontColorBlock = colorBlock;
        ShowState();
        return this;
    }

    protected override void ShowState()
    {
        base.ShowState();
        textWrapper.Color(StateColor(fontColorBlock, interactable, isHovered));
    }

    /// <summary>
    /// The colour of a block for a state: disabled wins over highlighted.
    /// </summary>
    public static Color StateColor(ColorBlock colorBlock, bool interactable, bool hovered)
    {
        if (!interactable) {
            return colorBlock.disabledColor;
        }
        return hovered ? colorBlock.highlightedColor : colorBlock.normalColor;
    }
}
