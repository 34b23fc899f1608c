/*
 * Vertical-only scroll view built on a ScrollRectNoDrag and the "Viewport" prefab, whose "Content"
 * child is the default scrolled area. AddScrollBar attaches an optional prefab scrollbar, colored
 * from the current style or from a named scrollbar style. SetScrollableArea swaps the prefab
 * content for a caller's RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScrollViewWrapper: UIObject{

ScrollRectNoDrag scrollRect;
RectTransform viewport;
RectTransform content;
Scrollbar verticalScrollbar;
string scrollbarStyle;

public override void CreateUI(){
	scrollRect = gameObject.AddComponent<ScrollRectNoDrag>();
	GameObject viewportGO = Backbone.instance.resourceManager.CreatePrefabGameObject("Viewport");
	viewport = viewportGO.GetRectTransform();
	viewport.SetParent(transform);
	viewport.anchoredPosition3D = Vector3.zero;
	viewport.localScale = Vector3.one;
	content = viewport.Find("Content") as RectTransform;
	scrollRect.viewport = viewport;
	scrollRect.content = content;
	scrollRect.horizontal = false;
	// Elasticity matters only if SetMovementType later picks Elastic; the movement type here is
	// Clamped.
	scrollRect.elasticity = 0.07f;
	scrollRect.scrollSensitivity = 20;
	SetMovementType(ScrollRect.MovementType.Clamped);
}

public override void Style(){
	// Does nothing until AddScrollBar has run. When a scrollbarStyle is set, that style is opened
	// around the color reads and closed again.
	if(verticalScrollbar != null){
		if(scrollbarStyle != null){
			OpenStyle(scrollbarStyle);
		}
		verticalScrollbar.GetComponent<Image>().color = style.foregroundColor;
		verticalScrollbar.colors = style.buttonColorBlock;
		if(scrollbarStyle != null){
			CloseStyle();
		}
	}
}

public ScrollViewWrapper AddScrollBar(float width = 18){
	GameObject go =  Backbone.instance.resourceManager.CreatePrefabGameObject("Scrollbar Vertical");
	RectTransform rt = go.GetRectTransform();
	rt.SetParent(this.rectTransform);
	rt.anchoredPosition3D = Vector3.zero;
	rt.localScale = Vector3.one;
	// The default width of 18 is a design value, scaled by UIKit.ScaleXDimension before use.
	rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, UIKit.ScaleXDimension(width));
	verticalScrollbar = go.GetComponent<Scrollbar>();
	scrollRect.verticalScrollbar = verticalScrollbar;
	// AutoHide deactivates the scrollbar when the content fits the viewport, which is what
	// scrollBarVisible reports.
	scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
	verticalScrollbar.direction = Scrollbar.Direction.BottomToTop;
	return this;
}

/// <summary>
/// 1 is the top and 0 is the bottom, as ScrollToTop relies on.
/// </summary>
public float pos{
	get{
		return scrollRect.verticalNormalizedPosition;
	}
}

/// <summary>
/// Requires AddScrollBar to have been called first.
/// </summary>
public bool scrollBarVisible{
	get{
		return verticalScrollbar.gameObject.activeSelf;
	}
}

internal ScrollViewWrapper SetScrollSpeed(int v) {
  scrollRect.scrollSensitivity = v;
  return this;
}

internal void SetScrollableArea(RectTransform t) {
	// Destroys whichever content is current, so calling this twice destroys the area passed the
	// first time.
	Destroy(content.gameObject);
	t.SetParent(viewport);
  t.anchoredPosition3D = Vector3.zero;
	scrollRect.content = t;
}

public ScrollViewWrapper Padding(int left, int right, int top, int bottom){
	// Insets the viewport from the wrapper's edges, with each value scaled by UIKit first.
	viewport.offsetMin = new Vector2(UIKit.ScaleXDimension(left), UIKit.ScaleYDimension(top));
	viewport.offsetMax = new Vector2(-UIKit.ScaleXDimension(right), -UIKit.ScaleYDimension(bottom));
	return this;
}

/// <summary>
/// Applied at once if a scrollbar exists, and also remembered so that later Style calls reuse it.
/// </summary>
internal ScrollViewWrapper SetScrollbarStyle(string styleName) {
	this.scrollbarStyle = styleName;
	if(verticalScrollbar != null){
		OpenStyle(scrollbarStyle);
		verticalScrollbar.GetComponent<Image>().color = style.foregroundColor;
		verticalScrollbar.colors = style.buttonColorBlock;
		CloseStyle();
	}
	return this;
}

public ScrollViewWrapper SetMovementType ( ScrollRect.MovementType type ){
	scrollRect.movementType = type;
	return this;
}

public void ScrollToTop(){
	scrollRect.verticalNormalizedPosition = 1;
}

public ScrollViewWrapper OnValueChanged(System.Action<Vector2> onValueChanged){
	// Each call adds another listener, and none are removed.
	scrollRect.onValueChanged.AddListener(v2 => {
		onValueChanged(v2);
	});
	return this;
}
}
