using System;
using UnityEngine;

/// <summary>
/// The start: builds the scene, then runs the engine stand-in's frames until the game quits.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Backbone backbone = Scene.Build(Scene.FindAssets(Environment.CurrentDirectory, AppContext.BaseDirectory));
        bool announced = false;
        while (!EngineLoop.quitRequested)
        {
            EngineLoop.Step();
            if (!announced && backbone.reachedMainMenu)
            {
                announced = true;
                Debug.Log("Reached the main menu.");
            }
        }
        return 0;
    }
}
