using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wraps a UI Image. Until Color is called, Style tints it with the style's normal icon colour.
/// </summary>
public class ImageWrapper : UIObject
{
    public Image image;
    protected bool colorSet;

    public override void CreateUI()
    {
        Pivot(UIAnchor.Center);
        image = AddComponent<Image>();
    }

    public override void Style()
    {
        if (!colorSet) {
            image.color = style.iconColorBlock.normalColor;
        }
    }

    /// <summary>
    /// Only swaps the sprite; the rect keeps its size.
    /// </summary>
    public ImageWrapper Image(string spriteName)
    {
        image.sprite = UIKit.GetSprite(spriteName);
        return this;
    }

    /// <summary>
    /// Swaps the sprite and sizes the rect to the sprite's pixel size times scale, scaled to the
    /// screen unless dontScale is set.
    /// </summary>
    public ImageWrapper Image(string spriteName, float scale, bool dontScale = false)
    {
        Image(spriteName);
        Vector2 size = image.sprite != null ? image.sprite.rect.size * scale : Vector2.zero;
        if (dontScale) {
            FixedWidth(size.x);
            FixedHeight(size.y);
        } else {
            Width(size.x);
            Height(size.y);
        }
        return this;
    }

    /// <summary>
    /// Shows the whole sprite untinted, as a picture rather than an icon.
    /// </summary>
    public ImageWrapper BackgroundImage(string spriteName)
    {
        Image(spriteName);
        image.type = UnityEngine.UI.Image.Type.Simple;
        return Color(UnityEngine.Color.white);
    }

    /// <summary>
    /// The colour stays through later Style calls.
    /// </summary>
    public ImageWrapper Color(Color color)
    {
        colorSet = true;
        image.color = color;
        return this;
    }

    public ImageWrapper PreserveAspectRatio()
    {
        image.preserveAspect = true;
        return this;
    }

    /// <summary>
    /// Draws only the sliced sprite's frame, leaving the centre empty.
    /// </summary>
    public ImageWrapper SetBorderOnly(bool borderOnly)
    {
        image.type = UnityEngine.UI.Image.Type.Sliced;
        image.fillCenter = !borderOnly;
        return this;
    }
}
