/*
 * Builds the bottom bar of the game screen: a message button, a resource panel with money and
 * three point bars, a context text panel, date and time controls, a fast-forward toggle, and staff
 * and menu buttons. Button handlers open windows through Backbone's gameUI, change the current
 * tool, or post speed changes to the model thread. Other code pushes values in through
 * UpdateMoney, Context and SetNumberOfNewMessages, and finds research bars by point type through
 * barByPoint.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GameBar : Layout
{
    FlatTextButton money;
    TextWrapper ecology;
    TextWrapper science;
    TextWrapper prestige;
    MessageWindowButton messageButton;
    public ResearchBar ecologyBar;
    public ResearchBar scienceBar;
    public PrestigeBar prestigeBar;
    public FlatImageToggleButton deleteToolButton;
    public FlatImageToggleButton fastForwardButton;
    /// <summary>
    /// Holds only Ecology and Science; the prestige bar is a separate PrestigeBar field, so looking
    /// up Prestige here throws KeyNotFoundException.
    /// </summary>
    public Dictionary<PointType, ResearchBar> barByPoint;
    TextWrapper context;
    public DateAndTimeControls dateAndTimeControls;

    public GameBar()
    {

    }

    public override void CreateUI()
    {
        // The GameBar sheet is opened before base.CreateUI so the base layout is built under it;
        // it stays open until after the initial money text is set.
        OpenStyle(StyleSheet.GameBar);
        base.CreateUI();
        // Each Add…Finish adds one child, and every OpenStyle is matched by a CloseStyle so later
        // children do not inherit the sheet. Inside the resource panel, 18 + 131 + 3 × 157 = 620
        // fills its fixed width exactly.
        Horizontal().Height(84).Anchor(UIAnchor.BottomStretch).Pivot(UIAnchor.BottomLeft)
            .OpenStyle(StyleSheet.GameBarButtons).OpenStyle(StyleSheet.MessageButton)
            .Add(out messageButton).Image("message", .5f).OnClick(OnMessageWindowClick)
            .Tooltip("messageWindowTooltip")
            .SoundId("messages")
            .Width(83).Finish().CloseStyle().CloseStyle()
            .OpenStyle(StyleSheet.ResourcesBackground)
                .Add<LayoutPanel>().Horizontal().ChildAlignment(TextAnchor.MiddleLeft).DisableChildForceExpandWidth().DisableChildForceExpandHeight().Width(620)
                    .OpenStyle(StyleSheet.ResourceDivider).Add<Spacer>().Width(18).Finish()
                    .OpenStyle(StyleSheet.MoneyButton).Add(out money).OnClick(OnCashflowWindowClick).Height(84).Width(131).Finish().CloseStyle()
                    .Add<Spacer>().Height(84).Width(157)
                        .Add(out ecologyBar).SetPointType(PointType.Ecology).Anchor(UIAnchor.Stretch).Finish()
                    .Finish()
                    .Add<Spacer>().Height(84).Width(157)
                        .Add(out scienceBar).SetPointType(PointType.Science).Anchor(UIAnchor.Stretch).Finish()
                    .Finish()
                    .Add<Spacer>().Height(84).Width(157)
                        .Add(out prestigeBar).Anchor(UIAnchor.Stretch).Finish()
                    .Finish()
                .CloseStyle()
                .Finish()
            .CloseStyle()
            .OpenStyle(StyleSheet.ContextPanel)
                .Add<Panel>()
                .FlexibleWidth()
                    .Add(out context).Alignment(TMPro.TextAlignmentOptions.MidlineLeft)
                        .Anchor(UIAnchor.Stretch).Offset(20, 0, 0, 0)
                    .Finish()
                .Finish()
            .CloseStyle()
            .OpenStyle(StyleSheet.DateAndTimeControls)
                .Add(out dateAndTimeControls).Width(236)
                .Finish()
            .CloseStyle()
            .Add<Spacer>().FixedWidth(1).Finish()
            .OpenStyle(StyleSheet.GameBarButtons)
            .Add(out fastForwardButton).Image("fast_forward", .5f).OnValueChanged(FastForward)
                .Tooltip("fastForwardTooltip")
                .SoundId("fast_forward")
                .Width(83).Finish()
            .Add<Spacer>().FixedWidth(1).Finish()
            .Add<FlatImageButton>().Image("staff", .5f).OnClick(OnStaffWindowClick)
                .Tooltip("staffWindowTooltip")
                .SoundId("staff_button")
                .Width(83).Finish()
            .Add<Spacer>().FixedWidth(1).Finish()
            .Add<FlatImageButton>().Image("menu", .5f).OnClick(BringUpMenu)
                .Tooltip("menuButtonTooltip")
                .SoundId("menu_button")
                .Width(83).Finish()
            .CloseStyle();
        // Seeds the money text directly from the model when the bar is built; later updates arrive
        // through UpdateMoney.
        UpdateMoney(ModelThread.model.playerData.resources.money);
        CloseStyle();
        // Filled only after the bars exist, because the chain above assigns them.
        barByPoint = new Dictionary<PointType, ResearchBar>
        {
            { PointType.Ecology, ecologyBar },
            { PointType.Science, scienceBar }
        };
    }

    /// <summary>
    /// Does nothing while the new-message popup is active, so the window cannot be opened over the
    /// popup.
    /// </summary>
    private void OnMessageWindowClick()
    {
        if (!SingletonPrefab<Backbone>.instance.gameUI.newMessage.gameObject.activeInHierarchy)
        {
            SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Open();
        }
    }

    /// <summary>
    /// Switches the delete tool on or off through the build window according to the toggle state.
    /// </summary>
    private void SelectDeleteTool(bool isOn)
    {
        SingletonPrefab<Backbone>.instance.gameUI.buildWindow.SetToolOnOff(DeleteTool.instance, isOn);
    }

    /// <summary>
    /// The speed change runs on the model thread. Turning fast-forward on also unpauses the game,
    /// but only when there is no forced pause and the entrance object is open. The speed is 3 when
    /// on and 1 when off.
    /// </summary>
    private void FastForward(bool onOff)
    {
        ModelThread.Do(() =>
        {
            if (onOff 
                && !ModelThread.model.dateAndTimeData.IsForcedPaused()
                && ModelThread.model.GetObjectByTag("entrance").entrance.open)
            {
                ModelThread.SetPaused(false);
            }
            ModelThread.SetSpeed(onOff ? 3 : 1);
        });
        // The sound plays right away on the calling thread, without waiting for the queued
        // model-thread work.
        SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create(onOff ? "fast_forward" : "return_to_normal_speed"));
    }

    public override void Style()
    {
        base.Style();
    }

    public void UpdateMoney(int value)
    {
        // Unlimited money is shown as an infinity sprite instead of a number.
        if(value == ResourceData.UnlimitedMoney)
        {
            money.Text(SS.Get("money",Utility.TextSprite("infinity", 1)));
        }
        else
        {
            // Formats with thousands separators and no decimals in the store's culture (for
            // example, 1234567 becomes "1,234,567" in an en-US culture), then inserts the result
            // into the localized money string.
            money.Text(SS.Get("money", value.ToString("N0", SingletonPrefab<Backbone>.instance.store.GetCulture())));
        }
    }

    public void Context(string value)
    {
        context.Text(value);
    }

    /// <summary>
    /// Opening the staff window also drops the zone tool back to no tool; any other active tool is
    /// left as it is.
    /// </summary>
    void OnStaffWindowClick()
    {
        SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow);
        if (SingletonPrefab<Backbone>.instance.control.currentTool == ZoneTool.instance)
        {
            SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
        }
    }

    void OnCashflowWindowClick()
    {
        SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(SingletonPrefab<Backbone>.instance.gameUI.windowManager.cashflowWindow);
    }

    /// <summary>
    /// Deselects the build tools and clears the current tool before the autosave and the switch to
    /// the menu.
    /// </summary>
    void BringUpMenu()
    {
        SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
        SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
        SingletonPrefab<Backbone>.instance.AutosaveThenGotoMenu(true);
    }

    /// <summary>
    /// Forwards the count to the message button.
    /// </summary>
    public void SetNumberOfNewMessages(int n)
    {
        messageButton.SetNumberOfNewMessages(n);
    }
}
