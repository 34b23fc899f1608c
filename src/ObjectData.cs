using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serialized record for one placed object: plain public fields are saved, and the JsonIgnore
/// members plus the listener table are runtime state that RegisterCallbacks rebuilds after a load.
/// </summary>
public class ObjectData
{
    public string name;
    public int uid;
    public string specId;
    public bool inGameWorld;
    public bool isFromMessage;
    public bool questItem;
    public MapData map;
    public HostingData hosting;
    public FloorData floor;
    public WallData wall;
    public ImmobileData immobile;
    public ContainedData contained;
    public ContainerData container;
    public PrefabData prefab;
    public FBXData fbx;
    public TaskfinderData taskfinder;
    public CreatorData creator;
    public DestroyerData destroyer;
    public ChemistryData chemistry;
    public TankData tank;
    public AnimalData animal;
    public AttractionData attraction;
    public GuestData guest;
    public MenuData menu;
    public EntranceData entrance;
    public DropawayData dropaway;
    public AquascapingData aquascaping;
    public StaffData staff;
    public ItemBoxData itemBox;
    public DoorData door;
    public UnlockableData unlockable;
    public BarData bar;
    public SoundSpecData sound;
    public ItemData item;
    public PointGeneratorData pointGenerator;
    public SeatData seat;
    public VendingMachineData vendingMachine;
    public MultisizeData multisize;
    public WalkInsideData walkInside;
    public PumpData pump;
    public PartitionData partition;
    public PaintableData paintable;
    public PaintData paint;
    public PlatformData platform;
    public SectorMapInfluencerData sectorMapInfluencer;
    public FreeData free;
    public RubbishData rubbish;
    public BinData bin;
    public CornerMountedData cornerMounted;
    public UglyEquipmentData uglyEquipment;
    public NeedsCleaningData needsCleaning;
    public PodiumData podium;
    public AutofeederData autofeeder;
    public BreakdownData breakdown;


    [Newtonsoft.Json.JsonIgnore]
    public Model model { get; set; }
    [Newtonsoft.Json.JsonIgnore]
    public bool assignedToScene;
    [Newtonsoft.Json.JsonIgnore]
    public bool assignedToGameUI;
    [Newtonsoft.Json.JsonIgnore]
    public bool isAlive = true;
    [Newtonsoft.Json.JsonIgnore]
    public Func<string> DeleteChecks;
    [Newtonsoft.Json.JsonIgnore]
    public Func<string> PickUpChecks;
    [Newtonsoft.Json.JsonIgnore]
    public Action OnUpdate;

    ObjectSpec spec;
    /// <summary>
    /// Event name to weakly held listeners. A listener that is garbage collected drops out lazily
    /// the next time its event is fired or flushed.
    /// </summary>
    Dictionary<string, List<WeakListener>> _listeners = new Dictionary<string, List<WeakListener>>();

    public ObjectData()
    {
    }

    public ObjectData(string specId, int uid)
    {
        this.uid = uid;
        this.specId = specId;
    }

    /// <summary>
    /// Resolves the spec lazily from the global store first, then from the save file's dynamic
    /// specs. If neither has it, this logs a warning and returns null, and it tries the lookup
    /// again on the next call.
    /// </summary>
    public ObjectSpec GetSpec()
    {
        if (spec == null) {
            // Needs model to be set when the id is not in the global store; the fallback reads
            // model.dynamicSpecs.
            if (!SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(specId, out spec)) {
                try {
                    // This gets specs that are part of the save file
                    spec = model.dynamicSpecs[specId];
                } catch (KeyNotFoundException) {
                    Debug.LogWarning("Error: Could not find ObjectSpec with name: {0}".Insert(specId));
                }
            }
        }
        return spec;
    }

    internal string GetModifiedId()
    {
        return GetSpec().GetModifiedId();
    }

    public override string ToString()
    {
        return "[{0} {1} at {2}]".Insert(GetSpec().id, name, this.Get<Coord>(Events.GetPositionCoord));
    }

    /// <summary>
    /// Checks for the existence of an ObjectSpec. If found returns true, otherwise removes this object from the scene and returns false.
    /// </summary>
    /// <returns></returns>
    public bool CheckObject()
    {
        if (GetSpec() == null) {
            Debug.LogWarning("Removing object from the game...");
            // This removes the object from model.objects while the caller may still hold it, so a
            // caller must not be enumerating model.objects directly.
            model.objects.Remove(this);
            return false;
        }
        return true;
    }

