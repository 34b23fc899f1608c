/*
 * An invisible full-layer UI object that catches pointer, drag and scroll events and passes each
 * to the current mouse tool. Every handler reads the tool from the control at event time, so a
 * tool switch takes effect on the next event. When there is no tool, the event is dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIBaseLayer : UIObject, IDragHandler, IPointerEnterHandler, IPointerExitHandler, IEndDragHandler, IScrollHandler, IPointerUpHandler, IPointerDownHandler
{
    public UIBaseLayer()
    {
    }

    public override void CreateUI()
    {
        // The Image gives the object a graphic for UI raycasts; the canvas group's zero alpha
        // hides it, while blocksRaycasts keeps it receiving events.
        this.gameObject.AddComponent<Image>();
        CanvasGroup cg = this.gameObject.AddComponent<CanvasGroup>();
        cg.alpha = 0;
        cg.interactable = true;
        cg.blocksRaycasts = true;
    }

    public override void Style()
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
        MouseTool tool = Backbone.instance.control.currentTool;
        if (tool != null)
            tool.OnDrag(eventData);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseTool tool = Backbone.instance.control.currentTool;
        if (tool != null)
            tool.OnPointerEnter(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        MouseTool tool = Backbone.instance.control.currentTool;
        if (tool != null)
            tool.OnPointerExit(eventData);
    }

    /// <summary>
    /// Implemented explicitly, so it is reachable only through IEndDragHandler, which is how the
    /// event system calls it.
    /// </summary>
    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        MouseTool tool = Backbone.instance.control.currentTool;
        if (tool != null)
            tool.OnEndDrag(eventData);
    }

    public void OnScroll(PointerEventData eventData)
    {
        MouseTool tool = Backbone.instance.control.currentTool;
        if (tool != null)
            tool.OnScroll(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        MouseTool tool = Backbone.instance.control.currentTool;
        if (tool != null)
            tool.OnPointerUp(eventData);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        MouseTool tool = Backbone.instance.control.currentTool;
        if (tool != null)
            tool.OnPointerDown(eventData);
    }
}
