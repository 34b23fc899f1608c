/*
 * Builds the build-mode toolbar and turns its toggles into the active mouse tool. A row of seven
 * editing tools and a column with a search button and six placement categories all share one
 * ToggleGroup, so at most one is on, and each toggle's OnValueChanged calls a Select method.
 * Editing tools write Backbone.instance.control.currentTool through SetToolOnOff. Category and
 * search toggles clear that tool and drive placeButtonGrid, fading it in and out.
 * lastSelectedButton and setUpCategoriesCoroutine are shared by those handlers, so the grid is
 * rebuilt only when the category changes and only one fill coroutine is held at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuildWindow : UIObject
{
    public ToggleGroup toolGroup;
    public Layout placeButtonLayout;
    public FlatImageToggleButton deleteTool;
    public FlatImageToggleButton moveTool;
    public FlatImageToggleButton expandTool;
    public FlatImageToggleButton fillInTool;
    public FlatImageToggleButton wallTool;
    public FlatImageToggleButton platformTool;
    public FlatImageToggleButton stairsTool;
    public FlatImageToggleButton searchButton;
    FlatImageToggleButton tankButton;
    FlatImageToggleButton equipmentButton;
    FlatImageToggleButton scenaryButton;
    FlatImageToggleButton livestockButton;
    FlatImageToggleButton layoutButton;
    FlatImageToggleButton staffButton;
    public PlaceButtonGrid placeButtonGrid;

    /// <summary>
    /// Category key the grid was last filled for; search sets it to null so that the next category
    /// click always rebuilds.
    /// </summary>
    public string lastSelectedButton;
    /// <summary>
    /// Coroutine that is filling or refreshing placeButtonGrid, held so that a newer request can
    /// stop it before starting another.
    /// </summary>
    public IEnumerator setUpCategoriesCoroutine;

    public override void CreateUI()
    {
        ScaleBy(UIKit.ScaleType.ScreenHeight);

        toolGroup = gameObject.AddComponent<ToggleGroup>();
        // Clicking the lit toggle can turn it off, leaving every toggle off and, through the
        // handlers, no active tool.
        toolGroup.allowSwitchOff = true;

        OpenStyle(StyleSheet.BuildWindow);
        // The tool row has seven buttons, each 71 wide with spacing 1, spanning 7 × 71 + 6 = 503.
        // The category buttons are 143 wide, the span of two tool buttons and their gap (71 + 1 +
        // 71). Each category toggle passes its own button and a category key to SelectPlaceTool.
        Anchor(UIAnchor.TopLeft).X(30).Y(-30)
            .Add<Layout>().Vertical().Spacing(1).DisableChildForceExpandWidth().DisableControlChildWidth()
            .Add<Layout>().Horizontal().Spacing(1).Height(70)
                .Add(out deleteTool).SetToggleGroup(toolGroup).OnValueChanged(SelectDeleteTool).Image("bulldozer").Tooltip("deleteButtonTooltip", Backbone.instance.control.GetTranslatedHotkeyFor(Control.Key.DELETE)).Width(71).Finish()
                .Add(out moveTool).SetToggleGroup(toolGroup).OnValueChanged(SelectMoveTool).Image("move_icon").Tooltip("moveButtonTooltip", Backbone.instance.control.GetTranslatedHotkeyFor(Control.Key.MOVE)).Width(71).Finish()
                .Add(out expandTool).SetToggleGroup(toolGroup).OnValueChanged(SelectCarveTool).Image("tiles", 0.42f).Tooltip("expandTooltip", Backbone.instance.control.GetTranslatedHotkeyFor(Control.Key.EXPAND)).Width(71).Finish()
                .Add(out fillInTool).SetToggleGroup(toolGroup).OnValueChanged(SelectFillInTool).Image("tilesRemove", 0.42f).Tooltip("fillInTooltip", Backbone.instance.control.GetTranslatedHotkeyFor(Control.Key.FILL_IN)).Width(71).Finish()
                .Add(out wallTool).SetToggleGroup(toolGroup).OnValueChanged(SelectWallTool).Image("walls", 0.42f).Tooltip("wallsTooltip", Backbone.instance.control.GetTranslatedHotkeyFor(Control.Key.WALLS)).Width(71).Finish()
                .Add(out platformTool).SetToggleGroup(toolGroup).OnValueChanged(SelectPlatformTool).Image("platforms", 0.25f).Tooltip("platformsTooltip", Backbone.instance.control.GetTranslatedHotkeyFor(Control.Key.PLATFORMS)).Width(71).Finish()
                .Add(out stairsTool).SetToggleGroup(toolGroup).OnValueChanged(SelectStairsTool).Image("stairs", 0.25f).Tooltip("stairsTooltip", Backbone.instance.control.GetTranslatedHotkeyFor(Control.Key.STAIRS)).Width(71).Finish()
            .Finish()
            .Add(out placeButtonLayout).Vertical().Spacing(1).DisableChildForceExpandWidth()
            .Add(out searchButton).SetToggleGroup(toolGroup).OnValueChanged((isOn)=>{SelectSearchTool(isOn);}).Image("search", 0.55f).Tooltip("searchButtonTooltip", Backbone.instance.control.GetTranslatedHotkeyFor(Control.Key.BUILD_MENU_SEARCH)).Width(143).Height(35).Finish()
            .Add(out tankButton).SetToggleGroup(toolGroup).OnValueChanged((isOn)=>{SelectPlaceTool(isOn, tankButton, "tanks");}).AddPlus().Image("tanks", 0.42f).Width(143).Height(137).SoundId("build_menu_tanks").Finish()
            .Add(out equipmentButton).SetToggleGroup(toolGroup).OnValueChanged((isOn)=>{SelectPlaceTool(isOn, equipmentButton, "equipment");}).Image("equipment", 0.42f).AddPlus().Width(143).Height(137).SoundId("build_menu_equipment").Finish()
            .Add(out livestockButton).SetToggleGroup(toolGroup).OnValueChanged((isOn)=>{SelectPlaceTool(isOn, livestockButton, "livestock");}).Image("livestock", 0.42f).AddPlus().Width(143).Height(137).SoundId("build_menu_livestock").Finish()
            .Add(out scenaryButton).SetToggleGroup(toolGroup).OnValueChanged((isOn)=>{SelectPlaceTool(isOn, scenaryButton, "scenery");}).Image("scenary", 0.42f).AddPlus().Width(143).Height(137).SoundId("build_menu_scenery").Finish()
            .Add(out staffButton).SetToggleGroup(toolGroup).OnValueChanged((isOn)=>{SelectPlaceTool(isOn, staffButton, "staffObjects");}).Image("tools", 0.42f).AddPlus().Width(143).Height(137).SoundId("build_menu_equipment").Finish()
            .Add(out layoutButton).SetToggleGroup(toolGroup).OnValueChanged((isOn)=>{SelectPlaceTool(isOn, layoutButton, "facilities");}).Image("facilities", 0.73f).AddPlus().Width(143).Height(137).SoundId("build_menu_facilities").Finish()
            .Finish()
            .Finish();

        // The grid is added outside the layout, at offsets equal to the category width (143) and
        // the tool row height plus spacing (70 + 1).
        Add(out placeButtonGrid).X(143).Y(-71).Finish();
        CloseStyle();

        // Starts hidden; the first category click activates it, and later visibility is handled by
        // fades.
        placeButtonGrid.gameObject.SetActive(false);
    }

    internal bool IsOpen()
    {
        return placeButtonGrid.IsOpen();
    }

    public override void Style()
    {
    }

    void Update()
    {
        // Escape does nothing while the grid is closed, so it does not touch a lit editing tool.
        if (Input.GetKeyDown(KeyCode.Escape) && IsOpen())
        {
            DeselectAllTools();
        }
    }

    void SelectDeleteTool(bool isOn)
    {
        SetToolOnOff(DeleteTool.instance, isOn);
    }
    void SelectMoveTool(bool isOn)
    {
        SetToolOnOff(MoveTool.instance, isOn);
    }

    void SelectCarveTool(bool isOn)
    {
        SetToolOnOff(CarveTool.instance, isOn);
    }
    void SelectFillInTool(bool isOn)
    {
        SetToolOnOff(WallTool.instance, isOn);
    }
    void SelectWallTool(bool isOn)
    {
        SetToolOnOff(PartitionTool.instance, isOn);
    }
    void SelectPlatformTool(bool isOn)
    {
        SetToolOnOff(PlatformTool.instance, isOn);
    }
    void SelectStairsTool(bool isOn)
    {
        SetToolOnOff(StairsTool.instance, isOn);
    }
    void SelectPaintTool(bool isOn)
    {
        SetToolOnOff(PaintTool.instance, isOn);
    }
    void SelectRemoveTileTool(bool isOn)
    {
        SetToolOnOff(WallTool.instance, isOn);
    }

    /// <summary>
    /// Turning a category on clears any editing tool and leaves search mode. A category other than
    /// lastSelectedButton starts SetUpCategories for the new key. Reopening the same category
    /// refreshes only when no coroutine is held. Example: tanks, then search, then tanks rebuilds,
    /// because search set lastSelectedButton to null.
    /// </summary>
    void SelectPlaceTool(bool isOn, FlatImageToggleButton button, string buttonName)
    {
        if (isOn)
        {
            Backbone.instance.control.currentTool = NoTool.instance;
            placeButtonGrid.SwitchToSearch(false);
            if (lastSelectedButton != buttonName)
            {
                if (setUpCategoriesCoroutine != null)
                {
                    // Stopping the old fill first means two fills never run at once.
                    StopCoroutine(setUpCategoriesCoroutine);
                }
                setUpCategoriesCoroutine = placeButtonGrid.SetUpCategories(buttonName);
                StartCoroutine(setUpCategoriesCoroutine);
                placeButtonGrid.gameObject.SetActive(true);
            }
            else if (setUpCategoriesCoroutine == null)
            {
                setUpCategoriesCoroutine = placeButtonGrid.Refresh();
                StartCoroutine(setUpCategoriesCoroutine);
            }
            UITransitions.FadeIn(placeButtonGrid.gameObject, 0.1f);

            lastSelectedButton = buttonName;
        }
        else
        {
            // Turning off fades the grid and clears PlaceTool only if it is still the current
            // tool.
            UITransitions.FadeOut(placeButtonGrid.gameObject, 0.1f);
            SetToolOnOff(PlaceTool.instance, false);
        }
    }

    /// <summary>
    /// Unlike categories, search always restarts the fill with Refresh before switching the grid
    /// into search mode.
    /// </summary>
    void SelectSearchTool(bool isOn)
    {
        if (isOn)
        {
            Backbone.instance.control.currentTool = NoTool.instance;

            if (setUpCategoriesCoroutine != null)
            {
                StopCoroutine(setUpCategoriesCoroutine);
            }
            setUpCategoriesCoroutine = placeButtonGrid.Refresh();
            StartCoroutine(setUpCategoriesCoroutine);

            UITransitions.FadeIn(placeButtonGrid.gameObject, 0.1f);

            placeButtonGrid.SwitchToSearch(true);

            lastSelectedButton = null;
        }
        else
        {
            UITransitions.FadeOut(placeButtonGrid.gameObject, 0.1f);
        }
    }

    /// <summary>
    /// Turning off resets to NoTool only while tool is still current, so a late off event from the
    /// previously lit toggle cannot undo a newer choice. Example: turning delete on sets
    /// DeleteTool. Clicking move then sets MoveTool, and delete's off call finds MoveTool and
    /// leaves it.
    /// </summary>
    public void SetToolOnOff(MouseTool tool, bool isOn)
    {
        if (isOn)
        {
            Backbone.instance.control.currentTool = tool;
        }
        else
        {
            if (Backbone.instance.control.currentTool == tool)
            {
                Backbone.instance.control.currentTool = NoTool.instance;
            }
        }
    }

    /// <summary>
    /// SetAllTogglesOff fires each lit toggle's off handler, which clears tools and fades the grid;
    /// search mode also gets an explicit fade here.
    /// </summary>
    public void DeselectAllTools()
    {
        toolGroup.SetAllTogglesOff();
        if (placeButtonGrid.IsSearchMode())
        {
            UITransitions.FadeOut(placeButtonGrid.gameObject, 0.1f);
        }
    }
}
