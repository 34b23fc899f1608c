/*
 * Static helpers that tween a canvas group's alpha or an image's or text's colour with Go tweens.
 * The fade overloads fill in a 0.2 second duration and zero delay and pass everything to two full
 * methods, which add a canvas group if one is missing. A fade out leaves the object inactive but
 * reset to full alpha, so a later fade in or SetActive shows it normally.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class UITransitions
{
    /// <summary>
    /// Shared configs for fades with no delay; a delayed fade builds a new config instead, so the
    /// delay is not set on these.
    /// </summary>
    private static GoTweenConfig fadeOut = new GoTweenConfig().floatProp("alpha", 0f, false);
    private static GoTweenConfig fadeIn = new GoTweenConfig().floatProp("alpha", 1f, false);


    public static void FadeOut(GameObject go)
    {
        FadeOut(go, 0.2f, null, 0);
    }

    public static void FadeOut(GameObject go, float duration)
    {
        FadeOut(go, duration, null, 0);
    }

    public static void FadeOut(GameObject go, Action callback)
    {
        FadeOut(go, 0.2f, callback, 0);
    }

    public static void FadeOut(GameObject go, Action callback, float delay)
    {
        FadeOut(go, 0.2f, callback, delay);
    }

    public static void FadeOut(GameObject go, float duration, Action callback, float delay = 0, bool setGameObjectInactive = true)
    {
        CanvasGroup cg = go.GetComponent<CanvasGroup>();
        if (cg == null)
        {
            cg = go.AddComponent<CanvasGroup>();
        }
        // Stops raycasts at the start, so a fading element cannot be clicked.
        cg.blocksRaycasts = false;
        GoTweenConfig tween = fadeOut;
        if (delay != 0)
        {
            tween = new GoTweenConfig().floatProp("alpha", 0, false).setDelay(delay);
        }
        // Example: FadeOut(go, callback, 0.5f) waits 0.5s, fades for 0.2s, then deactivates the
        // object, resets alpha and raycasts, and calls the callback.
        Go.to(cg, duration, tween).setOnCompleteHandler((t) => { if (setGameObjectInactive) { cg.gameObject.SetActive(false); cg.alpha = 1; cg.blocksRaycasts = true;} if (callback != null) callback.Invoke(); });
    }

    public static void FadeIn(GameObject go)
    {
        FadeIn(go, 0.2f, null, 0);
    }

    public static void FadeIn(GameObject go, float duration)
    {
        FadeIn(go, duration, null, 0);
    }

    public static void FadeIn(GameObject go, Action callback, float delay = 0)
    {
        FadeIn(go, 0.2f, callback, delay);
    }

    public static void FadeIn(GameObject go, float duration, Action callback = null, float delay = 0, bool blocksRaycasts = true)
    {
        CanvasGroup cg = go.GetComponent<CanvasGroup>();
        if (cg == null)
        {
            cg = go.AddComponent<CanvasGroup>();
        }
        cg.gameObject.SetActive(true);
        cg.blocksRaycasts = blocksRaycasts;
        // Alpha starts at 0 even if the object was already visible, so every fade in runs from
        // transparent.
        cg.alpha = 0.0f;
        GoTweenConfig tween = fadeIn;
        if (delay != 0)
        {
            tween = new GoTweenConfig().floatProp("alpha", 1f, false).setDelay(delay);
        }
        GoTween t = Go.to(cg, duration, tween);
        if (callback != null)
        {
            t.setOnCompleteHandler((_) => { callback.Invoke(); });
        }
    }

    public static void Flash(Image image, Color toColor, float duration, Action callback = null)
    {
        Color oldColor = image.color;
        GoTweenChain tween = new GoTweenChain();
        // Runs to toColor and then back to the colour read at call time, taking twice the duration
        // in total.
        tween.append(new GoTween(image, duration, new GoTweenConfig().colorProp("color", toColor, false)));
        tween.append(new GoTween(image, duration, new GoTweenConfig().colorProp("color", oldColor, false)));
        if (callback != null)
        {
            tween.setOnCompleteHandler((t) => { callback.Invoke(); });
        }
        tween.play();
    }

    internal static void FlashForever(TextWrapper textWrapper, float durationEachWay = 0.5f)
    {
        Color oldColor = textWrapper.text.color;
        Color color = textWrapper.text.color.AddAlpha(-0.5f);
        
        // Iterations of -1 with PingPong loop forever between the current colour and the one from
        // AddAlpha(-0.5f); StopTweens ends the loop.
        Go.to(textWrapper.text, durationEachWay, new GoTweenConfig().colorProp(
            "color",
            color,
            false
            ).setIterations(-1, GoLoopType.PingPong));
    }

    public static void FadeToColor(Image image, Color toColor, float duration, Action callback)
    {
        Go.to(image, duration, new GoTweenConfig().colorProp("color", toColor, false))
                           .setOnCompleteHandler(
                            (t) =>
                            {
                                callback.Invoke();
                            });
    }

    internal static void StopTweens(TextWrapper textWrapper)
    {
        // Kills every tween on the text, not only one started by FlashForever.
        Go.killAllTweensWithTarget(textWrapper.text);
    }
}
