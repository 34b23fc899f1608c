// Stand-in for UnityEngine.MonoBehaviour, its coroutines (Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation ...),
// Time, the frame loop that drives them (EngineLoop, not Unity's API) and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Messages.Find(GetType(), methodName)?.Invoke(this, null), methodName);

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = this, routine = routine, methodName = methodName };
            co.stack.Push(routine);
            EngineLoop.coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in Mine()) if (c.routine == routine) c.Stop(); }
        public void StopCoroutine(string methodName) { foreach (Coroutine c in Mine()) if (c.methodName == methodName) c.Stop(); }
        public void StopAllCoroutines() { foreach (Coroutine c in Mine()) c.Stop(); }
        Coroutine[] Mine() => EngineLoop.coroutines.Where(c => c.owner == this && !c.done).ToArray();

    }

    public class YieldInstruction { }

    /// <summary>A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int yieldFrame;
        internal bool done;

        internal Coroutine() { }

        internal void Stop() { done = true; }

        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (wait)
            {
                case WaitForSeconds _: return Time.frameCount > yieldFrame && Time.time >= resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount > yieldFrame;
            }
        }

        /// <summary>Runs the coroutine to its next yield (sub-enumerators run inside; a finished one resumes its caller).</summary>
        internal void Advance()
        {
            while (!done)
            {
                if (owner.destroyed || !owner.gameObject.activeInHierarchy) { done = true; return; }
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                wait = y;
                yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.m_Seconds;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>An operation a coroutine can yield on; the stand-in's operations finish when created.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done = true;
        public bool isDone => m_Done;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static int captureFramerate { get; set; }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            timeScale = 1f;
            frameCount = captureFramerate = 0;
        }
    }

    /// <summary>
    /// Not Unity's API: the stand-in's frame loop. Step runs one frame in Unity's order: time advances (a capture
    /// framerate fixes the step), pending Start, Update, coroutines, LateUpdate, end-of-frame coroutines, queued
    /// destroys. The start calls Step in a loop until quitRequested (set by Application.Quit). Reset clears everything (tests).
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> timedDestroys = new List<KeyValuePair<Object, float>>();

        /// <summary>True once Application.Quit was called.</summary>
        public static bool quitRequested { get; internal set; }

        public static void Step(float deltaTime = 1f / 60f)
        {
            float unscaled = Time.captureFramerate > 0 ? 1f / Time.captureFramerate : deltaTime;
            Time.unscaledDeltaTime = unscaled;
            Time.deltaTime = Math.Min(unscaled, Time.maximumDeltaTime) * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += unscaled;
            // realtimeSinceStartup advances here by the simulated step (unscaled or
            // capture-framerate delta) rather than by the wall clock as in Unity, so it stays
            // still between Step calls.
            Time.realtimeSinceStartup += unscaled;
            Time.frameCount++;
            Input.BeginFrame();
            RunStarts();
            Send("Update");
            RunCoroutines(false);
            Send("LateUpdate");
            RunCoroutines(true);

            for (int i = timedDestroys.Count - 1; i >= 0; i--)
                if (Time.time >= timedDestroys[i].Value) { QueueDestroy(timedDestroys[i].Key); timedDestroys.RemoveAt(i); }
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            GameObject.all.RemoveAll(g => g.destroyed);
        }

        /// <summary>Destroys every object at once and resets time, input, screen, resources and the quit flag.</summary>
        public static void Reset()
        {
            foreach (Transform root in Transform.roots.ToArray()) DestroyNow(root.gameObject);
            foreach (GameObject go in GameObject.all.ToArray()) DestroyNow(go);
            GameObject.all.Clear();
            Transform.roots.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            timedDestroys.Clear();
            quitRequested = false;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Resources.Reset();
        }

        static void RunStarts()
        {
            for (int guard = 0; pendingStart.Count > 0 && guard < 100; guard++)
            {
                Behaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (Behaviour b in batch)
                {
                    if (b.started || b.destroyed || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    Messages.Call(b, "Start");
                }
            }
        }

        static void Send(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (b.started && b.isActiveAndEnabled && Messages.Has(b, message)) Messages.Call(b, message);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.Ready(endOfFrame)) c.Advance();
        }

        /// <summary>Sends a message to every live behaviour (used for OnApplicationQuit).</summary>
        internal static void Broadcast(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (!b.destroyed && b is MonoBehaviour && b.gameObject.activeInHierarchy) Messages.Call(b, message);
        }

        internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }
        internal static void DestroyLater(Object o, float t) => timedDestroys.Add(new KeyValuePair<Object, float>(o, Time.time + t));

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is GameObject go)
            {
                go.transform.Siblings.Remove(go.transform);
                Kill(go);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                Retire(c);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void Kill(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) Retire(c);
            foreach (Transform child in go.transform.m_Children.ToArray()) Kill(child.gameObject);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
        }

        static void Retire(Component c)
        {
            if (!(c is Behaviour b) || b.destroyed) return;
            b.Deactivate(true);
            if (b.awoken) Messages.Call(b, "OnDestroy");
            if (b is MonoBehaviour mb) mb.StopAllCoroutines();
        }
    }

    /// <summary>Instantiate: copies a GameObject tree with its components; component fields are copied by reflection
    /// and references to objects inside the copied tree point at their copies.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                Object a = original.CloneAsset();
                a.name = original.name + "(Clone)";
                return a;
            }
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyStructure(src, null, map);
            root.name = src.name + "(Clone)";
            bool active = src.activeSelf;
            root.m_Active = false;
            if (parent != null) root.transform.SetParent(parent, false);
            if (pos.HasValue) root.transform.SetPositionAndRotation(pos.Value, rot.Value);
            else if (parent == null || worldStays) root.transform.SetPositionAndRotation(src.transform.position, src.transform.rotation);
            foreach (KeyValuePair<Object, Object> kv in map.ToArray())
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Value, map);
            root.SetActive(active);
            return map[original];
        }

        static GameObject CopyStructure(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            if (src.transform is RectTransform srt)
            {
                RectTransform rt = new RectTransform { anchorMin = srt.anchorMin, anchorMax = srt.anchorMax, pivot = srt.pivot, sizeDelta = srt.sizeDelta };
                g.transform.ReplaceWith(rt);
                rt.anchoredPosition = srt.anchoredPosition;
            }
            Transform t = g.transform, s = src.transform;
            t.m_LocalPosition = s.m_LocalPosition;
            t.m_LocalRotation = s.m_LocalRotation;
            t.m_LocalScale = s.m_LocalScale;
            if (parent != null)
            {
                Transform.roots.Remove(t);
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                g.m_Active = src.activeSelf;
            }
            map[src] = g;
            map[s] = t;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = g;
                g.components.Add(copy);
                map[c] = copy;
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
            }
            foreach (Transform child in s.m_Children.ToArray()) CopyStructure(child.gameObject, t, map);
            return g;
        }

        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Every instance field declared below the engine base classes is copied here, private
            // and non-serialised ones included, whereas Unity's Instantiate copies only serialised
            // fields (public or marked SerializeField, not NonSerialized) and leaves the rest at
            // the values the new instance constructs.
            for (Type t = from.GetType(); t != null && Array.IndexOf(engineBases, t) < 0; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && f.FieldType.IsClass && !f.FieldType.IsArray) continue;
                    object v = f.GetValue(from);
                    // A UnityEvent field keeps the event the copy built for itself here, unlike
                    // Unity's Instantiate, which copies the event with its persistent listeners.
                    if (Keep(f.FieldType, v)) continue;
                    f.SetValue(to, Copy(v, map));
                }
        }

        /// <summary>Values the copy keeps from its own construction: delegates, events and non-list collections (not serialised by Unity).</summary>
        static bool Keep(Type type, object v) =>
            typeof(Delegate).IsAssignableFrom(type) || v is Events.UnityEventBase
            || (v is IEnumerable && !(v is string) && !(v is Array) && !(v is IList));

        static object Copy(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case Array a:
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    IList nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l) nl.Add(Copy(e, map));
                    return nl;
                // An instance of a plain Serializable class is shared with the original here,
                // while Unity serialises such fields by value so the copy gets its own instance.
                default: return v;
            }
        }
    }
}
