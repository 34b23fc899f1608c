// Stand-in for UnityEngine.Object, GameObject, Component, Behaviour and the attributes the game's classes carry.
// Objects keep identity; a destroyed object compares equal to null; GameObjects form a live registry for Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int instanceId = ++nextId;
        internal bool destroyed;
        string m_Name = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value ?? "";
        public int GetInstanceID() => instanceId;

        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object x, Object y) { bool xn = IsNull(x), yn = IsNull(y); return xn || yn ? xn && yn : ReferenceEquals(x, y); }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        /// <summary>Queues the object for destruction at the end of the current frame (EngineLoop.Step).</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) EngineLoop.DestroyLater(obj, t); else EngineLoop.QueueDestroy(obj);
        }
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);

        internal virtual Object CloneAsset()
        {
            Object c = (Object)MemberwiseClone();
            c.instanceId = ++nextId;
            return c;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        /// <summary>Every live GameObject, in creation order (stand-in registry for Find/FindObjectOfType).</summary>
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_Active = true, asset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            all.Add(this);
            if (withTransform)
            {
                m_Transform = new Transform();
                m_Transform.m_GameObject = this;
                components.Add(m_Transform);
                Transform.roots.Add(m_Transform);
            }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Layer and tag accept any value here; Unity reports an error for a layer outside 0 to 31
        /// and throws for a tag that is not defined in its tag list.
        /// </summary>
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && !destroyed && !asset && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == m_Active || destroyed) return;
            bool was = activeInHierarchy;
            m_Active = value;
            if (was != activeInHierarchy) PropagateActive(activeInHierarchy);
        }

        /// <summary>Sends OnEnable (after a first Awake) or OnDisable to this object and its active children.</summary>
        internal void PropagateActive(bool now)
        {
            foreach (Component c in components.ToArray())
                if (c is Behaviour b && !b.destroyed) { if (now) b.Activate(); else b.Deactivate(true); }
            foreach (Transform child in m_Transform.m_Children.ToArray())
                if (child.gameObject.m_Active) child.gameObject.PropagateActive(now);
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in all.ToArray())
            {
                if (go.destroyed || go.name != parts[0] || (rooted && go.m_Transform.m_Parent != null)) continue;
                GameObject hit = parts.Length == 1 ? go : go.m_Transform.Find(parts[1])?.gameObject;
                if (hit != null && hit.activeInHierarchy) return hit;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds a component: its [RequireComponent] types first; adding a RectTransform replaces the Transform.
        /// Awake then OnEnable run at once when the object is active in the hierarchy.</summary>
        public Component AddComponent(Type componentType)
        {
            if (destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) m_Transform.ReplaceWith(new RectTransform());
                return m_Transform;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            components.Add(c);
            if (c is Behaviour b && activeInHierarchy) b.Activate();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => ComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Component c in GetComponents(type)) yield return c;
            foreach (Transform child in m_Transform.m_Children.ToArray())
                foreach (Component c in child.gameObject.ComponentsInChildren(type, includeInactive)) yield return c;
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
    }

    public enum Space { World, Self }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
        internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    /// <summary>A component with an enabled flag; it receives the lifecycle messages (found by reflection).</summary>
    public class Behaviour : Component
    {
        bool m_Enabled = true;
        internal bool awoken, enabledSent, started;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject == null || destroyed || !m_GameObject.activeInHierarchy) return;
                if (value) Activate(); else Deactivate(false);
            }
        }
        internal void SetEnabledSilently(bool value) => m_Enabled = value;
        public bool isActiveAndEnabled => m_Enabled && !destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;

        /// <summary>Object became (or is) active in the hierarchy: Awake once, then OnEnable when enabled; Start is queued.</summary>
        internal void Activate()
        {
            if (destroyed || !m_GameObject.activeInHierarchy) return;
            if (!awoken)
            {
                awoken = true;
                EngineLoop.behaviours.Add(this);
                Messages.Call(this, "Awake");
                if (destroyed || !m_GameObject.activeInHierarchy) return;
            }
            if (m_Enabled && !enabledSent)
            {
                enabledSent = true;
                Messages.Call(this, "OnEnable");
                if (!started) EngineLoop.pendingStart.Add(this);
            }
        }

        internal void Deactivate(bool objectInactive)
        {
            if (objectInactive && this is MonoBehaviour mb) mb.StopAllCoroutines();
            if (!enabledSent) return;
            enabledSent = false;
            Messages.Call(this, "OnDisable");
        }
    }

    /// <summary>Finds and calls message methods (Awake, Update, ...) by name on any visibility, most-derived first.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && !x.IsGenericMethod && x.GetParameters().Length == 0);
                if (m != null) break;
            }
            cache[(type, name)] = m;
            return m;
        }

        internal static bool Has(Object o, string name) => Find(o.GetType(), name) != null;

        internal static void Call(Object o, string name)
        {
            MethodInfo m = Find(o.GetType(), name);
            if (m == null) return;
            try
            {
                object result = m.Invoke(o, null);
                // Any message method that returns IEnumerator, Awake and OnEnable included, is
                // started as a coroutine here; Unity does this for Start and some event messages
                // but rejects Awake and Update as coroutines.
                if (result is IEnumerator e && o is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Only the one-type form exists here; Unity's attribute also has constructors taking two
        /// or three types, stored in m_Type1 and m_Type2.
        /// </summary>
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
}