    /// <summary>
    /// CreateData must run first so the spec can fill in any data children. The Setup calls then
    /// bind each child to this object and register its handlers.
    /// </summary>
    public void RegisterCallbacks()
    {
        // Register all callbacks again. This must be done after the save system
        // is done because the save system only saves fields.
        GetSpec().CreateData(this);

        // Every data field must be listed here, and dataName must match the field name exactly,
        // because the field is nulled by reflection under that name. A mismatch makes GetField
        // return null and throws.
        CheckSpecHasDataAndSetup(this.map, "map");
        CheckSpecHasDataAndSetup(this.hosting, "hosting");
        CheckSpecHasDataAndSetup(this.floor, "floor");
        CheckSpecHasDataAndSetup(this.wall, "wall");
        CheckSpecHasDataAndSetup(this.immobile, "immobile");
        CheckSpecHasDataAndSetup(this.contained, "contained");
        CheckSpecHasDataAndSetup(this.animal, "animal");
        CheckSpecHasDataAndSetup(this.container, "container");
        CheckSpecHasDataAndSetup(this.prefab, "prefab");
        CheckSpecHasDataAndSetup(this.fbx, "fbx");
        CheckSpecHasDataAndSetup(this.free, "free");
        CheckSpecHasDataAndSetup(this.taskfinder, "taskfinder");
        CheckSpecHasDataAndSetup(this.creator, "creator");
        CheckSpecHasDataAndSetup(this.destroyer, "destroyer");
        CheckSpecHasDataAndSetup(this.chemistry, "chemistry");
        CheckSpecHasDataAndSetup(this.tank, "tank");
        CheckSpecHasDataAndSetup(this.attraction, "attraction");
        CheckSpecHasDataAndSetup(this.guest, "guest");
        CheckSpecHasDataAndSetup(this.menu, "menu");
        CheckSpecHasDataAndSetup(this.entrance, "entrance");
        CheckSpecHasDataAndSetup(this.dropaway, "dropaway");
        CheckSpecHasDataAndSetup(this.aquascaping, "aquascaping");
        CheckSpecHasDataAndSetup(this.staff, "staff");
        CheckSpecHasDataAndSetup(this.itemBox, "itemBox");
        CheckSpecHasDataAndSetup(this.door, "door");
        CheckSpecHasDataAndSetup(this.unlockable, "unlockable");
        CheckSpecHasDataAndSetup(this.bar, "bar");
        CheckSpecHasDataAndSetup(this.sound, "sound");
        CheckSpecHasDataAndSetup(this.item, "item");
        CheckSpecHasDataAndSetup(this.pointGenerator, "pointGenerator");
        CheckSpecHasDataAndSetup(this.seat, "seat");
        CheckSpecHasDataAndSetup(this.vendingMachine, "vendingMachine");
        CheckSpecHasDataAndSetup(this.multisize, "multisize");
        CheckSpecHasDataAndSetup(this.walkInside, "walkInside");
        CheckSpecHasDataAndSetup(this.partition, "partition");
        CheckSpecHasDataAndSetup(this.paintable, "paintable");
        CheckSpecHasDataAndSetup(this.paint, "paint");
        CheckSpecHasDataAndSetup(this.platform, "platform");
        CheckSpecHasDataAndSetup(this.sectorMapInfluencer, "sectorMapInfluencer");
        CheckSpecHasDataAndSetup(this.pump, "pump");
        CheckSpecHasDataAndSetup(this.rubbish, "rubbish");
        CheckSpecHasDataAndSetup(this.bin, "bin");
        CheckSpecHasDataAndSetup(this.cornerMounted, "cornerMounted");
        CheckSpecHasDataAndSetup(this.uglyEquipment, "uglyEquipment");
        CheckSpecHasDataAndSetup(this.needsCleaning, "needsCleaning");
        CheckSpecHasDataAndSetup(this.podium, "podium");
        CheckSpecHasDataAndSetup(this.autofeeder, "autofeeder");
        CheckSpecHasDataAndSetup(this.breakdown, "breakdown");
    }

