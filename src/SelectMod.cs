/*
 * Lists installed mods as pooled ModItem rows in a scrolling table on the left two-thirds of the
 * tab, with a ModInfoPanel and the reload, upload and workshop buttons alongside. Load fills the
 * table one row per frame; Dismiss stops that and returns the rows to the pool. Dragging a row
 * shows a half-transparent copy and a thin line marking the drop slot. On release the row moves to
 * that slot, currentModInfoInOrder is reordered to match, and the new order goes to ModManagerTab
 * as pending. Row sibling indices run two above list indices because of the two header texts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SelectMod : UIObject 
{
	ObjectPoolContainer modItemPool;
	Layout table;
	List<ModItem> currentModItems;
	/// <summary>
	/// Mod infos in the same order as the rows; this list is sent as the pending load order.
	/// </summary>
	List<ModInfo> currentModInfoInOrder;
	ScrollViewWrapperPanel modList;
	ToggleGroup toggleGroup;
	ModInfoPanel infoPanel;
	Vector3 grabPosition;
	/// <summary>
	/// Non-interactive copy of a row that follows the pointer while dragging.
	/// </summary>
	ModItem dragItem;
	/// <summary>
	/// Thin marker inside the table whose sibling index is the drop slot.
	/// </summary>
	BackgroundImage dragLine;
	ModInfo dragModInfo;
	ModItem originalModItem;
	FlatTextButton reloadModsButton;
	public UploadToWorkshopButton uploadButton;
	FlatImageTextButton openWorkshop;

	public override void CreateUI ()
	{
		AddComponent<ToggleGroup> (out toggleGroup);

		Add(out modItemPool)
			.SetCreateMethod(CreateModItem)
			.Finish();
		currentModItems = new List<ModItem>();
		currentModInfoInOrder = new List<ModInfo>();

		OpenStyle(StyleSheet.DarkerBackground)
			.Add(out modList)
				.AddScrollBar(18f)
				.Anchor(0,.66f,0,1f)
				.Finish()
				.CloseStyle();
		Add(out table)
			.Vertical()
			.Spacing(2)
			.Padding(20,38,20,20)
			.Anchor(AnchorPresets.StretchAll)
			.Finish();
		modList.SetScrollableArea (table.rectTransform);
		// The table's minimum height sets the scrolled area.
		table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;

		OpenStyle(StyleSheet.SaveLoadTitle);
		table.Add<TextWrapper>()
			.Text(SS.Get ("selectMod"))
			.Alignment (TextAlignmentOptions.Midline)
			.Height(99)
			.Finish();
		CloseStyle();

		table.Add<TextWrapper>()
			.Text(SS.Get ("selectModUnderslung"))
			.Alignment (TextAlignmentOptions.Midline)
			.Margin(0,0,0,16)
			.Height(39)
			.Finish();

		OpenStyle(StyleSheet.DarkerBackground)
			.Add(out infoPanel)
				.Anchor(.661f,1,0,1)
				.Finish()
				.CloseStyle();

		Add(out dragItem)
			.SetInteractable(false)
			.FixedWidth((.66f*(UIKit.screenWidth - UIKit.ScaleXDimension(373f)))-UIKit.ScaleXDimension(58f))
			.Height(50)
			.Anchor(AnchorPresets.MiddleLeft)
			.Finish();
		dragItem.canvasGroup.alpha = 0.5f;
		dragItem.gameObject.SetActive(false);

		OpenStyle(StyleSheet.DragLine);
		table.Add(out dragLine)
			.FixedHeight(3)
			.Finish();
		CloseStyle();
		dragLine.gameObject.SetActive(false);
		dragLine.name = "dragLine";
		
		OpenStyle(StyleSheet.UploadToWorkshop)
			.Add(out reloadModsButton)
				.Text(SS.Get("reloadMods"))
				.OnClick(ReloadMods)
				.Anchor(0,.66f,0,.08f)
				.Finish();
		CloseStyle();
		SetReloadButtonVisibility(GlobalSave.instance.GetGenericSetting<string>("reloadModsButton", "hiddenUnlessSettingsChange") == "alwaysVisible");

		Add(out uploadButton)
			.SetParent(this);
		uploadButton.SetCurrentModInfo(null);

		OpenStyle(StyleSheet.OpenInWorkshop)
			.OpenStyle(StyleSheet.OpenWorkshop)
			.Add(out openWorkshop)
				.Image("popout_window",.6f)
				.Text(SS.Get("openWorkshop"))
				.OnClick(OpenWorkshop)
				.Anchor(.66f,.66f,1,1)
				.Pivot(PivotPresets.MiddleRight)
				.Height(60)
				.Width(300)
				.Finish()
			.CloseStyle()
			.CloseStyle();
	}

	public override void Style ()
	{
		
	}

	ModItem CreateModItem ()
	{
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.ModItem);
		table.Add(out ModItem modItem)
			.SetParent(this)
			.SetToggleGroup(toggleGroup)
			.Finish();
		CloseStyle();
		CloseStyle();
		return modItem;
	}

	public void Load ()
	{
		StartCoroutine("DisplayMods");
		SetReloadButtonVisibility(GlobalSave.instance.GetGenericSetting<string>("reloadModsButton", "hiddenUnlessSettingsChange") == "alwaysVisible");
		SetUploadButtonVisibility(false);
	}

	IEnumerator DisplayMods ()
	{
		// Reversed, so the last mod in StaticModList is shown at the top.
		foreach (ModInfo m in ModInfo.StaticModList.Reverse<ModInfo>())
		{
			ModItem modItem = modItemPool.GetInstance<ModItem>();
			modItem.isOn=false;
			modItem.rectTransform.SetParent(table.rectTransform);
			currentModItems.Add(modItem);
			currentModInfoInOrder.Add(m);
			modItem.SetModInfo(m);
			// Adds one row per frame.
			yield return null;
		}
		// The scroll step is 3.3% of the taller of content and viewport: a height of 1000 gives
		// 33.
		modList.SetScrollSpeed(Mathf.RoundToInt(Mathf.Max(table.rectTransform.rect.size.y, modList.rectTransform.rect.size.y)*0.033f));
	}

	public override void Dismiss ()
	{
		// Stopped by name, which works because Load started it by name.
		StopCoroutine("DisplayMods");
		foreach (ModItem modItem in currentModItems)
		{
			modItemPool.ReturnToPool(modItem);
		}
		currentModItems.Clear();
		currentModInfoInOrder.Clear();

		infoPanel.CleanUp();
	}

	internal void ShowModInfo (ModInfo modInfo)
	{
		infoPanel.ShowModInfo(modInfo);
		uploadButton.SetCurrentModInfo(modInfo);
	}

	public void CreateDragItemAtCursor(ModItem modItem,ModInfo modInfo,Vector2 startDragPosition)
	{
		originalModItem = modItem;
		dragModInfo = modInfo;
		dragItem.SetModInfo(modInfo);
		dragItem.rectTransform.anchoredPosition = startDragPosition;
		dragItem.gameObject.SetActive(true);

		dragLine.gameObject.SetActive(true);
		// The marker starts at the sibling index equal to the mod's load order.
		dragLine.rectTransform.SetSiblingIndex(modInfo.loadOrder);
	}
	
	public void UpdateDragItem(Vector2 delta, Vector2 mousePosition)
	{
		dragItem.rectTransform.anchoredPosition = Utility.Round(dragItem.rectTransform.anchoredPosition + delta);
		// inset is how far the pointer sits below the table's screen position, less a scaled 87.
		float inset = -(mousePosition - table.rectTransform.GetPositionInScreenSpace(UIKit.uiCanvas.worldCamera)).y - UIKit.ScaleYDimension(87f);
		// Each step is one row height plus the 2 spacing. Rounding up and the floor of 2 keep the
		// slot below the two header texts. Unscaled, an inset of 130 gives ceil(130 / 52) = 3.
		int newIndex = Mathf.Max(2,Mathf.CeilToInt(inset / (UIKit.ScaleYDimension(50f)+2)));
		dragLine.rectTransform.SetSiblingIndex(newIndex);
	}
	
	public void GetRidOfDragItem ()
	{
		int newIdx = dragLine.rectTransform.GetSiblingIndex();
		// The marker is moved to the end before the row is placed, so its own slot is not counted.
		dragLine.rectTransform.SetAsLastSibling();
		int oldIdx = originalModItem.rectTransform.GetSiblingIndex();
		// When the row drops below its old place, later rows shift up once it leaves, so the index
		// drops by one: a row at 3 with the marker at 5 lands at 4.
		if(oldIdx < newIdx)
			newIdx--;
		originalModItem.rectTransform.SetSiblingIndex(newIdx);

		// now count the buttons only
		newIdx = Mathf.Max(0,newIdx-2);
		oldIdx = Mathf.Max(0,oldIdx-2);
		currentModInfoInOrder.RemoveAt(oldIdx);
		currentModInfoInOrder.Insert(newIdx,dragModInfo);
		// Passes this same list object, which ModManagerTab holds as the pending order.
		SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.ModLoadOrderUpdated(currentModInfoInOrder);
		dragItem.gameObject.SetActive(false);
		dragLine.gameObject.SetActive(false);
	}

	public void SetReloadButtonVisibility(bool value)
	{
		reloadModsButton.gameObject.SetActive(value);
		// Raises the list's bottom anchor to 0.082 to clear the button anchored from 0 to 0.08.
		if(value)
			modList.Anchor(0,.66f,.082f,1f);
		else
			modList.Anchor(0,.66f,0,1f);
	}

	void ReloadMods ()
	{
		// The flag is true only while ReturnClick runs, so ModManagerTab's ReturnCheck can treat
		// this return as a reload request.
		SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.reloadButtonPressed = true;
		SingletonPrefab<Backbone>.instance.mainMenu.ReturnClick();
		SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.reloadButtonPressed = false;
	}

	public void SetUploadButtonVisibility (bool value)
	{
		uploadButton.gameObject.SetActive(value);
		// Gives the info panel the same bottom inset while the upload button shows.
		if(value)
			infoPanel.Anchor(.661f,1,0.082f,1);
		else
			infoPanel.Anchor(.661f,1,0,1);
	}

	void OpenWorkshop ()
	{
		// Opens the Steam overlay on the game's workshop page.
		Steamworks.SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/app/STEAM_APP_ID/workshop/");
	}
}
