/*
 * A dropdown of the player's zones, with a final "create new" entry, that sets which zone a staff
 * member works in. SetStaffObject builds the options from the zone manager. It then applies them
 * on the render thread, selects the staff's current zone and shows the edit button only for
 * editable zones. Selections and edit clicks change the model inside ModelThread.Do and switch
 * tools inside RenderThread.Do. SetEditZoneButton must be called before SetStaffObject, because
 * the latter reads editZoneButton.
 */
using System.Collections.Generic;

public class ZoneDropdown : DropdownWrapper
{
	/// <summary>
	/// Id of the extra option appended after the zones; OnOptionSelected compares the picked id
	/// with it to tell that option apart from a zone.
	/// </summary>
	private static string CreateNew = "createNew";

	private FlatTextToggleButton editZoneButton;

	private ObjectData staffObject;

	public ZoneDropdown(){}

	public override void CreateUI () {
		base.CreateUI ();
		SetDropdownButtonStyle (StyleSheet.WindowDropdownButtonBackground)
			.SetItemStyle (StyleSheet.WindowDropdown)
			.SetItemHeight (40)
			.SetOnSelected (OnOptionSelected);
	}

	public override void Style () {
		base.Style ();
	}

	private void OnOptionSelected (DropdownData d) {
		ModelThread.Do (() => {
			if (d.id == CreateNew) {
				// A new zone is assigned to the staff at once, and the zone tool is opened on it
				// so it can be edited.
				Zone z = ModelThread.model.playerData.zoneManager.CreateZone ();
				staffObject.staff.currentZone = z.uid;
				RenderThread.Do (() => {
					SingletonPrefab<Backbone>.instance.control.currentTool = ZoneTool.instance;
					ZoneTool.instance.SetCurrentZone (z);
				});
			} else {
				if (staffObject != null && staffObject.isAlive) {
					// Zone entries carry the zone uid, so its number is looked up again, and the
					// result is assigned only when the staff still exists and is alive.
					staffObject.staff.currentZone = staffObject.model.playerData.zoneManager.GetZone (d.number).uid;
				}
			}
		});
	}

	public ZoneDropdown SetEditZoneButton(FlatTextToggleButton b){
		editZoneButton = b;
		editZoneButton.SetOnClick(OnEditZoneClicked);
		return this;
	}

	internal void SetStaffObject (ObjectData staffObject)
	{
		this.staffObject = staffObject;
		int currentZoneUID = staffObject.staff.currentZone;
		bool isEditable = staffObject.staff.GetZone ().isEditable;
		DropdownData currentDropDownData = new DropdownData (currentZoneUID, ModelThread.model.playerData.zoneManager.GetZone (currentZoneUID).name);

		List<DropdownData> dropdownData = new List<DropdownData> ();
		foreach (Zone z in ModelThread.model.playerData.zoneManager.GetZones()) {
			dropdownData.Add (new DropdownData (z.uid, z.name));
		}
		dropdownData.Add (new DropdownData (CreateNew, SS.Get("createNewZone")));

		RenderThread.Do (() => {
			SetOptions (dropdownData);
			SetCurrentDropdownData (currentDropDownData);
			editZoneButton.gameObject.SetActive (isEditable);
			// The edit button starts on only when the zone tool is active and already editing this
			// staff's zone.
			if (SingletonPrefab<Backbone>.instance.control.currentTool == ZoneTool.instance) {
				if (ZoneTool.instance.IsCurrentZone(currentZoneUID)) {
					editZoneButton.isOn = true;
				} else {
					editZoneButton.isOn = false;
				}
			} else {
				editZoneButton.isOn = false;
			}
		});
	}

	private void OnEditZoneClicked(bool isOn){
		if (isOn) {
			ModelThread.Do (() => {
				Zone z = staffObject.staff.GetZone ();
				RenderThread.Do (() => {
					SingletonPrefab<Backbone>.instance.control.currentTool = ZoneTool.instance;
					ZoneTool.instance.SetCurrentZone (z);
				});
			});
		} else {
			// Turning the button off leaves zone editing by selecting no tool.
			SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
		}
	}
}
