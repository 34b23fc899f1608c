/*
 * A modal confirmation panel set up by chained calls after CreateUI. Title sets the bar text, Text
 * adds message lines above the button row, and FlatTextButton adds buttons sized by the latest
 * ButtonSizeFromHere. Escape or a right-click release dismisses it; Return or keypad Enter runs
 * the stored enter callback first. Dismiss sets dismissed once, fades the object out and then
 * destroys it. The flag also stops Update and button clicks from acting during the fade.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationDialog : BackgroundImage
{
    TextAlignmentOptions alignment = TextAlignmentOptions.Midline;

    TitleBar titleBar;
    float buttonWidth = 125;
    float buttonHeight = 50;
    Layout buttonLayout;
    LayoutPanel mainPanelLayout;

    private Action enterCallback;
    /// <summary>
    /// Set once by Dismiss and never cleared; each input path checks it.
    /// </summary>
    private bool dismissed;

    public override void CreateUI()
    {
        base.CreateUI();

        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Anchor(UIAnchor.TopLeft).Pivot(UIAnchor.BottomLeft);

        OpenStyle(StyleSheet.ConfirmationDialogMainBackground)
            .Add<LayoutPanel>(out mainPanelLayout).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.MiddleCenter).Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.BottomLeft).Width(400).Height(300).Z(-850)

            .OpenStyle(StyleSheet.WindowTopLine)
                .Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.TopCenter)
                .Finish()
            .CloseStyle()

            .OpenStyle(StyleSheet.TitleBar)
                .Add(out titleBar).ShowDismiss(false).Height(73)
                .Finish()
            .CloseStyle()

            .Add(out buttonLayout).Horizontal().ChildAlignment(TextAnchor.MiddleCenter).DisableChildForceExpandWidth().DisableChildForceExpandHeight().Spacing(33).Padding(0, 0, 0, 22).FlexibleHeight(0)
            .Finish()
            .Finish()
            .CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    void Update()
    {
        if (dismissed)
        {
            return;
        }
        // Escape is checked first, so if it and Enter arrive in the same frame the dialog closes
        // without running the enter callback.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Dismiss();
        }
        else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            DoEnter();
        }
        else if (Input.GetMouseButtonUp((int)MouseButton.Right))
        {
            Dismiss();
        }
    }

    public ConfirmationDialog Title(string title)
    {
        titleBar.Text(title);
        return this;
    }

    /// <summary>
    /// Uses the alignment in effect at this call, so Alignment must come before Text. Moving the
    /// button row to the end keeps each new message above the buttons, whatever the call order.
    /// </summary>
    public ConfirmationDialog Text(string text)
    {
        OpenStyle(StyleSheet.ConfirmationDialog);
        mainPanelLayout.Add<TextWrapper>().Text(text).Alignment(alignment).Margin(24, 24, 0, 0).Finish();
        CloseStyle();
        buttonLayout.rectTransform.SetAsLastSibling();
        return this;
    }

    /// <summary>
    /// Zero keeps the current size; addWidth widens the current width. It only affects buttons
    /// added after this call.
    /// </summary>
    public ConfirmationDialog ButtonSizeFromHere(float w = 0, float h = 0, float addWidth = 0)
    {
        // addWidth is applied before w, so an explicit width wins. Starting from 125, (w: 200,
        // addWidth: 25) gives 200, while (addWidth: 25) alone gives 150.
        buttonWidth += addWidth;
        if (w != 0)
        {
            buttonWidth = w;
        }
        if (h != 0)
        {
            buttonHeight = h;
        }
        return this;
    }

    /// <summary>
    /// A later button marked isEnterCallback replaces the stored enter action, and one with a null
    /// callback clears it. Clicks after dismissal are ignored; otherwise the callback runs and then
    /// the dialog closes.
    /// </summary>
    public ConfirmationDialog FlatTextButton(string text, Action callback = null, bool isEnterCallback = false)
    {
        if (isEnterCallback)
        {
            enterCallback = callback;
        }

        OpenStyle(StyleSheet.ConfirmationDialog);
        OpenStyle(StyleSheet.ConfirmationDialogButtons);
        buttonLayout.Add<FlatTextButton>().Text(text).Margin(10).OnClick(() =>
        {
            if (dismissed) return;
            if (callback != null) callback();
            Dismiss();
        }).Width(buttonWidth).Height(buttonHeight).Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.BottomLeft).Finish();
        CloseStyle();
        CloseStyle();
        return this;
    }

    public ConfirmationDialog WidthAndHeight(int width, int height)
    {
        mainPanelLayout.Width(width);
        mainPanelLayout.Height(height);
        return this;
    }

    public ConfirmationDialog Alignment(TMPro.TextAlignmentOptions alignment)
    { 
        this.alignment = alignment; 
        return this;
    }

    void DoEnter()
    {
        if (enterCallback != null)
        {
            enterCallback();
        }
        Dismiss();
    }

    /// <summary>
    /// The guard makes repeated calls harmless, so the fade and Destroy happen only once.
    /// </summary>
    public override void Dismiss()
    {
        if (dismissed)
        {
            return;
        }
        dismissed = true;
        UITransitions.FadeOut(gameObject, () => UnityEngine.Object.Destroy(gameObject));
    }
}
