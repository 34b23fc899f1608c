using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main (Unity) thread's action queue, the mirror of ModelThread. Any thread may call Do; the
/// actions wait in a new batch until PushActions hands it over (the model thread does so once per
/// loop pass), and Update runs the handed-over batch on the main thread. A keyed action replaces
/// the one queued earlier under the same key, so each key runs at most once per batch.
/// </summary>
public static class RenderThread
{
    private static List<Action> actionsList;
    private static Dictionary<string, Action> actionsDict;
    private static List<Action> newActionsList = new List<Action>();
    private static Dictionary<string, Action> newActionsDict = new Dictionary<string, Action>();
    private static object Lock = new object();

    /// <summary>
    /// Game time for shaders (_GameTime): advances with frame time scaled by the model's speed and
    /// stands still while the model is paused or in the menu.
    /// </summary>
    public static float renderTime;

    /// <summary>
    /// Called once by Backbone.Start on the main thread, before anything is queued: starts from an
    /// empty queue and zero game time.
    /// </summary>
    public static void Start()
    {
        renderTime = 0f;
        ClearActions();
    }

    public static void Do(Action a)
    {
        lock (Lock)
        {
            newActionsList.Add(a);
        }
    }

    public static void Do(string id, Action a)
    {
        lock (Lock)
        {
            newActionsDict[id] = a;
        }
    }

    /// <summary>
    /// Hands everything queued so far to the main thread. A key already waiting in the handed-over
    /// batch takes the newer action.
    /// </summary>
    public static void PushActions()
    {
        lock (Lock)
        {
            if (actionsList == null)
            {
                actionsList = newActionsList;
            }
            else
            {
                actionsList.AddRange(newActionsList);
            }
            if (actionsDict == null)
            {
                actionsDict = newActionsDict;
            }
            else
            {
                foreach (var kvp in newActionsDict)
                {
                    actionsDict[kvp.Key] = kvp.Value;
                }
            }
            newActionsList = new List<Action>();
            newActionsDict = new Dictionary<string, Action>();
        }
    }

    public static void ClearActions()
    {
        lock (Lock)
        {
            newActionsList.Clear();
            newActionsDict.Clear();
            actionsList = null;
            actionsDict = null;
        }
    }

    /// <summary>
    /// Runs the batch the model thread handed over. Called from Backbone.Update once the main menu
    /// is reached.
    /// </summary>
    public static void Update()
    {
        if (!ModelThread.IsPausedOrInMenu())
        {
            renderTime += Time.deltaTime * ModelThread.GetActualGameSpeed();
        }
        DoActions();
    }

    /// <summary>
    /// Called from Backbone.LateUpdate every frame. With no model thread running nothing else
    /// pushes, so the main thread hands over what was queued (from the menu, the loading jobs or
    /// other threads) and runs it here. Then what the frame queued for the model thread is handed
    /// over to it in one batch.
    /// </summary>
    public static void LateUpdate()
    {
        if (ModelThread.GetThread() == null)
        {
            PushActions();
        }
        DoActions();
        ModelThread.PushActions();
    }

    private static void DoActions()
    {
        List<Action> actionsCopy;
        Dictionary<string, Action> actionsDictCopy;
        lock (Lock)
        {
            actionsCopy = actionsList;
            actionsDictCopy = actionsDict;
            actionsList = null;
            actionsDict = null;
        }
        // One failing action is logged and does not stop the rest of the batch.
        if (actionsCopy != null)
        {
            foreach (Action a in actionsCopy)
            {
                Run(a);
            }
        }
        if (actionsDictCopy != null)
        {
            foreach (Action a in actionsDictCopy.Values)
            {
                Run(a);
            }
        }
    }

    private static void Run(Action a)
    {
        try
        {
            a.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Error during RenderThread action", e));
        }
    }
}
