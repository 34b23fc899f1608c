/*
 * Keeps a registry of work items for staff, indexed by tag and by owning object plus task id, and
 * matches staff to them over several frames. GetTaskForTaskFinder queues at most one TaskAssignJob
 * per staff member. Update ticks every job each frame, and each tick builds one TaskComparer or
 * runs one pathfind before the job finally sorts its candidates and assigns one reachable,
 * unassigned task. A separate pass, started by UpdateTaskAccessibility, refreshes one task's
 * access coordinates, item availability and reachability per frame. A Task holds its own
 * assignment and unregisters itself on removal, which also takes it off the world UI's task
 * bubbles.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Tasking
{
    /// <summary>
    /// One staff member's view of one task: it holds the sort keys for standardSort and gathers
    /// pathfinding results over several DoPathfind calls.
    /// </summary>
    public class TaskComparer
    {
        public bool hasAccess;
        public float distanceAway;
        public Tasking.Task task;
        public string currentItem;
        public string lastTaskTag;
        public int taskPriority;
        public int objectPriority;

        public bool itemAccessibleForThisStaff;

        Coord coordOfTaskFinder;

        /// <summary>
        /// Index into task.accessCoords of the next coordinate to path to; each DoPathfind call
        /// advances it by one.
        /// </summary>
        int pathfindCounter;

        public TaskComparer(Tasking.Task t, ObjectData o)
        {//The Tasking.Get*Trigger callbacks would return different values, so this caches them.
            task = t;
            // Starts at the largest float so any found path replaces it, and a task with no path
            // sorts last on distance.
            distanceAway = float.MaxValue;
            hasAccess = false;

            // True when the task needs no item, or when the item is present and reachable from the
            // task and this staff member may use it.
            itemAccessibleForThisStaff = t.item == null || (!t.IsItemNotAccessibleFromTask() && o.Get<string,bool>(Events.IsAllowedToUseItem, t.item));
            currentItem = o.Get<string>(Events.GetItem);
            if (!itemAccessibleForThisStaff && currentItem != task.item) {// you cannot even touch the item that this task is for so exit
                // This early return leaves taskPriority at its default 0, which
                // TaskAssignJob.DoTick treats as a reason not to add the comparer.
                return;
            }
            // Staff without the task's skill get priority 0, so the job discards this comparer;
            // the later fields stay unset.
            if(!o.Get<int,bool>(Events.IsAllowedToDoSkillNumber, t.skillNumber))
            {
                taskPriority = 0;
                return;
            }
            lastTaskTag = o.taskfinder.lastTaskTag;
            // If the staff's priority table has no entry for the tag, the indexer throws;
            // TaskAssignJob.DoTick catches that and ends the whole job without assigning.
            taskPriority = o.Get<Dictionary<string, int>>(Events.GetTaskPriorities)[t.taskfinderTag];
            objectPriority = t.GetObjectPriority();
            // The start position is captured once, so every later pathfind starts from here even
            // if the staff member has moved since.
            coordOfTaskFinder = o.Get<Coord>(Events.GetPositionCoord);
        }


        public bool DoPathfind(Model m)
        {//break this up so we don't do too many in one frame and destroy the performance.
            try
            { 
                // With null or empty accessCoords the comparer finishes at once with hasAccess
                // false, so the task can never be assigned through it.
                if (task.accessCoords == null || task.accessCoords.Count <= pathfindCounter) {
                    return true;
                }

                var p = m.pathfinding.GetPathBetween(coordOfTaskFinder, task.accessCoords[pathfindCounter], PathFinding.Parameters.None);
                if (p != null) {
                    hasAccess = true;
                    // Keeps the shortest path over all access coordinates; for example, paths of
                    // 12 and then 7 leave distanceAway at 7.
                    distanceAway = Mathf.Min(p.GetDistance(), distanceAway);
                }
                
                pathfindCounter++;

                if (pathfindCounter >= task.accessCoords.Count) {
                    return true;
                }
                return false;
            } catch (Exception e) {
                Debug.LogException(new Exception("Error in Tasking.DoTick.DoPathfind but we'll just skip this task and move on", e));//we catch the exceptions and don't break the game.
                // Returning true marks this comparer as finished, keeping whatever access and
                // distance it had found before the failure.
                return true;
            }
        }

        public int GetTaskPriority() {
            return taskPriority;
        }

        public int GetObjectPriority() {
            return objectPriority;
        }

        internal string GetRequiredItem() {
            return task.item;
        }

        internal string GetTaskTag() {
            return task.taskfinderTag;
        }

        public override string ToString()
        {
            return task.ToString() + ", has access = {0}, proximity = {1}, current item = {2}, last task tag = {3}".Insert(hasAccess, distanceAway, currentItem, lastTaskTag);
        }
    }

    /// <summary>
    /// Incremental search for one staff member over a fixed candidate list; Tasking.Update calls
    /// DoTick every frame until it returns true.
    /// </summary>
    public class TaskAssignJob
    {
        public ObjectData taskfinderObject;
        List<Tasking.TaskComparer> taskComparers;
        List<Tasking.Task> applicableTasks;
        int taskCounter;//used for the TaskComparer list population
        int comparerCounter;//used for the pathfinding
        Tasking.Task task;

        public TaskAssignJob(ObjectData taskfinder, List <Tasking.Task> applicableTasks)
        {
            this.applicableTasks = applicableTasks;
            this.taskfinderObject = taskfinder;
            taskComparers = new List<TaskComparer>(applicableTasks.Count);
        }

        public bool DoTick(Model m)
        {//We do some pathfinding each frame to avoid jank.
            try {
                // When every comparer added so far has finished pathfinding, the next task is
                // taken; otherwise the comparer at comparerCounter keeps pathfinding. Example:
                // task A has three access coordinates and task B is filtered out. Ticks 1 to 3
                // path A's coordinates, tick 4 builds and drops B, and tick 5 falls through to
                // sort and assign.
                if (taskComparers.Count <= comparerCounter) {                   
                    if (taskCounter < applicableTasks.Count) {
                        task = applicableTasks[taskCounter];
                        taskCounter++;
                        var tc = new TaskComparer(task, taskfinderObject);

                        if (tc.taskPriority > 0 && (tc.itemAccessibleForThisStaff || tc.currentItem == task.item)) { // if TaskPriority is zero then we shouldn't be doing the task anyway so don't add the task.
                            taskComparers.Add(tc);
                            // A comparer with one access coordinate finishes here, and
                            // comparerCounter moves on in the same tick; a longer one is continued
                            // by the else branch on later ticks.
                            if (!tc.DoPathfind(m)) return false;
                            comparerCounter++;
                        }
                        return false;
                    }
                } else {
                    if (!taskComparers[comparerCounter].DoPathfind(m)) return false;
                    comparerCounter++;
                    return false;
                }

                // Reached only after every task has been enumerated and every kept comparer has
                // finished pathfinding.
                taskComparers.Sort(standardSort);

                if (taskfinderObject.isAlive){
                    foreach (var taskComparer in taskComparers) {
                        // Over the frames this job took, tasks may have been removed or taken by
                        // someone else, so both are checked again; only the first match in sorted
                        // order is assigned.
                        if (taskComparer.task.isAlive && taskComparer.hasAccess && taskComparer.task.NobodyAssigned()) {
                            taskfinderObject.taskfinder.AssignTask(taskComparer.task);
                            break;
                        }
                    }
                }
            } catch (Exception e) {
                // Execution still reaches the return true below, so a failing job is dropped
                // instead of being retried every frame.
                Debug.LogException(new Exception("Error in Tasking.DoTick, but we carry on past this particular assignment so other staff can carry on.", e));
            }
            return true;//All the pathfinds are done and the enumeration complete, so mark this job as complete.
        }
    }

    /// <summary>
    /// One piece of work on a parent object, identified by parent, id, tag, event id and item. It
    /// records which taskfinder holds it and caches accessibility flags that UpdateThings
    /// refreshes.
    /// </summary>
    public class Task
    {
        public string taskId { get; private set; }
        public string taskfinderTag { get; private set; }
        public ObjectData parent { get; private set; }
        public ObjectData currentTaskfinder { get; private set; }
        public string eventId { get; private set; }
        public string item { get; private set; }
        public bool isAlive { get; private set; }
        public List<CoordAngle> accessCoords { get; private set; }
        public float scale { get; private set; }
        /// <summary>
        /// Has a public setter so that RegisterTask can raise it when the same task is registered
        /// again.
        /// </summary>
        public int skillNumber { get; set; }

        public bool isPrioritised { get; set; }

        public string prevented = null;

        /// <summary>
        /// These three flags are cached by UpdateThings, which RegisterTask runs before the task is
        /// indexed.
        /// </summary>
        bool accessible = false;
        bool itemCannotBeAccessed = false;
        bool itemNotInAquarium = false;

        public Task(ObjectData parent, string taskId, string taskfinderTag, string eventId, string item = null, int skillNumber = 0, float scale = 1.0f)
        {
            this.parent = parent;
            this.taskId = taskId;
            this.taskfinderTag = taskfinderTag;
            this.eventId = eventId;
            this.item = item;
            this.scale = scale;
            this.skillNumber = skillNumber;

            isAlive = true;
        }

        public override string ToString()
        {
            return "Task tag: {0}, id:{1}, parent:{2}, eventId:{3}, item:{4}".Insert(taskfinderTag, taskId, parent.name, eventId, item);
        }

        public int GetObjectPriority() {
            return isPrioritised ? 1 : 0;
        }

        /// <summary>
        /// Equality ignores skillNumber, scale and assignment, so a re-registration that differs
        /// only in skill counts as the same task in RegisterTask.
        /// </summary>
        public override bool Equals(object obj)
        {
            Task t = obj as Task;
            if (t == null)
                return false;
            return parent == t.parent && taskId == t.taskId && taskfinderTag == t.taskfinderTag && eventId == t.eventId && item == t.item;
        }

        /// <summary>
        /// Combines exactly the fields Equals compares, so equal tasks hash alike in the HashSets.
        /// A null item multiplies the hash by -57 instead of adding a string hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + parent.uid;
            hash = hash * 23 + taskId.GetHashCode();
            hash = hash * 23 + taskfinderTag.GetHashCode();
            hash = hash * 23 + eventId.GetHashCode();
            if (item != null)
                hash = hash * 23 + item.GetHashCode();
            else
                hash = hash * -57;
            return hash;
        }

        /// <summary>
        /// The first taskfinder keeps the task; later attempts leave the assignment unchanged and
        /// only log a warning.
        /// </summary>
        internal void AssignTaskfinder(ObjectData o)
        {
            if (currentTaskfinder == null)
            {
                currentTaskfinder = o;
            }
            else
            {
                Debug.LogWarning("Warning: Tried to assign task {0} to {1] but it was already assigned to {2}.".Insert(
                    this,
                    o.name,
                    currentTaskfinder.name));
            }
        }

        /// <summary>
        /// Clears the assignment only when the holder's current task is the given pointer, and in
        /// that case tells that taskfinder to drop this task first.
        /// </summary>
        internal void Unassign(TaskfinderData.TaskPointer taskPointer)
        {
            if (currentTaskfinder.taskfinder.currentTask == taskPointer)
            {
                currentTaskfinder.taskfinder.RemoveTask(this);
                currentTaskfinder = null;
            }
            else
            {
                Debug.LogWarning("Warning: Tried to unassign task {0} but it was assigned to a different taskfinder {1}.".Insert(
                    this,
                    currentTaskfinder.name));
            }
        }

        public bool NobodyAssigned()
        {
            return currentTaskfinder == null;
        }

        /// <summary>
        /// Returns a message string from SS.Get, or null when nothing blocks the task. Item
        /// problems are reported before general inaccessibility. When the item is absent,
        /// CheckItemAvailable leaves both item flags set, so that case reports itemUnavailable.
        /// </summary>
        public string IsPrevented() {
            if(item != null){
                if(itemNotInAquarium)
                    return SS.Get("itemUnavailable", SS.Get(taskfinderTag),SS.Get(item));
                if(itemCannotBeAccessed)
                    return SS.Get("itemCannotBeAccessed", SS.Get(taskfinderTag), SS.Get(item));
            }
            if (!accessible) {
                return SS.Get("taskIsInaccessible");
            }
            return null;
        }

        public string GetNameOfTaskfinder()
        {
            if (currentTaskfinder == null)
            {
                return null;
            }
            return currentTaskfinder.name;
        }

        /// <summary>
        /// Detaches any holder, removes the task from both registry indexes and from the UI
        /// bubbles, then clears isAlive so pending jobs and the scene queue skip it.
        /// </summary>
        internal void Remove()
        {
            if (currentTaskfinder != null) {
                {
                    currentTaskfinder.taskfinder.RemoveTask(this);
                    currentTaskfinder = null;
                }
            }
            parent.model.tasking.UnregisterTask(this);
            isAlive = false;
        }

        /// <summary>
        /// Zero while unassigned; otherwise the holder is asked for its progress.
        /// </summary>
        internal float GetProgress()
        {
            if (currentTaskfinder == null)
            {
                return 0;
            }
            return currentTaskfinder.Get<float>(Events.GetTaskProgress);
        }

        /// <summary>
        /// The task is reached through the parent's own map when it can sit on the floor or has no
        /// host, and through the host object's map otherwise. The ignore-height setting of
        /// whichever object's map is used decides the height flag.
        /// </summary>
        private void UpdateAccessibleCoords()
        {//Based on pathfinding protype

            if (parent.hosting.CanBeHostedOnFloor() || parent.hosting.hostObject == null) {
                accessCoords = new List<CoordAngle>(parent.map.GetAccessibleCoords('c', !parent.GetWithDefault(Events.GetIgnoreHeight, false)));
            } else {
                var x = parent.hosting.hostObject;
                accessCoords = new List<CoordAngle>(x.map.GetAccessibleCoords('c', !x.GetWithDefault(Events.GetIgnoreHeight, false)));
            }
        }

        private void CheckItemAvailable() {//This is an inefficient way to do this but hopefully fast enough, implemented to allow the Clicker Trainer job
            if (item != null) {
                // Both flags start set and are cleared only by what the checks below find. With no
                // itemBox objects, both stay set. With no access coordinates, only
                // itemNotInAquarium can be cleared.
                itemNotInAquarium = true;
                itemCannotBeAccessed = true;

                List<ObjectData> objectsWithItem = parent.model.GetObjectsByHasSpec("itemBox");

                if (objectsWithItem.Count == 0) {
                    return;
                }
                if (accessCoords == null || accessCoords.Count == 0) {//If the pathfinding hasn't completed

                    foreach (ObjectData o in objectsWithItem) {//then check if each object at least has the item in one of its boxes.
                        if (o.inGameWorld && o.itemBox.ContainsItem(item)) {
                            itemNotInAquarium = false;
                            return;
                        }
                    }
                } else if(accessCoords != null){
                    // Any in-world box holding the item clears itemNotInAquarium. The first such
                    // box that is reachable from an access coordinate also clears
                    // itemCannotBeAccessed and ends both loops.
                    foreach (CoordAngle ca in accessCoords) {
                        foreach (ObjectData o in objectsWithItem){
                            if (o.inGameWorld && o.itemBox.ContainsItem(item)) {
                                itemNotInAquarium = false;
                                if (o.Get<Coord,bool>(Events.IsAccessibleFrom,ca)) {
                                    itemCannotBeAccessed = false;
                                    break;
                                }
                            }
                        }
                        if (!itemCannotBeAccessed) break;
                    }
                }
            }
        }

        /// <summary>
        /// Only the first in-game taskfinder object is tested, and the method returns after it. The
        /// result is true if any access coordinate has a path from that object's position, and
        /// false otherwise, including when accessCoords is null.
        /// </summary>
        private void CheckAtLeastOneStaffAccesses(){
            accessible = false;
            {
                var objectsWithTaskfinder = parent.model.GetObjectsByHasSpec("taskfinder");
                foreach(var o in objectsWithTaskfinder){
                    if(o.inGameWorld){//there must be at least one staff in existence for it to make any sense checking if they access the task
                        Coord coordOfTaskFinder = o.Get<Coord>(Events.GetPositionCoord);
                        if(accessCoords != null)
                        {
                            foreach (CoordAngle ca in accessCoords)
                            {
                                if (parent.model.pathfinding.GetPathBetween(coordOfTaskFinder, ca, PathFinding.Parameters.None) != null)
                                {
                                    accessible = true;
                                    break;
                                }
                            }
                        }
                        return;
                    }
                }
                accessible = true;//if there's no staff there's nothing to check, so treat the task as accessible
            }
        }

        public bool IsItemNotAccessibleFromTask() {
            return itemNotInAquarium || itemCannotBeAccessed;
        }

        /// <summary>
        /// Order matters: both checks read the accessCoords that UpdateAccessibleCoords rebuilds
        /// first.
        /// </summary>
        internal void UpdateThings()
        {
            UpdateAccessibleCoords();
            CheckItemAvailable();
            CheckAtLeastOneStaffAccesses();
        }
    }
    
    public const string Feeding = "feeding";
    public const string Fixing = "fixing";
    public const string Talking = "talking";
    public const string Cleaning = "cleaning";
    public const string GiftShop = "giftShop";
    public List<ObjectData> idleTaskfinders = new List<ObjectData>();
    public AutoDictionary<string, HashSet<Tasking.Task>> tasksByTag = new AutoDictionary<string, HashSet<Tasking.Task>>(); //SortedDictionary<float,Tasking.Task> is super expensive for some reason
    /// <summary>
    /// Second index, by the owner's uid and then the task id. RegisterTask and UnregisterTask keep
    /// it in step with tasksByTag.
    /// </summary>
    public AutoDictionary<int, Dictionary<string, Tasking.Task>> tasksByObjectUIDAndTaskId = new AutoDictionary<int, Dictionary<string, Tasking.Task>>();

    /// <summary>
    /// Each key is consulted only when all earlier keys tie. The order is access, then task
    /// priority, then object priority, then whether the staff already holds the required item (also
    /// true when the task needs none and the staff holds nothing), then ascending distanceAway.
    /// </summary>
    static System.Comparison<TaskComparer> standardSort = (a, b) => {
        //false sorts before true with these so if A is false but B is true then return 1 and A will sort to the end of the collection.
        int c = a.hasAccess.CompareToTrueFirst(b.hasAccess);
        if (c != 0) return c; //if these are both on the same side (have access == 0) then go on to the next comparison, if not return this one.

        int c2 = a.GetTaskPriority().CompareToHighestFirst(b.GetTaskPriority());
        if (c2 != 0) return c2;

        int c3 = a.GetObjectPriority().CompareToHighestFirst(b.GetObjectPriority());
        if (c3 != 0) return c3;

        var c4 = (a.GetRequiredItem() == a.currentItem).CompareToTrueFirst(b.GetRequiredItem() == b.currentItem);
        if (c4 != 0) return c4;

        return a.distanceAway.CompareTo(b.distanceAway);
    };
    /// <summary>
    /// Running searches, at most one per staff member, because alreadySearchingFor guards
    /// GetTaskForTaskFinder.
    /// </summary>
    public HashSet<Tasking.TaskAssignJob> taskAssignJobs = new HashSet<Tasking.TaskAssignJob>();
    public HashSet<ObjectData> alreadySearchingFor = new HashSet<ObjectData>();
    int totalTasks;

    /// <summary>
    /// State of the one-task-per-frame refresh: updateTasks marks a pass over the
    /// collectionToIterate snapshot, updateTaskCounter is the next index, and updateTasksAgain
    /// records a request made during a pass.
    /// </summary>
    private bool updateTasksAgain;
    private bool updateTasks;
    private int updateTaskCounter;
    private List<Task> collectionToIterate;

    public Model m;

    public Tasking(Model m) {
        this.m = m;
        // Task accessibility is refreshed again when the doors open and before the day summary.
        m.dateAndTimeData.OnOpenDoors += OnOpenDoors;
        m.dateAndTimeData.OnPreDaySummary += OnPreDaySummary;
    }

    /// <summary>
    /// Tasks registered while their parent was not yet in the game UI. Update hands each one to the
    /// bubble manager once the parent is there, or drops it if it was removed first.
    /// </summary>
    HashSet<Task> checkAddedToScene = new HashSet<Task>();

    public void Update()
    {
        if (m.assignedToGameUI){
            // Iterates over a copy because entries are removed from the set inside the loop.
            foreach (var task in new HashSet<Task>(checkAddedToScene)) {
                if(!task.isAlive) {
                    checkAddedToScene.Remove(task);
                } else if (task.parent.assignedToGameUI) {
                    Backbone.instance.worldUI.taskBubbleManager.Assign(task);
                    checkAddedToScene.Remove(task);
                }
            }
        } else {
            // Without the game UI the queue is emptied; AssignToGameScene later assigns bubbles
            // for every registered task.
            checkAddedToScene.Clear();
        }
        try {
            if (updateTasks) {
                // Refreshes one task per frame. With 40 tasks a pass takes 40 frames, and the next
                // frame either starts a requested follow-up pass or ends the pass.
                if (updateTaskCounter < collectionToIterate.Count) {
                    this.updateTaskCounter++;
                    UpdateTask(collectionToIterate[updateTaskCounter - 1]);
                } else {
                    if (updateTasksAgain) {
                        updateTasksAgain = false;
                        SetupTaskUpdate();
                    } else {
                        updateTasks = false;
                    }
                }
            }
        } catch (Exception e) {
            Debug.LogException(new Exception("Error with new task update code", e));
        }

        try {
            HashSet<Tasking.TaskAssignJob> removeList = null;

            // Finished jobs are collected and removed after the loop, because a HashSet cannot be
            // changed while it is being enumerated.
            foreach (Tasking.TaskAssignJob job in taskAssignJobs)
            {
                if (job.DoTick(m))
                {
                    if (removeList == null) removeList = new HashSet<TaskAssignJob>();
                    removeList.Add(job);
                }
            }

            if (removeList != null) {
                foreach (Tasking.TaskAssignJob job in removeList)
                {
                    // Frees this staff member, so GetTaskForTaskFinder can queue a new search for
                    // it.
                    alreadySearchingFor.Remove(job.taskfinderObject);
                    taskAssignJobs.Remove(job);
                }
            }
        } catch (Exception e) {
            Debug.LogException(new Exception("Error with new task assignment code", e));
        }
    }

    /// <summary>
    /// Takes a snapshot of every task across all tags, so registrations during the pass do not
    /// disturb iteration; a task removed during the pass is still refreshed.
    /// </summary>
    private void SetupTaskUpdate() {
        updateTasks = true;
        updateTaskCounter = 0;
        collectionToIterate = new List<Task>();
        foreach (HashSet<Task> collection in tasksByTag.Values) {
            foreach (Task task in collection) {
                collectionToIterate.Add(task);
            }
        }
    }

    private void UpdateTask(Task task) {
        task.UpdateThings();
    }

    private void OnPreDaySummary()
    {
        UpdateTaskAccessibility();
    }

    private void OnOpenDoors()
    {
        UpdateTaskAccessibility();
    }

    public void AssignToGameScene() {
        foreach (var objectTasks in tasksByObjectUIDAndTaskId.Values) {
            foreach (var task in objectTasks.Values) {
                Backbone.instance.worldUI.taskBubbleManager.Assign(task);
            }
        }
    }

    public void UnassignToGameScene() {
        foreach (var objectTasks in tasksByObjectUIDAndTaskId.Values) {
            foreach (var task in objectTasks.Values) {
                Backbone.instance.worldUI.taskBubbleManager.Unassign(task);
            }
        }
    }

    /// <summary>
    /// A new task gets a full refresh before it is indexed and counted. A duplicate by Equals does
    /// not replace the stored task; the stored task keeps the larger skill number, so stored 2 and
    /// incoming 3 leaves 3.
    /// </summary>
    public void RegisterTask(Task task)
    {
        if (!tasksByTag[task.taskfinderTag].Contains(task))
        {
            task.UpdateThings();
            tasksByTag[task.taskfinderTag].Add(task);
            tasksByObjectUIDAndTaskId[task.parent.uid][task.taskId] = task;
            ++totalTasks;
            if (m.assignedToGameUI) {
                if (task.parent.assignedToGameUI) {
                    Backbone.instance.worldUI.taskBubbleManager.Assign(task);
                } else {
                    checkAddedToScene.Add(task);
                }
            }
        }
        else
        {
            var oldTask = tasksByObjectUIDAndTaskId[task.parent.uid][task.taskId];
            oldTask.skillNumber = Mathf.Max(task.skillNumber, oldTask.skillNumber);
        }
    }

    /// <summary>
    /// Reached through Task.Remove, which also clears the task's holder and isAlive.
    /// </summary>
    void UnregisterTask(Task task)
    {
        tasksByTag[task.taskfinderTag].Remove(task);
        tasksByObjectUIDAndTaskId[task.parent.uid].Remove(task.taskId);
        --totalTasks;
        if (m.assignedToGameUI)
        {
            Backbone.instance.worldUI.taskBubbleManager.Unassign(task);
        }
    }

    public void RemoveAllTasksAssociatedWithObject(ObjectData o)
    {
        // The values are copied first because each Task.Remove unregisters, which removes entries
        // from this same dictionary.
        foreach(var task in new List<Tasking.Task>(tasksByObjectUIDAndTaskId[o.uid].Values))
        {
            task.Remove();
        }
    }

    public void MarkTaskComplete(ObjectData parent, string taskId)
    {
        Task task = GetTask(parent, taskId);
        if(task != null)
            task.Remove();
    }

    public void GetTaskForTaskFinder(ObjectData o)
    {
        // The capacity is only an estimate of half of all tasks; the list grows if needed.
        List<Task> applicableTasks = new List<Tasking.Task>(totalTasks / 2);

        foreach (var tag in o.taskfinder.GetTags()) {
            if (o.Get<string,int>(Events.GetTaskPriority, tag) >= 1) {//don't retrieve tasks which the staff will not do
                foreach (var task in tasksByTag[tag]) {
                    if (task.NobodyAssigned() && o.staff.GetZone().Contains(task.parent)) {//only tasks nobody is doing and that are inside the zone
                        applicableTasks.Add(task);
                    }
                }
            }
        }

        // One search per staff member at a time: if a job is already running, the list just built
        // is discarded, and with no candidates nothing is queued.
        if (applicableTasks.Count > 0 && !alreadySearchingFor.Contains(o)) {
            taskAssignJobs.Add(new TaskAssignJob(o, applicableTasks));
            alreadySearchingFor.Add(o);
        }
    }

    /// <summary>
    /// Merges requests: while a pass is running, any number of calls schedule just one follow-up
    /// pass.
    /// </summary>
    internal void UpdateTaskAccessibility()
    {
        if (updateTasks) {
            updateTasksAgain = true;
        } else {
            SetupTaskUpdate();
        }
    }

    /// <summary>
    /// Returns null when the object has no task with this id.
    /// </summary>
    public Task GetTask(ObjectData parent, string taskId)
    {
        Task ret = null;
        tasksByObjectUIDAndTaskId[parent.uid].TryGetValue(taskId, out ret);
        return ret;
    }
}
