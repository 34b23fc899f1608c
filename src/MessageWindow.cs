using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The message log window. The list takes the left 31.4% of the body and the message area takes the
/// rest.
/// </summary>
public class MessageWindow : Layout
{
    public MessageList messageList;
    public MessageArea messageArea;
    FlatImageToggleButton importantMessagesOnlyToggle;

    public MessageWindow()
    {
    }
    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.BottomLeft);
        Pivot(UIAnchor.BottomLeft);
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Width(1000);

        OpenStyle(StyleSheet.WindowTopLine)
            .Add<BackgroundImage>()
                .FixedHeight(2)
                .Anchor(UIAnchor.FillHorizonatally)
            .Finish()
        .CloseStyle();

        OpenStyle(StyleSheet.TitleBar)
            .Add<TitleBar>()
                .Text(SS.Get("messageLogTitle"))
                .OnDismiss(Dismiss)
                .Height(73)
                .OpenStyle(StyleSheet.MessageListToggleButtons)
                    .Add(out importantMessagesOnlyToggle)
                        .Image("important_messages", 0.42f)
                        .OnValueChanged(ToggleImportantMessages)
                        .Tooltip("importantMessagesTooltip")
                        .Anchor(0.04f, 0.04f, 0.5f, 0.5f)
                        .Pivot(0.5f, 0.5f)
                        .Width(50)
                        .Height(50)
                    .Finish()
                .CloseStyle()
            .Finish()
        .CloseStyle();

        OpenStyle(StyleSheet.ResearchWindowBackground)
            .Add<Spacer>().Height(614)
                .Add(out messageList)
                    .Anchor(0f, 0.314f, 0, 1)
                .Finish()
                .Add(out messageArea)
                .Anchor(0.314f, 1.0f, 0, 1)
            .Finish()
            .Finish()
        .CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// If already visible, the window just slides back to its resting position. Otherwise it
    /// deselects build tools, slides up from 300 scaled units below, fades in and reloads.
    /// </summary>
    public void Open()
    {
        if (gameObject.activeSelf)
        {
            Go.to(rectTransform, 0.4f, new GoTweenConfig().
                vector2Prop("anchoredPosition", new Vector2(0, 0))
                .setEaseType(GoEaseType.QuadOut));
        }
        else
        {
            SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
            rectTransform.anchoredPosition = Vector2.zero;
            Go.from(rectTransform, 0.4f, new GoTweenConfig()
                .vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300)), true)
                .setEaseType(GoEaseType.QuadOut));
            UITransitions.FadeIn(gameObject, 0.4f);
            Reload();
        }
    }

    /// <summary>
    /// Resetting the list cache makes the next open rebuild every row.
    /// </summary>
    public override void Dismiss()
    {
        UITransitions.FadeOut(gameObject);
        messageList.OnDismiss();
    }

    public void PostDismiss()
    {
        messageList.OnDismiss();
    }

    /// <summary>
    /// Does nothing while hidden. lastSelected is read on the model thread after the list update,
    /// which may have reset it, and is then handed to the render thread.
    /// </summary>
    internal void Reload()
    {
        if (!gameObject.activeSelf)
            return;
        ModelThread.Do(delegate
        {
            messageList.UpdateValuesModelThread();
            int lastSelected = messageList.lastSelected;
            RenderThread.Do(() =>
            {
                messageArea.Reload(lastSelected);
            });
        });
    }

    /// <summary>
    /// The filter flag is set on the model thread because UpdateValuesModelThread reads it there.
    /// </summary>
    void ToggleImportantMessages(bool v)
    {
        ModelThread.Do(() =>
        {
            messageList.importantMessagesOnly = v;
            messageList.UpdateValuesModelThread();
        });
    }

    public static string UpdateValuesId = "UpdateValuesId";
}
