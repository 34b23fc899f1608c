using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Times named sections of the load and frame work. StartProfile and StopProfile with the same
/// name bracket one section; the stop logs its length in milliseconds. Thread-safe, since the
/// loading jobs run on pool threads.
/// </summary>
public static class ThreadProfiler
{
    private static Stopwatch stopwatch;
    private static Dictionary<string, long> startByName = new Dictionary<string, long>();
    private static object Lock = new object();

    public static void Init()
    {
        lock (Lock)
        {
            stopwatch = Stopwatch.StartNew();
            startByName.Clear();
        }
    }

    public static void StartProfile(string name)
    {
        lock (Lock)
        {
            if (stopwatch == null)
            {
                stopwatch = Stopwatch.StartNew();
            }
            startByName[name] = stopwatch.ElapsedMilliseconds;
        }
    }

    /// <summary>
    /// A stop without a matching start is logged as a warning and measures nothing.
    /// </summary>
    public static void StopProfile(string name)
    {
        long start;
        long now;
        lock (Lock)
        {
            if (stopwatch == null || !startByName.TryGetValue(name, out start))
            {
                UnityEngine.Debug.LogWarning("ThreadProfiler: " + name + " was stopped without being started.");
                return;
            }
            startByName.Remove(name);
            now = stopwatch.ElapsedMilliseconds;
        }
        UnityEngine.Debug.Log("ThreadProfiler: " + name + " took " + (now - start) + " ms");
    }
}
