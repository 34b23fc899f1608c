// Stand-in for GoKit's easing (GoEaseType, GoLoopType, GoUpdateType, GoTweenState and the
// GoEaseQuadratic/GoEaseCubic functions that the game also calls directly as math).
using UnityEngine;

public enum GoEaseType
{
    Linear,
    SineIn, SineOut, SineInOut,
    QuadIn, QuadOut, QuadInOut,
    CubicIn, CubicOut, CubicInOut
}

public enum GoLoopType { RestartFromBeginning, PingPong }

/// <summary>When a tween advances: in Update or LateUpdate on scaled time, or in Update on unscaled time.</summary>
public enum GoUpdateType { Update, LateUpdate, FixedUpdate, TimeScaleIndependentUpdate }

public enum GoTweenState { Running, Paused, Complete, Destroyed }

/// <summary>Easing on the unit interval: Ease(type, t) maps progress 0..1 to eased progress 0..1.</summary>
public static class GoEase
{
    public static float Ease(GoEaseType type, float t)
    {
        switch (type)
        {
            case GoEaseType.Linear: return t;
            case GoEaseType.SineIn: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case GoEaseType.SineOut: return Mathf.Sin(t * Mathf.PI / 2f);
            case GoEaseType.SineInOut: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
        }
        int kind = (int)type - (int)GoEaseType.QuadIn;
        int power = 2 + kind / 3;
        switch (kind % 3)
        {
            case 0: return Mathf.Pow(t, power);
            case 1: return 1f - Mathf.Pow(1f - t, power);
            default: return t < 0.5f ? 0.5f * Mathf.Pow(2f * t, power) : 1f - 0.5f * Mathf.Pow(2f - 2f * t, power);
        }
    }
}

public static class GoEaseQuadratic
{
    /// <summary>Quadratic ease-in-out of progress t in 0..1.</summary>
    public static float EaseInOut(float t) { return GoEase.Ease(GoEaseType.QuadInOut, t); }

    /// <summary>At time t of duration d, the value going from b by change c (a duration of 0 is at its end).</summary>
    public static float EaseInOut(float t, float b, float c, float d) { return b + c * EaseInOut(d > 0f ? t / d : 1f); }
}

public static class GoEaseCubic
{
    public static float EaseInOut(float t, float b, float c, float d) { return b + c * GoEase.Ease(GoEaseType.CubicInOut, d > 0f ? t / d : 1f); }
}
