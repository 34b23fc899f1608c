using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Plays the host's part: builds in code what the game's scene and prefabs hold, as Unity would
/// load them, and no more. Backbone.Start then runs on the first frame.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Finds the repository's Assets folder by walking up from each of the given folders.
    /// </summary>
    public static string FindAssets(params string[] from)
    {
        foreach (string start in from)
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string assets = Path.Combine(dir.FullName, "Assets");
                if (Directory.Exists(Path.Combine(assets, "GameData")))
                {
                    return assets;
                }
            }
        }
        throw new DirectoryNotFoundException("No Assets/GameData above " + string.Join(", ", from));
    }

    public static Backbone Build(string assetsPath)
    {
        Application.dataPath = assetsPath.Replace('\\', '/').TrimEnd('/');
        // The game keeps user data under the documents folder, which the game's platform always
        // has; without it .NET answers an empty path.
        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
        RegisterPrefabs();

        GameObject worldCamera = new GameObject("WorldCamera");
        worldCamera.AddComponent<CameraControl>();
        worldCamera.AddComponent<LineManager>();

        GameObject camera = new GameObject("Camera");
        camera.transform.SetParent(worldCamera.transform, false);
        camera.tag = "MainCamera";
        // The world is seen through orthographic cameras; zoomFactor is their size.
        camera.AddComponent<Camera>().orthographic = true;
        camera.AddComponent<TakeScreenshotCamera>();
        camera.AddComponent<BlurOptimized>();
        camera.AddComponent<ColorCorrectionCurves>();

        GameObject worldUICamera = new GameObject("WorldUICamera");
        worldUICamera.transform.SetParent(camera.transform, false);
        worldUICamera.AddComponent<Camera>().orthographic = true;

        GameObject listener = new GameObject("Listener");
        listener.transform.SetParent(camera.transform, false);
        listener.AddComponent<CameraListener>();
        listener.AddComponent<AudioSource>();

        GameObject musicSource = new GameObject("MusicSource");
        musicSource.transform.SetParent(listener.transform, false);
        musicSource.AddComponent<AudioSource>();

        GameObject backbone = new GameObject("Backbone");
        backbone.AddComponent<ResourceManager>();
        backbone.AddComponent<MeshStore>();
        return backbone.AddComponent<Backbone>();
    }

    /// <summary>
    /// The prefabs the code instantiates by name: the scroll view's viewport and its scrollbar.
    /// </summary>
    static void RegisterPrefabs()
    {
        GameObject viewport = new GameObject("Viewport");
        viewport.AddComponent<RectTransform>();
        viewport.AddComponent<Image>();
        GameObject content = new GameObject("Content");
        content.AddComponent<RectTransform>();
        content.transform.SetParent(viewport.transform, false);
        Resources.Register("Prefabs/Viewport", viewport);

        GameObject scrollbar = new GameObject("Scrollbar Vertical");
        scrollbar.AddComponent<RectTransform>();
        scrollbar.AddComponent<Image>();
        scrollbar.AddComponent<Scrollbar>();
        Resources.Register("Prefabs/Scrollbar Vertical", scrollbar);
    }
}
