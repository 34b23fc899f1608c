/*
 * Vertical container that owns the campaign and sandbox sub tabs, creating both hidden.
 * OnTabChanged shows or hides whichever sub tab it is given, according to the toggle value.
 * Dismiss and ClearMapMemory are forwarded to the campaign tab only.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class NewGameTab : Layout
{
    public ToggleGroup buttonGroup;

    public CampaignLevelSelect campaign;
    public SandBox sandbox;

    public override void CreateUI()
    {
        base.CreateUI();

        Vertical()
            .Offset(373, 0, 0, 0)
            .Anchor(UIAnchor.MiddleLeft);
        
        buttonGroup = gameObject.AddComponent<ToggleGroup>();
        
        Add(out campaign).Finish();
        Add(out sandbox).Finish();
        
        campaign.gameObject.SetActive(false);
        sandbox.gameObject.SetActive(false);
    }

    public override void Style()
    {
        base.Style();
    }

    public void OnTabChanged(UIObject subTab, bool value)
    {
        subTab.gameObject.SetActive(value);
    }

    public override void Dismiss()
    {
        campaign.Dismiss();
    }

    internal void ClearMapMemory()
    {
        campaign.ClearMapMemory();
    }
}
