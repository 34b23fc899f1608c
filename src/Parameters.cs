/*
 * Holds game tuning and settings values as public fields, reached from anywhere through the static
 * values property, which reads them from the Backbone singleton's store. Besides plain fields it
 * has small lookups: resolutions filtered for the current screen mode, zone colours parsed from
 * hex strings and cached on first use, and mapping of object tags to a menu tag or menu category
 * through tagCategories.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class OptionsMenuData
{
    public string label;
    public string image;
}

public class Parameters {
    /// <summary>
    /// Returns whatever object the store holds now, not one kept in this class, so replacing the
    /// store's parameters changes what every later read sees.
    /// </summary>
    public static Parameters values {
        get { return SingletonPrefab<Backbone>.instance.store.parameters; }
    }

    public string version;
    public float bubbleHeight;
    public float bubbleSpacing;
    public float bubbleSize;
    public int bubblesToUpdatePerTick;
    public int minBarLevel;
    public int happyMoodCutoff;
    public int sadMoodCutoff;
    public int showMoodBubbleThreshold;
    public bool showDebugInfo;
    public bool cheats;
    public bool showEditor;
    public bool firstPersonMode;
    public bool showGuestMoodlets;
    /// <summary>
    /// Maps a menu category name to the tags that belong to it; both tag lookups below search it.
    /// </summary>
    public Dictionary<string, string[]> tagCategories;
    public int maxThreads;

    public int maxFloatBubbles;
    public int floatBubblesPerFrame;
    public int taskBubblesToAssignPerFrame;
    public bool reloadSoundsAtRuntime;
    public float worldSoundSpatialBlend;
    public float worldSoundDopplerLevel;
    public float defaultMinDistance;
    public float defaultMaxDistance;
    public float listenerMaxHoverHeight;
    public float spread;
    public float dryLevel;
    public float room;
    public float roomHF;
    public float roomLF;
    public float decayTime;
    public float decayHFRatio;
    public float reflectionsLevel;
    public float reflectionsDelay;
    public float reverbLevel;
    public float reverbDelay;
    public float hfReference;
    public float lfReference;
    public float diffusion;
    public float density;

    public float moveSpecStartWalkAngle;
    public float moveSpecTurnSpeed;

    // Visitor parameters
    public Dictionary<int, int> difficultyByFeedSkill;         // Required feed skill to view certain animals
    public int minViewPeriod;                                   // starting base for the index calculation
    public float viewPeriodPower;                               // exponent for the index calculation
    public float viewPeriodMultiplier;                          // multiplier for the index calculation

    // Staff Level Design
    public int minAvailableStaff;
    public int staffGenerationFrequency;
    public int roughMaxAvailableStaff;
    public float staffSkillPower;
    public int staffMaxStartingSkillAddon;
    public int staffMinTalents;
    public int staffMaxTalents;
    public Dictionary<string, int> randomSkillWeights;
    public float staffSpeedIncreasePerFitness;
    public float staffSpeedBase;
    public StaffDescriptionFitter staffDescriptionFitter;
    public Dictionary<string, float> alphaCutoffByTexture;

    // Staff parameters
    public float minStaffWorkSpeed;

    public List<string> resolutions;
    public List<ScenarioSetup> sandboxPresets;
    public float sandboxSideObjectivePrestigeRewardFrequency;
    public float sandboxSideObjectivePrestigeRewardModifier;
    public float sandboxSideObjectiveMoneyRewardModifier;
    public float sandboxSideObjectiveMoneyAdvanceModifier;

    /// <summary>
    /// Hex colour strings that GetZoneColor converts with Utility.ColorFromHex.
    /// </summary>
    public string[] zoneColors;
    /// <summary>
    /// Parsed cache of zoneColors, filled once on the first GetZoneColor call; later changes to
    /// zoneColors are not picked up after that.
    /// </summary>
    private Color[] actualZoneColors;

    public float minZoomOutHideSize;

    /// <summary>
    /// Each entry uses the same resolution string as both the label and the value of the dropdown
    /// item.
    /// </summary>
    public List<DropdownData> GetResolutions()
    {
        List<DropdownData> result = new List<DropdownData>();
        foreach (string resolutionString in resolutions)
        {
            // Only in exclusive fullscreen are resolutions whose aspect ratio does not match the
            // native one, as Backbone judges it, left out. In other modes the whole list is
            // offered.
            if (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen &&
                !SingletonPrefab<Backbone>.instance.AspectRatioMatchesNative(resolutionString))
                continue;

            result.Add(new DropdownData(resolutionString, resolutionString));
        }
        return result;
    }

    public Color GetZoneColor(int n)
    {
        if (actualZoneColors == null)
        {
            actualZoneColors = new Color[zoneColors.Length];
            for (int i = 0; i < zoneColors.Length; i++)
            {
                actualZoneColors[i] = Utility.ColorFromHex(zoneColors[i]);
            }
        }

        // Zone numbers wrap around the palette, starting at 1. With 4 colours, n = 1 gives index
        // 0, n = 4 gives index 3, n = 5 gives index 0 again and n = 6 gives index 1.
        return actualZoneColors[(n - 1) % actualZoneColors.Length];
    }

    /// <summary>
    /// The outer loop runs over the given tags, so the first tag in list order that appears in any
    /// category wins, whichever category holds it. Returns null for an empty list or when no tag
    /// matches.
    /// </summary>
    internal string GetMenuTagForTags(List<string> tags)
    {
        foreach (string tag in tags)
        {
            foreach (string[] categoryTags in tagCategories.Values)
            {
                if (categoryTags.Contains(tag))
                {
                    return tag;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the category key rather than the tag. Tags are checked in list order, and for each
    /// tag the categories are checked in dictionary order, so a tag listed under several categories
    /// gives the first one found.
    /// </summary>
    internal string GetMenuButtonForTags(List<string> tags)
    {
        foreach (string tag in tags)
        {
            foreach (string category in tagCategories.Keys)
            {
                if (tagCategories[category].Contains(tag))
                {
                    return category;
                }
            }
        }
        return null;
    }
}
