/*
 * Builds and runs the main menu: a centred column of image buttons under a logo bar, with tabs for
 * options, saves, mods and new games that open beside it. CreateUI makes every widget once and
 * sorts the buttons into one list per screen; a list decides which buttons are active and how tall
 * the column is. Opening a screen slides the column left, fades one list out and the next in, and
 * tweens the logo bar to the new height. Meanwhile currentTab and currentButtons record what is
 * shown, so ReturnClick and Escape can swap back to mainMenuButtons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Main menu UI
/// </summary>
public class MainMenu : UIObject
{
    /// <summary>
    /// Unscaled button height; every height sum scales it with UIKit.ScaleYDimension and rounds
    /// each button to whole units before adding.
    /// </summary>
    private const float ButtonHeight = 77f;
    /// <summary>
    /// Unscaled logo bar height; SwitchInMenuItems sets the button container's Y to the list height
    /// minus this value, scaled.
    /// </summary>
    private const float LogoBarHeight = 909f;

    /// <summary>
    /// Column of menu items for main menu
    /// </summary>
    private Spacer menuLayout;

    /// <summary>
    /// A container for the menu items that fade in and out
    /// </summary>
    private Layout buttonContainer;

    /// <summary>
    /// Invisible spacer that mimics the space needed for a button
    /// </summary>
    private Spacer spacer;

    /// <summary>
    /// The full-height logo bar used as the background for the menu content
    /// </summary>
    private BackgroundImage logoBar;

    /// <summary>
    /// Tooltip that displays tooltip data on hover.
    /// </summary>
    public Tooltip mainMenuTooltip;

    /// <summary>
    /// Resume game button
    /// </summary>
    private FlatImageTextButton resumeButton;

    /// <summary>
    /// Save game button
    /// </summary>
    public FlatImageTextButton saveButton;

    /// <summary>
    /// Load game button
    /// </summary>
    private FlatImageTextButton loadButton;

    /// <summary>
    /// New game button
    /// </summary>
    private FlatImageTextButton newGameButton;

    /// <summary>
    /// Options button
    /// </summary>
    private FlatImageTextButton optionsButton;

    /// <summary>
    /// Mod manager button
    /// </summary>
    private FlatImageTextButton modManagerButton;

    /// <summary>
    /// Exit game button
    /// </summary>
    private FlatImageButton exitButton;

    /// <summary>
    /// General options button
    /// </summary>
    private FlatTextImageToggleButton generalButton;

    /// <summary>
    /// Graphics options button
    /// </summary>
    private FlatTextImageToggleButton graphicsButton;

    /// <summary>
    /// Key assignments options button
    /// </summary>
    private FlatTextImageToggleButton keyAssignmentButton;

    /// <summary>
    /// Sound options button
    /// </summary>
    private FlatTextImageToggleButton soundButton;

    /// <summary>
    /// Interface options button
    /// </summary>
    private FlatTextImageToggleButton interfaceButton;

    /// <summary>
    /// Select mod window button
    /// </summary>
    private FlatTextImageToggleButton selectMod;

    /// <summary>
    /// Edit mod window button, shown with Parameters.showEditor
    /// </summary>
    private FlatTextImageToggleButton editMod;

    /// <summary>
    /// Campaign button
    /// </summary>
    private FlatTextImageToggleButton campaign;

    /// <summary>
    /// Custom maps button
    /// </summary>
    private FlatTextImageToggleButton customMaps;

    /// <summary>
    /// Sandbox button
    /// </summary>
    private FlatTextImageToggleButton sandbox;

    /// <summary>
    /// Options window
    /// </summary>
    private OptionsTab optionsTab;

    /// <summary>
    /// Save/load game tab for both menus
    /// </summary>
    private SaveLoadTab saveLoadTab;

    /// <summary>
    /// Mod manager tab
    /// </summary>
    public ModManagerTab modManagerTab;

    /// <summary>
    /// New game tab
    /// </summary>
    public NewGameTab newGameTab;

    /// <summary>
    /// Return button, used to go back to the main menu from submenus
    /// </summary>
    private FlatImageTextButton returnButton;

    /// <summary>
    /// Buttons for the main menu
    /// </summary>
    private List<UIObject> mainMenuButtons = new List<UIObject>();

    /// <summary>
    /// Buttons for the options window
    /// </summary>
    private List<UIObject> optionsButtons = new List<UIObject>();

    /// <summary>
    /// Buttons for the save/load game window
    /// </summary>
    private List<UIObject> saveLoadButtons = new List<UIObject>();

    /// <summary>
    /// Buttons for the mod manager window
    /// </summary>
    private List<UIObject> modManagerButtons = new List<UIObject>();

    /// <summary>
    /// Buttons for the new game window
    /// </summary>
    private List<UIObject> newGameButtons = new List<UIObject>();

    /// <summary>
    /// Keeps track of the current relevant buttons
    /// </summary>
    private List<UIObject> currentButtons;

    /// <summary>
    /// Keeps track of the currently displayed tab
    /// </summary>
    private UIObject currentTab;

    /// <summary>
    /// Whether escape is ignored
    /// </summary>
    public bool escapeDisabled;

    /// <summary>
    /// Check that determines whether the return button is allowed to be pressed, based on certain external factors
    /// </summary>
    public Func<bool> ReturnCheck;

    /// <summary>
    /// Anchored position that shifts the column left by half the screen width; SlideLeft and the
    /// Jump methods move it here while a sub-screen is open.
    /// </summary>
    private static Vector2 LeftPosition
    {
        get
        {
            return new Vector2(-UIKit.screenWidth / 2f, 0f);
        }
    }

    /// <summary>
    /// Home position of the column: -186 is minus half its 372 width, the same X that CreateUI and
    /// GotoMainMenuInstant give it.
    /// </summary>
    private static Vector2 CenterPosition
    {
        get
        {
            return new Vector2(-186f, 0f);
        }
    }

    public override void CreateUI()
    {
        Anchor(UIAnchor.MiddleLeft).ScaleBy(UIKit.ScaleType.ScreenHeight);
        // The four tabs are created first because the toggle buttons further down join their
        // toggle groups and call into their pages. This chain ends with MainMenu and
        // MainMenuButtons still open; the next statement closes them.
        OpenStyle(StyleSheet.MainMenu)
            .OpenStyle(StyleSheet.MainMenuTabs)
                .Add(out optionsTab)
                .Finish()
                .Add(out saveLoadTab)
                .Finish()
                .Add(out modManagerTab)
                .Finish()
                .Add(out newGameTab)
                .Finish()
            .CloseStyle()
            .Add<TextWrapper>()
                .Text(SingletonPrefab<Backbone>.instance.store.parameters.version)
                .Margin(20f, 0f, 12f, 0f)
                .Width(200f)
                .Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.BottomLeft)
            .Finish()
            .Add(out exitButton)
                .Image("exit", 0.5f)
                .OnClick(Exit)
                .Width(83f).Height(81f)
                .Anchor(UIAnchor.BottomRight)
                .Pivot(UIAnchor.BottomRight)
            .Finish()
            .Add(out menuLayout)
                .X(-186f).Width(372f).Anchor(UIAnchor.Center).Y(0f)
                .OpenStyle(StyleSheet.BackgroundBarTop)
                    .Add(out logoBar)
                    .Height(LogoBarHeight).Anchor(UIAnchor.TopLeft)
                    .Add<ImageWrapper>()
                        .Image("logo-mainmenu", 0.5f, false).Anchor(UIAnchor.TopCenter).Pivot(UIAnchor.TopCenter)
                    .Finish()
                .Finish()
                .CloseStyle()
                .OpenStyle(StyleSheet.MainMenuButtons);

        // Every button of every screen sits in this one vertical container in creation order; the
        // lists filled below only switch buttons on and off. Spacing(1) is the one unit per gap
        // that the height sums add. Toggle buttons join their tab's group and pass each on or off
        // change to OnTabChanged; campaign and customMaps both show the campaign page and differ
        // only in which maps they load first.
        menuLayout.Add(out buttonContainer).Vertical().Spacing(1).X(-186f).Width(372f).Anchor(UIAnchor.MiddleLeft)
            .Add(out resumeButton)
                .Image("resume_game", 0.5f).Text(SS.Get("continue")).OnClick(ResumeGame).Height(ButtonHeight)
            .Finish()
            .Add(out newGameButton)
                .Image("play", 0.5f).Text(SS.Get("newGame")).OnClick(NewGame).Height(ButtonHeight)
            .Finish()
            .Add(out saveButton)
                .Image("save_game", 0.5f).Text(SS.Get("saveGame")).OnClick(OpenSaveMenu).Height(ButtonHeight)
            .Finish()
            .Add(out loadButton)
                .Image("load_game", 0.5f).Text(SS.Get("loadGame")).OnClick(OpenLoadMenu).Height(ButtonHeight)
            .Finish()
            .Add(out optionsButton)
                .Image("options", 0.5f).Text(SS.Get("options")).OnClick(OpenOptionsWindow).Height(ButtonHeight)
            .Finish()
            .Add(out modManagerButton)
                .Image("mod_icon", 0.42f).Text(SS.Get("modManager")).OnClick(OpenModManager).Height(ButtonHeight)
            .Finish()

            .Add(out generalButton)
                .SetToggleGroup(optionsTab.optionsToggleGroup)
                .Image("options", 0.5f).Text(SS.Get("generalOptions")).OnValueChanged((b) => { optionsTab.OnTabChanged(optionsTab.generalOptions, b); }).Height(ButtonHeight)
            .Finish()
            .Add(out graphicsButton)
                .SetToggleGroup(optionsTab.optionsToggleGroup)
                .Image("graphics", 0.5f).Text(SS.Get("graphicsOptions")).OnValueChanged((b) => { optionsTab.OnTabChanged(optionsTab.graphicsOptions, b); }).Height(ButtonHeight)
            .Finish()
            .Add(out keyAssignmentButton)
                .SetToggleGroup(optionsTab.optionsToggleGroup)
                .Image("key_assignments", 0.5f).Text(SS.Get("keyAssignment")).OnValueChanged((b) => { optionsTab.OnTabChanged(optionsTab.keyAssignment, b); }).Height(ButtonHeight)
            .Finish()
            .Add(out soundButton)
                .SetToggleGroup(optionsTab.optionsToggleGroup)
                .Image("sound", 0.5f).Text(SS.Get("soundOptions")).OnValueChanged((b) => { optionsTab.OnTabChanged(optionsTab.soundOptions, b); }).Height(ButtonHeight)
            .Finish()
            .Add(out interfaceButton)
                .SetToggleGroup(optionsTab.optionsToggleGroup)
                .Image("interface", 0.5f).Text(SS.Get("interfaceOptions")).OnValueChanged((b) => { optionsTab.OnTabChanged(optionsTab.interfaceOptions, b); }).Height(ButtonHeight)
            .Finish()
            .Add(out selectMod)
                .SetToggleGroup(modManagerTab.buttonGroup)
                .Image("mod_icon", 0.5f).Text(SS.Get("selectMod")).OnValueChanged((b) => { modManagerTab.OnTabChanged(modManagerTab.selectMod, b); }).Height(ButtonHeight)
            .Finish()
            .Add(out editMod)
                .SetToggleGroup(modManagerTab.buttonGroup)
                .Image("mod_icon", 0.5f).Text(SS.Get("editMod")).OnValueChanged((b) => { modManagerTab.OnTabChanged(modManagerTab.editMod, b); }).Height(ButtonHeight)
            .Finish()

            .Add(out campaign)
                .SetToggleGroup(newGameTab.buttonGroup)
                .Image("play", 0.5f).Text(SS.Get("campaign")).OnValueChanged((b) => { if (b) newGameTab.campaign.LoadCampaignMaps(); newGameTab.OnTabChanged(newGameTab.campaign, b); }).Height(ButtonHeight)
            .Finish()

            .Add(out customMaps)
                .SetToggleGroup(newGameTab.buttonGroup)
                .Image("mod_icon", 0.5f).Text(SS.Get("customMaps")).OnValueChanged((b) => { if (b) newGameTab.campaign.LoadCustomMaps(); newGameTab.OnTabChanged(newGameTab.campaign, b); }).Height(ButtonHeight)
            .Finish()

            .Add(out sandbox)
                .SetToggleGroup(newGameTab.buttonGroup)
                .Image("sandbox", 0.5f).Text(SS.Get("sandbox")).OnValueChanged((b) => { newGameTab.OnTabChanged(newGameTab.sandbox, b); }).Height(ButtonHeight)
            .Finish()

            .Finish()
            .CloseStyle()
            .OpenStyle(StyleSheet.BackgroundBarBottom).Add<BackgroundImage>()
                .Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.Center).Height(170f).Y(0f)
                .Add(out returnButton)
                    .Image("left_chevron", 0.5f).Text(SS.Get("backToMainMenu")).OnClick(ReturnClick).Height(ButtonHeight).Anchor(UIAnchor.TopLeft)
                .Finish()
            .Finish()
            .CloseStyle()
            .Finish()
            .CloseStyle();

        // Continue appears only when an autosave file exists; a button left out of mainMenuButtons
        // is never activated by SwitchInMenuItems, so it is switched off here. List order does not
        // set screen order, only which buttons show and how many count toward the height.
        if (File.Exists(Model.GetSaveName("autosave")))
        {
            mainMenuButtons.Add(resumeButton);
        }
        else
        {
            resumeButton.gameObject.SetActive(false);
        }
        mainMenuButtons.Add(loadButton);
        mainMenuButtons.Add(newGameButton);
        mainMenuButtons.Add(optionsButton);
        mainMenuButtons.Add(modManagerButton);

        optionsButtons.Add(generalButton);
        optionsButtons.Add(graphicsButton);
        optionsButtons.Add(keyAssignmentButton);
        optionsButtons.Add(soundButton);
        optionsButtons.Add(interfaceButton);
        // Sub-screen buttons start hidden, so only the main list is visible after
        // GotoMainMenuInstant.
        HideMenuItems(optionsButtons);

        modManagerButtons.Add(selectMod);
        // Edit mod joins the mod manager list only when the editor parameter is set.
        if (SingletonPrefab<Backbone>.instance.store.parameters.showEditor)
            modManagerButtons.Add(editMod);
        else
            editMod.gameObject.SetActive(false);
        HideMenuItems(modManagerButtons);

        newGameButtons.Add(campaign);
        // The custom maps entry is offered only when at least one custom map is loaded.
        if(SingletonPrefab<Backbone>.instance.store.customMaps.Count > 0)
            newGameButtons.Add(customMaps);
        else
            customMaps.gameObject.SetActive(false);
        // Each loaded official mod with maps gets its own entry before sandbox, named by the folder
        // name that GetDLCMod matches.
        foreach (ModInfo mod in ModInfo.StaticModList)
        {
            // Mods that are not official content, or have no maps, get no entry.
            if (!mod.officialContent || mod.maps == null || mod.maps.Count == 0)
                continue;
            // Copied to a local so the handler, which runs later, loads maps for this mod's
            // folder.
            string folderName = mod.folderName;
            // The main chain's styles are closed by now, so the menu button styles are reopened
            // around this Add and popped by the two CloseStyle calls after it.
            OpenStyle(StyleSheet.MainMenu).OpenStyle(StyleSheet.MainMenuButtons);
            buttonContainer.Add(out FlatTextImageToggleButton dlcMaps)
                .SetToggleGroup(newGameTab.buttonGroup)
                .Image("mod_icon", 0.5f).Text(SS.Get(folderName)).OnValueChanged((b) => { if (b) newGameTab.campaign.LoadDLCMaps(folderName); newGameTab.OnTabChanged(newGameTab.campaign, b); }).Height(ButtonHeight)
            .Finish();
            CloseStyle().CloseStyle();
            // Taking sandbox's sibling index pushes sandbox one place down, so mods keep their
            // list order just above it: with sandbox at index n, the first mod takes n and sandbox
            // moves to n+1, then the next mod takes n+1 and sandbox n+2.
            dlcMaps.transform.SetSiblingIndex(sandbox.transform.GetSiblingIndex());
            newGameButtons.Add(dlcMaps);
        }
        newGameButtons.Add(sandbox);
        HideMenuItems(newGameButtons);

        // Tabs, the return button and Save all start hidden; Save is shown only after
        // SetSaveMenuAndResumeEnabled adds it to the main list.
        optionsTab.gameObject.SetActive(false);
        saveLoadTab.gameObject.SetActive(false);
        modManagerTab.gameObject.SetActive(false);
        newGameTab.gameObject.SetActive(false);
        returnButton.gameObject.SetActive(false);
        saveButton.gameObject.SetActive(false);

        // Lays out the main list and places the logo bar for the first showing.
        GotoMainMenuInstant();

        Add(out mainMenuTooltip).Z(-200).Finish();
        mainMenuTooltip.gameObject.SetActive(false);
    }

    private void Exit()
    {
        // No quit dialog is shown while an autosave is in progress.
        if (Backbone.instance.autosaving)
        {
            return;
        }

        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);
        // The dialog is added under Backbone's main menu with three styles open, each closed after
        // Finish; Cancel has no action, and Quit logs and calls Application.Quit after a 0.1
        // second delay.
        Backbone.instance.mainMenu.Add(out ConfirmationDialog dialog)
            .Title(SS.Get("quitGameConfirmationTitle")).Text(SS.Get("quitGameConfirmationText"))
            .FlatTextButton(SS.Get("cancel"), null)
            .FlatTextButton(SS.Get("quit"), delegate
            {
                Debug.Log("Exit");
                StartCoroutine(Utility.DoWithDelay(0.1f, delegate
                {
                    Application.Quit();
                }));
            }, true)
            .Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(dialog.gameObject);
    }

    public override void Style()
    {

    }

    private void Update()
    {
        // Escape steps back from an open sub-screen, or, on the main list with a game loaded,
        // resumes it; escapeDisabled suppresses both.
        if (Input.GetKeyDown(KeyCode.Escape) && !escapeDisabled)
        {
            if (currentTab != null)
            {
                ReturnClick();
            }
            else if (IsGameInBackground())
            {
                Backbone.instance.ResumeGame();
            }
        }
    }

    /// <summary>
    /// Adds or removes Save and Continue from the main list without duplicating them, then lays it
    /// out again instantly, which also closes any open sub-screen. Removed buttons are deactivated
    /// here because SwitchInMenuItems only activates; an added Save shows in its creation slot
    /// under New game, not at the end.
    /// </summary>
    public void SetSaveMenuAndResumeEnabled(bool save, bool resume)
    {
        SetResumeButtonEnabled(resume);

        if (save)
        {
            if (!mainMenuButtons.Contains(saveButton))
            {
                mainMenuButtons.Add(saveButton);
            }
        }
        else
        {
            if (mainMenuButtons.Contains(saveButton))
            {
                mainMenuButtons.Remove(saveButton);
                saveButton.gameObject.SetActive(false);
            }
        }

        GotoMainMenuInstant();
    }

    /// <summary>
    /// Same rule as Save: never added twice, and deactivated only when it is actually removed.
    /// </summary>
    private void SetResumeButtonEnabled(bool resume)
    {
        if (resume)
        {
            if(!mainMenuButtons.Contains(resumeButton))
                mainMenuButtons.Add(resumeButton);
        }
        else
        {
            if (mainMenuButtons.Contains(resumeButton))
            {
                mainMenuButtons.Remove(resumeButton);
                resumeButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns to the main screen with no animation. It resets the column X, switches in the main
    /// buttons, and puts the logo bar at their height. It then closes any open tab and hides its
    /// buttons. Exit is set to full alpha with raycasts on, undoing the fade-out that sub-screens
    /// apply to it.
    /// </summary>
    public void GotoMainMenuInstant()
    {
        menuLayout.X(-186f);
        float y = SwitchInMenuItems(mainMenuButtons);
        logoBar.FixedY(y);

        if (currentTab != null)
        {
            currentTab.gameObject.SetActive(false);
            currentTab.Dismiss();
            HideMenuItems(currentButtons);
            currentTab = null;
        }

        returnButton.gameObject.SetActive(false);
        exitButton.gameObject.SetActive(true);
        exitButton.canvasGroup.alpha = 1f;
        exitButton.canvasGroup.blocksRaycasts = true;
    }

    /// <summary>
    /// Activates each listed button and returns the column height: each scaled height rounded, plus
    /// one unit for each of the Count-1 gaps of Spacing(1). It also sets the container Y to that
    /// sum minus the scaled logo bar height. At scale 1 with four buttons: 4×77+3 = 311, container
    /// Y = 311-909 = -598, return 312. An empty list gives -1 and returns 0.
    /// </summary>
    private float SwitchInMenuItems(List<UIObject> list)
    {
        float height = 0f;
        foreach(UIObject item in list)
        {
            item.gameObject.SetActive(true);
            height += Mathf.RoundToInt(UIKit.ScaleYDimension(ButtonHeight));
        }
        height += list.Count - 1;
        
        float logoHeight = UIKit.ScaleYDimension(LogoBarHeight);
        float y = -logoHeight + height;
        buttonContainer.FixedY(y);

        // The extra unit makes this equal to CalculateLogoBarHeight for the same list.
        return height + 1f;
    }

    private void HideMenuItems(List<UIObject> list)
    {
        foreach(UIObject item in list)
        {
            item.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Resumes a game still loaded behind the menu; with none loaded, Continue loads the autosave
    /// from disk and plays the load sound.
    /// </summary>
    private void ResumeGame()
    {
        if (IsGameInBackground())
        {
            Backbone.instance.ResumeGame();
        }
        else
        {
            Backbone.instance.Load("autosave", false);
            Backbone.instance.PlaySound(SoundData.Create("do_load"));
        }
    }

    /// <summary>
    /// A non-null ModelThread.model is what marks a game as loaded behind the menu.
    /// </summary>
    private bool IsGameInBackground()
    {
        return ModelThread.model != null;
    }

    private void NewGame()
    {
        // The column slide and the button fade run together; the tab appears only in the swap's
        // callback.
        SlideLeft(null);

        FadeSwapMenuItemsAllAtOnce(mainMenuButtons, newGameButtons, delegate
        {
            // Campaign maps are loaded here when the toggle is already on; when it is off, turning
            // it on runs its OnValueChanged handler, which loads them.
            if (campaign.isOn)
            {
                newGameTab.campaign.LoadCampaignMaps();
            }
            campaign.isOn = true;

            currentTab = newGameTab;
            UITransitions.FadeIn(newGameTab.gameObject);
        });
    }

    public void JumpToOptionsWindowGeneralOptions()
    {
        // Opens options with no animation: the column and logo bar are placed directly, and
        // currentButtons and currentTab are set so ReturnClick can come back. The logo Y matches
        // what SwitchInMenuItems would return: five buttons at scale 1 give 5×77+5 = 390.
        menuLayout.rectTransform.anchoredPosition = LeftPosition;
        HideMenuItems(mainMenuButtons);
        SwitchInMenuItems(optionsButtons);
        float logoY = CalculateLogoBarHeight(optionsButtons);
        logoBar.rectTransform.anchoredPosition = new Vector2(0f, logoY);
        buttonContainer.gameObject.SetActive(true);
        returnButton.gameObject.SetActive(true);
        optionsTab.gameObject.SetActive(true);
        currentButtons = optionsButtons;
        currentTab = optionsTab;
        generalButton.isOn = true;
    }

    internal void JumpToCampaignMenu(string returnToCampaign)
    {
        // Same instant layout as the options jump, for the new game screen. Only the exact string
        // "campaign" selects the campaign toggle; any other value, null included, selects custom
        // maps, loading them directly when that toggle is already on.
        menuLayout.rectTransform.anchoredPosition = LeftPosition;

        HideMenuItems(mainMenuButtons);
        SwitchInMenuItems(newGameButtons);
        float logoY = CalculateLogoBarHeight(newGameButtons);
        logoBar.rectTransform.anchoredPosition = new Vector2(0f, logoY);
        buttonContainer.gameObject.SetActive(true);
        returnButton.gameObject.SetActive(true);
        newGameTab.gameObject.SetActive(true);
        currentButtons = newGameButtons;
        currentTab = newGameTab;
        if (returnToCampaign == "campaign")
        {
            if (campaign.isOn)
            {
                newGameTab.campaign.LoadCampaignMaps();
            }
            campaign.isOn = true;
        }
        else
        {
            if (customMaps.isOn)
            {
                newGameTab.campaign.LoadCustomMaps();
            }
            customMaps.isOn = true;
        }
    }

    private void OpenOptionsWindow()
    {
        // Slides left and swaps to the options buttons; once they fade in, General is selected and
        // the options tab fades in.
        SlideLeft(null);

        FadeSwapMenuItemsAllAtOnce(mainMenuButtons, optionsButtons, delegate
        {
            generalButton.isOn = true;
            currentTab = optionsTab;
            UITransitions.FadeIn(optionsTab.gameObject);
        });
    }

    private void OpenModManager()
    {
        // Same pattern for the mod manager, selecting Select mod and reloading both mod views
        // after the swap.
        SlideLeft(null);

        FadeSwapMenuItemsAllAtOnce(mainMenuButtons, modManagerButtons, delegate
        {
            currentTab = modManagerTab;
            UITransitions.FadeIn(modManagerTab.gameObject);
            selectMod.isOn = true;

            //refresh when opening because the list may have changed after backing out of 
            //the select mod dialog, opening an editor window or other dialogs that trigger a refresh
            modManagerTab.selectMod.Load();
            modManagerTab.Load();
        });
    }

    private void OpenLoadMenu()
    {
        // The save and load screens share saveLoadTab and differ only in SetForLoad or SetForSave.
        // saveLoadButtons is never filled, so the column shows no buttons and the logo bar tweens
        // to Y 0.
        SlideLeft(null);

        FadeSwapMenuItemsAllAtOnce(mainMenuButtons, saveLoadButtons, delegate
        {
            currentTab = saveLoadTab;
            UITransitions.FadeIn(saveLoadTab.gameObject);
            saveLoadTab.SetForLoad();
        });
    }

    private void OpenSaveMenu()
    {
        SlideLeft(null);

        FadeSwapMenuItemsAllAtOnce(mainMenuButtons, saveLoadButtons, delegate
        {
            currentTab = saveLoadTab;
            UITransitions.FadeIn(saveLoadTab.gameObject);
            saveLoadTab.SetForSave();
        });
    }

    public void ReturnClick()
    {
        //do the user-defined check if it exists
        if (ReturnCheck != null && !ReturnCheck())
        {
            //return check failed so don't continue
            return;
        }

        // Expects an open tab, since currentTab is dereferenced here. The return, tab and exit
        // fades start together with the slide back to CenterPosition.
        UITransitions.FadeOut(returnButton.gameObject);
        UITransitions.FadeOut(currentTab.gameObject);
        UITransitions.FadeIn(exitButton.gameObject);
        SlideRight(null);

        // The tab is dismissed 0.1 seconds after the main buttons fade in; the null check skips it
        // if GotoMainMenuInstant already cleared currentTab in that time.
        FadeSwapMenuItemsAllAtOnce(currentButtons, mainMenuButtons, delegate
        {
            StartCoroutine(Utility.DoWithDelay(0.1f, delegate
            {
                if (currentTab != null)
                {
                    currentTab.Dismiss();
                    currentTab = null;
                }
            }));
        });
    }

    private void SlideLeft(Action callback)
    {
        // Tweens the column to LeftPosition over 0.44 seconds with quad ease in-out; the optional
        // callback runs when the tween completes.
        var tween = Go.to(menuLayout.rectTransform, 0.44f, new GoTweenConfig().vector2Prop("anchoredPosition", LeftPosition).setEaseType(GoEaseType.QuadInOut));
        if (callback != null)
        {
            tween.setOnCompleteHandler(delegate { callback(); });
        }
    }

    private void SlideRight(Action callback)
    {
        // Mirror of SlideLeft, tweening back to CenterPosition.
        var tween = Go.to(menuLayout.rectTransform, 0.44f, new GoTweenConfig().vector2Prop("anchoredPosition", CenterPosition).setEaseType(GoEaseType.QuadInOut));
        if (callback != null)
        {
            tween.setOnCompleteHandler(delegate { callback(); });
        }
    }

    private void CloseMenu(List<UIObject> outList, Action callback)
    {
        // Fades out the container and hides outList once the fade ends. In parallel, the logo bar
        // tweens to Y 1 over 0.3 seconds after a 0.15 second delay; callback follows that tween,
        // not the fade.
        UITransitions.FadeOut(buttonContainer.gameObject, delegate {
            HideMenuItems(outList);
        });

        float logoY = 1f;
        Go.to(logoBar.rectTransform, 0.3f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0f, logoY)).setEaseType(GoEaseType.QuadInOut).setDelay(0.15f))
            .setOnCompleteHandler(delegate {
                if(callback != null)
                {
                    callback();
                }
            });
    }

    private void OpenMenu(List<UIObject> inList, Action callback)
    {
        // Switches inList on at once and fades the container in while the logo bar tweens to the
        // list height; the return and exit swap and the currentButtons update wait for that 0.2
        // second tween.
        UITransitions.FadeIn(buttonContainer.gameObject, 0.3f, callback, 0.15f, true);
        float y = SwitchInMenuItems(inList);
        Go.to(logoBar.rectTransform, 0.2f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0f, y)).setEaseType(GoEaseType.QuadInOut))
        .setOnCompleteHandler(delegate {
            if (inList != mainMenuButtons)
            {
                UITransitions.FadeIn(returnButton.gameObject);
                UITransitions.FadeOut(exitButton.gameObject);
            }
            currentButtons = inList;
            });
    }

    private void FadeSwapMenuItems(List<UIObject> outList, List<UIObject> inList, Action callback)
    {
        // Runs each step in turn: fade out, swap the lists, tween the logo bar 0.22 seconds to the
        // new height, then fade the container in and call callback. currentButtons keeps the old
        // list until the tween ends.
        UITransitions.FadeOut(buttonContainer.gameObject, delegate {
            HideMenuItems(outList);
            float y = SwitchInMenuItems(inList);

            Go.to(logoBar.rectTransform, 0.22f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0f, y)).setEaseType(GoEaseType.QuadInOut))
                .setOnCompleteHandler(delegate {
                UITransitions.FadeIn(buttonContainer.gameObject, callback, 0f);
                if (inList != mainMenuButtons)
                {
                    UITransitions.FadeIn(returnButton.gameObject);
                    UITransitions.FadeOut(exitButton.gameObject);
                }
                currentButtons = inList;
                });
        });
    }

    private void FadeSwapMenuItemsAllAtOnce(List<UIObject> outList, List<UIObject> inList, Action callback)
    {
        // Unlike FadeSwapMenuItems, the logo bar tween starts now, alongside a 0.1 second
        // fade-out. Its target comes from CalculateLogoBarHeight because inList is not switched in
        // yet. Until the fade-out ends, currentButtons still holds outList.
        UITransitions.FadeOut(buttonContainer.gameObject, 0.1f, delegate {
            HideMenuItems(outList);
            SwitchInMenuItems(inList);
            UITransitions.FadeIn(buttonContainer.gameObject, callback, 0f);
            // Any list other than the main one brings in Return and fades out Exit.
            if (inList != mainMenuButtons)
            {
                UITransitions.FadeIn(returnButton.gameObject);
                UITransitions.FadeOut(exitButton.gameObject);
            }
            currentButtons = inList;
        }, 0f, true);

        float y = CalculateLogoBarHeight(inList);
        Go.to(logoBar.rectTransform, 0.22f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0f, y)).setEaseType(GoEaseType.QuadInOut));
    }

    private float CalculateLogoBarHeight(List<UIObject> list)
    {
        // Gives the same height SwitchInMenuItems returns, without touching any button: three
        // buttons at scale 1 give 3×77+3 = 234, and an empty list gives 0.
        float height = 0f;
        foreach(UIObject item in list)
        {
            height += Mathf.RoundToInt(UIKit.ScaleYDimension(ButtonHeight));
        }
        height += list.Count;
        return height;
    }

    public void ShowUpdateNotes()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);
        // The title and notes text are taken in English whatever the current language, while the
        // button label follows it.
        Backbone.instance.mainMenu.Add(out ConfirmationDialog dialog)
            .Alignment(TextAlignmentOptions.Left)
            .Title(Parameters.values.version + " - " + SS.GetForLanguage("updateNotesTitle", "en"))
            .Text(SS.GetForLanguage("updateNotes", "en"))
            .FlatTextButton(SS.Get("letsgo"), null)
            .WidthAndHeight(800, 550)
            .Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(dialog.gameObject);
    }
}
