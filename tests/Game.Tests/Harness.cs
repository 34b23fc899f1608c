using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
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

    public static string Assets => Scene.FindAssets(AppContext.BaseDirectory, Environment.CurrentDirectory, SourceFolder());

    /// <summary>
    /// This file's folder, so the tests find Assets/ when built to an artifacts folder elsewhere.
    /// </summary>
    static string SourceFolder([CallerFilePath] string path = "") => Path.GetDirectoryName(path);

    public static string UserData => Path.Combine(home, "Documents", "My Games", Backbone.GAME_NAME);

    /// <summary>
    /// Clears the engine and the game's static state, points HOME at a new folder and builds the
    /// scene. The given action runs before the scene exists, to lay out user files.
    /// </summary>
    public static Backbone Start(Action<string> beforeStart = null)
    {
        // A model thread left running by an earlier test stops the game's way, and its model goes.
        IEnumerator stop = ModelThread.StopCurrentModel();
        while (stop.MoveNext()) Thread.Sleep(1);
        ModelThread.model = null;
        EngineLoop.Reset();
        // Statics that outlive the scene with no call to clear them: the global save (below) and
        // the shared pools of UI rows, whose rows went with the old canvas.
        foreach (var (type, pool) in new[] { (typeof(PrestigeChanceList), "objectPool"), (typeof(TaskFilterGrid), "objectPool"),
            (typeof(StickerGrid), "stickerPool"), (typeof(ObjectGrid), "buttonPool"), (typeof(TempAudioSource), "audioSourcePool") })
        {
            type.GetField(pool, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
        home = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        typeof(GlobalSave).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        beforeStart?.Invoke(Path.Combine(home, "Documents", "My Games", Backbone.GAME_NAME));
        return Scene.Build(Assets);
    }

    /// <summary>
    /// From the main menu the player's way: New game, Sandbox, the preset, "start game"; returns
    /// once the game runs.
    /// </summary>
    public static Backbone StartSandbox(string preset = "standard", Action<string> beforeStart = null)
    {
        Backbone backbone = StartToMainMenu(beforeStart);
        GameObject panel = OpenNewGame(backbone, "sandbox");
        Click(Button(panel, SS.Get(preset)));
        Click(Button(panel, SS.Get("startGame")));
        StepUntilRunning(backbone);
        return backbone;
    }

    /// <summary>
    /// Clicks New game in the main menu (which opens on the campaign), then the given entry unless it
    /// is the campaign, and returns the panel shown.
    /// </summary>
    public static GameObject OpenNewGame(Backbone backbone, string entry)
    {
        GameObject menu = backbone.mainMenu.gameObject;
        Click(Button(menu, SS.Get("newGame")));
        // A second of frames that also takes a second, as in play: the campaign list it opens on
        // loads on the thread pool.
        StepUntil(() => { Thread.Sleep(14); return false; }, 60);
        if (entry != "campaign") Click(Button(menu, SS.Get(entry)));
        Step(30);
        NewGameTab tab = backbone.mainMenu.newGameTab;
        return entry == "sandbox" ? tab.sandbox.gameObject : tab.campaign.gameObject;
    }

    /// <summary>
    /// Steps until a game runs: game UI built, the model on the scene, the transition faded out,
    /// and (unless the game was saved paused) one tick done on the model thread.
    /// </summary>
    public static void StepUntilRunning(Backbone backbone)
    {
        Assert.True(StepUntil(() => backbone.gameUI != null && ModelThread.model != null
            && ModelThread.model.assignedToScene && !backbone.initialisingNewGame), "game not running");
        int tick = ModelThread.model.tickNumber;
        Assert.True(StepUntil(() => ModelThread.model.isPaused || ModelThread.model.tickNumber > tick), "model not ticking");
    }

    /// <summary>
    /// Runs f on the model thread, where the model may be read safely while it runs, and steps
    /// frames until it has run.
    /// </summary>
    public static T OnModel<T>(Func<T> f)
    {
        T result = default;
        bool done = false;
        ModelThread.Do(() => { result = f(); done = true; });
        Assert.True(StepUntil(() => done), "the model thread did not run the action");
        return result;
    }

    public static void OnModel(Action action) => OnModel(() => { action(); return true; });

    /// <summary>
    /// Calls a game method this assembly cannot see (internal or private).
    /// </summary>
    public static object Call(object target, string method, params object[] args)
    {
        Type type = target as Type ?? target.GetType();
        return type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Invoke(target is Type ? null : target, args);
    }

    /// <summary>
    /// Presses and releases a key on the stand-in's input, two frames each.
    /// </summary>
    public static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Step(2);
        Input.SetKey(key, false);
        Step(2);
    }

    public static Backbone StartToMainMenu(Action<string> beforeStart = null)
    {
        Backbone backbone = Start(beforeStart);
        Assert.True(StepUntil(() => backbone.reachedMainMenu && backbone.mainMenu.gameObject.activeInHierarchy, 10000), "main menu not reached");
        Step(30);
        return backbone;
    }

    /// <summary>
    /// Each frame also lets a millisecond pass, as frames take time in play: the model thread and
    /// the loading jobs run in real time.
    /// </summary>
    public static bool StepUntil(Func<bool> condition, int maxFrames = 3000)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return true;
            EngineLoop.Step();
            Thread.Sleep(1);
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

    /// <summary>
    /// What the game logs to standard error (its errors) while the play runs.
    /// </summary>
    public static string ErrorsDuring(Action play)
    {
        TextWriter stderr = Console.Error;
        StringWriter errors = new StringWriter();
        Console.SetError(errors);
        try
        {
            play();
        }
        finally
        {
            Console.SetError(stderr);
        }
        return errors.ToString();
    }

    public static void Click(GameObject target)
    {
        PointerEventData data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
    }
}
