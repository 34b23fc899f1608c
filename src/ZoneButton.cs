/*
 * Shows the zone assigned to a staff member as a button in the zone's colour, or as white
 * "everywhere" text when the staff has no zone. SetStaffObject reads the zone immediately. It
 * stores the staff and updates the text and colours later, inside RenderThread.Do. Clicking opens
 * the zone editor on that zone, and hovering highlights the zone through ZoneTool until the
 * pointer leaves.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZoneButton : FlatTextButton {
	private ObjectData staffObject;
	private Zone zone;
	public ZoneButton () {}

	public override void CreateUI() {
		base.CreateUI ();
		OnClick (GoToZoneEditor);
		OnHoverOver (HighlightZone);
		OnHoverOut (HideZone);
	}

	public override void Style () {
		base.Style();
	}

	internal void SetStaffObject (ObjectData currentStaff)
	{
		zone = currentStaff.staff.GetZone();

		string zoneName;
		Color color = Color.white;
		if (zone == null) {
			zoneName = SS.Get("everywhere");
		} else {
			zoneName = zone.name;
			color = zone.GetColor ();
		}

		RenderThread.Do (() => {
			staffObject = currentStaff;
			Text (zoneName);
			SetFontColorBlock (ZoneToggle.GetFontColorBlock (color)).SetColorBlock (ZoneToggle.GetColorBlock (color));
		});
	}

	private void GoToZoneEditor(){
		// A null zone means "everywhere", which has no zone to edit, so the click does nothing.
		if (staffObject != null && zone != null) {
			SingletonPrefab<Backbone>.instance.gameUI.zoneUI.SetCurrentZoneFirst(zone);
			SingletonPrefab<Backbone>.instance.gameUI.zoneUI.SetStaff(staffObject);
			SingletonPrefab<Backbone>.instance.control.currentTool = ZoneTool.instance;
		}
	}

	private void HideZone() {
		ZoneTool.instance.HideSingleZone (zone);
	}

	private void HighlightZone() {
		ZoneTool.instance.HighlightSingleZone (zone);
	}
}
