// Stand-in for GoKit's GoTweenConfig and tween properties: a reusable description of a tween
// (properties to animate by name, delay, iterations, ease, update type, handlers). Each tween made
// from it takes its own copy of the properties, so one config can serve many tweens.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GoTweenConfig
{
    internal readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();

    public float delay;
    public int iterations = 1;
    public GoLoopType loopType;
    public GoEaseType easeType = Go.defaultEaseType;
    public GoUpdateType propertyUpdateType = Go.defaultUpdateType;
    public Action<AbstractGoTween> onUpdateHandler;
    public Action<AbstractGoTween> onCompleteHandler;

    private GoTweenConfig Prop(string propertyName, object endValue, bool isRelative)
    {
        properties.Add(new GoTweenProperty(propertyName, endValue, isRelative));
        return this;
    }

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) { return Prop(propertyName, endValue, isRelative); }
    public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false) { return Prop(propertyName, endValue, isRelative); }
    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false) { return Prop(propertyName, endValue, isRelative); }
    public GoTweenConfig position(Vector3 endValue, bool isRelative = false) { return Prop("position", endValue, isRelative); }
    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) { return Prop("localPosition", endValue, isRelative); }
    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) { return Prop("localScale", endValue, isRelative); }
    public GoTweenConfig scale(float endValue, bool isRelative = false) { return Prop("localScale", Vector3.one * endValue, isRelative); }
    /// <summary>
    /// GoKit's GoTweenConfig offers more tween properties than these, such as shake and
    /// position-path tweens, which this stub does not declare.
    /// </summary>
    public GoTweenConfig rotation(Quaternion endValue, bool isRelative = false) { return Prop("rotation", endValue, isRelative); }

    public GoTweenConfig setDelay(float seconds) { delay = seconds; return this; }
    public GoTweenConfig setEaseType(GoEaseType easeType) { this.easeType = easeType; return this; }

    public GoTweenConfig setIterations(int iterations, GoLoopType loopType) { this.iterations = iterations; this.loopType = loopType; return this; }
    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete) { onCompleteHandler = onComplete; return this; }
}

/// <summary>
/// One animated member (property or field, public or not) of a tween's target, found by name. Its
/// start value is read when the tween first advances; a relative end value is added to the start
/// (a rotation is applied after it).
/// </summary>
public class GoTweenProperty
{
    public readonly string propertyName;
    public readonly bool isRelative;
    private readonly object endValue;
    private object start, end;
    private PropertyInfo property;
    private FieldInfo field;

    public GoTweenProperty(string propertyName, object endValue, bool isRelative)
    {
        this.propertyName = propertyName;
        this.endValue = endValue;
        this.isRelative = isRelative;
    }

    internal GoTweenProperty Clone() { return new GoTweenProperty(propertyName, endValue, isRelative); }

    /// <summary>Binds to target's member; false (with an error logged) if it has none of that name.</summary>
    internal bool Init(object target, bool isFrom)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = target.GetType(); t != null && property == null && field == null; t = t.BaseType)
        {
            property = t.GetProperty(propertyName, flags);
            if (property != null && (!property.CanRead || !property.CanWrite))
                property = null;
            field = property == null ? t.GetField(propertyName, flags) : null;
        }
        if (property == null && field == null)
        {
            Debug.LogError("GoKit: " + target.GetType() + " has no member " + propertyName + " to tween");
            return false;
        }
        object current = property != null ? property.GetValue(target) : field.GetValue(target);
        if (!(current is float || current is Vector2 || current is Vector3 || current is Color || current is Quaternion))
        {
            Debug.LogError("GoKit: cannot tween " + propertyName + " of type " + current?.GetType());
            return false;
        }
        object other = isRelative ? Add(current, endValue) : endValue;
        start = isFrom ? other : current;
        end = isFrom ? current : other;
        return true;
    }

    internal void Apply(object target, float easedProgress)
    {
        object value = Lerp(start, end, easedProgress);
        if (property != null)
            property.SetValue(target, value);
        else
            field.SetValue(target, value);
    }

    private static object Add(object a, object b)
    {
        switch (a)
        {
            case float f: return f + Convert.ToSingle(b);
            case Vector2 v2: return v2 + (Vector2)b;
            case Vector3 v3: return v3 + (Vector3)b;
            case Color c: return c + (Color)b;
            case Quaternion q: return q * (Quaternion)b;
        }
        return b;
    }

    private static object Lerp(object a, object b, float t)
    {
        switch (a)
        {
            case float f: return f + (Convert.ToSingle(b) - f) * t;
            case Vector2 v2: return v2 + ((Vector2)b - v2) * t;
            case Vector3 v3: return v3 + ((Vector3)b - v3) * t;
            case Color c: return c + ((Color)b - c) * t;
            case Quaternion q: return Quaternion.Slerp(q, (Quaternion)b, t);
        }
        return b;
    }
}
