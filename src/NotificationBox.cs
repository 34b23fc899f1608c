/*
 * Shows a short message at the top of the screen. Setting a text fades the box in and then out,
 * after which the stored text is cleared so the same message can be shown again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NotificationBox : LayoutPanel
{
    TextWrapper textWrapper;
    string currentText;

    public NotificationBox() { }

    public override void CreateUI()
    {
        OpenStyle(StyleSheet.NotificationStyle);
        base.CreateUI();

        Pivot(UIAnchor.North).Width(250).Y(510);
        Vertical().ChildAlignment(TextAnchor.MiddleCenter);
        Add(out textWrapper).Alignment(TextAlignmentOptions.Midline).Margin(9, 9, 9, 9).Finish();
        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        CloseStyle();
    }

    public override void Style()
    {
        // Opens the same sheet as CreateUI so the base styling reads it.
        OpenStyle(StyleSheet.NotificationStyle);
        base.Style();
        CloseStyle();
    }

    public void SetNotification(string text, Action callback = null)
    {
        // A call with the text already on show is ignored, so repeats during the fades neither
        // restart them nor queue the callback again.
        if (currentText != text)
        {
            currentText = text;
            textWrapper.Text(text);

            UITransitions.FadeIn(gameObject, 0.2f, () =>
            {
                UITransitions.FadeOut(this.gameObject, 0.2f, () =>
                {
                    currentText = null;
                    if(callback != null)
                        callback();
                }, 3);
            });
        }
    }
}
