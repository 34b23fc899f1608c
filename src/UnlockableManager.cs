/*
 * Tracks which object specs the player has unlocked, which still wait to be researched for each
 * point type, and which are left out of a game. unlockedSpecs holds both spec ids and the tag
 * strings those specs grant, so IsUnlocked can match a spec's unlockedBy against either. The model
 * must be set through SetModel, OnCreate or Init before anything reads rank or resources.
 * AutoUnlockStuff and SetForSandbox fill the unlocked set from the rank and the scenario settings,
 * and UpdateUnlockableSpecs builds the per-type list of research still to do. PointEarned,
 * SetCurrentResearch and SetUnlocked then move research along and queue bar updates on the render
 * thread.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class UnlockableManager
{
    private Model model;
    /// <summary>
    /// When set, PointEarned does nothing, and IsUnlocked treats every ranked spec up to the
    /// maximum rank, or any spec with an unlockedBy, as unlocked.
    /// </summary>
    public bool                                                                 everythingUnlocked;
    /// <summary>
    /// Id of the spec being researched for each point type. An entry stays after its spec is
    /// unlocked, until SetCurrentResearch replaces it or SetResearchingNothing removes it.
    /// </summary>
    public Dictionary<PointType, string>                                        currentResearch = new Dictionary<PointType, string>();
    /// <summary>
    /// Holds spec ids plus the unlock tags added by UnlockTags, so not every entry is a key of the
    /// spec store.
    /// </summary>
    public HashSet<string>                                                      unlockedSpecs   = new HashSet<string>();
    /// <summary>
    /// Spec ids left out of this game by SetForSandbox. GetUnlockedOrAvailableAtRank and
    /// IsAvailable skip them, and SetAvailable takes one back out.
    /// </summary>
    public HashSet<string>                                                      excludedSpecs   = new HashSet<string>();
    /// <summary>
    /// Per point type, the non-auto specs reachable at the current rank that are not yet unlocked.
    /// SetUnlocked removes entries, and an empty set means EverythingUnlocked for that type.
    /// </summary>
    private AutoDictionary<PointType, HashSet<ObjectSpec>>                      unlockableSpecs = new AutoDictionary<PointType, HashSet<ObjectSpec>>();
    
    public UnlockableManager()
    {
    }

    public void SetModel(Model m)
    {
        model = m;
    }

    /// <summary>
    /// Sets the model, then runs the rank-based unlocks with isDuringLoad true. This also applies
    /// the scenario's equipment and fish settings and skips the build-window reset.
    /// </summary>
    internal void OnCreate(Model m)
    {
        model = m;
        AutoUnlockStuff(true);
    }

    /// <summary>
    /// Adds each unlock tag to unlockedSpecs, so other specs whose unlockedBy names that tag count
    /// as unlocked in IsUnlocked. Does nothing when the spec has no unlockable or no tags.
    /// </summary>
    public void UnlockTags(ObjectSpec spec)
    {
        if(spec.unlockable != null)
        {
            if(spec.unlockable.unlockTags != null)
            {
                foreach(string tag in spec.unlockable.unlockTags)
                {
                    unlockedSpecs.Add(tag);
                }
            }
        }
    }

    public void AutoUnlockStuff(bool isDuringLoad = false)
    {
        // Auto-unlock specs become unlocked as soon as the rank reaches them. With orBelow true,
        // rank 2 covers every availableLevel from 1 to 3.
        List<ObjectSpec> availableItems = GetUnlockedOrAvailableAtRank(model.playerData.resources.rankNumber, true, true);
        foreach (ObjectSpec spec in availableItems)
        {
            UnlockSingleSpecInternal(spec, isDuringLoad);
        }

        // Non-auto specs at or below the rank are unlocked only if unlockedSpecs already holds
        // their modified id.
        List<ObjectSpec> availableAutoCandidateItems = GetUnlockedOrAvailableAtRank(model.playerData.resources.rankNumber, false, true);

        foreach (ObjectSpec spec in availableAutoCandidateItems)
        {
            if (unlockedSpecs.Contains(spec.GetModifiedId()))
            {
                UnlockSingleSpecInternal(spec, isDuringLoad);
            }
        }

        // Iterates a copy because UnlockTags adds to unlockedSpecs, and changing a HashSet while
        // enumerating it throws. This reapplies the tags of every unlocked spec that is still in
        // the store.
        foreach (string id in new HashSet<string>(unlockedSpecs))
        {
            if(SingletonPrefab<Backbone>.instance.store.allObjectSpecs.ContainsKey(id))
            {
                ObjectSpec spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[id];
                UnlockTags(spec);
            }
        }
        // Scenario settings apply only during load. equipmentAvailability 1 unlocks every ranked
        // auto spec and every non-auto Science spec, and fishAvailability 2 unlocks every animal.
        if (isDuringLoad)
        {
            if (model.scenarioSetup != null)
            {
                if (model.scenarioSetup.equipmentAvailability == 1)
                {
                    foreach (ObjectSpec os in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
                    {
                        if (os.unlockable != null)
                        {
                            // && binds tighter than ||, so this reads as (auto and ranked) or (not
                            // auto and Science).
                            if (os.unlockable.autoUnlock && os.unlockable.availableLevel != 0 || !os.unlockable.autoUnlock && (os.unlockable.type == PointType.Science))
                            {
                                SetUnlocked(os, isDuringLoad);
                            }
                        }
                    }
                }

                if (model.scenarioSetup.fishAvailability == 2)
                {
                    foreach (ObjectSpec os in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag(new string[] { "animal" }))
                    {
                        if (os.unlockable != null)
                        {
                            SetUnlocked(os, isDuringLoad);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lists specs that have an unlockable, are not excluded, have availableLevel above zero and
    /// have autoUnlock equal to auto. availableLevel runs one above rankNumber, so rank 2 matches
    /// level 3 only with orBelow false, and levels 1 to 3 with orBelow true. excludeAlreadyUnlocked
    /// also drops specs whose id is in unlockedSpecs.
    /// </summary>
    internal List<ObjectSpec> GetUnlockedOrAvailableAtRank(int rankNumber, bool auto, bool orBelow, bool excludeAlreadyUnlocked = false)
    {
        List<ObjectSpec> newSpecs = new List<ObjectSpec>();
        foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
        {
            if (spec.unlockable != null)
            {
                if (!excludedSpecs.Contains(spec.id))
                {
                    if (spec.unlockable.availableLevel > 0)
                    {
                        if (auto == spec.unlockable.autoUnlock)
                        {
                            if (!excludeAlreadyUnlocked || !unlockedSpecs.Contains(spec.id))
                            { 
                                if(orBelow ? spec.unlockable.availableLevel <= rankNumber + 1 : spec.unlockable.availableLevel == rankNumber + 1)
                                {
                                    newSpecs.Add(spec);
                                }
                            }
                        }
                    }
                }
            }
        }
        return newSpecs;
    }

    /// <summary>
    /// Sets the model and fills unlockableSpecs from the current rank; call before
    /// EverythingUnlocked or PointEarned rely on that list.
    /// </summary>
    public void Init(Model m)
    {
        model = m;
        UpdateUnlockableSpecs();
    }

    /// <summary>
    /// Only adds. Non-auto specs up to rank plus one that are not unlocked go into their type's
    /// set, and the HashSet ignores any already there. Call again after the rank changes or an
    /// exclusion is lifted.
    /// </summary>
    public void UpdateUnlockableSpecs()
    {
        foreach (var spec in GetUnlockedOrAvailableAtRank(model.playerData.resources.rankNumber, false, true))
        {
            if(!unlockedSpecs.Contains(spec.id))
            {
                unlockableSpecs[spec.unlockable.type].Add(spec);
            }
        }
    }

    /// <summary>
    /// Unlocks the spec and takes it out of the research list for its type. The spec must have an
    /// unlockable, since its type picks the set.
    /// </summary>
    public void SetUnlocked(ObjectSpec spec, bool isDuringLoad = false)
    {
        UnlockSingleSpecInternal(spec, isDuringLoad);
        unlockableSpecs[spec.unlockable.type].Remove(spec);
    }

    public void SetUnlocked(string specId)
    {
        // The id must be a key of the spec store, or the indexer throws.
        SetUnlocked(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[specId]);
    }

    /// <summary>
    /// Records the id and its tags. Outside load, and only when the build window exists, clears the
    /// build window's last selected button on the render thread.
    /// </summary>
    private void UnlockSingleSpecInternal(ObjectSpec spec, bool isDuringLoad = false)
    {
        unlockedSpecs.Add(spec.id);
        UnlockTags(spec);
        if (!isDuringLoad)
        {
            if (SingletonPrefab<Backbone>.instance.gameUI != null && SingletonPrefab<Backbone>.instance.gameUI.buildWindow != null)
            {
                RenderThread.Do(() =>
                {
                    SingletonPrefab<Backbone>.instance.gameUI.buildWindow.lastSelectedButton = null;
                });
            }
        }
    }

    /// <summary>
    /// With everythingUnlocked set, a spec counts as unlocked if its availableLevel is non-zero and
    /// at most maxRank, or if it has any unlockedBy. Otherwise a spec is unlocked when its id is
    /// recorded, when it has no unlockable, or when its unlockedBy id or tag is recorded.
    /// </summary>
    public bool IsUnlocked(ObjectSpec spec)
    {
        if (everythingUnlocked)
        {
            if (spec.unlockable != null)
            {
                if(spec.unlockable.availableLevel != 0 && spec.unlockable.availableLevel <= model.gameParameters.maxRank)
                { 
                    return true;
                }
                else if(spec.unlockable.unlockedBy != null)
                {
                    return true;
                }
            }
        }
        return unlockedSpecs.Contains(spec.id) || spec.unlockable == null || unlockedSpecs.Contains(spec.unlockable.unlockedBy);
    }

    /// <summary>
    /// True for specs the player can pick for research: non-auto, ranked above zero and not
    /// excluded. Rank is not checked here.
    /// </summary>
    internal bool IsAvailable(ObjectSpec spec)
    {
        return spec.unlockable != null && !excludedSpecs.Contains(spec.id) && spec.unlockable.availableLevel > 0 && !spec.unlockable.autoUnlock;
    }

    /// <summary>
    /// Counts unlocked spec ids carrying the tag; TryGetValue skips tag entries that are not store
    /// keys.
    /// </summary>
    internal int GetNumberUnlocked(string tag)
    {
        int count = 0;
        foreach (string id in unlockedSpecs)
        {
            ObjectSpec spec;
            if(SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(id, out spec))
            { 
                if(spec.HasTag(tag))
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Called for each point earned of a type. Sets that type's Earned flag (Science gives
    /// scienceEarned) and stops if nothing is left to research. If nothing is being researched, it
    /// asks the player to choose. Otherwise it updates the progress bar and, once points reach the
    /// cost, unlocks the spec and asks for the next choice.
    /// </summary>
    internal void PointEarned(PointType type)
    {
        if(everythingUnlocked)
        {
            return;
        }
        model.playerData.values[type.ToString().ToLowerInvariant() + "Earned"] = 1;
        if(EverythingUnlocked(type))
        {
            return;
        }
        if(!currentResearch.ContainsKey(type))
        {
            ChooseNewResearch(type);
        }
        else
        {
            // Captured before the unlock so that SetUnlocked gets the spec that was finished.
            ObjectSpec researching = GetCurrentResearch(type);
            RenderThread.Do(() =>
            {
                SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[type].SetProgress(GetCurrentProgress(type));
            });

            if (FinishedCurrent(type))
            {
                SetUnlocked(researching);
                // currentResearch still names the finished spec, so the next SetCurrentResearch
                // sees it as unlocked and restarts points at 1.
                ChooseNewResearch(type);
            }
        }
    }

    /// <summary>
    /// Lifts an exclusion and re-adds the spec to its type's research list if it is reachable and
    /// not unlocked.
    /// </summary>
    internal void SetAvailable(string available)
    {
        excludedSpecs.Remove(available);
        UpdateUnlockableSpecs();
    }

    /// <summary>
    /// Runs only when the model is shown in the game UI, and adds at most one research pause per
    /// type. The forced pause opens the research window for the type and uses the lowercase type
    /// name as its image.
    /// </summary>
    private void ChooseNewResearch(PointType type)
    {
        if (model.assignedToGameUI && !model.dateAndTimeData.IsResearchForcePausedAlready(type))
        {
            model.dateAndTimeData.AddForcedPausedState(new ForcedPause() { statementCode = "chooseResearchForcedPause", image = type.ToString().ToLowerInvariant(), ignoreColorBlock = true, researchWindow = type });
        }
    }

    /// <summary>
    /// Returns non-auto specs of one point type whose availableLevel is rankNumber + 1. Excluded
    /// specs are not filtered out here.
    /// </summary>
    internal List<ObjectSpec> GetUnlockablesAtRank(int rankNumber, PointType pointType)
    {
        List<ObjectSpec> specs = new List<ObjectSpec>();
        foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
        {
            if (spec.unlockable != null)
            {
                if (spec.unlockable.type == pointType)
                {
                    if (spec.unlockable.availableLevel == rankNumber + 1 && !spec.unlockable.autoUnlock)
                    {
                        specs.Add(spec);
                    }
                }
            }
        }
        return specs;
    }

    /// <summary>
    /// Points restart at 1 when nothing was being researched or the previous spec is already
    /// unlocked. Switching away from unfinished research keeps half the points, so 40 points become
    /// 20. The bar update is queued on the render thread.
    /// </summary>
    internal void SetCurrentResearch(ObjectSpec spec)
    {
        PointType type = spec.unlockable.type;
        ObjectSpec current = GetCurrentResearch(type);
        if (current == null || IsUnlocked(current))
        {
            model.playerData.resources.points[type] = 1;
        }
        else
        {
            model.playerData.resources.points[type] /= 2;
        }
        currentResearch[type] = spec.id;
        RenderThread.Do(() =>
        {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[spec.unlockable.type].SetModel(spec);
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[spec.unlockable.type].SetProgress(GetCurrentProgress(spec.unlockable.type));
        });
    }

    /// <summary>
    /// Clears the research for the type, zeroes its points and shows the empty state on its bar.
    /// </summary>
    internal void SetResearchingNothing(PointType pointType)
    {
        currentResearch.Remove(pointType);
        model.playerData.resources.points[pointType] = 0;
        RenderThread.Do(() =>
        {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[pointType].NothingResearching();
        });
    }

    /// <summary>
    /// Null when nothing is being researched for the type; a recorded id must be a store key.
    /// </summary>
    public ObjectSpec GetCurrentResearch(PointType type)
    {
        string id;
        if(currentResearch.TryGetValue(type, out id))
        {
            return SingletonPrefab<Backbone>.instance.store.allObjectSpecs[id];
        }
        return null;
    }

    /// <summary>
    /// Fraction of the cost earned so far: 30 points against a cost of 120 gives 0.25. Returns zero
    /// when there is no research.
    /// </summary>
    internal float GetCurrentProgress(PointType pointType)
    {
        ObjectSpec current = GetCurrentResearch(pointType);
        if(current == null)
        {
            return 0;
        }
        return (float)model.playerData.resources.GetPoints(pointType) / (float)current.unlockable.GetCost(model);
    }

    /// <summary>
    /// False with no research; otherwise true once points reach or pass the cost.
    /// </summary>
    internal bool FinishedCurrent(PointType pointType)
    {
        ObjectSpec current = GetCurrentResearch(pointType);
        if(current == null)
        {
            return false;
        }
        return model.playerData.resources.GetPoints(pointType) >= current.unlockable.GetCost(model);
    }

    public bool EverythingUnlocked(PointType type)
    {
        return unlockableSpecs[type].Count == 0;
    }

    /// <summary>
    /// False if any remaining research spec of the type has availableLevel rankNumber + 1, so rank
    /// 2 is checked against level 3.
    /// </summary>
    internal bool EverythingUnlockedAtRank(int rankNumber, PointType type)
    {
        foreach(ObjectSpec os in unlockableSpecs[type])
        {
            if(os.unlockable.availableLevel - 1 == rankNumber)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns a one-element list when the id is recorded and an empty list otherwise. The store is
    /// read with its indexer, so a recorded id that is not a store key throws.
    /// </summary>
    public List<ObjectSpec> GetUnlockedSpecsById(string id)
    {
        List<ObjectSpec> specs = new List<ObjectSpec>();
        foreach (string s in unlockedSpecs)
        {
            if (s == id)
            {
                specs.Add(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[s]);
                return specs;
            }
        }
        return specs; //return empty;
    }

    /// <summary>
    /// Tag entries in unlockedSpecs are skipped because they are not store keys.
    /// </summary>
    public List<ObjectSpec> GetUnlockedSpecsByTag(string tag)
    {
        List<ObjectSpec> specs = new List<ObjectSpec>();
        foreach (string s in unlockedSpecs)
        {
            ObjectSpec spec;
            if(SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(s, out spec))
            { 
                if (spec.HasTag(tag))
                {
                    specs.Add(spec);
                }
            }
        }

        return specs;
    }

    /// <summary>
    /// Sets up a sandbox scenario in this order: exclude animals by fishAvailability, unlock
    /// animals, unlock equipment, then unlock Science research. Unlocks pass isDuringLoad true, so
    /// the interface is not touched.
    /// </summary>
    internal void SetForSandbox(ScenarioSetup setup)
    {
        
        Debug.Log("setup.fishAvailability = " + setup.fishAvailability);
        AutoDictionary<int, List<ObjectSpec>> dict = null;
        if (setup.randomise == 1)
        {
            // Groups animals by zero-based rank (availableLevel - 1). Exclusions and random
            // unlocks both draw from these lists and remove what they take, so an excluded animal
            // is never randomly unlocked.
            dict = new AutoDictionary<int, List<ObjectSpec>>();
            foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag(new string[] { "animal" }))
            {
                dict[spec.unlockable.availableLevel - 1].Add(spec);
            }
        }
        if (setup.fishAvailability < 1)
        {
            if (setup.randomise == 1)
            {

                // For each of ranks 0 to 11, GetLevelModifier gives how many random animals to
                // exclude. A rank with fewer animals than that loses all it has.
                for (int i = 0; i < 12; i++)
                {

                    var exclude = GetLevelModifier(i, setup.fishAvailability);
                    Debug.Log("Level = " + i + ", exclude = " + exclude);
                    for (int j = 0; j < exclude; j++)
                    {
                        if (dict[i].Count > 0)
                        {
                            var specToExclude = dict[i][model.RandomRange(0, dict[i].Count)];
                            Debug.Log("excluding specToExclude.id = " + specToExclude.id);
                            excludedSpecs.Add(specToExclude.id);
                            dict[i].Remove(specToExclude);
                        }
                    }
                }
            }
            else
            {
                foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag(new string[] { "animal" }))
                {
                    if (spec.unlockable != null)
                    { 
                        // Without randomising, rarer animals are cut: with fishAvailability 0, any
                        // animal with howRare 2 or more is excluded.
                        if (spec.unlockable.howRare - 1 > setup.fishAvailability)
                        {
                            excludedSpecs.Add(spec.id);
                        }
                    }
                }
            }
        }

        // fishAvailability 2 unlocks every animal, whether or not randomising is on.
        if (setup.fishAvailability == 2)
        {
            foreach (ObjectSpec so in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag(new string[] { "animal" }))
            {
                if (so.unlockable != null)
                {
                    SetUnlocked(so, true);
                }
            }
        }
        else if (setup.randomise == 1)
        {
            // At rank 0, one random rank-0 animal is unlocked. At a higher rank, each lower rank
            // unlocks GetUnlockPerLevel of its remaining animals, so rank 3 unlocks up to 3 + 3 +
            // 3 = 9.
            if (model.playerData.resources.rankNumber == 0)
            {
                for (var j = 0; j < 1; j++)
                {
                    if (dict[0].Count > 0)
                    {
                        var specToUnlock = dict[0][model.RandomRange(0, dict[0].Count)];
                        SetUnlocked(specToUnlock, true);
                        dict[0].Remove(specToUnlock);
                    }
                }
            }
            else
            {
                for (var i = 0; i < model.playerData.resources.rankNumber; i++)
                {
                    int numUnlock = GetUnlockPerLevel(i);
                    Debug.Log("Level = " + i + ", unlock = " + numUnlock);

                    for (var j = 0; j < numUnlock; j++)
                    {
                        if (dict[i].Count > 0)
                        {
                            var specToUnlock = dict[i][model.RandomRange(0, dict[i].Count)];
                            SetUnlocked(specToUnlock, true);
                            dict[i].Remove(specToUnlock);
                        }
                    }
                }
            }
        }
        else
        {
            // Without randomising, rank 0 starts with the level-1 animals marked
            // unlockedAtStartOfRank. Later ranks get every common animal (howRare 0) from lower
            // levels.
            if (model.playerData.resources.rankNumber == 0)
            {
                foreach (ObjectSpec so in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag(new string[] { "animal" }))
                {
                    if (so.unlockable != null)
                    {
                        if (so.unlockable.availableLevel == 1 && so.unlockable.unlockedAtStartOfRank)
                        {
                            SetUnlocked(so, true);
                        }
                    }
                }
            }
            else
            {
                foreach (ObjectSpec so in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag(new string[] { "animal" }))
                {
                    if (so.unlockable != null)
                    {
                        if ((so.unlockable.availableLevel - 1) < model.playerData.resources.rankNumber && so.unlockable.howRare == 0)
                        {
                            SetUnlocked(so, true);
                        }
                    }
                }
            }
        }

        // equipmentAvailability 1 unlocks every ranked auto spec; otherwise the normal rank-based
        // auto unlocks run.
        if (setup.equipmentAvailability == 1)
        {
            foreach (ObjectSpec os in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
            {
                if (os.unlockable != null)
                {
                    if (os.unlockable.autoUnlock && os.unlockable.availableLevel != 0)
                    {
                        SetUnlocked(os, true);
                    }
                }
            }
        }
        else
        {
            AutoUnlockStuff(true);
        }
        // Non-auto Science specs are all unlocked with equipmentAvailability 1. Otherwise only
        // those from ranks below the current one unlock, so rank 2 gives levels 1 and 2.
        foreach (ObjectSpec os in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
        {
            if (os.unlockable != null)
            {
                if (!os.unlockable.autoUnlock)
                {
                    if (os.unlockable.type == PointType.Science)
                    {
                        if (setup.equipmentAvailability == 1 || ((os.unlockable.availableLevel - 1) < model.playerData.resources.rankNumber))
                        {
                            SetUnlocked(os, true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Random animals unlocked per zero-based rank: 3 for ranks 0 to 2, 5 for ranks 7, 9 and 10,
    /// else 4.
    /// </summary>
    int GetUnlockPerLevel(int i)
    {
        switch (i)
        {
            case 0: return 3;
            case 1: return 3;
            case 2: return 3;
            case 7: return 5;
            case 9: return 5;
            case 10: return 5;
            default: return 4;
        }
    }
    /// <summary>
    /// Random animals excluded per zero-based rank. With a of 0: none at ranks 0 and 1, one at rank
    /// 2, two after that. With any other a: 0, 1, 2 and 4 for ranks 0 to 3, 6 at ranks 5 and 11,
    /// else 5.
    /// </summary>
    int GetLevelModifier(int i, int a)
    {
        if (a == 0)
        {

            switch (i)
            {
                case 0:
                case 1: return 0;
                case 2: return 1;
                default: return 2;
            }
        }
        switch (i)
        {
            case 0:
                return 0;
            case 1: return 1;
            case 2: return 2;
            case 3: return 4;
            case 5:
            case 11: return 6;
            default: { return 5; }
        }
    }

    /// <summary>
    /// Clamps rank to 1 to 12, then picks a random excluded spec that has an animal component, sits
    /// at availableLevel rank + 1, is not in exceptList and passes Criteria. Returns null when none
    /// qualify. A null exceptList or Criteria filters nothing.
    /// </summary>
    internal ObjectSpec GetRandomExcludedAnimalFromRank(int rank, HashSet<ObjectSpec> exceptList, System.Func<ObjectSpec, bool> Criteria)
    {
        rank = Mathf.Clamp(rank, 1, 12);
        List<ObjectSpec> levelExcludedAnimal = new List<ObjectSpec>();
        foreach (string excludedId in excludedSpecs)
        {
            var excludedSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[excludedId];
            if (excludedSpec.animal != null)
            {
                if (excludedSpec.unlockable.availableLevel == rank + 1)
                {
                    if (exceptList == null || (!exceptList.Contains(excludedSpec)))
                    {
                        if (Criteria == null || Criteria(excludedSpec))
                        {
                            levelExcludedAnimal.Add(excludedSpec);
                        }
                    }
                }
            }
        }
        if (levelExcludedAnimal.Count == 0)
        {
            return null;
        }
        return levelExcludedAnimal[model.RandomRange(0, levelExcludedAnimal.Count)];
    }

    /// <summary>
    /// Uses the same rank rule over animal-tagged specs. Excluded ones count only if they are in
    /// includeList, and unlocked ones only when includeUnlocked is true. Returns null when none
    /// qualify.
    /// </summary>
    internal ObjectSpec GetRandomAvailableAnimal(int rank, HashSet<ObjectSpec> exceptList, System.Func<ObjectSpec, bool> Criteria, 
                                                 bool includeUnlocked, HashSet<ObjectSpec> includeList)
    {
        rank = Mathf.Clamp(rank, 1, 12);
        List<ObjectSpec> levelAnimal = new List<ObjectSpec>();
        foreach (ObjectSpec animalSpec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag(new string[] { "animal" }))
        {
            if (animalSpec.unlockable != null)
            {
                if (animalSpec.unlockable.availableLevel == rank + 1)
                {
                    if (!excludedSpecs.Contains(animalSpec.id) || (includeList != null && includeList.Contains(animalSpec)))
                    {
                        if (includeUnlocked || (!unlockedSpecs.Contains(animalSpec.id)))
                        {
                            if (exceptList == null || (!exceptList.Contains(animalSpec)))
                            {
                                if (Criteria == null || Criteria(animalSpec))
                                {
                                    levelAnimal.Add(animalSpec);
                                }
                            }
                        }
                    }
                }
            }
        }
        if (levelAnimal.Count == 0)
        {
            return null;
        }
        return levelAnimal[model.RandomRange(0, levelAnimal.Count)];
    }
}
