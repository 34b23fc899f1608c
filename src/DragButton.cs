/*
 * Image that acts as a drag handle. It reports pointer movement deltas to registered drag actions,
 * fires actions on a double click, and colours itself from the style's button colours. The entered
 * and dragging flags together choose the colour: hover changes during a drag leave the pressed
 * colour alone, and when the drag ends the colour returns to highlighted or normal depending on
 * where the pointer is. Pointer-down events are passed on to the parent's hierarchy.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragButton : ImageWrapper, IPointerClickHandler, IPointerDownHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IEndDragHandler {

    private ColorBlock colorBlock;
    private bool entered;
    private bool dragging;

    /// <summary>
    /// Multicast delegates: Drag and OnDoubleClick add actions rather than replacing them.
    /// </summary>
    private Action<Vector2> DoOnDrag;
    private Action DoOnDoubleClick;
    
    public override void Style() {
        colorBlock = style.buttonColorBlock;
        image.color = colorBlock.normalColor;
    }

    public DragButton Drag(Action<Vector2> action) {
        this.DoOnDrag += action;
        return this;
    }

	/**
	 * Fires on two single clicks in quick succession
	 */
	internal DragButton OnDoubleClick (Action action) {
        this.DoOnDoubleClick += action;
		return this;
	}

    /** --------------- **/
    /** EVENT HANDLERS **/
    /** --------------- **/
    public void OnDrag(PointerEventData eventData) {
		// Invoked without a null check, so a Drag action must be registered before any drag
		// happens.
		this.DoOnDrag (eventData.delta);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        entered = true;
        if (!dragging) {
            image.color = colorBlock.highlightedColor;
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        entered = false;
        if (!dragging) {
            image.color = colorBlock.normalColor;
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        dragging = true;
        image.color = colorBlock.pressedColor;
    }

    public void OnEndDrag(PointerEventData eventData) {
        dragging = false;
        if (entered) {
            image.color = colorBlock.highlightedColor;
        } else {
            image.color = colorBlock.normalColor;
        }
    }

    public void OnPointerClick(PointerEventData eventData) {
        // Fires only when clickCount is exactly 2; a third quick click reports 3 and does not fire
        // again.
        if (eventData.clickCount == 2 && DoOnDoubleClick != null) {
            DoOnDoubleClick();
        }
    }

    public void OnPointerDown(PointerEventData eventData) {
        // Passes the press to the parent and its ancestors, so enclosing handlers still receive
        // pointer-down; this requires a parent to exist.
        ExecuteEvents.ExecuteHierarchy(this.gameObject.transform.parent.gameObject, eventData, ExecuteEvents.pointerDownHandler);
    }
}
