using UnityEngine;
using TMPro;
using System.Linq;

/// <summary>
/// Popup for a single incoming message, with its own MessageArea flagged as new.
/// </summary>
public class NewMessage : Layout
{
    TitleBar titleBar;
    public MessageArea messageArea;
    public FlatTextButton button;

    public NewMessage() { }

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.BottomLeft);
        Pivot(UIAnchor.BottomLeft);
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Vertical().Width(686);

        OpenStyle(StyleSheet.WindowTopLine)
            .Add<BackgroundImage>()
                .FixedHeight(2)
                .Anchor(UIAnchor.FillHorizonatally)
            .Finish()
        .CloseStyle();

        OpenStyle(StyleSheet.TitleBar)
            .Add(out titleBar)
                .OnDismiss(Close)
                .Height(73)
            .Finish()
        .CloseStyle();

        this.Add(out messageArea)
            .NewMessage()
            .Width(686)
            .Height(525)
        .Finish();

        OpenStyle(StyleSheet.HireTabBottomBar)
            .OpenStyle(StyleSheet.HireButton)
                .OpenStyle(StyleSheet.MessageCloseButton)
                    .Add<BackgroundImage>()
                        .Height(62)
                        .Add(out button)
                            .Text(SS.Get("closeMessage"))
                            .OnClick(Close)
                            .Width(70)
                            .Height(34)
                            .Pivot(UIAnchor.BottomLeft)
                            .Anchor(UIAnchor.BottomLeft)
                            .SoundId("close_message")
                        .Finish()
                    .Finish()
                .CloseStyle()
            .CloseStyle()
        .CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// A call while the popup is already open is ignored, so the shown message is not replaced.
    /// Opening it closes the message log window.
    /// </summary>
    public void Open(MessageData mData)
    {
        if (gameObject.activeSelf)
            return;
        rectTransform.anchoredPosition = Vector2.zero;
        Go.from(rectTransform, 0.4f, new GoTweenConfig()
                .vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300)), true)
                .setEaseType(GoEaseType.QuadOut));
        UITransitions.FadeIn(gameObject, 0.4f);
        if (mData.inserts != null)
            titleBar.Text(SS.Get(mData.id + ".title", mData.inserts.SSAll().ToArray()));
        else
            titleBar.Text(SS.Get(mData.id + ".title"));
        messageArea.SetMessage(mData);
        SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("new_message_open"));
        SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Dismiss();
    }

    /// <summary>
    /// Clears the game's forced pause on the model thread while the popup fades out.
    /// </summary>
    public void Close()
    {
        ModelThread.Do(() =>
        {
            ModelThread.model.dateAndTimeData.ClearForcedPause();
        });
        UITransitions.FadeOut(gameObject);
    }

    /// <summary>
    /// -1 makes the area rebuild whichever message it holds.
    /// </summary>
    internal void Reload()
    {
        messageArea.Reload(-1);
    }
}