    /// <summary>
    /// Null children are skipped. A child that the spec no longer declares is nulled out so that
    /// stale save data does not register handlers.
    /// </summary>
    private void CheckSpecHasDataAndSetup(ObjectDataChild dataChild, string dataName)
    {
        if (dataChild != null) {
            if (GetSpec().ContainsSpec(dataName)) {
                dataChild.Setup(this);
            } else {
                // Find the field by name so that it can be set to null.
                this.GetType().GetField(dataName).SetValue(this, null);
                Debug.LogWarning("Name: " + name + ", id: " + specId + ", data no longer exists in spec, removing: " + dataName);
            }
        }
    }

    /// <summary>
    /// Checks whether this object may be deleted.
    /// </summary>
    /// <returns>Returns null if deletion is allowed, otherwise the reason why not, e.g. it is a quest item.</returns>
    public string CanBeDeleted()
    {
        if (DeleteChecks != null) {
            // Each registered check runs in order, and the first non-null reason wins. Later
            // checks are not run after that.
            foreach (Func<string> del in DeleteChecks.GetInvocationList())
            {
                string response = del();
                if (response != null) {
                    return response;
                }
            }
        }

        // Registered checks come first, so a quest item can report a different reason than the
        // quest-item message.
        if (questItem) {
            return SS.Get("cannotSellQuestItem");
        }

        return null;
    }

    /// <summary>
    /// Checks whether this object can be picked up.
    /// </summary>
    /// <returns>Returns null if it can be picked up, otherwise the reason given by the first failing check.
    /// </returns>
	public string CanBePickedUp()
    {
        if (PickUpChecks != null) {
            foreach (Func<string> del in PickUpChecks.GetInvocationList())
            {
                string response = del();
                if (response != null) {
                    return response;
                }
            }
        }

        return null;
    }

    public void Create()
    {
        NameSelf();
        Do(Events.Create);
    }

    internal void OnScenarioCreate()
    {
        NameSelf();
        Do(Events.OnScenarioCreate);
    }

    /// <summary>
    /// Reads the spec field directly rather than calling GetSpec, so GetSpec must already have
    /// resolved it.
    /// </summary>
    private void NameSelf()
    {
        if (spec.tags != null && !spec.tags.Contains("unselectable") && !spec.nameSelf) {
            if (spec.perSpecNumbering) {
                name = model.playerData.GetPerSpecName(spec.id);
            } else {
                // Takes tags[0] as the naming category, so when tags is non-empty its first tag
                // decides the name. An empty tag list throws here.
                name = model.playerData.GetNewName(spec.tags[0]);
            }
        }
    }

    /// <summary>
    /// Event to be called when new game.
    /// </summary>
    public void Init()
    {
        Do(Events.Init);
    }

    // Events to load
    public void Load()
    {
        Do(Events.Load);

        if (!HasTag("unselectable") && inGameWorld) {
            // A loaded object counts toward the in-world totals only once. AddToGameWorld is not
            // called on load, so this increment stands in for it.
            model.objectsInGameWorldCounts[GetModifiedId()]++;
        }
    }
    public void PostLoad()
    {
        Do(Events.PostLoad);
    }

    public void PostInit()
    {
        Do(Events.PostInit);
    }

    public void PostInit2()
    {
        Do(Events.PostInit2);
    }

    #region Init Events

    // Event to be called when an object is assigned to the current scene.
    public void AssignToGameScene(VisualObject vo = null)
    {
        // This does nothing, and leaves assignedToScene false, while the model itself is not
        // assigned to a scene.
        if (model.assignedToScene) {
            if (vo != null) {
                this.Do(Events.AssignVisualObject, vo);
            } else {
                Do(Events.AssignToGameScene);
            }
            this.assignedToScene = true;
        }
    }

    public void PostAssignToGameScene()
    {
        Do(Events.PostAssignToGameScene);
    }

    public void PostAssignToGameScene2()
    {
        Do(Events.PostAssignToGameScene2);

        AssignToGameUI();
    }

    public void UnassignFromGameScene()
    {
        // The flag is cleared before the events fire, so a handler that calls back in here will
        // not unassign twice.
        if(assignedToScene == true){
            assignedToScene = false;
            Do(Events.PreUnassignToGameScene);
            Do(Events.UnassignToGameScene);
            Do(Events.PostUnassignToGameScene);

            UnassignFromGameUI();
        }
    }

