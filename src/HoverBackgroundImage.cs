using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A background that takes the style's highlighted button colour while the pointer is over it.
/// </summary>
public class HoverBackgroundImage : BackgroundImage, IPointerEnterHandler, IPointerExitHandler
{
    Color normalColor;
    Color hoverColor;

    public override void Style()
    {
        base.Style();
        normalColor = image.color;
        hoverColor = style.buttonColorBlock.highlightedColor;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        image.color = hoverColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        image.color = normalColor;
    }
}
