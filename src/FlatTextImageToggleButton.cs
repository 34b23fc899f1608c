using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A text toggle with an icon on its left (main menu entries); the icon takes the label's colour.
/// </summary>
public class FlatTextImageToggleButton : FlatTextToggleButton
{
    public ImageWrapper icon;

    public override void CreateUI()
    {
        base.CreateUI();
        textWrapper.Alignment(TextAlignmentOptions.MidlineLeft);
        Add(out icon).Anchor(UIAnchor.MiddleLeft).X(20).Finish();
    }

    public new FlatTextImageToggleButton SetToggleGroup(ToggleGroup group)
    {
        base.SetToggleGroup(group);
        return this;
    }

    public FlatTextImageToggleButton Image(string spriteName, float scale = 1)
    {
        icon.Image(spriteName, scale);
        ShowState();
        return this;
    }

    protected override void ShowState()
    {
        base.ShowState();
        if (icon != null) {
            icon.Color(textWrapper.GetColor());
        }
    }
}