    public void AssignToGameUI()
    {
        // The local flag is set only when the model has a game UI, so UnassignFromGameUI stays
        // balanced with this.
        if (model.assignedToGameUI) {
            this.assignedToGameUI = true;
            SingletonPrefab<Backbone>.instance.AssignToGameUI(this);
        }
    }

    public void UnassignFromGameUI()
    {
        if (assignedToGameUI) {
            this.assignedToGameUI = false;
            SingletonPrefab<Backbone>.instance.UnassignFromGameUI(this);
        }
    }

    #endregion

    #region Update Events

    /// <summary>
    /// Behaviour to be called on update only when the game is not paused.
    /// </summary>
    public void Update()
    {
        if (OnUpdate != null) {
            OnUpdate();
        }
    }

    /// <summary>
    /// Behaviour to be called on update when the game is paused.
    /// </summary>
    public void UpdateWhilePaused()
    {
        Do(Events.UpdateWhilePaused);
    }

    #endregion

    #region Scene-specific Events

    /// <summary>
    /// With createVO false and no vo, the object enters the world with no scene assignment. With
    /// createVO true any vo passed in is ignored.
    /// </summary>
    public void AddToGameWorld(bool createVO = true, VisualObject vo = null)
    {
        // inGameWorld is set before the AddedToGameWorld event so that handlers see the new state.
        this.inGameWorld = true;
        Do(Events.AddedToGameWorld);
        if (hosting != null) {
            hosting.HandleAdditionToGameWorld();
        }

        if (createVO) {
            this.AssignToGameScene();
            this.PostAssignToGameScene();
            this.PostAssignToGameScene2();
        } else {
            if (vo != null) {
                this.AssignToGameScene(vo);
                this.PostAssignToGameScene();
                this.PostAssignToGameScene2();
            }
        }

        if (this.isFromMessage) {
            this.isFromMessage = false;
        }
        if (!HasTag("unselectable")) {
            // This is the matching increment for the decrements in RemoveFromGameWorld and Remove.
            // Calling this twice without a removal in between counts the object twice.
            model.objectsInGameWorldCounts[GetModifiedId()]++;
        }
    }

    public void RemoveFromGameWorld()
    {
        // The scene is detached before RemovedFromGameWorld fires, which is the reverse of the
        // order used when adding.
        UnassignFromGameScene();
        Do(Events.RemovedFromGameWorld);
        if (hosting != null) {
            hosting.HandleRemovalFromGameWorld();
        }
        this.inGameWorld = false;
        // Unlike Remove, this decrements without checking inGameWorld, so calling it on an object
        // that is not in the world pushes the count below its true value.
        if (!HasTag("unselectable")) {
            model.objectsInGameWorldCounts[GetModifiedId()]--;
        }
    }

    #endregion

    #region Non-Scene-specific Events
    /// <summary>
    /// Event to be called when an object is being removed from the game.
    /// Note that if the object is not in the game world then the
    /// RemovedFromGameWorld event won't be broadcast, but the listeners will still
    /// be cleared.
    /// </summary>
    public void Remove()
    {
        // We don't actually want to use RemoveFromGameWorld here because that object would
        // potentially unregister all of its listeners, and then have less listeners to Do()
        // the Remove event. This is because the unregistering process can be affected by
        // objects further up in the hierarchy.
        if (this.inGameWorld && !HasTag("unselectable")) {
            model.objectsInGameWorldCounts[GetModifiedId()]--;
        }
        // RemovedFromGameWorld is fired even when the object was not in the world, and it is fired
        // before Remove so that listeners still registered can react to both.
        Do(Events.RemovedFromGameWorld);
        if (hosting != null) {
            hosting.HandleRemovalFromGameWorld();
        }
        this.inGameWorld = false;
        Do(Events.Remove);

        // After this, Do and Get on the object reach no one. isAlive false marks it as gone.
        ClearAllListeners();

        this.isAlive = false;
    }
    #endregion

    internal VisualObject GetVisualObject()
    {
        return this.Get<VisualObject>(Events.GetVisualObject);
    }
    
    internal bool HasTag(string v)
    {
        return spec.HasTag(v);
    }

    internal bool HasOneOfTags(HashSet<string> hasTags)
    {
        return spec.HasOneOfTags(hasTags);
    }

    internal bool HasSpec(string specName)
    {
        return spec.HasSpec(specName);
    }

