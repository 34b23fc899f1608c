/*
 * Panel for the zone tool: a vertical list of ZoneToggle entries, one per zone plus a create-new
 * entry, held in one ToggleGroup so a single zone is selected, and a back button that leaves the
 * tool. Populate builds the entries from the model on the first opening and only reselects the
 * current zone on later openings. The staff member in currentStaff is highlighted across the zone
 * grids; UpdateStaffGrids refreshes every grid and then scales the list to fit. Model data is read
 * on the model thread and applied to the UI on the render thread.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using TMPro;
using System;
using System.Linq;
using System.Collections.Generic;

// parent UI element for the zone tool. 
public class ZoneUI : UIObject
{
    /// <summary>
    /// Supplies ZoneToggle entries through CreateButton and takes them back when zones are deleted.
    /// </summary>
    ObjectPoolContainer zoneButtonPool;
    private ToggleGroup toolGroup;
    private Layout buttonLayout;
    private ZoneToggle createNewZoneButton;
    private Zone currentZone;
    public ObjectData currentStaff;
    /// <summary>
    /// Every entry on show, the create entry included; the counts below rely on this.
    /// </summary>
    private List<ZoneToggle> currentZoneButtons = new List<ZoneToggle>();

    /// <summary>
    /// Most zone entries shown before the create entry is hidden.
    /// </summary>
    private const int MaxZoneButtons = 20;
    /// <summary>
    /// Total grid rows shown at full scale; UpdateScale shrinks the list when there are more.
    /// </summary>
    private const int MaxZoneButtonsNoScale = 14;

    public ZoneUI() { }

    public override void CreateUI()
    {
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Anchor(UIAnchor.UpperRight, false).Pivot(UIAnchor.UpperLeft).Offset(30, 30, 30, 30);

        // the colored button group
        toolGroup = gameObject.AddComponent<ToggleGroup>();
        toolGroup.allowSwitchOff = false; // player can only ever select one zone at a time

        Add(out zoneButtonPool).SetCreateMethod(CreateButton).Finish();

        OpenStyle(StyleSheet.BuildWindow);
        Add(out buttonLayout).Vertical().Spacing(1).DisableChildForceExpandWidth().DisableChildForceExpandHeight().Anchor(UIAnchor.UpperLeft, false).Finish();
        CloseStyle();

        OpenStyle(StyleSheet.ExitFromZoneTool);
        Add<FlatImageTextButton>().Image("left_chevron", 0.5f).Text(SS.Get("backOutOfZoneTool")).OnClick(ExitZoneUI).Anchor(UIAnchor.CenterLeft, false).Pivot(UIAnchor.CenterLeft).Width(220).Height(65).Finish();
        CloseStyle();

        // The list takes its preferred height, so it grows as entries and grid rows are added.
        buttonLayout.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        gameObject.SetActive(false);
    }

    public override void Style()
    {
        
    }

    internal void SetCurrentZoneUI(int zoneId)
    {
        ModelThread.Do(() =>
        {
            Zone zone = ModelThread.model.playerData.zoneManager.GetZone(zoneId);
            // An unknown zone uid is ignored and nothing is selected.
            if(zone == null)
            {
                return;
            }
            RenderThread.Do(() =>
            {
                currentZone = zone;
                ZoneTool.instance.SetCurrentZone(currentZone);
            });
        });
    }

    public void AssignCurrentStaffToZone(int zoneId)
    {
        // Captured now so a SetStaff made before the model thread runs doesn't change who gets
        // assigned.
        ObjectData cachedStaffObject = currentStaff;
        ModelThread.Do(() =>
        {
            Zone zone = ModelThread.model.playerData.zoneManager.GetZone(zoneId);
            if (zone == null)
            {
                return;
            }

            cachedStaffObject.staff.currentZone = zone.uid;
            // The member goes to the end of the zone's order: with lastZoneOrder 4 they get 5 and
            // lastZoneOrder becomes 5.
            cachedStaffObject.staff.zoneOrder = zone.lastZoneOrder + 1;
            zone.lastZoneOrder++;

            RenderThread.Do(() =>
            {
                UpdateStaffGrids();
            });
        });
    }

    internal void SetCurrentZoneFirst(Zone zone)
    {
        // Sets the current zone without telling ZoneTool, so a later Populate turns its entry on.
        currentZone = zone;
    }

    internal void SetStaff(ObjectData staffObject)
    {
        currentStaff = staffObject;
        UpdateStaffGrids();
    }

    /* A new zone has been created !     */
    internal void CreateNewToggle(ZoneButtonData zD)
    {
        // Each pooled entry is reparented under the list and its scale reset to 1 before use.
        var newToggle = zoneButtonPool.GetInstance<ZoneToggle>();
        newToggle.rectTransform.SetParent(buttonLayout.rectTransform);
        newToggle.rectTransform.localScale = Vector3.one;

        newToggle.SetZone(this, zD);

        currentZoneButtons.Add(newToggle);

        // Turning the new entry on selects its zone and, through the ToggleGroup, turns off the
        // create entry.
        newToggle.SetOn();

        ShowHideCreateButton();
        UpdateStaffGrids();
    }

    internal void RemoveZoneButton(ZoneToggle zoneToggle)
    {
        bool zoneWasCurrentZone = false;

        // Whether the deleted zone was current decides below what gets selected next.
        if (zoneToggle.IsThisZone(currentZone))
        {
            zoneWasCurrentZone = true;
        }

        zoneButtonPool.ReturnToPool(zoneToggle);

        currentZoneButtons.Remove(zoneToggle);

        if(zoneWasCurrentZone)
        {
            // When the current zone was deleted, the everywhere zone entry is turned on instead.
            foreach (var everywhere in currentZoneButtons)
            {
                if (everywhere.IsEverywhereZone())
                {
                    everywhere.SetOn();
                    UpdateStaffGrids();
                }
            }
        }
        else
        {
            UpdateStaffGrids();
        }

        ShowHideCreateButton();
    }

    private ZoneToggle CreateButton()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.BuildWindow);
        OpenStyle(StyleSheet.ZoneButton);
        ZoneToggle button;
        buttonLayout.Add(out button).SetToggleGroup(toolGroup).Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        return button;
    }

    public void Populate()
    {
        // could be that we are being opened again from earlier in the session.
        if(currentZoneButtons.Count > 0)
        {
            // no need to re-create anything. Just find the last open zone and activate it. 
            foreach (var zoneButton in currentZoneButtons)
            {
                if (zoneButton.IsThisZone(currentZone))
                {
                    // turn on this button now.
                    zoneButton.SetOn();
                }
            }

            UpdateStaffGrids();
        }
        else
        {
            ModelThread.Do(() =>
            {
                List<ZoneButtonData> zoneData = new List<ZoneButtonData>();

                foreach (var zone in ModelThread.model.playerData.zoneManager.GetZones())
                {
                    zoneData.Add(new ZoneButtonData(zone));
                }

                RenderThread.Do(() =>
                {
                    // The create entry is added first; ShowHideCreateButton moves it to the end of
                    // the list.
                    var createButton = zoneButtonPool.GetInstance<ZoneToggle>();
                    createButton.rectTransform.SetParent(buttonLayout.rectTransform);
                    createButton.SetCreateNewZone(this);
                    currentZoneButtons.Add(createButton);
                    this.createNewZoneButton = createButton;

                    foreach (var new_zD in zoneData)
                    {
                        createButton = zoneButtonPool.GetInstance<ZoneToggle>();
                        createButton.rectTransform.SetParent(buttonLayout.rectTransform);
                        createButton.SetZone(this, new_zD);
                        currentZoneButtons.Add(createButton);

                        // The previously current zone, if still present, is turned on again.
                        if(createButton.IsThisZone(currentZone))
                        {
                            createButton.SetOn();
                        }
                    }

                    ShowHideCreateButton();

                    UpdateStaffGrids();
                });
            });
        }
    }

    private void ShowHideCreateButton()
    {
        // The count includes the create entry, so it stays visible up to 21 entries, that is 20
        // zones; a 21st zone hides it.
        if (currentZoneButtons.Count <= MaxZoneButtons + 1)
        {
            createNewZoneButton.rectTransform.SetAsLastSibling();
            createNewZoneButton.rectTransform.gameObject.SetActive(true);
        }
        else
        {
            createNewZoneButton.rectTransform.gameObject.SetActive(false);
        }
    }

    private void UpdateScale()
    {
        // Sums the rows of every entry, the create entry counting as one.
        float rows = 0f;

        foreach (var button in currentZoneButtons)
        {
            rows += button.GetRows();
        }

        // 20 rows give 14/20 = 0.7, 28 or more rows give 0.5, and up to 14 rows stay at 1; zero
        // rows make the quotient infinite, which clamps to 1.
        float scale = Mathf.Clamp(MaxZoneButtonsNoScale / rows, 0.5f, 1.0f);

        // Only x and y are scaled; z stays at 1.
        buttonLayout.rectTransform.localScale = (Vector3.one * scale).SetZ(1f);
    }

    private void UpdateStaffGrids()
    {
        foreach (var button in currentZoneButtons)
        {
            button.UpdateStaff(currentStaff);
        }

        // Going through the model thread first places UpdateScale behind the grid updates queued
        // by UpdateStaff, so it reads their new row counts.
        ModelThread.Do(() =>
        {
            RenderThread.Do(() =>
            {
                UpdateScale();
            });
        });
    }

    private void ExitZoneUI()
    {
        // Leaving the panel switches the active tool to none.
        Backbone.instance.control.currentTool = NoTool.instance;
    }

    /// <summary>
    /// A copy of a zone's fields made on the model thread, so render-thread code uses these values
    /// instead of the Zone.
    /// </summary>
    public class ZoneButtonData
    {
        public int uid;
        public string name;
        public Color color;
        public bool isEditable;

        public ZoneButtonData(Zone z)
        {
            uid = z.uid;
            name = z.name;
            color = z.GetColor();
            isEditable = z.isEditable;
        }
    }

}
