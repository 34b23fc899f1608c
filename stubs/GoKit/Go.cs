// Stand-in for GoKit's Go: the tween manager, a MonoBehaviour made on first use whose Update and
// LateUpdate advance the running tweens (by Time.deltaTime, or Time.unscaledDeltaTime for
// TimeScaleIndependentUpdate). Frames come from the engine loop (UnityEngine.EngineLoop.Step).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Go : MonoBehaviour
{
    public static GoEaseType defaultEaseType = GoEaseType.Linear;
    public static GoUpdateType defaultUpdateType = GoUpdateType.Update;

    /// <summary>
    /// What happens when a new tween animates a property of a target that a running tween already
    /// animates. An interruptable running tween is destroyed whatever the rule.
    /// </summary>
    public static GoDuplicatePropertyRuleType duplicatePropertyRule = GoDuplicatePropertyRuleType.None;

    private static Go _instance;
    private readonly List<AbstractGoTween> _tweens = new List<AbstractGoTween>();

    public static Go instance
    {
        get
        {
            if (_instance == null)
                _instance = new GameObject("GoKit").AddComponent<Go>();
            return _instance;
        }
    }

    private void Update()
    {
        Tick(GoUpdateType.Update, Time.deltaTime);
        Tick(GoUpdateType.FixedUpdate, Time.deltaTime);
        Tick(GoUpdateType.TimeScaleIndependentUpdate, Time.unscaledDeltaTime);
    }

    private void LateUpdate()
    {
        Tick(GoUpdateType.LateUpdate, Time.deltaTime);
    }

    private void Tick(GoUpdateType updateType, float deltaTime)
    {
        foreach (AbstractGoTween tween in _tweens.ToList())
        {
            if (tween.updateType == updateType && tween.state == GoTweenState.Running)
                tween.update(deltaTime);
        }
        _tweens.RemoveAll(t => t.state == GoTweenState.Complete || t.state == GoTweenState.Destroyed);
    }

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        GoTween tween = new GoTween(target, duration, config);
        addTween(tween);
        return tween;
    }

    /// <summary>Tweens from the config's values to the target's current ones.</summary>
    public static GoTween from(object target, float duration, GoTweenConfig config)
    {
        GoTween tween = new GoTween(target, duration, config);
        tween.isFrom = true;
        addTween(tween);
        return tween;
    }

    public static void addTween(AbstractGoTween tween)
    {
        List<AbstractGoTween> tweens = instance._tweens;
        if (tweens.Contains(tween))
            return;
        GoTween added = tween as GoTween;
        if (added != null)
        {
            foreach (GoTween old in tweens.OfType<GoTween>().ToList())
            {
                if (!ReferenceEquals(old.target, added.target) || old.state == GoTweenState.Complete || old.state == GoTweenState.Destroyed)
                    continue;
                List<string> shared = old.propertyNames.Intersect(added.propertyNames).ToList();
                if (shared.Count == 0)
                    continue;
                if (old.interruptable || duplicatePropertyRule == GoDuplicatePropertyRuleType.DestroyOldTween)
                {
                    old.destroy();
                }
                else if (duplicatePropertyRule == GoDuplicatePropertyRuleType.RemoveRunningProperty)
                {
                    old.removeProperties(shared);
                    if (!old.hasProperties)
                        old.destroy();
                }
                else if (duplicatePropertyRule == GoDuplicatePropertyRuleType.DontAddCurrentProperty)
                {
                    added.removeProperties(shared);
                }
            }
        }
        tweens.Add(tween);
    }

    public static bool removeTween(AbstractGoTween tween)
    {
        return _instance != null && _instance._tweens.Remove(tween);
    }

    public static List<GoTween> tweensWithTarget(object target)
    {
        return _instance == null ? new List<GoTween>()
            : _instance._tweens.OfType<GoTween>().Where(t => ReferenceEquals(t.target, target)).ToList();
    }

    /// <summary>Destroys every tween of target; none of them completes.</summary>
    public static void killAllTweensWithTarget(object target)
    {
        foreach (GoTween tween in tweensWithTarget(target))
            tween.destroy();
    }
}