    internal bool HasOneOfSpec(IEnumerable<string> hasSpecs)
    {
        return spec.HasOneOfSpec(hasSpecs);
    }

    /// <summary>
    /// The write is queued onto the render thread, and assignment and the visual object are checked
    /// when it runs rather than now.
    /// </summary>
    public void VisualObjectDebugString(string s, bool condition = true) {
        if (condition) {
            RenderThread.Do(delegate {
                if (this.assignedToScene) {
                    VisualObject vo = this.GetVisualObject();
                    if (vo != null)
                        vo.debugString = s;
                }
            });
        }
    }

    #region Notification system
    /* The syntax for notifying every listener is:

        listener.Do("eventName", parameter);
    
        for an event of the form void EventName(T parameter)
        so you can include as many or as few parameters as needed.
        You can get from an event with:

        listener.Get<T>("eventName", parameter);

        for an event of the form 
        T EventName(T2 parameter)
        again with as many or as few parameters as needed.
    */

    /// <summary>
    /// Stop all event listeners
    /// </summary>
    public void ClearAllListeners()
    {
        _listeners.Clear();
    }

    /// <summary>
    /// We hold weak references to any listeners, so dead listeners will occassionally get cleared
    /// by the garbage collector. Occassionally we need to go through and remove the dead entries
    /// so that when we Do/Get we don't accidentally end up doing/getting dead things.
    /// </summary>
    public void FlushStaleListeners()
    {
        // The keys are copied so that entries can be removed from the dictionary while it is being
        // iterated.
        foreach (string key in new List<string>(_listeners.Keys)) {
            List<WeakListener> listeners = _listeners[key];
            // IsAlive is false once the weak target has been collected.
            listeners.RemoveAll(l => !l.IsAlive);
            if (listeners.Count == 0) {
                _listeners.Remove(key);
            }
        }
    }

    /// <summary>
    /// As the C# garbage collector isn't immediate, some listeners are no longer alive, we need
    /// to get rid of them without bothering anyone else.
    /// </summary>
    /// <param name="eventName"></param>
    /// <returns></returns>
    private List<WeakListener> GetLiveListeners(string eventName)
    {
        // No-one to notify.
        if (!_listeners.ContainsKey(eventName)){
            // Null here means no listeners were ever registered for the event. A list that has
            // been emptied is returned as an empty list.
            return null;
        }

        List<WeakListener> toNotify = _listeners[eventName];

        // We can't use foreach because we might remove items from the list.
        for (int i=toNotify.Count - 1; i >= 0; i--) {
            if (!toNotify[i].IsAlive) {
                Debug.Log("Dead listener");
                toNotify.RemoveAt(i);
            }
        }

        // Returns the stored list itself, not a copy. A handler that registers or stops listening
        // for the same event while it is being fired changes the list under the foreach and
        // throws.
        return toNotify;
    }

    /// <summary>
    /// A weak listener holds the listener and the handler in a WeakReference so that it can be
    /// garbage collected without referencing it beforehand.
    /// </summary>
    internal class WeakListener
    {
        public readonly WeakReference Listener;
        /// <summary>
        /// Only the listener is weak. The handler delegate is held strongly, and if it captures the
        /// listener it keeps the listener alive.
        /// </summary>
        public readonly object Handler;

        public WeakListener(object listener, object handler)
        {
            this.Listener = new WeakReference(listener);
            this.Handler = handler;
        }

        public bool IsAlive {
            get { return Listener.IsAlive && Listener.Target != null; }
        }
    }

    /// <summary>
    /// Register a listener for messages
    /// </summary>
    /// <param name="listener"></param>
    /// <param name="eventName"></param>
    /// <param name="handler"></param>
    private void AddListener(string eventName, object listener, object handler)
    {
        if (!_listeners.ContainsKey(eventName)) {
            _listeners[eventName] = new List<WeakListener>();
        }
        // Duplicates are not checked, so registering the same handler twice runs it twice.
        _listeners[eventName].Add(new WeakListener(listener, handler));
    }

    /// <summary>
    /// Stop one listener getting messages for a particular message
    /// </summary>
    /// <param name="listener"></param>
    /// <param name="eventName"></param>
    public void StopListening(object listener, string eventName)
    {
        if (_listeners.ContainsKey(eventName)) {
            List<WeakListener> listeners = _listeners[eventName];
            // We remove all instances where the listener scripts are dead, or where
            // the listener is the same as the target passed in.
            listeners.RemoveAll(l => !l.IsAlive || object.ReferenceEquals(l.Listener.Target, listener));
        }
    }

