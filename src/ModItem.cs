/*
 * One draggable row in the mod list: a drag icon, the mod name, a recently-updated label and an
 * enable checkbox. Selecting the row asks the owning SelectMod to show the mod's details. Ticking
 * the checkbox reports the change to ModManagerTab. The three drag handlers pass each drag step to
 * SelectMod. SetParent must be called before the row is selected or dragged, because those paths
 * use selectMod without a null check.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class ModItem : BasicToggleButton, IBeginDragHandler, IDragHandler, IEndDragHandler
{	
	ImageWrapper pin;
	TextWrapper title;
	TextWrapper newOrUpdated;
	ModInfo modInfo;
	SelectMod selectMod;
	CheckBox checkBox;

	public override void CreateUI ()
	{
		base.CreateUI ();
		Height(50);

		Add(out pin)
			.Image("drag_icon")
			.Color(Utility.ColorFromHex(0xFFFFFF6DL))
			.Anchor(AnchorPresets.MiddleLeft)
			.Pivot(PivotPresets.TopLeft)
			.X(25)
			.Y(-25)
			.Width(20)
			.Height(20)
			.Finish ()
			
		.OpenStyle(StyleSheet.ModTitleText)
			.Add(out title)
				.Margin(10, 10, 0, 0)
				.Alignment(TextAlignmentOptions.MidlineLeft)
				.Anchor(AnchorPresets.StretchAll)
				.Offset(100,50,0,0)
				.Finish ()
			.Add(out newOrUpdated)
				.Alignment(TextAlignmentOptions.MidlineRight)
				.Anchor(AnchorPresets.MiddleRight)
				.Pivot(PivotPresets.MiddleRight)
				.Width(200)
				.X(-60)
				.Finish()
		.CloseStyle()
		.OpenStyle(StyleSheet.ModCheckbox)
			.Add(out checkBox)
				.SetOnValueChanged(SetModEnabled)
				.Tooltip("modItemCheckboxTooltip",true)
				.Anchor(AnchorPresets.MiddleRight)
				.Pivot(PivotPresets.MiddleRight)
				.Width(50)
				.Height(50)
				.Finish()
		.CloseStyle()
		.Finish();

		// Row selection runs through the toggle group that SelectMod assigns.
		OnValueChanged(ValueChanged);
	}

	void ValueChanged (bool value)
	{
		// Only selection reacts; deselection leaves the info panel as it is.
		if(value)
			selectMod.ShowModInfo(modInfo);
	}

	public override void Style ()
	{
		base.Style ();
	}

	public ModItem SetParent (SelectMod selectMod)
	{
		this.selectMod = selectMod;
		return this;
	}

	public ModItem SetModInfo (ModInfo info)
	{
		modInfo = info;
		title.Text(info.folderName);
		// Checked means enabled, the inverse of the disabled flag.
		checkBox.SetChecked(!info.disabled, true);
		newOrUpdated.Text(info.IsRecentlyUpdated());
		return this;
	}

	void SetModEnabled (bool value)
	{
		// Checkbox changes made before any SetModInfo call are ignored.
		if(modInfo != null)
			SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.ModStatusUpdated(modInfo, value);
	}
	
	#region IBeginDragHandler implementation
	public void OnBeginDrag (PointerEventData eventData)
	{
		// The drag copy appears at this row's current position.
		selectMod.CreateDragItemAtCursor(this,modInfo,rectTransform.anchoredPosition);
	}
	#endregion

	#region IDragHandler implementation
	public void OnDrag (PointerEventData eventData)
	{
		selectMod.UpdateDragItem(eventData.delta,eventData.position);
	}
	#endregion

	#region IEndDragHandler implementation
	public void OnEndDrag (PointerEventData eventData)
	{
		selectMod.GetRidOfDragItem();
	}
	#endregion
}
