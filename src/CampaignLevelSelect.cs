/*
 * Builds a level picker: a scrolling three-column grid of pooled LevelItem tiles above a bottom
 * row of four mutually exclusive difficulty toggles. The chosen difficulty is held in
 * difficultySetting and saved as the generic setting currentCampaignDifficulty. The toggles are
 * re-synced from that setting at the end of CreateUI and, once initialised, one frame after each
 * enable. Each Load method returns all tiles to the pool and runs LoadCo on the Backbone
 * singleton. LoadCo builds Model objects on the thread pool, waits for them, and then
 * DisplayLevels sorts them and fills the grid. CreateUI must run before any load, because it
 * creates the pool and the grid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using System;

public class CampaignLevelSelect : BackgroundImage 
{
	/// <summary>
	/// Hands out LevelItem tiles made by CreateLevel, so tiles are reused between loads rather than
	/// rebuilt.
	/// </summary>
	ObjectPoolContainer levelItemPool;
	ScrollViewWrapper scrollView;
	GridLayoutWrapper grid;

	UnityEngine.UI.ToggleGroup difficultyToggle;
	/// <summary>
	/// Preset for the selected difficulty, set by SetDifficulty and again from the saved id at the
	/// end of CreateUI.
	/// </summary>
	public DifficultyPreset difficultySetting;
	FlatTextToggleButton easyToggle;
	FlatTextToggleButton normalToggle;
	FlatTextToggleButton hardToggle;
	FlatTextToggleButton brutalToggle;

	/// <summary>
	/// Stays false until CreateUI finishes, so OnEnable never touches toggles that do not exist
	/// yet.
	/// </summary>
	bool initialised;

	string campaign = "campaign";

	/// <summary>
	/// Tiles handed out by DisplayLevels, kept so ClearMapMemory can reach each one.
	/// </summary>
	List<LevelItem> levelItems = new List<LevelItem>();

	public override void CreateUI ()
	{
		base.CreateUI();

		Add(out scrollView).AddScrollBar(18)
			.Anchor(AnchorPresets.StretchAll)
			.Offset(0,0,0,112)
			.Finish();
		Add(out grid)
			.CellSize(280,210)
			.ScaledSpacing(23,23)
			.Padding(46,46,46,0)
			.Contraint(UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount,3)
			.ChildAlignment(TextAnchor.UpperCenter)
			.Finish();
		scrollView.SetScrollableArea(grid.rectTransform);
		grid.X(-489);

		Add(out levelItemPool)
			.SetCreateMethod(CreateLevel)
			.Finish();

        // One group for the four difficulty toggles, so switching one on switches the others off.
        difficultyToggle = gameObject.AddComponent<ToggleGroup> ();

        // Difficulty
        Add<Layout>()
            .Horizontal()
            .Spacing(1)
            .ChildAlignment(TextAnchor.MiddleCenter)
            .DisableChildForceExpandWidth()
            .Anchor(AnchorPresets.BottomCenter)
            .Pivot(PivotPresets.TopCenter)
            .Y(55)
            .DisableContentSizeFitter()
            .Height(55)
            .OpenStyle(StyleSheet.DifficultyTitle)
            .Add<TextWrapperPanel>()
                .Text(SS.Get("difficultyTitle"))
                .Margin(5,5,5,5)
                .Alignment(TextAlignmentOptions.Midline)
                .Width(175)
                .Finish()
            .CloseStyle()
            .OpenStyle(StyleSheet.DifficultyButtons)
            .Add(out easyToggle)
                .Text(SS.Get("difficultyEasy"))
                .Margin(5,5,5,5)
                .SetToggleGroup(difficultyToggle)
                .OnValueChanged((bool b) => {
                    // Only the toggle being switched on acts; the one switched off by the same
                    // group change is ignored.
                    if(b)
                    {
                        SetDifficulty(SandBox.easy);
                    }
                })
                .SetOnPointerEnter(() => SandBox.ShowTooltip(SS.Get("easyDifficulty"), easyToggle))
                .SetOnPointerExit(() => SandBox.HideTooltip(easyToggle))
                .Width(155)
                .Finish()
            .Add(out normalToggle)
                .Text(SS.Get("difficultyNormal"))
                .Margin(5,5,5,5)
                .SetToggleGroup(difficultyToggle)
                .OnValueChanged((bool b) => {
                    if(b)
                        SetDifficulty(SandBox.normal);
                    
                })
                .SetOnPointerEnter(() => SandBox.ShowTooltip(SS.Get("normalDifficulty"), normalToggle))
                .SetOnPointerExit(() => SandBox.HideTooltip(normalToggle) )
                .Width(155)
                .Finish()
            .Add(out hardToggle)
                .Text(SS.Get("difficultyHard"))
                .Margin(5,5,5,5)
                .SetToggleGroup(difficultyToggle)
                .OnValueChanged((bool b) =>
                {
                    if(b)
                        SetDifficulty(SandBox.hard);
                })
                .SetOnPointerEnter(() => SandBox.ShowTooltip(SS.Get("hardDifficulty"), hardToggle))
                .SetOnPointerExit(() => SandBox.HideTooltip(hardToggle) )
                .Width(155)
                .Finish()
            .Add(out brutalToggle)
                .Text(SS.Get("difficultyBrutal"))
                .Margin(5,5,5,5)
                .SetToggleGroup(difficultyToggle)
                .OnValueChanged((bool b) =>
                {
                    if(b)
                        SetDifficulty(SandBox.brutal);
                })
                .SetOnPointerEnter(() => SandBox.ShowTooltip(SS.Get("brutalDifficulty"), brutalToggle))
                .SetOnPointerExit(() => SandBox.HideTooltip(brutalToggle) )
                .Width(155)
                .Finish()
            .CloseStyle()
            .Finish();
        // With switch-off disallowed, the player can never leave all four toggles off.
        difficultyToggle.allowSwitchOff = false;

        SetDifficultyBasedOnSavedValue();
        string diff = GlobalSave.instance.GetGenericSetting<string>("currentCampaignDifficulty", "normal");
        difficultySetting = SandBox.DifficultyById[diff];

		initialised = true;
	}

    void SetDifficultyBasedOnSavedValue()
    {
        // Clearing the group first means the saved choice is switched on from an off state below.
        difficultyToggle.SetAllTogglesOff();

        string diff = GlobalSave.instance.GetGenericSetting<string>("currentCampaignDifficulty", "normal");

        // Any saved value other than easy, normal or hard selects brutal.
        if(diff == "easy")
            easyToggle.isOn = true;
        else if(diff == "normal")
            normalToggle.isOn = true;
        else if(diff == "hard")
            hardToggle.isOn = true;
        else
            brutalToggle.isOn = true;
    }

    void SetDifficulty(DifficultyPreset difficulty)
    {
        difficultySetting = difficulty;
        // Saves the preset's id under the key that CreateUI and SetDifficultyBasedOnSavedValue
        // read back.
        GlobalSave.instance.SetGenericSetting("currentCampaignDifficulty", difficulty.id);
    }

	public override void Style ()
	{
		base.Style ();
	}

	LevelItem CreateLevel ()
	{
		// Pool create method: each new tile is built inside the MainMenu style as a child of the
		// grid.
		OpenStyle(StyleSheet.MainMenu);
		LevelItem levelItem;
		grid.Add(out levelItem)
			.Finish();
		CloseStyle();
		return levelItem;
	}

	internal void LoadCampaignMaps ()
	{
		levelItemPool.ReturnAllToPool();
		// Running the coroutine on the Backbone singleton keeps it going even if this panel is
		// disabled in the meantime.
		SingletonPrefab<Backbone>.instance.StartCoroutine(LoadCo(SingletonPrefab<Backbone>.instance.store.vanillaMaps));
	}

	internal void LoadCustomMaps ()
	{
		levelItemPool.ReturnAllToPool();
		SingletonPrefab<Backbone>.instance.StartCoroutine(LoadCo(SingletonPrefab<Backbone>.instance.store.customMaps));
	}

	internal void LoadDLCMaps (string campaignName)
	{
		levelItemPool.ReturnAllToPool();
		// Also empties the new-game tab's map tiles before the DLC campaign's maps are loaded.
		SingletonPrefab<Backbone>.instance.mainMenu.newGameTab.ClearMapMemory();
		SingletonPrefab<Backbone>.instance.StartCoroutine(LoadCo(ModInfo.GetDLCMod(campaignName).maps));
	}

	IEnumerator LoadCo (System.Collections.Generic.List<string> mapPaths)
	{
		JobSet<Model> js;
		// With debug info on, every map is listed. Otherwise a map is listed only if its path,
		// trimmed by TrimBeforeFinalSlash, has no hyphen, or if GlobalSave reports that campaign
		// level as reached.
		if(Parameters.values.showDebugInfo)
			js = Model.GetMapsJobSet(mapPaths,(m) => true, true);
		else
			js = Model.GetMapsJobSet(mapPaths,(m)=>!m.TrimBeforeFinalSlash().Contains("-") || GlobalSave.instance.ReachedCampaignLevel(m.TrimBeforeFinalSlash()), true);

		js.DoJobsOnThreadPool ();

		// Yields until every job is done, so DisplayLevels receives the complete result list.
		yield return js.WaitUntilFinished();

		DisplayLevels(js.GetResults());
	}

	void DisplayLevels (List<Model> levels)
	{
		// Sorts in ascending campaign order, so a map whose order is 1 fills an earlier grid cell
		// than one whose order is 2, left to right across three columns.
		levels.Sort((Model m1, Model m2)=> { return m1.GetCampaignOrder().CompareTo(m2.GetCampaignOrder());	});

		Debug.Log ("DisplayLevels()");
		foreach(Model model in levels)
		{
			LevelItem levelItem = levelItemPool.GetInstance<LevelItem>();
			levelItems.Add(levelItem);
			levelItem.SetModel (model);
			levelItem.rectTransform.SetParent(grid.rectTransform);
			// The thumbnail path drops the length of .sav (4 characters) and adds .png, so
			// levels/a.sav becomes levels/a.png.
			levelItem.SetThumb(model.fullPath.TrimEnd(".sav".Length)  + ".png");
			// Each tile starts fully transparent.
			levelItem.canvasGroup.alpha = 0;
		}

		// Three seconds after the tiles are placed, GlobalSave's just-completed mark is reset.
		StartCoroutine(Utility.DoWithDelay(3f,()=>{ GlobalSave.instance.ResetJustCompleted(); }));
	}

	public override void Dismiss ()
	{
		
	}

	public void OnEnable()
	{
        base.OnEnable();
		// The toggles are re-synced one frame after enable, and only once CreateUI has built them.
		if(initialised)
			StartCoroutine(Utility.DoInOneFrame(()=> { SetDifficultyBasedOnSavedValue(); 			
			}));
	}

	internal void ClearMapMemory ()
	{
		// Lets each tracked tile release its map data, then forgets the tiles and returns them all
		// to the pool.
		foreach (LevelItem item in levelItems)
		{
			item.ClearMapMemory ();
		}
		levelItems.Clear ();
		levelItemPool.ReturnAllToPool();
	}
}
