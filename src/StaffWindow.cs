/*
 * Builds the staff window: a top line, a title bar that dismisses it, and a tab bar switching
 * between a hire tab and a manage tab. The window manager drives it through OnOpen, UpdateValues
 * and PostDismiss, which are passed on to the tabs.
 */
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StaffWindow : Layout, IWindow
{
    private Tabs tabs;
    private Layout overview;
    public ManageStaffTab manage;
    private HireStaffTab hire;

    public StaffWindow() { }

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.UpperLeft, false).Pivot(UIAnchor.CenterLeft);
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Width(700);
        OpenStyle(StyleSheet.WindowTopLine);
        Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.TopStretch, false).Finish();
        CloseStyle();
        OpenStyle(StyleSheet.TitleBar);
        Add<TitleBar>().Text(SS.Get("staff")).OnDismiss(Dismiss).Height(73).Finish();
        CloseStyle();

        Add(out tabs).Horizontal().Spacing(1).Height(43).Finish(); // tab bar

        Add(out hire).Finish();
        Add(out manage).Finish();

        Finish();

        OpenStyle(StyleSheet.WindowTabs);

        // Tabs are indexed in the order they are added, so index 0 is hire and 1 is manage.
        tabs.AddTextTab(SS.Get("hire"), hire.rectTransform)
            .AddTextTab(SS.Get("manage"), manage.rectTransform);

        CloseStyle();

        tabs.SelectTab(0); // this will turn on the Hire tab since it is the first one. 
    }

    public override void Style()
    {
        base.Style();
    }

    public override void Dismiss()
    {
        Backbone.instance.gameUI.windowManager.DismissSingleWindow(this);
    }

    public bool dismissable { get { return true; } }
    public bool immobile { get { return false; } }


    public void PostDismiss()
    {
        manage.PostDismiss();
    }


    public void UpdateValues()
    {
        manage.UpdateValues();
    }

    public void OnOpen()
    {
        // Each opening starts the hire tab at index 0.
        hire.SetStaff(0);
    }

    internal bool IsManageTabOpen()
    {
        // activeInHierarchy is false when the tab or any parent, this window included, is
        // inactive.
        return manage.gameObject.activeInHierarchy;
    }
}
