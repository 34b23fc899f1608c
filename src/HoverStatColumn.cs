/*
 * Stat column whose text shows a tooltip on hover; the tooltip text is computed on the model
 * thread and shown on the render thread.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

public class HoverStatColumn : StatColumn , IPointerEnterHandler, IPointerExitHandler {

	Func<string> GetTooltip;

	public HoverStatColumn () {
		
	}

	public override void CreateUI () {
		base.CreateUI();
		// Lets the text receive the pointer events this class handles.
		text.raycastTarget = true;
	}

	public HoverStatColumn SetTooltip (Func<string> getTooltip) {
		// += combines delegates, and invoking the combined Func returns only the last one's
		// string.
		GetTooltip += getTooltip;
		return this;
	}

	public void OnPointerEnter (PointerEventData eventData) {
		if (GetTooltip != null) {
			SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetPreReference(this);
			ModelThread.Do(() => {
				var s = GetTooltip();
				RenderThread.Do(() => {
					SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(s, this);
				});
			});
		}
	}

	public void OnPointerExit (PointerEventData eventData) {		
		SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
	}
}
