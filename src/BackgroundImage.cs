/// <summary>
/// An image tinted with the style's background colour: the default backing of dialogs, bars and
/// lines. A colour given through Color replaces the style's.
/// </summary>
public class BackgroundImage : ImageWrapper
{
    public override void Style()
    {
        if (!colorSet) {
            image.color = style.backgroundColor;
        }
    }
}