    // Event handlers for No Params, 0 Args
    public void RegisterDo(object listener, string eventName, Action handler)
    {
        AddListener(eventName, listener, handler);
    }

    // Event handlers for No Result, 1 Args
    public void RegisterDo<T>(object listener, string eventName, Action<T> handler)
    {
        AddListener(eventName, listener, handler);
    }

    // Event handlers for No Result, 2 Args
    public void RegisterDo<T, U>(object listener, string eventName, Action<T, U> handler)
    {
        AddListener(eventName, listener, handler);
    }

    // Event handlers for No Result, 3 Args
    public void RegisterDo<T, U, V>(object listener, string eventName, Action<T, U, V> handler)
    {
        AddListener(eventName, listener, handler);
    }

    // Event handlers for No Result, 4 Args
    public void RegisterDo<T, U, V, X>(object listener, string eventName, Action<T, U, V, X> handler)
    {
        AddListener(eventName, listener, handler);
    }

    /// <summary>
    /// Event handler for TResult, 0 Args
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="listener"></param>
    /// <param name="eventName"></param>
    /// <param name="handler"></param>
    public void RegisterGet<T>(object listener, string eventName, Func<T> handler)
    {
        AddListener(eventName, listener, handler);
    }

    /// <summary>
    /// Event handler for TResult, 1 Args
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="listener"></param>
    /// <param name="eventName"></param>
    /// <param name="handler"></param>
    public void RegisterGet<T, TResult>(object listener, string eventName, Func<T, TResult> handler)
    {
        AddListener(eventName, listener, handler);
    }

    /// <summary>
    /// Event handler for TResult, 2 Args
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="listener"></param>
    /// <param name="eventName"></param>
    /// <param name="handler"></param>
    public void RegisterGet<T, T2, TResult>(object listener, string eventName, Func<T, T2, TResult> handler)
    {
        AddListener(eventName, listener, handler);
    }
    
    /// <summary>
    /// We provide Do with a set of notification methods, with different numbers
    /// of arguments.
    /// </summary>

