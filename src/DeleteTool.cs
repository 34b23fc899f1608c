/*
 * Mouse tool that sells objects: hovering highlights a sellable object with a refund tooltip, and
 * clicking removes it and credits the refund. Reads and changes to model data run inside
 * ModelThread.Do, while highlights, tooltips, dialogs and sounds run inside RenderThread.Do.
 * Floors, walls, entrances, guests, staff, rubbish and null data are rejected both when hovering
 * and when deleting. An object hosting non-item children needs a confirmation dialog before
 * ManualDeleteModelThread removes it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DeleteTool : MouseTool {
	
	/// <summary>
	/// Lazily created on first access; the private constructor keeps this the only instance.
	/// </summary>
	static DeleteTool _instance;
	
	/// <summary>
	/// Tag passed to both the model and render Do calls made while hovering.
	/// </summary>
	private static string DELETE_TOOL = "DELETE_TOOL";

	private DeleteTool () {}

	public static DeleteTool instance {
		get {
			if (_instance == null) _instance = new DeleteTool();
			return _instance;
		}
	}
	
	/// <summary>
	/// The single highlighted object; HideHighlight runs before each new highlight, so at most one
	/// is highlighted at a time.
	/// </summary>
	VisualObject currentlyHovering;

	/// <summary>
	/// Restores the default cursor with the same hotspot, clears any highlight and tooltip, and
	/// makes world bubbles clickable again.
	/// </summary>
	public override void OnDeselectTool() {
		HideHighlight();
		Backbone.instance.gameUI.tooltip.HideTooltipAlways();

		Cursor.SetCursor(null, new Vector2(6,1), CursorMode.Auto);

		Backbone.instance.worldUI.SetBubblesInteractable(true);
	}

	public override void OnSelectTool() {
		Cursor.SetCursor(Backbone.instance.resourceManager.GetCursor("cursor_sell"), new Vector2(6,1), CursorMode.Auto);

		Backbone.instance.worldUI.SetBubblesInteractable(false);
	}

	/// <summary>
	/// The refund adds each hosted child with no item to the object's own sell value, and any such
	/// child switches the tooltip text. For example, a 100 object hosting a 40 child plus an item
	/// child shows 140 with "sellAndContentsForX".
	/// </summary>
	public override void WhileHovering (Vector2 mousePos) {
		VisualObject deleteVO = Backbone.instance.control.RayCastForVisualObject(mousePos);
		// When nothing is under the mouse, the highlight is cleared directly.
		if (deleteVO != null) {
			ModelThread.Do(DELETE_TOOL, () => {
				ObjectData o = deleteVO.GetAssignedObjectData();

				if (o != null && o.floor == null && o.wall == null && o.entrance == null && o.guest == null && o.staff == null && o.rubbish == null) {
					int refund = ModelThread.model.costData.GetSellValue(o);
					string tooltip = "sellForX";

					foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe()) {
						if (child.item == null) {
							refund += ModelThread.model.costData.GetSellValue(child);
							tooltip = "sellAndContentsForX";
						}
					}
					
					RenderThread.Do(DELETE_TOOL, () => {
						HideHighlight();
						SwitchToDeleteMaterial(deleteVO);
						Backbone.instance.gameUI.tooltip.SetTooltipNow(SS.Get(tooltip, Utility.GetMoneyString(refund)), this);
					});
				}
				else {
					RenderThread.Do(DELETE_TOOL, () => {
						HideHighlight();
						Backbone.instance.gameUI.tooltip.HideTooltip(this);
					});
				}
			});
		}
		else HideHighlight();
	}
	
	public void SwitchToDeleteMaterial(VisualObject deleteVO) {
		// A hover callback that arrives after the tool changed would otherwise re-add a highlight
		// that OnDeselectTool already removed.
		if (Backbone.instance.control.currentTool != instance) return;

		currentlyHovering = deleteVO;
		Backbone.instance.gameUI.highlightManager.AddHighlight(currentlyHovering, 0);
	}

	void HideHighlight() {
		if (currentlyHovering != null) {
			Backbone.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering);
			currentlyHovering = null;
		}
	}
	
	/// <summary>
	/// Right-click leaves the tool; left-click raycasts without the inside search and hands the
	/// object to Delete in ModelThread.Do.
	/// </summary>
	public override void OnClick (PointerEventData eventData) {
		if (eventData.button == PointerEventData.InputButton.Right) {
			Backbone.instance.gameUI.buildWindow.DeselectAllTools();
			Backbone.instance.gameUI.tooltip.HideTooltip(this);
			Backbone.instance.PlaySound(SoundData.Create("deselect_tool"));
		} else {
			VisualObject selectVO = Backbone.instance.control.RayCastForVisualObject(eventData.position);
			if (selectVO != null) ModelThread.Do(() => {
				ObjectData o = selectVO.GetAssignedObjectData();
				Delete(o);
			});
		}
	}
	
	Coord GetCoordForMousePos (Vector3 mousePos) {
		return new Coord(Backbone.instance.control.CalculateWorldPosition(mousePos));
	}

	/// <summary>
	/// CanBeDeleted returns null when removal is allowed, otherwise a message shown as a
	/// notification. Non-item children lead to the dialog, which opens only if no other dialog is
	/// up.
	/// </summary>
	internal void Delete(ObjectData o) {
		if (o != null && o.floor == null && o.wall == null && o.entrance == null && o.guest == null && o.staff == null && o.rubbish == null) {
			string reason = o.CanBeDeleted();
			if (reason == null) {
				if (o.hosting.HasNonItemChildren()) RenderThread.Do(() => {
					if (Backbone.instance.gameUI.dialog == null) CheckThenDelete(o);
				});
				else {
					ManualDeleteModelThread(o);
					RenderThread.Do(() => {
						Backbone.instance.PlaySound(SoundData.Create("sell_object"));
					});
				}
			}
			else RenderThread.Do(() => {
				Backbone.instance.gameUI.notificationBox.SetNotification(reason);
			});
		}
	}

	void CheckThenDelete(ObjectData o) {
		// Three styles are pushed for the dialog and matched by the three CloseStyle calls below.
		UIKit.OpenStyle(StyleSheet.Global);
		UIKit.OpenStyle(StyleSheet.MainMenu);
		UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
		Backbone.instance.gameUI.Add(out Backbone.instance.gameUI.dialog)
			.Title(SS.Get("confirmSellTitle"))
			.Text(SS.Get("confirmSellText"))
			.FlatTextButton(SS.Get("cancel"))
			.FlatTextButton(SS.Get("confirmSell"), () => {
				// Confirming queues the removal for the model thread, plays the sound and clears
				// the dialog slot so later deletes can open a new one.
				ModelThread.Do(() => {
					ManualDeleteModelThread(o);
				});
				Backbone.instance.PlaySound(SoundData.Create("sell_object"));
				Backbone.instance.gameUI.dialog = null;
			}, true)
			.Finish();
		UIKit.CloseStyle();
		UIKit.CloseStyle();
		UIKit.CloseStyle();

		UITransitions.FadeIn(Backbone.instance.gameUI.dialog.gameObject);
	}

	/// <summary>
	/// Must run on the model thread. The refund is summed before RemoveObject, from the object and
	/// its hosted children as they stood; the money type comes from the object's spec.
	/// </summary>
	internal void ManualDeleteModelThread (ObjectData o) {
		int refund = ModelThread.model.costData.GetSellValue(o);
		foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe()) {
			if (child.item == null) refund += ModelThread.model.costData.GetSellValue(child);
		}

		ModelThread.model.RemoveObject(o);
		ModelThread.model.playerData.resources.ChangeMoneyAtMouse (refund, ModelThread.model.costData.GetMoneyType(o.GetSpec()));

		RenderThread.Do(() => {
			Backbone.instance.gameUI.tooltip.HideTooltip(this);
		});
	}
}
