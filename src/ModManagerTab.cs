/*
 * Holds the mod manager's two sub-tabs, SelectMod and EditMod, and collects mod changes until the
 * game reloads. Enable toggles and reorderings are stored as pending rather than applied. While
 * any are pending the reload button shows, and ReturnCheck blocks leaving the tab with a
 * confirmation dialog; Load installs ReturnCheck on the main menu. Choosing reload applies the
 * changes through CommitModStatusChanges and reloads the whole game.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class ModManagerTab : Layout
{
	public ToggleGroup buttonGroup;
	public SelectMod selectMod;
	public EditMod editMod;
	/// <summary>
	/// Pending enabled state per mod; an entry exists only while its value differs from the state
	/// before the first toggle.
	/// </summary>
	Dictionary<ModInfo,bool> pendingModStatusChanges = new Dictionary<ModInfo, bool>();
	ConfirmationDialog dialog;
	List<ModInfo> pendingModOrder;
	public bool reloadButtonPressed;

	public override void CreateUI ()
	{
		base.CreateUI ();
		Vertical()
			.Offset(373f,0,0,0)
			.Anchor(AnchorPresets.StretchAll);

		buttonGroup = gameObject.AddComponent<ToggleGroup> ();
		Add(out selectMod).Finish();
		selectMod.gameObject.SetActive(false);
		Add(out editMod).Finish();
		editMod.gameObject.SetActive(false);
	}

	public override void Style ()
	{
		base.Style ();
	}

	public void OnTabChanged (UIObject subTab, bool value)
	{
		subTab.gameObject.SetActive (value);
	}

	public override void Dismiss ()
	{
		selectMod.Dismiss();
		editMod.Dismiss();
	}

	internal void SaveAndReloadEditTab (bool forceRefresh = false)
	{
		editMod.SaveAndReload(forceRefresh);
	}

	internal void ModStatusUpdated (ModInfo modInfo, bool value)
	{
		// A second toggle that flips the pending value undoes it: a mod unchecked (false) and then
		// rechecked (true) leaves no entry.
		if(pendingModStatusChanges.ContainsKey(modInfo))
		{
			if(pendingModStatusChanges[modInfo] != value)
				pendingModStatusChanges.Remove(modInfo);
		}
		else
		{
			pendingModStatusChanges[modInfo] = value;
		}

		// The button shows while changes are pending, or always when the reloadModsButton setting
		// is alwaysVisible.
		selectMod.SetReloadButtonVisibility(pendingModStatusChanges.Count>0 || pendingModOrder != null || GlobalSave.instance.GetGenericSetting<string>("reloadModsButton", "hiddenUnlessSettingsChange") == "alwaysVisible");
	}

	internal void ModLoadOrderUpdated (List<ModInfo> modInfo)
	{
		pendingModOrder = modInfo;
		selectMod.SetReloadButtonVisibility(pendingModStatusChanges.Count>0 || pendingModOrder != null || GlobalSave.instance.GetGenericSetting<string>("reloadModsButton", "hiddenUnlessSettingsChange") == "alwaysVisible");
	}

	internal void Load ()
	{
		SingletonPrefab<Backbone>.instance.mainMenu.ReturnCheck = ReturnCheck;
		editMod.Load();
	}

	bool ReturnCheck ()
	{
		// Returning false keeps the menu from leaving the tab; returning true lets it go.
		if(selectMod.uploadButton.uploadDialog.gameObject.activeInHierarchy)
			return false;

		// Blocks while a dialog from an earlier call is still held.
		if(dialog != null)
			return false;

		if(pendingModStatusChanges.Count > 0 || pendingModOrder != null || reloadButtonPressed)
		{
			OpenStyle(StyleSheet.Global).OpenStyle(StyleSheet.MainMenu).OpenStyle(StyleSheet.ConfirmationDialog);
			// reloadButtonPressed is true only while SelectMod.ReloadMods runs, so its value is
			// copied when the dialog is built and the cancel lambda reads the copy.
			bool tempReloadVar = reloadButtonPressed; // This is hacky but it somehow works https://stackoverflow.com/questions/3130995/c-sharp-ref-keyword-and-lambda-expressions
			// Cancel after a plain return discards all pending changes, removes this check and
			// leaves the tab. Cancel after the reload button does none of these.
			SingletonPrefab<Backbone>.instance.mainMenu.Add(out dialog)
				.Title(SS.Get("gameRequiresReloading"))
				.Text(SS.Get("gameRequiresReloadingText"))
				.FlatTextButton(SS.Get("cancel"),()=>{ if(!(tempReloadVar)) { pendingModStatusChanges.Clear (); pendingModOrder = null; SingletonPrefab<Backbone>.instance.mainMenu.ReturnCheck = null; SingletonPrefab<Backbone>.instance.mainMenu.ReturnClick(); } })
				.FlatTextButton(SS.Get("reload"),()=>{ CommitModStatusChanges();  SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("reload_mods_confirm")); SingletonPrefab<Backbone>.instance.ReloadEntireGameWithDelay(0.3f);},true)
				.Finish();
			CloseStyle().CloseStyle().CloseStyle();
			UITransitions.FadeIn(dialog.gameObject);
			return false;
		}

		return true;
	}

	void CommitModStatusChanges ()
	{
		foreach(KeyValuePair<ModInfo,bool> kvp in pendingModStatusChanges)
		{
			kvp.Key.SetEnabled(kvp.Value);
		}

		if(pendingModOrder != null)
		{
			for(int i=0;i<pendingModOrder.Count;i++)
			{
				// The first entry gets the highest load order: for three mods A, B and C the
				// orders are 3, 2 and 1.
				pendingModOrder[i].SetLoadOrder(pendingModOrder.Count-i);	
			}
		}

		pendingModStatusChanges.Clear();
		pendingModOrder = null;
	}
}
