using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Definition of a kind of object, read from the "objects" of a data file (and from a save's
/// dynamicSpecs). Each component is an optional sub-spec under the same name as the matching
/// ObjectData field; an object made from the spec gets one data child per present component.
/// Components register spec-level handlers in Load on the spec's own event bus, which works like
/// ObjectData's (RegisterGet/RegisterDo, Get/Do).
/// </summary>
public class ObjectSpec : ISpec
{
    public string id;
    /// <summary>
    /// tags[0] names the objects made from the spec (unless nameSelf); the first tag found in
    /// Parameters.tagCategories gives menuButton and menuTag.
    /// </summary>
    public List<string> tags;
    public bool nameSelf;
    public bool perSpecNumbering;
    public int initPriority;
    public float overrideCost;
    public int modifyCost;
    /// <summary>
    /// Derived from tags in Load: the build menu button (a key of tagCategories) and the category
    /// within it; both null for specs outside the build menu.
    /// </summary>
    public string menuButton;
    public string menuTag;

    public MapSpec map;
    public HostingSpec hosting;
    public FloorSpec floor;
    public WallSpec wall;
    public ImmobileSpec immobile;
    public ContainedSpec contained;
    public ContainerSpec container;
    public PrefabSpec prefab;
    public FBXSpec fbx;
    public TaskfinderSpec taskfinder;
    public CreatorSpec creator;
    public DestroyerSpec destroyer;
    public ChemistrySpec chemistry;
    public TankSpec tank;
    public AnimalSpec animal;
    public AttractionSpec attraction;
    public GuestSpec guest;
    public MenuSpec menu;
    public EntranceSpec entrance;
    public DropawaySpec dropaway;
    public AquascapingSpec aquascaping;
    public StaffSpec staff;
    public ItemBoxSpec itemBox;
    public DoorSpec door;
    public UnlockableSpec unlockable;
    public BarSpec bar;
    public SoundSpec sound;
    public ItemSpec item;
    public PointGeneratorSpec pointGenerator;
    public SeatSpec seat;
    public VendingMachineSpec vendingMachine;
    public MultisizeSpec multisize;
    public WalkInsideSpec walkInside;
    public PumpSpec pump;
    public PartitionSpec partition;
    public PaintableSpec paintable;
    public PaintSpec paint;
    public PlatformSpec platform;
    public SectorMapInfluencerSpec sectorMapInfluencer;
    public FreeSpec free;
    public RubbishSpec rubbish;
    public BinSpec bin;
    public CornerMountedSpec cornerMounted;
    public UglyEquipmentSpec uglyEquipment;
    public NeedsCleaningSpec needsCleaning;
    public PodiumSpec podium;
    public AutofeederSpec autofeeder;
    public BreakdownSpec breakdown;

    /// <summary>
    /// Component field by name, for HasSpec.
    /// </summary>
    static readonly Dictionary<string, FieldInfo> componentFields = GetComponentFields();

    HashSet<string> searchTags = new HashSet<string>();
    Dictionary<string, List<ObjectData.WeakListener>> _listeners = new Dictionary<string, List<ObjectData.WeakListener>>();

    public ObjectSpec()
    {
    }

    public string GetId()
    {
        return id;
    }

    static Dictionary<string, FieldInfo> GetComponentFields()
    {
        var fields = new Dictionary<string, FieldInfo>();
        foreach (var f in typeof(ObjectSpec).GetFields())
        {
            if (typeof(AbstractObjectSpec).IsAssignableFrom(f.FieldType))
            {
                fields[f.Name] = f;
            }
        }
        return fields;
    }

    /// <summary>
    /// The present components, in load order (the order of the fields above).
    /// </summary>
    List<AbstractObjectSpec> GetComponents()
    {
        var list = new List<AbstractObjectSpec>();
        foreach (var f in componentFields.Values)
        {
            var c = f.GetValue(this) as AbstractObjectSpec;
            if (c != null)
            {
                list.Add(c);
            }
        }
        return list;
    }

    /// <summary>
    /// Loads the components, then runs their PostLoad, then derives the menu button and tag. Any
    /// earlier registrations are dropped first, so a spec can be loaded again. Multisize loads first:
    /// it clones the still unloaded spec for each smaller size, renames this one and may add its
    /// menu tag to tags, which the menu derivation at the end must see.
    /// </summary>
    public void Load()
    {
        _listeners.Clear();

        if (multisize != null)
        {
            multisize.Load(this);
        }
        foreach (var c in GetComponents())
        {
            if (c != multisize)
            {
                c.Load(this);
            }
        }
        foreach (var c in GetComponents())
        {
            c.PostLoad(this);
        }

        menuButton = null;
        menuTag = null;
        Parameters parameters = Parameters.values;
        if (tags != null && parameters != null && parameters.tagCategories != null)
        {
            menuButton = parameters.GetMenuButtonForTags(tags);
            menuTag = parameters.GetMenuTagForTags(tags);
        }
    }

    /// <summary>
    /// Gives o a data child for each component it lacks.
    /// </summary>
    public void CreateData(ObjectData o)
    {
        foreach (var c in GetComponents())
        {
            c.CreateData(o);
        }
    }

    /// <summary>
    /// A deep copy made by a JSON round trip: only the data is copied, so the copy must be loaded.
    /// </summary>
    public ObjectSpec CloneSpec()
    {
        return JsonConvert.DeserializeObject<ObjectSpec>(JsonConvert.SerializeObject(this));
    }

    /// <summary>
    /// The id shared by every size of a multisize spec (its id without the _m_n suffix); otherwise id.
    /// Objects are counted and named by it.
    /// </summary>
    public string GetModifiedId()
    {
        return GetWithDefault<ObjectSpec, string>(EventsSpec.GetSpecId, this, id);
    }

    public string GetMenuTag()
    {
        return menuTag;
    }

    /// <summary>
    /// True when the component of that name (a Specs name) is present.
    /// </summary>
    public bool HasSpec(string specName)
    {
        FieldInfo f;
        return componentFields.TryGetValue(specName, out f) && f.GetValue(this) != null;
    }

    /// <summary>
    /// Same as HasSpec: ObjectData keeps a saved data child only while its spec contains it.
    /// </summary>
    public bool ContainsSpec(string specName)
    {
        return HasSpec(specName);
    }

    public bool HasOneOfSpec(IEnumerable<string> specNames)
    {
        foreach (var name in specNames)
        {
            if (HasSpec(name))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasTag(string tag)
    {
        return tags != null && tags.Contains(tag);
    }

    public bool HasOneOfTags(HashSet<string> hasTags)
    {
        if (tags != null && hasTags != null)
        {
            foreach (var tag in tags)
            {
                if (hasTags.Contains(tag))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The translated tags, comma separated; null when there are none.
    /// </summary>
    public string GetTagsString()
    {
        if (tags == null || tags.Count == 0)
        {
            return null;
        }
        return string.Join(", ", tags.ConvertAll(t => SS.Get(t)));
    }

    #region Search tags

    /// <summary>
    /// Search words are kept lower case, in the current language.
    /// </summary>
    public void AddSearchTag(string tag)
    {
        if (!string.IsNullOrEmpty(tag))
        {
            searchTags.Add(tag.ToLowerInvariant());
        }
    }

    public IEnumerable<string> GetSearchTags()
    {
        return searchTags;
    }

    /// <summary>
    /// Rebuilds the search words in the current language: the name, the menu category, the
    /// translated tags and whatever each component adds.
    /// </summary>
    public void UpdateSearchTags()
    {
        searchTags.Clear();
        AddSearchTag(SS.Get(GetModifiedId()));
        if (menuTag != null)
        {
            AddSearchTag(SS.Get(menuTag));
        }
        if (tags != null)
        {
            foreach (var tag in tags)
            {
                AddSearchTag(SS.Get(tag));
            }
        }
        foreach (var c in GetComponents())
        {
            c.UpdateSearchTags(this);
        }
    }

    #endregion

    #region Notification system (ObjectData's weakly held listeners, one list per event)

    void AddListener(string eventName, object listener, object handler)
    {
        if (!_listeners.ContainsKey(eventName))
        {
            _listeners[eventName] = new List<ObjectData.WeakListener>();
        }
        _listeners[eventName].Add(new ObjectData.WeakListener(listener, handler));
    }

    /// <summary>
    /// The live handlers of the event that have the delegate type the call site expects; others are
    /// skipped with a warning, dead listeners are dropped.
    /// </summary>
    List<D> GetHandlers<D>(string eventName) where D : class
    {
        var handlers = new List<D>();
        List<ObjectData.WeakListener> listeners;
        if (!_listeners.TryGetValue(eventName, out listeners))
        {
            return handlers;
        }
        listeners.RemoveAll(l => !l.IsAlive);
        foreach (var l in listeners)
        {
            D handler = l.Handler as D;
            if (handler != null)
            {
                handlers.Add(handler);
            }
            else
            {
                Debug.LogWarning("Handler for spec event '" + eventName + "' was of unexpected type. Listener is '" + l.Listener.Target + "'");
            }
        }
        return handlers;
    }

    public void RegisterDo<T>(object listener, string eventName, Action<T> handler)
    {
        AddListener(eventName, listener, handler);
    }

    public void RegisterGet<TResult>(object listener, string eventName, Func<TResult> handler)
    {
        AddListener(eventName, listener, handler);
    }

    /// <summary>
    /// Sticker providers (GetStickers for a model, answered through GetMany) register without type
    /// arguments, which a method group taking a parameter cannot infer.
    /// </summary>
    public void RegisterGet(object listener, string eventName, Func<Model, List<StickerData>> handler)
    {
        AddListener(eventName, listener, handler);
    }

    public void RegisterGet<T, TResult>(object listener, string eventName, Func<T, TResult> handler)
    {
        AddListener(eventName, listener, handler);
    }

    public void RegisterGet<T, T2, T3, TResult>(object listener, string eventName, Func<T, T2, T3, TResult> handler)
    {
        AddListener(eventName, listener, handler);
    }

    public void Do<T>(string eventName, T param)
    {
        foreach (var h in GetHandlers<Action<T>>(eventName))
        {
            h(param);
        }
    }

    /// <summary>
    /// The first handler's answer, or default(T) when none answers.
    /// </summary>
    public TResult Get<TResult>(string eventName)
    {
        return GetWithDefault(eventName, default(TResult));
    }

    public TResult Get<T, T2, T3, TResult>(string eventName, T param1, T2 param2, T3 param3)
    {
        foreach (var h in GetHandlers<Func<T, T2, T3, TResult>>(eventName))
        {
            return h(param1, param2, param3);
        }
        return default(TResult);
    }

    public TResult GetWithDefault<TResult>(string eventName, TResult defaultValue)
    {
        foreach (var h in GetHandlers<Func<TResult>>(eventName))
        {
            return h();
        }
        return defaultValue;
    }

    public TResult GetWithDefault<T, TResult>(string eventName, T param1, TResult defaultValue)
    {
        foreach (var h in GetHandlers<Func<T, TResult>>(eventName))
        {
            return h(param1);
        }
        return defaultValue;
    }

    /// <summary>
    /// Every handler's list of answers, joined in registration order.
    /// </summary>
    public List<TResult> GetMany<T, TResult>(string eventName, T param1)
    {
        var results = new List<TResult>();
        foreach (var h in GetHandlers<Func<T, List<TResult>>>(eventName))
        {
            results.AddRange(h(param1));
        }
        return results;
    }

    #endregion
}
