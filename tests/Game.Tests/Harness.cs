using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the start does, with a fresh user folder, and steps its frames.
/// </summary>
public static class Harness
{
    public static string home;

    public static string Assets => Scene.FindAssets(AppContext.BaseDirectory, Environment.CurrentDirectory);

    public static string UserData => Path.Combine(home, "Documents", "My Games", Backbone.GAME_NAME);

    /// <summary>
    /// Clears the engine and the game's static state, points HOME at a new folder and builds the
    /// scene. The given action runs before the scene exists, to lay out user files.
    /// </summary>
    public static Backbone Start(Action<string> beforeStart = null)
    {
        EngineLoop.Reset();
        home = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        typeof(GlobalSave).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        beforeStart?.Invoke(Path.Combine(home, "Documents", "My Games", Backbone.GAME_NAME));
        return Scene.Build(Assets);
    }

    public static Backbone StartToMainMenu()
    {
        Backbone backbone = Start();
        Assert.True(StepUntil(() => backbone.reachedMainMenu), "main menu not reached");
        return backbone;
    }

    public static bool StepUntil(Func<bool> condition, int maxFrames = 3000)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return true;
            EngineLoop.Step();
        }
        return condition();
    }

    public static void Step(int frames)
    {
        for (int i = 0; i < frames; i++) EngineLoop.Step();
    }

    /// <summary>
    /// The clickable object under root whose text reads as given, the way a player finds a button.
    /// </summary>
    public static GameObject Button(GameObject root, string text)
    {
        TMP_Text label = root.GetComponentsInChildren<TMP_Text>(true).FirstOrDefault(t => t.text == text);
        Assert.True(label != null, "no text " + text);
        for (Transform t = label.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<IPointerClickHandler>() != null) return t.gameObject;
        }
        throw new Exception("nothing clickable holds " + text);
    }

    public static void Click(GameObject target)
    {
        PointerEventData data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
    }
}
