/*
 * A ScrollRect whose drag handlers are empty, so pointer drags never move the content; scrolling
 * comes from the wheel, the scrollbar or code.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollRectNoDrag : ScrollRect{
  public override void OnBeginDrag(PointerEventData eventData){
  }

  public override void OnDrag(PointerEventData eventData){
	}

  public override void OnEndDrag(PointerEventData eventData){
	}
}
