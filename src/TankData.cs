/*
 * Runs a tank's hosted animals and equipment. It registers handlers on the owning object so
 * feeding and supplement tasks are posted after load, each new day, when the tank enters the world
 * and when an animal is attached. Those tasks are withdrawn once no hosted animal still needs
 * them. Feeding happens in two passes over the hosted list in the same order: Feed plans work time
 * per difficulty from the carried item count, and TaskFinished applies the food and writes the
 * leftover count back. Placement checks limit what may be hosted, and queries over the tank's
 * system node and pool report heating, chilling, filtering, lighting and aquascaping, which also
 * feed its stickers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Per-object tank behaviour reached through o, the owning ObjectData; every handler and query
/// reads hosted children through o.hosting.
/// </summary>
public class TankData : ObjectDataChild
{
    private const double WaterToxicityFactor = 200;
    [JsonIgnore]
    public const double ParticulateBreakdown = 1.0 / 10000;

    /// <summary>
    /// Tank settings of the owning object's spec, used for volume, sunken state, depth, access
    /// height and shape flags.
    /// </summary>
    private TankSpec spec;

    public TankData() { }

    /// <summary>
    /// The Get registrations expose stickers, volume and access height as queries; spec is read
    /// here as well as in Create.
    /// </summary>
    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.RegisterDo(this, Events.PostNewDay, PostNewDay);
        o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMe, ObjectAttachedToMe);
        o.RegisterDo<ObjectData>(this, Events.ObjectDetachedFromMe, ObjectDetachedFromMe);
        o.RegisterDo<ObjectData>(this, Events.Feed, Feed);
        o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo(this, Events.PostAssignToGameScene2, PostAssignToGameScene2);
        o.RegisterDo(this, Events.PostUnassignToGameScene, PostUnassignToGameScene);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterGet(this, Events.GetStickers, GetStickers);
        o.RegisterDo(this, Events.Remove, Remove);
        o.RegisterGet(this, Events.GetVolume, GetVolume);
        o.RegisterGet(this, Events.GetAccessHeight, GetAccessHeight);

        spec = o.GetSpec().tank;
    }

    private void Create()
    {
        spec = o.GetSpec().tank;

        // Each new tank gets its own node in the system manager; Remove deletes it, and the pool
        // and light queries below look it up again through GetNode and GetPoolByNodeObject.
        o.model.systemManager.CreateSystemNode(o);
    }

    private void Init()
    {
        // Each check returns null to allow a candidate child, or a localized message giving the
        // reason it is refused.
        o.hosting.OtherHostingChecks += CheckFull;
        o.hosting.OtherHostingChecks += CheckDeepTankOnly;
        o.hosting.OtherHostingChecks += CheckOneCornerMounted;
    }



    /// <summary>
    /// AddAllFeedingTasks does nothing while the tank is outside the game world, so calling it here
    /// after a load is harmless.
    /// </summary>
    private void PostLoad()
    {
        AddAllFeedingTasks();
    }

    private void PostNewDay()
    {
        AddAllFeedingTasks();
    }

    private void AddedToGameWorld()
    {
        AddAllFeedingTasks();
    }

    private void ObjectAttachedToMe(ObjectData child)
    {
        // A newly attached animal may need a feeding or supplement task straight away.
        TryAddingFeedingTaskForChild(child);

        // Only children that report affecting chemistry cause the tank's system node to be
        // recomputed.
        if (child.Get<bool>(Events.AffectsSystemChemistry))
            o.model.systemManager.UpdateSystemNode(o);
    }

    private void ObjectDetachedFromMe(ObjectData child)
    {
        // Both helpers keep their task when another hosted animal still needs it, so detaching one
        // fish from a group leaves the shared task in place.
        if (child.animal != null && child.animal.IsGroupFed())
        {
            TryRemoveFeedingTask(child.animal.GetFoodTask());
            TryRemoveSupplementTask();
        }

        if (child.Get<bool>(Events.AffectsSystemChemistry))
            o.model.systemManager.UpdateSystemNode(o);
    }

    /// <summary>
    /// Plans a feeding job from the item the task finder carries, adding work time per animal
    /// difficulty; it walks the same list with the same rules as TaskFinished, so the timed animals
    /// are the ones later fed.
    /// </summary>
    private void Feed(ObjectData taskfinder)
    {
        // With no current task there is nothing to time, so the call logs and returns.
        if (taskfinder.taskfinder.currentTask == null)
        {
            Debug.LogWarning("Warning: Taskfinder is feeding, but apparently has no task. This is not normal.");
            return;
        }

        int invItem = taskfinder.Get<int>(Events.GetItemCount);
        string itemType = taskfinder.Get<string>(Events.GetItem);
        // Keys are difficulty levels and values are accumulated time; the code adds to keys it
        // never set and relies on the dictionary supplying a starting value.
        var timesByDifficulty = new AutoPrimitiveDictionary<int, int>();

        // first decide how to give out the food
        foreach (ObjectData animalData in o.hosting.GetObjectsHostedOnMe())
        {
            if (animalData.animal != null)
            {
                if (itemType == "supplement")
                {
                    // Only animals that need supplement and are due today count. Each takes one
                    // item and 180 time at its difficulty scaled by 1.5: difficulty 1 gives 1.5,
                    // which rounds to 2, and difficulty 3 gives 4.5, which Mathf.RoundToInt rounds
                    // to the even value 4.
                    if (animalData.animal.RequiresSupplement() && animalData.animal.daysUntilNextSupplement == 0)
                    {
                        // Out of supplement: planning stops, and animals later in the list are not
                        // timed.
                        if (invItem < 1)
                        {
                            break;
                        }
                        timesByDifficulty[Mathf.RoundToInt(animalData.animal.GetDifficulty() * 1.5f)] += 180;
                        invItem -= 1;
                    }
                }
                else if (!animalData.animal.fed && animalData.animal.GetFoodType() == itemType)
                {
                    // Each unit of food costs 18 time. If fewer units remain than this animal
                    // eats, only the remainder is timed and the walk stops; for example, 5 items
                    // against a food amount of 8 adds 90.
                    int food = animalData.animal.GetFoodAmount();
                    if (invItem < food)
                    {
                        timesByDifficulty[animalData.animal.GetDifficulty()] += invItem * 18;
                        break;
                    }
                    timesByDifficulty[animalData.animal.GetDifficulty()] += food * 18;
                    invItem -= food;
                }
            }
        }

        // Nothing carried matched a hungry animal, so the task is released rather than started
        // with no work.
        if (timesByDifficulty.Count == 0)
        {
            Debug.LogWarning("Warning: timesByDifficulty is empty. {0} holding {1} {2}. Trying to unassign.".Insert(taskfinder.name, itemType, invItem));
            taskfinder.taskfinder.TryUnassignTask();
            return;
        }

        // The per-difficulty durations go to the task finder, which starts the work under the
        // "feeding" label.
        taskfinder.Do(Events.StartTaskSeparateDifficulties, Events.Feed, timesByDifficulty, "feeding");
    }

    /// <summary>
    /// Applies the planned feeding. It spends items on animals in list order, marks them fed,
    /// writes the remaining count back to the task finder, and completes the task only if no due
    /// animal went short.
    /// </summary>
    private void TaskFinished(string taskId, ObjectData taskfinder)
    {
        int invItem = taskfinder.Get<int>(Events.GetItemCount);
        string itemType = taskfinder.Get<string>(Events.GetItem);
        int animalsFed = 0;
        var scavengers = new List<ObjectData>();

        // allFed turns false only when items ran out for an animal that still needed them; the
        // task then stays open for another run.
        bool allFed = true;
        foreach (ObjectData animalData in o.hosting.GetObjectsHostedOnMe())
        {
            if (animalData.animal != null)
            {
                if (itemType == "supplement")
                {
                    if (animalData.animal.RequiresSupplement() && animalData.animal.daysUntilNextSupplement == 0)
                    {
                        if (invItem < 1)
                        {
                            invItem = 0;
                            allFed = false;
                            break;
                        }
                        animalData.animal.SetFedSupplement();
                        invItem -= 1;
                    }
                }
                else if (!animalData.animal.fed)
                {
                    // The scavenger test comes before the food type match, so every unfed
                    // scavenger is set aside whatever it eats and is not fed from the carried
                    // items.
                    if (animalData.Get<AnimalStats>(Events.GetAnimalStats).scavenger != null)
                    {
                        scavengers.Add(animalData);
                    }
                    else if (animalData.animal.GetFoodType() == itemType)
                    {
                        int food = animalData.animal.GetFoodAmount();
                        if (invItem < food)
                        {
                            // A short animal gets whatever is left, the count drops to 0 and the
                            // walk stops; FeedAtLocation and animalsFed are skipped for it.
                            animalData.animal.SetFed(invItem);
                            invItem = 0;
                            allFed = false;
                            break;
                        }
                        animalData.animal.SetFed(food);
                        animalData.Do(Events.FeedAtLocation);
                        invItem -= food;
                        animalsFed++;
                    }
                }
            }
        }

        // if some eaters were fed
        if (animalsFed > 0)
        {
            // let scavengers have leftovers
            foreach (ObjectData scavengerData in scavengers)
            {
                // Scavengers get their full food amount without using items, and only when at
                // least one other animal ate in this run.
                scavengerData.animal.SetFed(scavengerData.animal.GetFoodAmount());
            }
        }
        // Leftover items stay with the task finder; the count is 0 whenever a shortfall stopped
        // the walk.
        taskfinder.Do(Events.SetItemCount, invItem);

        if (allFed)
        {
            o.model.tasking.MarkTaskComplete(o, taskId);
        }
    }

    // ======== HELPERS =========

    public int GetVolume()
    {
        // The spec volume is fixed in TankSpec.PostLoad and does not change with the tank's
        // contents.
        return spec.volume;
    }

    private void AddAllFeedingTasks()
    {
        if (o.inGameWorld)
        {
            foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
                TryAddingFeedingTaskForChild(child);
        }
    }

    /// <summary>
    /// True when the summed size of hosted animals plus v fits the spec volume; animals of size 4
    /// and 6 in a volume 12 tank allow v up to 2.
    /// </summary>
    internal bool HasSpaceForAdditionalGrowth(int v)
    {
        return GetSizeOfAllChildren() + v <= GetVolume();
    }

    /// <summary>
    /// Only hosted animals add size; equipment adds nothing.
    /// </summary>
    private int GetSizeOfAllChildren()
    {
        int ret = 0;
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
            if (child.animal != null)
                ret += child.animal.size;
        return ret;
    }

    /// <summary>
    /// Posts up to two tasks for one child. A feeding task keyed by the animal's food task id is
    /// posted when it is group-fed, unfed and has an eats entry. A shared task keyed "supplement"
    /// is posted when it is group-fed and due for supplement today.
    /// </summary>
    private void TryAddingFeedingTaskForChild(ObjectData child)
    {
        if (child.animal != null && child.animal.IsGroupFed() && !child.animal.fed
            && child.animal.GetAnimalStats().eats != null)
        {
            o.model.tasking.RegisterTask(new Tasking.Task(o,
                child.animal.GetFoodTask(), "feeding", Events.Feed, child.animal.GetFoodType(), child.animal.GetSkillNumber(), 1f));
        }

        if (child.animal != null && child.animal.IsGroupFed() && child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement == 0)
        {
            o.model.tasking.RegisterTask(new Tasking.Task(o,
                "supplement", "feeding", Events.Feed, "supplement", child.animal.GetSkillNumber(), 1f));
        }
    }

    /// <summary>
    /// The shared supplement task stays while any group-fed hosted animal is still due; otherwise
    /// it is removed if it is posted.
    /// </summary>
    public void TryRemoveSupplementTask()
    {
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null && child.animal.IsGroupFed() && child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement == 0)
            {
                return;
            }
        }
        var task = o.model.tasking.GetTask(o, "supplement");
        if (task != null)
        {
            Debug.Log("Removed task: " + task);
            task.Remove();
        }
    }

    /// <summary>
    /// foodType is compared with each animal's GetFoodTask and used as the task id to look up; the
    /// task is kept while any group-fed, unfed animal shares that id.
    /// </summary>
    public void TryRemoveFeedingTask(string foodType)
    {
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null && child.animal.IsGroupFed() && child.animal.GetFoodTask() == foodType && !child.animal.fed)
            {
                return;
            }
        }
        var task = o.model.tasking.GetTask(o, foodType);
        if (task != null)
        {
            Debug.Log("Removed task: " + task);
            task.Remove();
        }
    }

    /// <summary>
    /// Returns true on the first pairing of an unhosted guest with an access coordinate marked 'c'
    /// on a hosted child that has both immobile and chemistry parts, if a path between them avoids
    /// staff areas. Returns false when there is no such guest, child or path. Cost grows with
    /// guests, children, coordinates and the pathfinding itself.
    /// </summary>
    internal bool GuestCanAccess()
    {
        foreach (ObjectData guestdata in o.model.GetObjectsByHasSpec("guest"))
        {
            if (guestdata.hosting.hostObject == null)
            {
                foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
                {
                    if (child.immobile != null && child.chemistry != null)
                    {
                        foreach (CoordAngle coord in child.map.GetAccessibleCoords('c', true))
                        {
                            if (o.model.pathfinding.GetPathBetween(guestdata.Get<Coord>(Events.GetPositionCoord), (Coord)coord, PathFinding.Parameters.AvoidStaffAreas) != null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Non-animals always pass. A moved animal uses its current size and a new one its spec's
    /// starting size, checked against the node's volume and biosize rather than GetVolume: with
    /// volume 20 and biosize 15, size 5 fits and size 6 is refused.
    /// </summary>
    private string CheckFull(ObjectSpec childSpec, ObjectData existingObject)
    {
        SystemNode node = o.model.systemManager.GetNode(o);
        int childSize;
        if (existingObject != null)
        {
            if (existingObject.animal == null)
                return null;
            childSize = existingObject.animal.size;
        }
        else
        {
            if (childSpec.animal == null)
                return null;
            childSize = childSpec.animal.startingSize;
        }
        return node.volume >= childSize + node.biosize ? null : SS.Get("tankIsFull");
    }

    /// <summary>
    /// Refuses deep-tank-only animals in a tank that is neither sunken nor given an access height
    /// above 0 (see TankSpec.IsDeep).
    /// </summary>
    private string CheckDeepTankOnly(ObjectSpec childSpec, ObjectData existingObject)
    {
        AnimalStats stats = childSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
        if (!spec.IsDeep() && stats != null && stats.deepTankOnly != null)
        {
            return SS.Get("deepTankOnly");
        }
        return null;
    }

    /// <summary>
    /// Allows one corner-mounted item per tank: a corner-mounted candidate is refused if any hosted
    /// child is already corner-mounted.
    /// </summary>
    private string CheckOneCornerMounted(ObjectSpec childSpec, ObjectData existingObject)
    {
        if (childSpec.cornerMounted != null)
        {
            if (o.hosting.GetObjectsHostedOnMe().FirstOrDefault(child => child.cornerMounted != null) != null)
            {
                return SS.Get("alreadyHasCornerMountedEquipment");
            }
        }
        return null;
    }

    /// <summary>
    /// On leaving the world the tank drops its tasks and its system lines but keeps its node, which
    /// only Remove deletes.
    /// </summary>
    private void RemovedFromGameWorld()
    {
        o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
        o.model.systemManager.RemoveLines(o);
        o.model.systemManager.SystemNodeDisconnectedFromEverything(o);
    }

    private void Remove()
    {
        o.model.systemManager.RemoveSystemNode(o);
    }

    private void PostAssignToGameScene2()
    {
        // A sunken tank hides the floor tiles under its 'x' and '.' cells, queued to the render
        // thread; PostUnassignToGameScene shows them again.
        if (spec.sunken)
        {
            foreach (Coord coord in o.map.GetCoords(new char[] { 'x', '.' }, o.Get<Coord>(Events.GetPositionCoord)))
            {
                // Each loop pass has its own coord variable, so every queued lambda hides the tile
                // it was made for.
                RenderThread.Do(() => o.model.floorObjectByCoord[coord].GetVisualObject().Hide());
            }
        }
    }

    /// <summary>
    /// Counts as platform-adjacent when the map yields at least one access coordinate.
    /// </summary>
    internal bool IsPlatformAdjacent()
    {
        return o.map.GetAccessCoords().Count > 0;
    }

    /// <summary>
    /// Breadth-first search from the access coordinates over non-diagonal neighbours whose height
    /// levels SectorMap.IsHeightsAdjacent accepts. It returns true once any coordinate at height
    /// level 0 is reached, and false when the search runs out or there are no access coordinates.
    /// </summary>
    internal bool IsAccessibleToFloor()
    {
        var checkedCoords = new HashSet<Coord>();
        var queue = new Queue<Coord>();
        foreach (var cAngle in o.map.GetAccessCoords())
        {
            // Coordinates are marked as checked before they are queued, so no coordinate enters
            // the queue twice.
            checkedCoords.Add(cAngle.coord);
            queue.Enqueue(cAngle.coord);
        }

        while (queue.Count > 0)
        {
            Coord c = queue.Dequeue();
            int h = o.model.GetHeightLevel(c);

            if (h == 0)
            {
                return true;
            }

            foreach (Coord c2 in c.NonDiagonalAdjacents())
            {
                if (!checkedCoords.Contains(c2) && SectorMap.IsHeightsAdjacent(h, o.model.GetHeightLevel(c2)))
                {
                    checkedCoords.Add(c2);
                    queue.Enqueue(c2);
                }
            }
        }

        return false;
    }

    private void PostUnassignToGameScene()
    {
        if (spec.sunken)
        {
            foreach (Coord coord in o.map.GetCoords(new char[] { 'x', '.' }, o.Get<Coord>(Events.GetPositionCoord)))
            {
                o.model.floorObjectByCoord[coord].GetVisualObject().ShowModelThread();
            }
        }
    }

    private int GetAccessHeight()
    {
        return spec.GetAccessHeight();
    }

    public int GetLighting()
    {
        return o.model.systemManager.GetNode(o).light;
    }

    /// <summary>
    /// Heating and chilling share one signed pool value, positive for heating and negative for
    /// chilling. Each is sufficient when its size reaches the pool volume: heatChill -30 in a
    /// volume 25 pool is chilled enough but not heated.
    /// </summary>
    public bool IsSufficientlyHeated()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        return pool.heatChill >= pool.volume;
    }

    public float GetHeatingPercentage()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        // Returns a ratio, not a percent: heatChill 10 with volume 40 gives 0.25. Float division
        // means a zero volume gives infinity or NaN instead of throwing.
        return (float) pool.heatChill / (float) pool.volume;
    }

    public bool IsSufficientlyChilled()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        return -pool.heatChill >= pool.volume;
    }

    public float GetChillingPercentage()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        return (float) -pool.heatChill / (float) pool.volume;
    }

    /// <summary>
    /// Pool quality is rounded to an int, halves to even, before comparison, so 79.5 counts as 80;
    /// one hosted animal needing more fails the tank, and an empty tank passes.
    /// </summary>
    internal bool IsSufficientlyFiltered()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        foreach (ObjectData animalData in o.hosting.GetObjectsHostedOnMe())
        {
            if (animalData.animal != null && Mathf.RoundToInt(pool.currentWaterQuality) < animalData.animal.GetRequiredWaterQuality())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// With no hosted light needs the requirement is 0, so any node light passes.
    /// </summary>
    internal bool IsSufficientlyLit()
    {
        return GetLighting() >= HighestLightingReq();
    }

    /// <summary>
    /// Returns 0 when nothing hosted has a requirement; GetStickers treats 0 as no requirement.
    /// </summary>
    internal int HighestWQReq()
    {
        int highest = 0;
        foreach (ObjectData animalData in o.hosting.GetObjectsHostedOnMe())
        {
            if (animalData.animal != null)
            {
                highest = Mathf.Max(animalData.animal.GetRequiredWaterQuality(), highest);
            }
        }
        return highest;
    }

    internal int HighestLightingReq()
    {
        int highest = 0;
        foreach (ObjectData animalData in o.hosting.GetObjectsHostedOnMe())
        {
            if (animalData.animal != null)
            {
                AnimalStats as2 = animalData.animal.GetAnimalStats();
                if (as2.light != null)
                {
                    highest = Mathf.Max(as2.light.value, highest);
                }
            }
        }
        return highest;
    }

    /// <summary>
    /// Adds one entry [m, 0, n, lightAngle] for each spec map coordinate whose tile character has a
    /// nonzero light angle in the FBX tile table; the coordinates come from the spec map, not the
    /// placed position.
    /// </summary>
    internal float[][] GetPositionsOfLights()
    {
        List<float[]> ret = new List<float[]>();
        foreach (char c in o.GetSpec().fbx.tileFbx.Keys)
        {
            FBXSpec.TileFBX.Tile tile = o.GetSpec().fbx.tileFbx[c];
            if (tile.lightAngle != 0)
            {
                foreach (Coord coord in o.GetSpec().map.GetCoords(0, c))
                {
                    ret.Add(new float[]{coord.m, 0, coord.n, tile.lightAngle});
                }
            }
        }
        return ret.ToArray();
    }


    /// <summary>
    /// Builds the tank's info stickers with id, value text, localized description and sort order.
    /// They cover fill level as biosize over volume, water quality, four filter values, heating and
    /// chilling when present or needed, light, and three aquascaping counts.
    /// </summary>
    private List<StickerData> GetStickers()
    {
        SystemNode node = o.model.systemManager.GetNode(o);
        SystemPool pool = node.systemPool;

        var stickers = new List<StickerData>();

        stickers.Add(new StickerData("size", "{0}/{1}".Insert(node.biosize, GetVolume()), SS.Get("volumeSticker"), 4, false));
        int reqWQ = HighestWQReq();
        // With no requirement only the current quality is shown. Otherwise current over required
        // is coloured by whether it is met, and the description gains a not-met line when
        // IsSufficientlyFiltered fails.
        stickers.Add(new StickerData("water", reqWQ == 0 ? pool.currentWaterQuality + "%" : "{0}/{1}%".Insert(pool.currentWaterQuality, reqWQ).ColoriseText(pool.currentWaterQuality >= reqWQ ? "9DE8B0FF" : "FF614CFF"),
            SS.Get("waterQualitySticker", Utility.ColoriseText(AnimalStats.WaterQuality.WaterQualityColor, reqWQ + "%")) + (IsSufficientlyFiltered() ? string.Empty : "\n" + SS.Get("waterQualityStickerNotMet").ColoriseText("FF614CFF")), 5, false));

        ChemistrySpec.FilterSticker(stickers, "mechanical", pool.mechanical, 7);
        ChemistrySpec.FilterSticker(stickers, "skimming", pool.skimming, 8);
        ChemistrySpec.FilterSticker(stickers, "nitrateReacting", pool.nitrateReacting, 9);
        ChemistrySpec.FilterSticker(stickers, "uvSterilising", pool.uvSterilising, 10);

        // The heating sticker appears when the pool is heated or a hosted child is tropical; the
        // chilling sticker below follows the same rule for cold water, and both use order 11.
        if (pool.heatChill > 0 || AtLeastOneTropical())
        { 
            bool fullyHeated = pool.heatChill >= pool.volume;
            stickers.Add(new StickerData("heating", 
                GetHeatingXofY().SetColor(fullyHeated ? "9DE8B0FF" : "FF614CFF"), SS.Get("heatingSticker") + (fullyHeated ? string.Empty : "\n" + SS.Get("tropicalStickerNotMet").ColoriseText("FF614CFF")), 11, false));
        }
        if (pool.heatChill < 0 || AtLeastOneColdwater())
        {
            bool fullyChilled = -pool.heatChill >= pool.volume;
            stickers.Add(new StickerData("chilling", 
                GetChillingXofY().SetColor(fullyChilled ? "9DE8B0FF" : "FF614CFF"), SS.Get("chillingSticker") + (fullyChilled ? string.Empty : "\n" + SS.Get("coldwaterStickerNotMet").ColoriseText("FF614CFF")), 11, false));
        }

        ChemistrySpec.FilterSticker(stickers, "light", node.light, 13);
        AquascapingSticker(stickers, "plant", CountLikesPlant, CountHowManyPlant, 14);
        AquascapingSticker(stickers, "rock", CountLikesRock, CountHowManyRock, 15);
        AquascapingSticker(stickers, "cave", CountLikesCave, CountHowManyCave, 16);

        return stickers;
    }

    internal string GetHeatingXofY()
    {
        SystemNode node = o.model.systemManager.GetNode(o);
        SystemPool pool = node.systemPool;
        // A negative heatChill is clamped to 0, so a chilled pool reads 0/volume here;
        // GetChillingXofY mirrors this with the sign flipped.
        return "{0}/{1}".Insert(Mathf.Max(pool.heatChill, 0), pool.volume);
    }

    internal string GetChillingXofY()
    {
        SystemNode node = o.model.systemManager.GetNode(o);
        SystemPool pool = node.systemPool;
        return "{0}/{1}".Insert(Mathf.Max(-pool.heatChill, 0), pool.volume);
    }

    private bool AtLeastOneColdwater()
    {
        // Every hosted child's stats are checked, so a non-animal child whose stats carry the cold
        // water marker counts too.
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
            if (stats != null && stats.isColdwater != null)
                return true;
        }
        return false;
    }

    private bool AtLeastOneTropical()
    {
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
            if (stats != null && stats.isTropical != null)
                return true;
        }
        return false;
    }

    internal bool IsAquascapingSatisfied(Func<AnimalStats, ObjectData, int> GetReq, Func<AnimalStats, ObjectData, int> GetHowMany)
    {
        int req, howMany;
        // Satisfied when supply reaches the summed requirement; with no hosted children both are
        // 0, so it passes.
        CountReqHowMany(GetReq, GetHowMany, out req, out howMany);

        return howMany >= req;
    }

    /// <summary>
    /// Sums requirement and supply over every hosted child with the given counters, and one child
    /// may add to both. Two fish each needing 3 plants and one plant worth 4 give req 6 and howMany
    /// 4.
    /// </summary>
    public void CountReqHowMany(Func<AnimalStats, ObjectData, int> GetReq, Func<AnimalStats, ObjectData, int> GetHowMany, out int req, out int howMany)
    {
        req = 0;
        howMany = 0;
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            req += GetReq(child.Get<AnimalStats>(Events.GetAnimalStats), child);
            howMany += GetHowMany(child.Get<AnimalStats>(Events.GetAnimalStats), child);
        }
    }

    /// <summary>
    /// The Likes counters return a requirement computed from the child's likes entry; the HowMany
    /// counters return the value the child supplies. Each returns 0 when the stats or the entry are
    /// missing.
    /// </summary>
    public static int CountLikesPlant(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.likesPlants != null)
        {
            return stats.likesPlants.CalculateReq(obj);
        }
        return 0;
    }

    public static int CountHowManyPlant(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.isPlant != null)
        {
            return stats.isPlant.value;
        }
        return 0;
    }

    public static int CountLikesRock(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.likesRocks != null)
        {
            return stats.likesRocks.CalculateReq(obj);
        }
        return 0;
    }

    public static int CountHowManyRock(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.isRock != null)
        {
            return stats.isRock.value;
        }
        return 0;
    }

    public static int CountLikesCave(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.likesCave != null)
        {
            return stats.likesCave.CalculateReq(obj);
        }
        return 0;
    }

    public static int CountHowManyCave(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.isCave != null)
        {
            return stats.isCave.value;
        }
        return 0;
    }

    /// <summary>
    /// A coral-like child supplies a single value, checked soft coral first, then stony coral, then
    /// anemone; the first one present wins.
    /// </summary>
    public static int CountHowManyCoral(AnimalStats stats, ObjectData obj)
    {
        if (stats != null)
        {
            if (stats.isSoftCoral != null) return stats.isSoftCoral.value;
            if (stats.isStonyCoral != null) return stats.isStonyCoral.value;
            if (stats.isAnemone != null) return stats.isAnemone.value;
        }
        return 0;
    }

    private void AquascapingSticker(List<StickerData> list, string type, Func<AnimalStats, ObjectData, int> GetReq, Func<AnimalStats, ObjectData, int> GetHowMany, int order)
    {
        int req, howMany;
        CountReqHowMany(GetReq, GetHowMany, out req, out howMany);

        // No sticker is added when nothing requires this feature; otherwise howMany over req is
        // coloured by whether it is met, with a not-met line added when short.
        if (req != 0)
        {
            list.Add(new StickerData(type,
                "{0}/{1}".Insert(howMany, req).SetColor(howMany >= req ? "9DE8B0FF" : "FF614CFF"),
                SS.Get("aquascapingTankSticker", req, type) + (req > howMany ? "\n" + SS.Get("aquascapingNotMet", type).ColoriseText("FF614CFF") : string.Empty), order, false));
        }
    }

    public static string GetWaterQualityTooltip(SystemPool pool)
    {
        return SS.Get("waterQualityExplanation");
    }

    internal bool IsKreisel() {
        return spec.isKreisel;
    }

    internal bool IsRounded()
    {
        return spec.isRounded;
    }

    internal bool IsNoSceneryOK() {
        return spec.isNoSceneryOK;
    }

    /// <summary>
    /// Counts hosted group-fed animals per spec id that still need item: those due for supplement
    /// when item is "supplement", or else those unfed whose eats entry names exactly that item.
    /// </summary>
    internal AutoPrimitiveDictionary<string,int> GetUnfedTypes(string item)
    {
        var ret = new AutoPrimitiveDictionary<string, int>();
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (item == "supplement")
            {
                if (child.animal != null && child.animal.IsGroupFed() && child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement == 0)
                {
                    ret[child.specId]++;
                }
            }
            else
            {
                if (child.animal != null && child.animal.IsGroupFed() && !child.animal.fed && child.animal.GetAnimalStats().eats != null && child.animal.GetAnimalStats().eats.item == item)
                {
                    ret[child.specId]++;
                }
            }
        }
        return ret;
    }
}