    // NO RESULT, NO PARAM, VOID HANDLER
    public void Do(string eventName)
    {
        List<WeakListener> liveListeners = GetLiveListeners(eventName);
        if (liveListeners != null) {
            foreach (WeakListener l in liveListeners) {
                // The handler's delegate type must match the arity and type arguments used at the
                // call site exactly. Otherwise it is skipped with a warning rather than invoked.
                Action handler = l.Handler as Action;
                if (handler != null) {
                    handler();
                }
                else {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + l.Listener.Target + "'");
                }
            }
        }
    }

    // NO RESULT, 1 PARAM, VOID HANDLER
    public void Do<T>(string eventName, T param)
    {
        List<WeakListener> liveListeners = GetLiveListeners(eventName);
        if (liveListeners != null) {
            foreach (WeakListener l in liveListeners) {
                Action<T> handler = l.Handler as Action<T>;
                if (handler != null) {
                    handler(param);
                }
                else {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + l.Listener.Target + "'");
                }
            }
        }
    }

    // NO RESULT, 2 PARAMS, VOID HANDLER
    public void Do<T, U>(string eventName, T param1, U param2)
    {
        List<WeakListener> liveListeners = GetLiveListeners(eventName);
        if (liveListeners != null) {
            foreach (WeakListener l in liveListeners) {
                Action<T, U> handler = l.Handler as Action<T, U>;
                if (handler != null) {
                    handler(param1, param2);
                } else {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + l.Listener.Target + "'");
                }
            }
        }
    }

    // NO RESULT, 3 PARAMS, VOID HANDLER
    public void Do<T, U, V>(string eventName, T param1, U param2, V param3)
    {
        List<WeakListener> liveListeners = GetLiveListeners(eventName);
        if (liveListeners != null) {
            foreach (WeakListener l in liveListeners) {
                Action<T, U, V> handler = l.Handler as Action<T, U, V>;
                if (handler != null) {
                    handler(param1, param2, param3);
                }
                else {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + l.Listener.Target + "'");
                }
            }
        }
    }

    // NO RESULT, 4 PARAMS, VOID HANDLER
    public void Do<T, U, V, X>(string eventName, T param1, U param2, V param3, X param4)
    {
        List<WeakListener> liveListeners = GetLiveListeners(eventName);
        if (liveListeners != null) {
            foreach (WeakListener l in liveListeners) {
                Action<T, U, V, X> handler = l.Handler as Action<T, U, V, X>;
                if (handler != null) {
                    handler(param1, param2, param3, param4);
                }
                else {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + l.Listener.Target + "'");
                }
            }
        }
    }

    /// <summary>
    /// Ask our single listener for a single answer. No parameters. Warns if
    /// our listener hands us something that's not of the right type.
    /// </summary>
    public T Get<T>(string eventName)
    {
        List<WeakListener> liveListeners = GetLiveListeners(eventName);
        if (liveListeners != null) {
            foreach (WeakListener l in liveListeners) {
                Func<T> handler = l.Handler as Func<T>;
                if (handler != null) {
                    return handler();
                }
                else {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + l.Listener.Target + "'");
                }
            }
        }

        // default(T) cannot be told apart from a real default answer, so use GetWithDefault when
        // that matters.
        return default(T);
    }

    /// <summary>
    /// Ask our single listener for a single answer. One parameter. Warns if
    /// our listener hands us something that's not of the right type.
    /// </summary>
    public TResult Get<T, TResult>(string eventName, T param1)
    {
        List<WeakListener> liveListeners = GetLiveListeners(eventName);
        if (liveListeners != null) {
            foreach (WeakListener l in liveListeners) {
                Func<T, TResult> handler = l.Handler as Func<T, TResult>;
                if (handler != null) {
                    return handler(param1);
                }
                else {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + l.Listener.Target + "'");
                }
            }
        }

        return default(TResult);
    }

    /// <summary>
    /// Ask our single listener for a single answer. Two parameters. Warns if
    /// our listener hands us something that's not of the right type.
    /// </summary>
    public TResult Get<T, T2, TResult>(string eventName, T param1, T2 param2)
    {
        List<WeakListener> liveListeners = GetLiveListeners(eventName);
        if (liveListeners != null) {
            foreach (WeakListener l in liveListeners) {
                Func<T, T2, TResult> handler = l.Handler as Func<T, T2, TResult>;
                if (handler != null) {
                    return handler(param1, param2);
                } else {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + l.Listener.Target + "'");
                }
            }
        }

        return default(TResult);
    }

    /// <summary>
    /// Ask all our listeners for a list of answers.
    /// </summary>
    public List<T> GetMany<T>(string eventName)
    {
        List<WeakListener> liveListeners = GetLiveListeners(eventName);
        List<T> results = new List<T>();
        if (liveListeners != null) {
            foreach (WeakListener l in liveListeners) {
                Func<List<T>> handler = l.Handler as Func<List<T>>;
                if (handler != null) {
                    results.AddRange(handler());
                } else {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + l.Listener.Target + "'");
                }
            }
        }
        return results;
    }

    /// <summary>
    /// Ask our single listener for a single answer. No arguments. Returns the default
    /// provided if we don't get an answer.
    /// </summary>
    public TResult GetWithDefault<TResult>(string eventName, TResult defaultValue)
    {
        List<WeakListener> liveListeners = GetLiveListeners(eventName);
        if (liveListeners != null) {
            foreach (WeakListener l in liveListeners) {
                Func<TResult> handler = l.Handler as Func<TResult>;
                if (handler != null) {
                    return handler();
                }
                else {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + l.Listener.Target + "'");
                }
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Ask our single listener for a single answer. One argument. Returns the default
    /// provided if we don't get an answer.
    /// </summary>
    public TResult GetWithDefault<T, TResult>(string eventName, T param1, TResult defaultValue)
    {
        List<WeakListener> liveListeners = GetLiveListeners(eventName);
        if (liveListeners != null) {
            foreach (WeakListener l in liveListeners) {
                Func<T, TResult> handler = l.Handler as Func<T, TResult>;
                if (handler != null) {
                    return handler(param1);
                }
                else {
                    Debug.LogWarning("Handler for event '" + eventName + "' was of unexpected type. Listener is '" + l.Listener.Target + "'");
                }
            }
        }

        return defaultValue;
    }

    #endregion
}
