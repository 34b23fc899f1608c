/*
 * Holds one staff member's state and behaviour: identity, pay, zone, appearance, skills, talents,
 * task priorities, the held tool, task timing and item and skill bans. RegisterCallbacks routes
 * the object's events to these handlers. The task finder and other objects then drive work through
 * StartTask, SetItem and SetItemCount. Update runs every tick and ends timed tasks, shows or hides
 * the hosted tool and adds experience. Task timing is kept as an absolute tick in taskFinishesOn.
 * learnSpeed and move speed are derived values, so ManualCreate or Load must run before Update
 * relies on them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class StaffData : ObjectDataChild
{
    /// <summary>
    /// Base experience gain per tick; UpdateSkillCountAndLearnSpeed multiplies it by the memory and
    /// skill-count factors.
    /// </summary>
    const float k_learnSpeedBase = 1.4349e-05f;

    public string staffId;
    public int salary;
    public int currentZone;
    public int dayTickHired;
    /// <summary>
    /// Relative period from older saves; Load turns it into the absolute availableAgainOnTick and
    /// zeroes it.
    /// </summary>
    public int firePeriod;
    /// <summary>
    /// Absolute tick at which an off-world staff member is handed back to the staff manager; 0
    /// means nothing is pending.
    /// </summary>
    public int availableAgainOnTick;
    public StaffDesign.Model appearance;
    public string desc;
    /// <summary>
    /// Grows every tick; reaching 1 triggers the level-up message, and each LevelUpSkill spends 1.
    /// </summary>
    public float experience;
    /// <summary>
    /// A null set means nothing is banned; the setters null it again once it empties.
    /// </summary>
    public HashSet<string> disallowedItems;
    public HashSet<string> disallowedSkills;

    // Stuff
    public Dictionary<string, int> talents = new Dictionary<string, int>();
    public Dictionary<string, int> skills = new Dictionary<string, int>();    
    /// <summary>
    /// Per-skill task priority, starting at 1; 0 makes ChangePriority drop a matching current task.
    /// </summary>
    public Dictionary<string, int> priorities = new Dictionary<string, int>();
    /// <summary>
    /// UID of the item box the held item came from; ReturnItem gives the remainder back to it.
    /// </summary>
    public int itemFromUID;
    public string currentItem;
    public int itemCount;
    public int itemCountMax;
    /// <summary>
    /// Relative task time from older saves; Load adds it to the current tick to fill
    /// taskFinishesOn.
    /// </summary>
    public int taskTimer;
    public int taskLength;
    /// <summary>
    /// Absolute tick at which the current timed task ends; 0 means no timed task is running.
    /// </summary>
    public int taskFinishesOn;
    /// <summary>
    /// Not public, so Load rebuilds it from staffId through the store.
    /// </summary>
    StaffDesign staffDesign;
    int skillCount;
    /// <summary>
    /// Cached experience per tick; only UpdateSkillCountAndLearnSpeed sets it.
    /// </summary>
    float learnSpeed;
    [JsonIgnore]
    public int zoneOrder;

    /// <summary>
    /// Besides the event handlers, hooks Update into the object's update and adds the object to the
    /// model's update list, so Update runs on each tick.
    /// </summary>
    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.OnScenarioCreate, OnScenarioCreate);
        o.RegisterDo(this, Events.Init, Init);
        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
        o.RegisterGet(this, Events.GetItem, GetItem);
        o.RegisterDo<string, int, int>(this, Events.SetItem, SetItem);
        o.RegisterDo(this, Events.ItemNotAvailable, ItemNotAvailable);
        o.RegisterGet(this, Events.GetItemCount, GetItemCount);
        o.RegisterGet(this, Events.GetItemCountMax, GetItemCountMax);
        o.RegisterDo<int>(this, Events.SetItemCount, SetItemCount);
        o.RegisterDo(this, Events.HomeTime, HomeTime);
        o.RegisterGet(this, Events.GetTaskPriorities, GetTaskPriorities);
        o.RegisterGet<string, int>(this, Events.GetTaskPriority, GetTaskPriority);
        o.RegisterDo<string, int, int, string>(this, Events.StartTask, StartTask);
        o.RegisterDo<string, AutoPrimitiveDictionary<int, int>, string>(this, Events.StartTaskSeparateDifficulties, StartTaskSeparateDifficulties);
        o.RegisterGet(this, Events.GetTaskProgress, GetTaskProgress);
        o.RegisterGet<string, bool>(this, Events.IsAllowedToUseItem, IsAllowedToUseItem);
        o.RegisterGet<int, bool>(this, Events.IsAllowedToDoSkillNumber, IsAllowedToDoSkillNumber);
    }

    /// <summary>
    /// Negative once the finish tick has passed.
    /// </summary>
    int ticksUntilTaskComplete
    {
        get { return taskFinishesOn - o.model.tickNumber; }
    }

    [JsonIgnore]
    public StaffDesign.Model staffAppearance
    {
        get
        {
            if (appearance != null)
            {
                return appearance;
            }
            // For backwards compat with save files.
            else if (staffDesign != null)
            {
                return staffDesign.model;
            }
            // Gasp! Hope we don't land here.
            else
            {
                UnityEngine.Debug.LogWarning("Warning: staff {0} does not have an appearance! Inserting default appearance".Insert(o.name));
                return new StaffDesign.Model();
            }
        }
    }

    [JsonIgnore]
    public string staffDesc
    {
        get
        {
            if (desc != null)
            {
                return desc;
            }
            // For backwards compat with save files.
            else if (staffId != null)
            {
                return staffId + "Desc";
            }
            // Gasp! Hope we don't land here.
            else
            {
                UnityEngine.Debug.LogWarning("Warning: staff {0} does not have a desc! Inserting default desc".Insert(o.name));
                return "staff0Desc";
            }
        }
    }

    /// <summary>
    /// Builds the staff member only when the scenario already names a design.
    /// </summary>
    void OnScenarioCreate()
    {
        if (staffId != null)
        {
            ManualCreate(staffId);
        }
    }

    void Init()
    {
        // A zone uid of 0 is treated as unassigned and replaced by the default zone.
        if (currentZone == 0)
        {
            currentZone = o.model.playerData.zoneManager.GetDefaultZone().uid;
        }
    }

    // Update
    void Update()
    {
        // Staff outside the game world only wait for their return tick and skip task, tool and
        // learning handling.
        if (!o.inGameWorld)
        {
            if (availableAgainOnTick > 0 && o.model.tickNumber >= availableAgainOnTick)
            {
                o.model.staffManager.MakeStaffAvailableAgain(o);
                availableAgainOnTick = 0;
            }
            return;
        }

        // time to finish the task?
        if (taskFinishesOn > 0)
        {
            // If the task has been stopped by an outside agency.
            if (o.taskfinder.currentTask == null)
            {
                taskFinishesOn = 0;
                o.free.move.SetPause(0);
            }
            // The task has completed...
            else if (ticksUntilTaskComplete <= 0)
            {
                // Tells the task's parent object that the task is done, passing its task id and
                // this staff object.
                o.taskfinder.currentTask.task.parent.Do(Events.TaskFinished, o.taskfinder.currentTask.task.taskId, o);

                // Only relevant if the task is not already removed by "TaskFinished".
                // For example, when working on a tank's maintenance the tank first returns the task's Id, after which it unregisters itself as a parent (Now that the task is erased).
                taskFinishesOn = 0;
            }
        }

        // If holding tools, destroy the tools
        if (o.taskfinder.currentTask == null)
        {
            HideItem();
        }
        else
        {
            ShowItem();
        }

        // Learn tick.
        if (!o.model.gameParameters.staffLevelUpIsOff)
        {
            // Scaled by game speed, so at double speed experience grows twice as fast per tick.
            experience += learnSpeed * ModelThread.GetGameSpeed();
            if (experience >= 1)
            {
				// Called again on every tick while experience stays at 1 or more; experience drops
				// only when LevelUpSkill runs.
				GenerateLevelUpMessageIfNotAlready();
            }
        }
    }

    /// <summary>
    /// Builds the status line for the staff manage tab; any exception is logged and an empty string
    /// is returned.
    /// </summary>
    internal string GetCurrentlyString()
    {
        try
        {
            TaskfinderData.TaskPointer taskPointer = o.taskfinder.currentTask;
            if(taskPointer != null)
            {
                Tasking.Task task = taskPointer.task;
                string taskTag = task.taskfinderTag;

                string animatorVisitingName = task.parent.name.ColoriseText("7FD4FFFF");

                string itemNameColorised = SS.Get(task.item).ColoriseText(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[task.item].item.color);

                string extraTaskfinderTag = string.Empty;

                // Feeding from an autofeeder uses the giftShop wording; otherwise the text names
                // either the number of unfed animal types or the single type with its count.
                if(taskTag == "feeding")
                {
                    if(task.parent.autofeeder != null)
                    {
                        taskTag = "giftShop";
                    }
                    else
                    {
                        AutoPrimitiveDictionary<string, int> animalTypes = task.parent.tank.GetUnfedTypes(task.item);
                        if(animalTypes.Count > 1)
                        {
                            extraTaskfinderTag = SS.Get("currentTask.XAnimals", animalTypes.Count);
                        }
                        else
                        {
                            foreach(KeyValuePair<string, int> kvp in animalTypes)
                            {
                                extraTaskfinderTag = SS.Get("currentTask.XOfAnimal", kvp.Value, SS.Get(kvp.Key));
                            }
                        }
                    }
                }
                else if(taskTag == "talking")
                {
                    // Plural not included  HERE.
                    extraTaskfinderTag = task.parent.podium.talkType.GetDisplayString(false);
                }

                // No item yet means fetching, an item without a running timer means walking to the
                // task, and a running timer means doing it.
                string doingOrBusy;
                if(currentItem == null)
                {
                    doingOrBusy = "Fetching";
                }
                else if (taskFinishesOn == 0)
                {
                    doingOrBusy = "Walking";
                }
                else
                {
                    doingOrBusy = "Doing";
                }

                // Two-stage lookup: the state-and-tag specific text is formatted first and then
                // passed as the first argument to the general state text.
                string messageSuffix = SS.Get("currentTask." + doingOrBusy + "." + taskTag.UppercaseFirst(), string.Empty, animatorVisitingName, itemNameColorised, extraTaskfinderTag);

                return SS.Get("currentTask." + doingOrBusy, messageSuffix, animatorVisitingName, itemNameColorised, extraTaskfinderTag);
            }
            else
            {
                return SS.Get("currentTask.Idle");
            }
        }
        catch(Exception e)
        {
            UnityEngine.Debug.LogException (new Exception("Error: creating 'GetCurrentlyString' for staff manage tab.", e));
            return string.Empty;
        }
    }

    /// <summary>
    /// A null id picks a random design. Talents and skills are copied from the design, and each
    /// skill gets priority 1. A warning is logged when the spec's taskfinder lacks a tag for a
    /// skill.
    /// </summary>
    public void ManualCreate(string staffId)
    {
        if (staffId == null)
        {
            staffDesign = o.model.playerData.staffManager.GetRandomStaffDesign();
        }
        else
        {
            staffDesign = o.model.playerData.staffManager.GetStaffDesign(staffId);
        }
        this.staffId = staffDesign.id;
        foreach(string talent in staffDesign.talents.Keys)
        {
            talents[talent] = staffDesign.talents[talent];
        }
        foreach(string skill in staffDesign.skills.Keys)
        {
            skills[skill] = staffDesign.skills[skill];
            priorities[skill] = 1;
            if(!o.GetSpec().taskfinder.tags.Contains(skill))
            {
                UnityEngine.Debug.LogWarning ("Warning: {0}.taskfinder does not have taskfinder tag for {1}".Insert (o.specId, skill));
            }
        }

        // The display name comes from the localised key formed by the design id plus "Name".
        o.name = SS.Get(this.staffId + "Name");

        ManualCreatePostProcess();
    }

    /// <summary>
    /// Resets experience and derives salary, learn speed, default zone and top speed from the
    /// copied skills and talents.
    /// </summary>
    public void ManualCreatePostProcess()
    {
        experience = 0f;
        salary = o.model.costData.CalculateRealSalary(skills, talents);
        UpdateSkillCountAndLearnSpeed();
        currentZone = o.model.playerData.zoneManager.GetDefaultZone().uid;

        // Top speed is the spec's base speed scaled by the fitness talent factor.
        o.free.move.topSpeed = o.GetSpec().free.move.speed * StaffDesign.CalculateFitnessSpeed(talents["fitness"]);
    }

    public Zone GetZone()
    {
        return o.model.playerData.zoneManager.GetZone(currentZone);
    }

    public void SetZoneToDefault()
    {
        currentZone = o.model.playerData.zoneManager.GetDefaultZone().uid;
    }

    /// <summary>
    /// Converts older relative timers into absolute ticks: at tick 1000, a firePeriod of 200 gives
    /// availableAgainOnTick 1200.
    /// </summary>
    void Load()
    {
        // Process back comp stuff
        if(firePeriod != 0)
        {
			availableAgainOnTick = o.model.tickNumber + firePeriod;
            firePeriod = 0;
        }
        if(taskTimer != 0)
        {
            taskFinishesOn = o.model.tickNumber + taskTimer;
        }
        if(staffId != null)
        {
            staffDesign = SingletonPrefab<Backbone>.instance.store.staffById[staffId];
        }
        
        // Derived values are not stored, so they are recomputed after every load.
        o.free.move.topSpeed = o.GetSpec().free.move.speed * StaffDesign.CalculateFitnessSpeed(talents["fitness"]);
        UpdateSkillCountAndLearnSpeed();
    }

    void EditVisualObject(VisualObject vo)
    {
        FBXSpec.SelectMesh selectMesh = o.GetSpec().fbx.selectMesh;
        VisualObject visualObject = vo;
        // The list order matches what SelectMeshes expects. Only the hair slot gets a texture
        // index and the other slots get 0.
        List<int> constants = new List<int> { staffAppearance.gender, staffAppearance.skin };
        List<int> options = new List<int>() { staffAppearance.cap, staffAppearance.hair, staffAppearance.head, staffAppearance.upper, staffAppearance.lower };
        List<int> textures = new List<int>() { 0, staffAppearance.hairTex, 0, 0, 0 };
        selectMesh.SelectMeshes(visualObject, constants, options, textures);
    }

    string GetItem()
    {
        return currentItem;
    }

    /// <summary>
    /// A null item or zero count is turned into a clear. The old item is returned with its current
    /// count before the hosted tool is removed, and only then is the new item stored. itemCountMax
    /// starts equal to count.
    /// </summary>
    void SetItem(string item, int count, int fromUID)
    {
        if (item == null || count == 0)
        {
            item = null;
            count = 0;
        }

        // If old item being erased...
        ReturnItem();

        // We destroy any old tools that may be attached - after the item has been returned to the host.
        RemoveHostedItem();
        currentItem = item;
        itemCount = count;
        itemCountMax = count;

        // Set the new item - if the item is null it is wiped
        if (item != null && count > 0)
        {
            itemFromUID = fromUID;

            // The tool object for the item is created hosted on this staff object.
            o.model.CreatePlaceableOnHost(o, SingletonPrefab<Backbone>.instance.store.allObjectSpecs[currentItem]);
        }
    }

    /// <summary>
    /// Assumes a current task exists; unassigning it lets the task finder look for another.
    /// </summary>
    void ItemNotAvailable()
    {
        // Unassigns the task, the itemData, and this will trigger a 'GetTask'.
        o.taskfinder.currentTask.Unassign();
    }

    int GetItemCount()
    {
        return itemCount;
    }

    int GetItemCountMax()
    {
        return itemCountMax;
    }

    /// <summary>
    /// A count of zero or less clears the item and removes the tool; itemCount still takes the
    /// given value.
    /// </summary>
    void SetItemCount(int count)
    {
        if (0 >= count)
        {
            currentItem = null;
            itemCountMax = 0;
            RemoveHostedItem();
        }
        itemCount = count;
    }

    /// <summary>
    /// Only the first object hosted on the staff is treated as the tool.
    /// </summary>
    void RemoveHostedItem()
    {
        ObjectData host = o.hosting.GetObjectsHostedOnMe().first;
        if (host != null)
        {
            o.model.RemoveObject(host);
        }
    }

    /// <summary>
    /// Adds the tool to the scene the first time it is needed, running both post-assign steps in
    /// order.
    /// </summary>
    void ShowItem()
    {
        ObjectData host = o.hosting.GetObjectsHostedOnMe().first;
        if (host != null && !host.assignedToScene)
        {
            host.AssignToGameScene(null);

            // From ObjectModel AssignToGameScene2 and OnLoad
            host.PostAssignToGameScene();
            host.PostAssignToGameScene2();
        }
    }

    void HideItem()
    {
        ObjectData host = o.hosting.GetObjectsHostedOnMe().first;
        if (host != null && host.assignedToScene)
        {
            host.UnassignFromGameScene();
        }
    }

    /// <summary>
    /// Only in-world staff are paid. The salary is taken at the staff member's position, and the
    /// path and sector visit counts are cleared.
    /// </summary>
    void HomeTime()
    {
        if (o.inGameWorld)
        {
            o.free.move.currentPathfind = null;
            o.model.playerData.resources.ChangeMoneyAt(-salary, o.Get<Vector3>(Events.GetPosition), ResourceData.MoneyType.StaffSalaries);
            o.free.move.sectorVisitCounts.Clear();
        }
    }

    /// <summary>
    /// If the source box no longer exists, the item is not returned; itemFromUID is reset either
    /// way, while currentItem is left for the caller.
    /// </summary>
    void ReturnItem()
    {
        if (currentItem != null)
        {
            ObjectData itemBox = o.model.GetObjectByUID(itemFromUID);
            if (itemBox != null)
            {
                itemBox.itemBox.ReturnItem(currentItem, itemCount);
            }
            itemFromUID = 0;
        }
    }

    /// <summary>
    /// Sends the staff member to a random leave point of the entrance, passing StaffLeavingAquarium
    /// with the request.
    /// </summary>
    void HeadToExit()
    {
        ObjectData entrance = o.model.GetObjectByTag("entrance");
        o.free.move.PathfindTo(new MoveData.Pathfind(entrance.entrance.GetRandomLeaveCoordAngle(), entrance, Events.StaffLeavingAquarium, 0, PathFinding.Parameters.None, 0));
    }

    Dictionary<string, int> GetTaskPriorities()
    {
        return priorities;
    }

    /// <summary>
    /// Tags the staff member has no entry for get priority 0.
    /// </summary>
    int GetTaskPriority(string taskfinderTag)
    {
        if (priorities.ContainsKey(taskfinderTag))
        {
            return priorities[taskfinderTag];
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Speed is skill level over difficulty, and time is rounded up: basicTime 100, difficulty 2
    /// and skill 4 give speed 2 and 50 ticks. Difficulty -1 keeps basicTime unchanged.
    /// </summary>
    void StartTask(string animationId, int basicTime, int difficulty, string taskfinderTag)
    {
        float speed = CalculateTaskSpeed(difficulty, GetSkillLevel(taskfinderTag));

        int time = Mathf.CeilToInt(basicTime/speed);

        StartTaskInternal(animationId, time, speed, taskfinderTag);
    }

    /// <summary>
    /// Each difficulty's time is scaled separately and the results are summed. The speed is the
    /// time-weighted mean: with skill 2, {1:10, 2:10} gives times 5 and 10, a total of 15, and
    /// speed (2*5+1*10)/15 ≈ 1.33.
    /// </summary>
    void StartTaskSeparateDifficulties(string animationId, AutoPrimitiveDictionary<int, int> timesByDifficulty, string taskfinderTag)
    {
        int totalTime = 0;
        int totalDifficulty = 0;
        float combinedAverageSpeed = 0f;
        foreach (int difficulty in timesByDifficulty.Keys)
        {
            float skill = CalculateTaskSpeed(difficulty, GetSkillLevel(taskfinderTag));
            int time = Mathf.CeilToInt(timesByDifficulty[difficulty] / skill);
            totalTime += time;
            totalDifficulty += time * difficulty;
            combinedAverageSpeed += skill * time;
        }
        // A zero total is reported together with the input that produced it.
        if (totalTime <= 0)
        {
            UnityEngine.Debug.LogWarning ("Task time is zero. Printing contents of timesByDifficulty");
            foreach (int difficulty in timesByDifficulty.Keys)
            {
                UnityEngine.Debug.Log ("Dif {0} : {1}".Insert (difficulty, timesByDifficulty [difficulty]));
            }
        }
        combinedAverageSpeed /= totalTime;
        StartTaskInternal(animationId, totalTime, combinedAverageSpeed, taskfinderTag);
    }

    /// <summary>
    /// Animation and tool speeds are floored at minStaffWorkSpeed, but the raw speed already
    /// decided the time. The movement pause is one tick longer than the task.
    /// </summary>
    void StartTaskInternal(string animationId, int time, float speed, string taskfinderTag)
    {
        o.Do(Events.SetAnimation, AnimationData.Create(animationId).Speed(Mathf.Max(Parameters.values.minStaffWorkSpeed, speed)));
        AnimateHostedItem(speed);
        // taskLength is kept so that GetTaskProgress can turn the remaining ticks into a fraction.
        taskFinishesOn = o.model.tickNumber + time;
        taskLength = time;
        o.free.move.SetPause(time + 1);

        if (time <= 0)
        {
            UnityEngine.Debug.LogWarning ("Warning task time is zero or less. Something must have gone wrong.");
        }
    }

    public int GetSkillLevel(string taskfinderTag)
    {
        // The level combines the skill and the talents through the design's rule.
        return StaffDesign.GetSkillLevel(taskfinderTag, skills, talents);
    }

    /// <param name="difficulty">-1 for independent modification of animations.</param>
    public static float CalculateTaskSpeed(int difficulty, int skillLevel)
    {
        // Example: skill 3 at difficulty 2 gives 1.5.
        if (difficulty == -1)
        {
            return 1f;
        }
        else
        {
            return skillLevel / ((float)difficulty);
        }
    }

    float GetTaskProgress()
    {
        // Returns 0 when there is no running timer. Otherwise, with length 50 and 10 ticks left it
        // returns 0.8, and it can pass 1 if the finish tick goes by before Update clears the
        // timer.
        if (taskFinishesOn == 0 || taskLength == 0)
        {
            return 0;
        }
        else
        {
            return 1 - (ticksUntilTaskComplete / (float)taskLength);
        }
    }

    /// <summary>
    /// Plays the tool's "use" animation at the same floored speed as the staff member.
    /// </summary>
    void AnimateHostedItem (float speed)
    {
        ObjectData host = o.hosting.GetObjectsHostedOnMe().first;
        // Changed fork to 'if's because the tools are hosted by staff objects in the editor cutscene.
        // 'Host' is null yet there is still an animator component to animate.
        if (host != null)
        {
            host.Do(Events.SetAnimation, AnimationData.Create("use").Speed(Mathf.Max(Parameters.values.minStaffWorkSpeed, speed)));
        }
    }

    /// <summary>
    /// Setting a priority to 0 drops the current task when its tag is this skill.
    /// </summary>
    internal void ChangePriority(string skillName, int cachedPriority)
    {
        priorities[skillName] = cachedPriority;
        if(cachedPriority == 0)
        {
            if(o.taskfinder.currentTask != null && o.taskfinder.currentTask.task.taskfinderTag == skillName)
            {
                o.taskfinder.TryUnassignTask();
            }
        }
    }

    /// <summary>
    /// Adds a missing skill at level 0 with priority 1. It then raises the level, recomputes
    /// salary, spends one experience point and refreshes learn speed, which depends on the total
    /// skill count.
    /// </summary>
    internal void LevelUpSkill(string skillId)
    {
        // Paranoia :) for dumb old pre-v10 save files
        if(!skills.ContainsKey(skillId))
        {
            skills[skillId] = 0;
            priorities[skillId] = 1;
        }
        skills[skillId]++;
        salary = o.model.costData.CalculateRealSalary(skills, talents);
        experience--;
        UpdateSkillCountAndLearnSpeed();
    }

    /// <summary>
    /// skillCount is the sum of all skill levels, so levels 2 and 3 give 5.
    /// </summary>
    void UpdateSkillCountAndLearnSpeed()
    {
        skillCount = 0;
        foreach (int skill in skills.Values)
        {
            skillCount += skill;
        }
		learnSpeed = k_learnSpeedBase * StaffDesign.GetLearnSpeedFromMemory(talents["memory"]) * StaffDesign.GetSpeedFromSkillCount(skillCount);
    }

    internal void GenerateLevelUpMessageIfNotAlready()
    {
        o.model.playerData.logManager.StaffLevel(o);
    }

    /// <summary>
    /// A null set allows every item.
    /// </summary>
    internal bool IsAllowedToUseItem(string itemName)
    {
        return disallowedItems == null || !disallowedItems.Contains(itemName);
    }

    /// <summary>
    /// The number is turned into the same key form the ban set uses, so 2 checks "skill_2".
    /// </summary>
    internal bool IsAllowedToDoSkillNumber(int number)
    {
        return disallowedSkills == null || !disallowedSkills.Contains("skill_" + number);
    }

    internal bool IsAllowedToDoSkillNumber(string skillNumberString)
    {
        return disallowedSkills == null || !disallowedSkills.Contains(skillNumberString);
    }

    /// <summary>
    /// A value of true adds the item to the banned set and false removes it. No empty set is
    /// created just to remove from it. Banning the item of the current task unassigns that task and
    /// clears the held item, and any exception during that is ignored.
    /// </summary>
    public void SetItemAllowed(string itemName, bool value)
    {
        if (disallowedItems == null)
        {
            if (value)
            {
                disallowedItems = new HashSet<string>();
            }
            else
            {
                return;
            }
        }
        if (!value && disallowedItems.Contains(itemName))
        {
            disallowedItems.Remove(itemName);
            if (disallowedItems.Count == 0)
            {
                disallowedItems = null;
            }
        }
        else if (value && !disallowedItems.Contains(itemName))
        {
            disallowedItems.Add(itemName);
            try
            {
                if (o.taskfinder.currentTask != null && o.taskfinder.currentTask.task.item == itemName)
                {
                    o.taskfinder.TryUnassignTask();
                    SetItem(null, 0, 0);
                }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Same add-and-remove rules as SetItemAllowed, keyed by "skill_" plus the number. A banned
    /// skill only unassigns the current task and leaves the held item alone.
    /// </summary>
    internal void SetSkillAllowed(string difficultyIcon, bool value)
    {
        if (disallowedSkills == null)
        {
            if (value)
            {
                disallowedSkills = new HashSet<string>();
            }
            else
            {
                return;
            }
        }
        if (!value && disallowedSkills.Contains(difficultyIcon))
        {
            disallowedSkills.Remove(difficultyIcon);
            if (disallowedSkills.Count == 0)
            {
                disallowedSkills = null;
            }
        }
        else if (value && !disallowedSkills.Contains(difficultyIcon))
        {
            disallowedSkills.Add(difficultyIcon);
            try
            {
                if (o.taskfinder.currentTask != null && "skill_" + o.taskfinder.currentTask.task.skillNumber == difficultyIcon)
                {
                    o.taskfinder.TryUnassignTask();
                }
            }
            catch (Exception) { }
        }
    }
}
