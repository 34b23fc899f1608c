// Stand-in for UnityEngine's Application, Screen, Debug, Resources, Random, LayerMask and ScriptableObject.
// Resources hands out assets registered by the start (Resources.Register, not Unity's API) and blank assets named after
// the placeholder files under Application.dataPath + "/Resources/".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{

    public static class Application
    {
        /// <summary>Folder holding GameData and Resources; the start points it at Assets/.</summary>
        public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>The licence check stays in force: no Pro licence.</summary>
        public static bool HasProLicense() => false;
        public static event Action quitting;

        /// <summary>Sends OnApplicationQuit to the live behaviours and sets EngineLoop.quitRequested, which ends the start's loop.</summary>
        public static void Quit() => Quit(0);
        /// <summary>
        /// The exit code is not used, and calls after the first do nothing, whereas Unity returns
        /// the code when the player exits on desktop platforms.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (EngineLoop.quitRequested) return;
            EngineLoop.quitRequested = true;
            quitting?.Invoke();
            EngineLoop.Broadcast("OnApplicationQuit");
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        /// <summary>
        /// A fixed list of four 60 Hz modes, whereas Unity lists the modes the display reports.
        /// </summary>
        public static Resolution[] resolutions => new[] { R(1280, 720), R(1366, 768), R(1600, 900), R(1920, 1080) };
        static Resolution R(int w, int h) => new Resolution { width = w, height = h, refreshRate = 60 };
        /// <summary>
        /// The new size takes effect at once, whereas Unity applies it when the current frame
        /// finishes.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode; }
        internal static void Reset() { width = 1920; height = 1080; fullScreenMode = FullScreenMode.FullScreenWindow; }
    }

    /// <summary>Log and warnings go to standard output, errors and exceptions to standard error. Drawing calls do nothing.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message?.ToString());
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception?.ToString());
    }

    public static class Resources
    {
        static readonly List<KeyValuePair<string, Object>> registered = new List<KeyValuePair<string, Object>>();
        static readonly Dictionary<(string, Type), Object> blanks = new Dictionary<(string, Type), Object>();

        /// <summary>Not Unity's API: registers an asset (a prefab the start builds) under a path such as "Prefabs/Viewport".</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go) AsAsset(go);
            registered.Add(new KeyValuePair<string, Object>(Norm(path), asset));
        }

        static string Norm(string path) => path.Replace('\\', '/').Trim('/');

        /// <summary>Takes a GameObject out of the scene: inactive in the hierarchy, not a root; Instantiate copies it.</summary>
        static void AsAsset(GameObject go)
        {
            bool was = go.activeInHierarchy;
            go.asset = true;
            Transform.roots.Remove(go.transform);
            if (was) go.PropagateActive(false);
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            path = Norm(path);
            foreach (KeyValuePair<string, Object> kv in registered)
                if (kv.Key == path && Fit(kv.Value, systemTypeInstance) is Object o) return o;
            string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path) && !f.EndsWith(".meta"));
            // When a file of that name exists, any asked type gets a blank asset of that type,
            // whereas Unity returns null when the stored asset is of another type.
            return file == null ? null : Blank(path, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = Norm(path);
            List<Object> found = new List<Object>();
            foreach (KeyValuePair<string, Object> kv in registered)
                if ((path.Length == 0 || kv.Key == path || kv.Key.StartsWith(path + "/")) && Fit(kv.Value, systemTypeInstance) is Object o) found.Add(o);
            string dir = Path.Combine(Application.dataPath, "Resources", path);
            if (Directory.Exists(dir))
                foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (f.EndsWith(".meta")) continue;
                    string rel = Norm(Path.GetRelativePath(Path.Combine(Application.dataPath, "Resources"), f));
                    rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                    if (!registered.Any(kv => kv.Key == rel && Fit(kv.Value, systemTypeInstance) != null)) found.Add(Blank(rel, systemTypeInstance));
                }
            return found.ToArray();
        }

        static Object Fit(Object o, Type t)
        {
            if (t.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(t)) return go.GetComponent(t);
            return null;
        }

        /// <summary>One blank asset of the asked type per path, named after the file.</summary>
        static Object Blank(string path, Type type)
        {
            if (blanks.TryGetValue((path, type), out Object o)) return o;
            string name = Path.GetFileName(path);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(name);
                AsAsset(go);
                o = type == typeof(GameObject) ? go : go.AddComponent(type);
            }
            else if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Object)) o = new Texture2D(32, 32);
            else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(32, 32) { name = name }, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.CreateInstance(type);
            else o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            blanks[(path, type)] = o;
            return o;
        }

        /// <summary>
        /// Frees nothing, so blank assets stay cached until Reset, whereas Unity unloads assets
        /// that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        internal static void Reset() { registered.Clear(); blanks.Clear(); }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        /// <summary>
        /// NextDouble stays below 1, so maxInclusive itself is never returned, unlike Unity's float
        /// Range.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
    }

    /// <summary>Layer names of the project's layer table: Unity's built-in layers, then the project's from 8 on.</summary>
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "WorldUI", "BackUI", "Outline0", "Outline1", "Outline2", "Outline3", "Outline4", "Outline5", "Outline6", "Outline7" };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }
}
