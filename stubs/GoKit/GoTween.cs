// Stand-in for GoKit's AbstractGoTween, GoTween, AbstractGoTweenCollection and GoTweenChain: tweens
// that Go advances every frame. A tween reads its start values when it first advances, waits out
// its delay, eases each iteration (restarting or ping-ponging), and calls its update and completion
// handlers. A chain plays its tweens one after another.
using System;
using System.Collections.Generic;
using System.Linq;

public abstract class AbstractGoTween
{
    public GoTweenState state { get; protected set; } = GoTweenState.Paused;
    public float duration { get; protected set; }
    public float delay;
    public int iterations = 1;
    public GoLoopType loopType;
    public GoUpdateType updateType = Go.defaultUpdateType;

    protected Action<AbstractGoTween> _onUpdate, _onComplete;

    public void setOnUpdateHandler(Action<AbstractGoTween> onUpdate) { _onUpdate = onUpdate; }
    public void setOnCompleteHandler(Action<AbstractGoTween> onComplete) { _onComplete = onComplete; }

    public virtual void play()
    {
        if (state == GoTweenState.Paused)
            state = GoTweenState.Running;
    }

    /// <summary>Stops the tween where it is; its completion handler is not called.</summary>
    public void destroy()
    {
        state = GoTweenState.Destroyed;
        Go.removeTween(this);
    }

    /// <summary>Advances by deltaTime seconds; returns the time left over once it has completed.</summary>
    internal abstract float update(float deltaTime);

    protected void Finish()
    {
        state = GoTweenState.Complete;
        _onComplete?.Invoke(this);
    }
}

public class GoTween : AbstractGoTween
{
    public readonly object target;
    public GoEaseType easeType;
    public bool isFrom;
    /// <summary>A newer tween of the same target and property always replaces an interruptable one.</summary>
    public bool interruptable;

    private readonly List<GoTweenProperty> properties;
    private bool didInit;
    private float delayLeft, elapsed;
    private int completedIterations;

    public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
    {
        this.target = target;
        this.duration = duration;
        delay = delayLeft = config.delay;
        iterations = config.iterations;
        loopType = config.loopType;
        easeType = config.easeType;
        updateType = config.propertyUpdateType;
        _onUpdate = config.onUpdateHandler;
        _onComplete = onComplete ?? config.onCompleteHandler;
        properties = config.properties.Select(p => p.Clone()).ToList();
        state = GoTweenState.Running;
    }

    internal IEnumerable<string> propertyNames { get { return properties.Select(p => p.propertyName); } }

    internal void removeProperties(ICollection<string> names) { properties.RemoveAll(p => names.Contains(p.propertyName)); }

    internal bool hasProperties { get { return properties.Count > 0; } }

    internal override float update(float deltaTime)
    {
        if (state == GoTweenState.Complete || state == GoTweenState.Destroyed)
            return deltaTime;
        // A destroyed engine object (equal to null) ends its tweens without completion.
        if (target is UnityEngine.Object o && o == null)
        {
            destroy();
            return deltaTime;
        }
        if (!didInit)
        {
            didInit = true;
            properties.RemoveAll(p => target == null || !p.Init(target, isFrom));
            if (isFrom)
                Apply(0f);
        }
        if (delayLeft > 0f)
        {
            delayLeft -= deltaTime;
            if (delayLeft > 0f)
                return 0f;
            deltaTime = -delayLeft;
            delayLeft = 0f;
        }
        elapsed += deltaTime;
        float leftover = 0f;
        bool done = false;
        while (elapsed >= duration)
        {
            if (iterations >= 0 && completedIterations + 1 >= iterations)
            {
                leftover = elapsed - duration;
                elapsed = duration;
                done = true;
                break;
            }
            if (duration <= 0f)
            {
                elapsed = 0f;
                break;
            }
            elapsed -= duration;
            completedIterations++;
        }
        float t = duration > 0f ? elapsed / duration : 1f;
        if (loopType == GoLoopType.PingPong && completedIterations % 2 == 1)
            t = 1f - t;
        Apply(GoEase.Ease(easeType, t));
        _onUpdate?.Invoke(this);
        if (done)
            Finish();
        return leftover;
    }

    private void Apply(float easedProgress)
    {
        foreach (GoTweenProperty p in properties)
            p.Apply(target, easedProgress);
    }
}

public abstract class AbstractGoTweenCollection : AbstractGoTween
{
    protected readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();

    /// <summary>A collection is registered with Go at once, paused until play().</summary>
    protected AbstractGoTweenCollection()
    {
        Go.addTween(this);
    }
}

public class GoTweenChain : AbstractGoTweenCollection
{
    private int current;

    /// <summary>Adds tween to the end of the chain; a running chain goes on to it.</summary>
    public GoTweenChain append(AbstractGoTween tween)
    {
        tweens.Add(tween);
        duration += tween.duration + tween.delay;
        return this;
    }

    internal override float update(float deltaTime)
    {
        if (state == GoTweenState.Complete || state == GoTweenState.Destroyed)
            return deltaTime;
        while (current < tweens.Count)
        {
            AbstractGoTween tween = tweens[current];
            float leftover = tween.update(deltaTime);
            if (tween.state != GoTweenState.Complete && tween.state != GoTweenState.Destroyed)
            {
                _onUpdate?.Invoke(this);
                return 0f;
            }
            current++;
            deltaTime = leftover;
        }
        _onUpdate?.Invoke(this);
        Finish();
        return deltaTime;
    }
}
