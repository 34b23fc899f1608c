using UnityEngine.UI;

/// <summary>
/// A grid on a background tinted with the style's background colour.
/// </summary>
public class GridLayoutWrapperPanel : GridLayoutWrapper
{
    public Image background;

    public override void CreateUI()
    {
        base.CreateUI();
        background = AddComponent<Image>();
    }

    public override void Style()
    {
        base.Style();
        background.color = style.backgroundColor;
    }
}
