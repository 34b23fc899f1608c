using System;
using UnityEngine.EventSystems;

/// <summary>
/// A text that shows a tooltip while the pointer is over it; the tooltip text is computed when the
/// pointer arrives, so it is always current.
/// </summary>
public class HoverTextWrapper : TextWrapper, IPointerEnterHandler, IPointerExitHandler
{
    Func<string> tooltip;

    public override void CreateUI()
    {
        base.CreateUI();
        text.raycastTarget = true;
    }

    public HoverTextWrapper SetTooltip(Func<string> tooltip)
    {
        this.tooltip = tooltip;
        return this;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Backbone backbone = Backbone.instance;
        if (tooltip != null && backbone != null && backbone.gameUI != null) {
            backbone.gameUI.tooltip.SetTooltipNow(tooltip(), this, true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Backbone backbone = Backbone.instance;
        if (backbone != null && backbone.gameUI != null) {
            backbone.gameUI.tooltip.HideTooltip(this);
        }
    }
}
