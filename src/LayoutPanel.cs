/*
 * A layout with an Image component as its background, tinted from the style's background color,
 * which can take a named sprite drawn sliced.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutPanel : Layout
{
    public Image background;

    public LayoutPanel()
    {
    }

    public override void CreateUI()
    {
        base.CreateUI();
        // The background is created here, so Style and Image need CreateUI to have run first.
        background = gameObject.AddComponent<Image>();
    }

    public override void Style()
    {
		base.Style()
;		background.color = style.backgroundColor;
    }

    public LayoutPanel Image(string spriteName)
    {
        background.sprite = UIKit.GetSprite(spriteName);
        background.type = UnityEngine.UI.Image.Type.Sliced;
        return this;
    }
}
