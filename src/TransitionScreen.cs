/*
 * A full-screen background image that fades in over everything, runs an action while the screen is
 * covered, and then fades out again unless told not to.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TransitionScreen : ImageWrapper
{
    public TransitionScreen() : base()
    {
    }

    public override void CreateUI()
    {
        base.CreateUI();
        this.BackgroundImage("sharpbackground");
        // 2.332574 is used as the image's width-to-height ratio. On wider screens the image
        // stretches across and takes its height from its width; otherwise it stretches vertically
        // and takes its width from its height.
        if (UIKit.screenWidth / UIKit.screenHeight >= 2.332574f)
        {
            this.Anchor(UIAnchor.MiddleStretch, false).Pivot(UIAnchor.MiddleCenter).FitHeightToWidth(1f / 2.332574f).Finish();
        }
        else
        {
            this.Anchor(UIAnchor.StretchCenter, false).Pivot(UIAnchor.MiddleCenter).FitWidthToHeight(2.332574f).Finish();
        }
        this.Z(-1000);
    }


    public override void Style()
    {
        base.Style();
    }


    internal void DoTransition(Action action, bool autoFadeOut = true)
    {
        this.rectTransform.SetAsLastSibling();
        // The action runs once the screen has fully faded in. The screen is then raised again so
        // siblings added by the action stay beneath it, and it fades out over 0.2s after a 0.2s
        // delay.
        UITransitions.FadeIn(this.gameObject, ()=> { action.Invoke(); this.rectTransform.SetAsLastSibling(); if(autoFadeOut) UITransitions.FadeOut(this.gameObject, 0.2f, null, 0.2f); }, 0);
    }

    internal void DoTransition(float duration, Action action, bool autoFadeOut = true)
    {
        this.rectTransform.SetAsLastSibling();
        UITransitions.FadeIn(this.gameObject, duration, () =>
        {
            action.Invoke();
            this.rectTransform.SetAsLastSibling();
            if (autoFadeOut)
                UITransitions.FadeOut(this.gameObject, duration, null, duration);
        }, 0);
    }
}
