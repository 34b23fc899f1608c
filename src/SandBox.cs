/*
 * Sandbox new game screen with a row of difficulty toggles, a row of preset toggles plus a custom
 * one, a row of option buttons per scenario setting, a seed field and a start button. Choosing a
 * preset replaces currentSetup and pushes its values into the setting rows. Choosing a value in a
 * row turns the setup into a custom copy and switches the custom toggle on. Difficulty, last
 * preset and custom setup are saved to GlobalSave as they change and read back when the UI is
 * built. StartGame combines setup, difficulty and seed into a Model and loads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public class SandBox : BackgroundImage
{
    /// <summary>
    /// Built-in difficulties step the same amount on all four fields: easy -1, normal 0, hard 1,
    /// brutal 2.
    /// </summary>
    public static DifficultyPreset easy = new DifficultyPreset()
    {
        id = "easy",
        costs = -1,
        animalFragility = -1,
        guestDifficulty = -1,
        breakdowns = -1
    };

    public static DifficultyPreset normal = new DifficultyPreset()
    {
        id = "normal",
        costs = 0,
        animalFragility = 0,
        guestDifficulty = 0,
        breakdowns = 0
    };
    
    public static DifficultyPreset hard = new DifficultyPreset()
    {
        id = "hard",
        costs = 1,
        animalFragility = 1,
        guestDifficulty = 1,
        breakdowns = 1
    };
    
    public static DifficultyPreset brutal = new DifficultyPreset()
    {
        id = "brutal",
        costs = 2,
        animalFragility = 2,
        guestDifficulty = 2,
        breakdowns = 2
    };

    /// <summary>
    /// The four built-in difficulties, keyed by their id strings.
    /// </summary>
    public static Dictionary<string, DifficultyPreset> DifficultyById = new Dictionary<string, DifficultyPreset>
    {
        { easy.id, easy },
        { normal.id, normal },
        { hard.id, hard },
        { brutal.id, brutal }
    };
    
    /// <summary>
    /// Pool of PresetButton instances, created through CreatePreset.
    /// </summary>
    private ObjectPoolContainer presetPool;
    private ToggleGroup presetToggle;
    
    /// <summary>
    /// Built-in scenario presets by id, filled from Parameters.values.sandboxPresets. SetSetting
    /// clones from here, and the startup code reads "standard" from it, so that id has to be
    /// present.
    /// </summary>
    private Dictionary<string, ScenarioSetup> presetById = new Dictionary<string, ScenarioSetup>();
    private Layout presetLayout;
    private PresetButton customPreset;
    
    private Layout settingsLayout;

    /// <summary>
    /// All setting rows in display order. UpdateSettings pushes currentSetup into each of them.
    /// </summary>
    private List<ScenarioSetupRow> settingList;

    private FlatTextToggleButton easyDifficulty;
    private FlatTextToggleButton normalDifficulty;
    private FlatTextToggleButton hardDifficulty;
    private FlatTextToggleButton brutalDifficulty;
    private FlatTextToggleButton customDifficulty;
    private ToggleGroup difficultyToggle;

    /// <summary>
    /// Assigned only in SetDifficulty, which each difficulty toggle calls when it is switched on.
    /// </summary>
    private DifficultyPreset currentDifficulty;
    /// <summary>
    /// One button per preset id, plus the custom button under "custom". Used at startup to switch
    /// on the saved preset.
    /// </summary>
    private Dictionary<string, PresetButton> presetButtonById = new Dictionary<string, PresetButton>();
    /// <summary>
    /// Setup used by StartGame. It is either a preset object from presetById, shared and not
    /// copied, or a custom copy. SetSetting clones it before editing unless its id is "custom".
    /// </summary>
    private ScenarioSetup currentSetup;

    private FlatTextButton startGameButton;
    private InputWrapper seedText;
    private ScenarioSetupRow randomiseRow;
    /// <summary>
    /// Set at the end of CreateScenarioSetupUI, so OnEnable skips its resync during the first
    /// build.
    /// </summary>
    private bool initialised;

    public override void CreateUI()
    {
        base.CreateUI();
        
        Add(out presetPool)
            .SetCreateMethod(CreatePreset)
            .Finish();
        
        // The difficulty part runs first. It restores the saved difficulty, which sets
        // currentDifficulty before the scenario part is built.
        CreateDifficultyUI();
        CreateScenarioSetupUI();
    }

    private void CreateScenarioSetupUI()
    {
        #region presets
        Add(out presetLayout)
            .Horizontal()
            .Spacing(1)
            .ChildAlignment(TextAnchor.MiddleCenter)
            .DisableChildForceExpandWidth()
            .Anchor(UIAnchor.UpperCenter)
            .Pivot(UIAnchor.MiddleCenter)
            .Y(-100)
            .DisableContentSizeFitter()
            .Height(55)
        
            //title
            .OpenStyle(StyleSheet.DifficultyTitle)
            .Add<TextWrapperPanel>()
                .Text(SS.Get("sandboxPresets"))
                .Margin(5, 5, 5, 5)
                .Alignment(TextAlignmentOptions.Midline)
                .Width(175)
                .Finish()
            .CloseStyle()
            .Finish();
        
        presetToggle = presetLayout.gameObject.AddComponent<ToggleGroup>();
        
        // With switch-off disabled, the group keeps one preset toggle on once one is on.
        presetToggle.allowSwitchOff = false;
        
        settingList = new List<ScenarioSetupRow>();
        
        //settings
        Add(out settingsLayout)
            .Vertical()
            .Spacing(10)
            .ChildAlignment(TextAnchor.UpperCenter)
            .DisableChildForceExpandWidth()
            .Anchor(UIAnchor.UpperCenter)
            .Pivot(UIAnchor.MiddleLeft)
            .Y(-200)
            .DisableContentSizeFitter()
            .Finish();
        
        // Each row gets one button per integer from min to max inclusive. So startRank gets 12
        // numbered buttons, 1 to 12, at width 75; fishAvailability gets 4 buttons for -1 to 2;
        // each 0 to 1 row gets two. These ids must match public int fields of ScenarioSetup,
        // because rows read and write them by name.
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "startRank", 1, 12, true, 75));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "fishAvailability", -1, 2));
        // The randomise row is kept in a field so ShowHideRandomiseRow can fade it.
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>(out randomiseRow).SetScenarioSetting(this, "randomise", 0, 1));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "equipmentAvailability", 0, 1));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "sideObjectives", -1, 1));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "trades", -1, 1));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "merchants", -1, 1));
        settingList.Add(settingsLayout.Add<ScenarioSetupRow>().SetScenarioSetting(this, "unlimitedMoney", 0, 1));
        
        foreach (ScenarioSetupRow row in settingList)
        {
            row.Finish();
        }
        
        OpenStyle(StyleSheet.SandboxButton)
            .Add(out startGameButton)
                .Text(SS.Get("startGame"))
                .OnClick(StartGame)
                .Anchor(UIAnchor.UpperCenter)
                .Pivot(UIAnchor.MiddleCenter)
                .Y(-820)
                .Width(200)
                .Height(75)
                .Finish()
            .CloseStyle();
        
        OpenStyle(StyleSheet.MainMenuButtons)
            .CloseStyle();
        
        #endregion
        
        #region seed

        Add<Layout>()
            .Horizontal()
            .Spacing(1)
            .ChildAlignment(TextAnchor.MiddleCenter)
            .DisableChildForceExpandWidth()
            .Anchor(UIAnchor.LowerCenter)
            .Pivot(UIAnchor.MiddleCenter)
            .Y(174)
            .DisableContentSizeFitter()
            .Height(55)
        
            //title
            .OpenStyle(StyleSheet.DifficultyTitle)
            .Add<TextWrapperPanel>()
                .Text(SS.Get("seedTitle"))
                .Alignment(TextAlignmentOptions.Midline)
                .Margin(5, 5, 5, 5)
                .Width(175)
                .Finish()
            .CloseStyle()
        
            .OpenStyle(StyleSheet.DifficultyButtons)
                .Add<BackgroundImage>()
                    .Width(175)
                    .Height(55)
                    .Add(out seedText)
                        .Margin(5, 5, 5, 5)
                        .Alignment(TextAlignmentOptions.Midline)
                        .Anchor(UIAnchor.LowerCenter)
                        .Pivot(UIAnchor.MiddleCenter)
                        .Finish()
                    .Finish()
                .CloseStyle()
            .Finish();
        
        // Fills the seed field with a random number before any preset is applied.
        RandomiseSeed();
        
        #endregion
        
        // One pooled button per configured preset, labelled from the string table by preset id and
        // indexed by id in both dictionaries.
        foreach (var preset in Parameters.values.sandboxPresets)
        {
            presetById[preset.id] = preset;

            PresetButton instance = presetPool.GetInstance<PresetButton>();
            instance.rectTransform.SetParent(presetLayout.rectTransform);
            
            instance.SetPreset(this, preset).Text(SS.Get(preset.id));

            presetButtonById[preset.id] = instance;
        }
        
        // The custom preset starts from the saved custom setup. When nothing is saved it starts
        // from a clone of "standard", which Clone gives the id "custom".
        ScenarioSetup customSetupOrCopyOfLastSetup = GlobalSave.instance.GetGenericSetting("sandboxCustomSetup", presetById["standard"].Clone());
        
        OpenStyle(StyleSheet.DifficultyButtons);
        presetLayout.Add(out customPreset)
            .SetPreset(this, customSetupOrCopyOfLastSetup)
            .Text(SS.Get("custom"))
            .SetToggleGroup(presetToggle)
            .Width(155)
            .Finish();
        CloseStyle();
        
        presetButtonById["custom"] = customPreset;
        
        // Restores the last chosen preset, defaulting to "standard". A saved id missing from
        // presetButtonById, or from presetById for non-custom ids, makes the lookups below throw
        // KeyNotFoundException.
        string initialPreset = GlobalSave.instance.GetGenericSetting("sandboxLastPreset", "standard");

        if (initialPreset == "custom")
        {
            // The rows are updated here because SetPreset's custom branch, reached when the toggle
            // turns on below, does not call UpdateSettings.
            currentSetup = customSetupOrCopyOfLastSetup;

            UpdateSettings();
        }
        else
        {
            // For a built-in preset, the toggle switched on below calls SetPreset, which refreshes
            // the rows.
            currentSetup = presetById[initialPreset];
        }
        
        // Switching the saved preset's toggle on goes through PresetButton to SetPreset, so the
        // choice is saved again and currentSetup is settled.
        presetButtonById[initialPreset].isOn = true;
        
        initialised = true;
    }

    /// <summary>
    /// The model is built before the bounce, so nothing changed during the 0.4 + 0.1 + 0.07 s of
    /// tweens and the 0.2 s delay reaches it. The button stays disabled until just before Load.
    /// </summary>
    private void StartGame()
    {
        Backbone.instance.PlaySound("click_level_item");
        
        startGameButton.interactable = false;
        
        Model newGameModel = CreateGameWithCurrentSettings();
        
        Go.to(startGameButton.rectTransform, 0.4f, 
                new GoTweenConfig().scale(Vector3.one * 0.95f, false).setEaseType(GoEaseType.CubicOut))
            .setOnCompleteHandler(t =>
            {
                Go.to(startGameButton.rectTransform, 0.1f, 
                        new GoTweenConfig().scale(Vector3.one * 1.02f, false).setEaseType(GoEaseType.QuadOut))
                    .setOnCompleteHandler(t2 =>
                    {
                        Go.to(startGameButton.rectTransform, 0.07f, 
                                new GoTweenConfig().scale(Vector3.one * 1f, false).setEaseType(GoEaseType.QuadIn))
                            .setOnCompleteHandler(t3 =>
                            {
                                StartCoroutine(Utility.DoWithDelay(0.2f, () =>
                                {
                                    startGameButton.interactable = true;
                                    
                                    Backbone.instance.Load(newGameModel);
                                }));
                            });
                    });
            });
    }

    private void CreateDifficultyUI()
    {
        #region difficulty

        // The difficulty group disallows switch-off, so one difficulty stays on once chosen.
        Add(out Layout difficultyLayout);
        
        difficultyToggle = difficultyLayout.gameObject.AddComponent<ToggleGroup>();
        
        difficultyToggle.allowSwitchOff = false;
        
        difficultyLayout.Horizontal()
            .Spacing(1)
            .ChildAlignment(TextAnchor.MiddleCenter)
            .DisableChildForceExpandWidth()
            .Anchor(UIAnchor.LowerCenter)
            .Pivot(UIAnchor.MiddleCenter)
            .Y(55)
            .DisableContentSizeFitter()
            .Height(55)
        
            //title
            .OpenStyle(StyleSheet.DifficultyTitle)
            .Add<TextWrapperPanel>()
                .Margin(5, 5, 5, 5)
                .Text(SS.Get("difficultyTitle"))
                .Alignment(TextAlignmentOptions.Midline)
                .Width(175)
                .Finish()
            .CloseStyle()
        
            .OpenStyle(StyleSheet.DifficultyButtons)
                .Add(out easyDifficulty)
                    .Text(SS.Get("difficultyEasy"))
                    .Margin(5, 5, 5, 5)
                    .SetToggleGroup(difficultyToggle)
                    .OnValueChanged(b =>
                    {
                        // Each difficulty toggle acts only when switched on, passing its static
                        // preset to SetDifficulty. It shows a string table tooltip while hovered.
                        if (b)
                        {
                            SetDifficulty(easy);
                        }
                    })
                    .SetOnPointerEnter(() =>
                    {
                        ShowTooltip(SS.Get("easyDifficulty"), easyDifficulty);
                    })
                    .SetOnPointerExit(() =>
                    {
                        HideTooltip(easyDifficulty);
                    })
                    .Width(155)
                    .Finish()
        
                .Add(out normalDifficulty)
                    .Text(SS.Get("difficultyNormal"))
                    .Margin(5, 5, 5, 5)
                    .SetToggleGroup(difficultyToggle)
                    .OnValueChanged(b =>
                    {
                        if (b)
                        {
                            SetDifficulty(normal);
                        }
                    })
                    .SetOnPointerEnter(() =>
                    {
                        ShowTooltip(SS.Get("normalDifficulty"), normalDifficulty);
                    })
                    .SetOnPointerExit(() =>
                    {
                        HideTooltip(normalDifficulty);
                    })
                    .Width(155)
                    .Finish()
        
                .Add(out hardDifficulty)
                    .Text(SS.Get("difficultyHard"))
                    .Margin(5, 5, 5, 5)
                    .SetToggleGroup(difficultyToggle)
                    .OnValueChanged(b =>
                    {
                        if (b)
                        {
                            SetDifficulty(hard);
                        }
                    })
                    .SetOnPointerEnter(() =>
                    {
                        ShowTooltip(SS.Get("hardDifficulty"), hardDifficulty);
                    })
                    .SetOnPointerExit(() =>
                    {
                        HideTooltip(hardDifficulty);
                    })
                    .Width(155)
                    .Finish()
        
                .Add(out brutalDifficulty)
                    .Text(SS.Get("difficultyBrutal"))
                    .Margin(5, 5, 5, 5)
                    .SetToggleGroup(difficultyToggle)
                    .OnValueChanged(b =>
                    {
                        if (b)
                        {
                            SetDifficulty(brutal);
                        }
                    })
                    .SetOnPointerEnter(() =>
                    {
                        ShowTooltip(SS.Get("brutalDifficulty"), brutalDifficulty);
                    })
                    .SetOnPointerExit(() =>
                    {
                        HideTooltip(brutalDifficulty);
                    })
                    .Width(155)
                    .Finish()
            .CloseStyle()
            .Finish();

        #endregion
        
        SetDifficultyBasedOnSavedValue();
    }
    
    /// <summary>
    /// Shows text in the main menu tooltip at once, tied to reference. HideTooltip hides it for the
    /// same reference.
    /// </summary>
    public static void ShowTooltip(string v, object reference)
    {
        Backbone.instance.mainMenu.mainMenuTooltip.SetTooltipNow(v, reference, true);
    }
    
    public static void HideTooltip(object reference)
    {
        Backbone.instance.mainMenu.mainMenuTooltip.HideTooltip(reference);
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Create method for presetPool: a styled button in the preset toggle group, parented under the
    /// preset row.
    /// </summary>
    private PresetButton CreatePreset()
    {
        OpenStyle(StyleSheet.DifficultyButtons);
        
        presetLayout.Add(out PresetButton button)
            .SetToggleGroup(presetToggle)
            .Width(155)
            .Finish();
        
        CloseStyle();

        button.rectTransform.SetParent(presetLayout.rectTransform);

        return button;
    }

    /// <summary>
    /// Called by a PresetButton when it turns on, and saves its id as the last preset. For custom,
    /// currentSetup is cloned, so the custom setup takes the values currently shown and the rows
    /// already match. A built-in preset becomes currentSetup directly, and the rows are refreshed.
    /// </summary>
    public void SetPreset(ScenarioSetup preset)
    {
        GlobalSave.instance.SetGenericSetting("sandboxLastPreset", preset.id);
        
        if (preset.id == "custom")
        {
            currentSetup = currentSetup.Clone();
            
            GlobalSave.instance.SetGenericSetting("sandboxCustomSetup", currentSetup);
        }
        else
        {
            currentSetup = preset;

            UpdateSettings();
        }
    }

    private void UpdateSettings()
    {
        foreach (var row in settingList)
        {
            row.UpdateValue(currentSetup);
        }
        
        ShowHideRandomiseRow();
    }

    /// <summary>
    /// Called by a row when one of its buttons turns on. A built-in setup is first swapped for a
    /// fresh clone with id "custom", leaving the shared preset unchanged. For example, picking 5
    /// for startRank while "standard" is active gives a custom copy with startRank 5. The custom
    /// toggle is then switched on and the setup saved.
    /// </summary>
    internal void SetSetting(string settingId, int v)
    {
        if (currentSetup.id != "custom")
        {
            currentSetup = presetById[currentSetup.id].Clone();
        }
        
        currentSetup.SetSetting(settingId, v);

        // If this changes the toggle, PresetButton calls SetPreset for custom, which clones
        // currentSetup once more and saves it.
        customPreset.isOn = true;
        
        GlobalSave.instance.SetGenericSetting("sandboxCustomSetup", currentSetup);
        
        ShowHideRandomiseRow();
    }

    private void ShowHideRandomiseRow()
    {
        // The randomise row is faded out while fishAvailability is 2 and shown otherwise. Only its
        // alpha changes.
        randomiseRow.canvasGroup.alpha = currentSetup.fishAvailability == 2 ? 0 : 1;
    }

    private void SetDifficultyBasedOnSavedValue()
    {
        // All toggles go off first, so switching the saved one on is a real change that reaches
        // SetDifficulty. An unrecognised saved id leaves every toggle off and currentDifficulty
        // unchanged.
        difficultyToggle.SetAllTogglesOff();

        string savedDifficulty = GlobalSave.instance.GetGenericSetting("currentCampaignDifficulty", "normal");
        
        if (savedDifficulty == "easy")
        {
            easyDifficulty.isOn = true;
        }
        else if (savedDifficulty == "normal")
        {
            normalDifficulty.isOn = true;
        }
        else if (savedDifficulty == "hard")
        {
            hardDifficulty.isOn = true;
        }
        else if (savedDifficulty == "brutal")
        {
            brutalDifficulty.isOn = true;
        }
    }

    private void SetDifficulty(DifficultyPreset difficulty)
    {
        currentDifficulty = difficulty;
        
        // Saved under "currentCampaignDifficulty", the same key that
        // SetDifficultyBasedOnSavedValue reads.
        GlobalSave.instance.SetGenericSetting("currentCampaignDifficulty", difficulty.id);

        if (difficulty.id == "custom")
        {
            GlobalSave.instance.SetGenericSetting("sandboxCustomDifficulty", difficulty);
        }
    }

    public void OnEnable()
    {
        base.OnEnable();

        // After the first build, each re-enable resyncs the difficulty toggles with the saved
        // value one frame later.
        if (initialised)
        {
            StartCoroutine(Utility.DoInOneFrame(() =>
            {
                SetDifficultyBasedOnSavedValue();
            }));
        }
    }

    private Model CreateGameWithCurrentSettings()
    {
        return Model.CreateSandBoxWithSettingsAndDifficulty(currentSetup, currentDifficulty, ConvertToASeed(seedText.GetText()));
    }

    /// <summary>
    /// The seed is the sum of the character codes. For example, "123" gives 49 + 50 + 51 = 150,
    /// "321" gives the same, and empty text gives 0.
    /// </summary>
    private int ConvertToASeed(string v)
    {
        int hash = 0;

        foreach (var c in v)
        {
            hash += c;
        }

        return hash;
    }

    private void RandomiseSeed()
    {
        // Random.Range with int bounds excludes the upper one, so the text is a number from 0 to
        // 99999999.
        seedText.Text(UnityEngine.Random.Range(0, 100000000).ToString());
    }
}
