/*
 * One entry in the zone list: a toggle showing the zone name, a grid of the staff assigned to that
 * zone, and delete and rename buttons. ZoneUI owns these entries, sets each one up with SetZone or
 * SetCreateNewZone, and is called back when an entry is selected, a zone is created or deleted, or
 * a grid cell is clicked. A zoneId of -1 marks the entry that creates new zones; a non-editable
 * zone is treated as the everywhere zone, which can't be renamed, deleted or hover-highlighted.
 * Model reads and writes run on the model thread and UI changes are posted back to the render
 * thread.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// a Zone button that when pressed, changes the current zone
// also shows the zone name, editable by the player.
public class ZoneToggle : Layout
{
    private FlatTextToggleInputButton zoneToggle;
    private FlatImageButton renameButton;
    private FlatImageButton deleteButton;
    private ObjectGrid staffGrid;
    private ZoneUI zoneUI;

    /// <summary>
    /// Uid of the zone shown, or -1 for the create-new-zone entry.
    /// </summary>
    private int zoneId;
    private bool isEverywhereZone;
    /// <summary>
    /// Grid rows from the last UpdateStaff; stays at 1 for the create entry, whose UpdateStaff
    /// returns early.
    /// </summary>
    private int currentRows = 1;
    /// <summary>
    /// At most 13 cells per grid row; more entries wrap onto further rows.
    /// </summary>
    private const int MaxColumns = 13;
    private Layout buttonLayout;

    public ZoneToggle() { }

    public override void CreateUI()
    {
        base.CreateUI();
        Horizontal().Spacing(1).DisableChildForceExpandWidth().FlexibleHeight(1f);
        layoutElement.minHeight = UIKit.ScaleYDimension(65f);

        Add(out zoneToggle).SetOnFinished(FinishRename).Margin(3, 3, 2, 2).
            OnValueChanged(OnValueChanged).SetOnPointerEnter(OnPointerEnter).
            SetOnPointerExit(OnPointerExit).Width(220).Finish();

        // Starts with one column; UpdateStaff resets the column count each time the contents
        // change.
        Add(out staffGrid).OnHoverOver(HoverOverContents).OnHoverOut(HoverOutContents).OnClick(OnClickContents).
            Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 1).CellSize(70, 65).Finish();
        // button layout for zone toggle
        Add(out buttonLayout).Vertical().Spacing(1).DisableChildForceExpandWidth().Width(32).
            Add(out deleteButton).Image("delete", 0.3f).Tooltip("deleteZoneTooltip").OnClick(Delete).Height(32).Width(32).Finish().
            Add(out renameButton).Image("rename", 0.3f).Tooltip("renameZoneTooltip").OnClick(StartRename).Height(32).Width(32).Finish().
            Finish();
    }

    private void OnClickContents(ObjectData obj)
    {
        if(obj == null) // If user clicks on the + entry in the contents grid... 
        {
            // assign the member whose information popup is open
            zoneUI.AssignCurrentStaffToZone(zoneId);
            Backbone.instance.gameUI.tooltip.HideTooltip(this);
        }
        else if(zoneUI.currentStaff != obj)
        {
            // Clicking a staff member other than the selected one selects them, which refreshes
            // every zone grid through ZoneUI.
            zoneUI.SetStaff(obj);
        }
        else
        {
            // A second click on the already selected member centers the world camera on them.
            Backbone.instance.worldCamera.CenterOnObject(obj);
        }
    }

    private void HoverOutContents(ObjectData obj)
    {
        // A null object is the + cell, which uses the plain tooltip rather than the staff tooltip.
        if (obj == null)
        {
            Backbone.instance.gameUI.tooltip.HideTooltip(this);
            Backbone.instance.gameUI.staffTooltip.HideTooltip();
        }
        else
        {
            Backbone.instance.gameUI.staffTooltip.HideTooltip(obj);
            Backbone.instance.gameUI.highlightManager.RemoveHighlight(obj);
        }
    }

    private void HoverOverContents(ObjectData obj)
    {
        if (obj == null)
        {
            Backbone.instance.gameUI.tooltip.SetTooltipNow(SS.Get("clickToAssignStaffToThisZone"), this, true);
            Backbone.instance.gameUI.staffTooltip.HideTooltip();
        }
        else
        {
            // The second argument tells the staff tooltip whether this is the member currently
            // selected in ZoneUI.
            Backbone.instance.gameUI.staffTooltip.SetStaff(obj, obj == zoneUI.currentStaff, true);
            Backbone.instance.gameUI.highlightManager.AddHighlight(obj, 0);
        }
    }


    public override void Style()
    {
        base.Style();
    }

    public ZoneToggle SetZone(ZoneUI zoneUI, ZoneUI.ZoneButtonData zD)
    {
        this.zoneUI = zoneUI;
        this.zoneId = zD.uid; 
        zoneToggle.Text(zD.name);

        zoneToggle.SetFontColorBlock(GetFontColorBlock(zD.color)).SetToggleOnFontColor(GetToggleOnFontColor(zD.color)).SetHighlightColor(GetToggleHighlightColor(zD.color)).SetColorBlock(GetColorBlock(zD.color));

        // Non-editable zones become the everywhere zone: the toggle can't be clicked, the delete
        // and rename column is hidden and the on graphic is not shown.
        if(!zD.isEditable)
        {
            isEverywhereZone = true;
            zoneToggle.SetInteractable(false);
            buttonLayout.gameObject.SetActive(false); 
            zoneToggle.ShowToggleOnGraphic(false);
        }
        else
        {
            isEverywhereZone = false;
            zoneToggle.SetInteractable(true);
            buttonLayout.gameObject.SetActive(true);
            zoneToggle.ShowToggleOnGraphic(true);
        }

        return this;
    }

    internal void SetCreateNewZone(ZoneUI zoneUI)
    {
        this.zoneUI = zoneUI;
        // -1 marks the create entry; UpdateStaff, OnValueChanged and the pointer handlers all
        // check for it.
        this.zoneId = -1;
        zoneToggle.Text(SS.Get("createNewZone"));
        buttonLayout.gameObject.SetActive(false);
        // The create entry has no staff grid, so its row count stays at the initial 1.
        staffGrid.gameObject.SetActive(false);
    }

    public void UpdateStaff(ObjectData currentStaff)
    {
        if(zoneId == -1)
        {
            return;
        }

        // The zone's staff list is read on the model thread and the grid filled on the render
        // thread.
        ModelThread.Do(() =>
        {
            List<ObjectButton.Data> contentsList = new List<ObjectButton.Data>();
            List<ObjectData> staffMembers = ModelThread.model.playerData.zoneManager.GetStaffAssignedToZone(zoneId);
            bool staffUIIsItemAssignedHere = false;
            foreach (var staff in staffMembers)
            {
                var staffButtonData = new ObjectButton.Data(staff);
                
                // The selected member is highlighted in their zone, and finding them here
                // suppresses the + cell for this zone.
                if(staff == currentStaff)
                {
                    staffButtonData.highlight = true;
                    staffUIIsItemAssignedHere = true;
                }

                // Each cell carries the member's zoneOrder, which AssignCurrentStaffToZone raises
                // by one per assignment.
                staffButtonData.SetManualOrder(staff.staff.zoneOrder);

                contentsList.Add(staffButtonData);
            }

            // The + cell is added only to zones the selected member isn't in; the handlers above
            // receive it as a null object.
            if(!staffUIIsItemAssignedHere)
            {
                // The cell shows only the assignZone image, nearly transparent, with its own
                // normal and highlight tint and the largest manual order in the list.
                contentsList.Add(new ObjectButton.Data()
                {
                    id = zoneId.ToString(), 
                    image = "assignZone",
                    manualOrder = 999999999,
                    hideText = true,
                    alpha = 0.01f,
                    imageBlock = new ColorBlock()
                    {
                        normalColor = Utility.ColorFromHex(0x65c0ffff),
                        highlightedColor = Utility.ColorFromHex(0xffae00ff)
                    }
                });
            }

            RenderThread.Do(() =>
            {
                staffGrid.SetObjectsAndNames(contentsList);
                // Columns are capped at MaxColumns and rows rounded up: 15 entries give 13 columns
                // and ceil(15/13) = 2 rows, while 5 entries give 5 columns and 1 row.
                staffGrid.Contraint(GridLayoutGroup.Constraint.FixedColumnCount, Mathf.Min(contentsList.Count, MaxColumns));
                currentRows = Mathf.CeilToInt(contentsList.Count / (float)MaxColumns);
            });
        });
    }

    public ZoneToggle SetToggleGroup(ToggleGroup toolGroup)
    {
        zoneToggle.SetToggleGroup(toolGroup);
        return this;
    }

    private void Delete()
    {
        // The zone is removed from the model first; only then does the render thread return this
        // entry to ZoneUI's pool and clear the tooltip.
        ModelThread.Do(() =>
        {
            ModelThread.model.playerData.zoneManager.RemoveZone(zoneId);
            RenderThread.Do(() =>
            {
                // Resets the delete button's hover state before the entry goes back to the pool.
                deleteButton.OnPointerExit();
                zoneUI.RemoveZoneButton(this);
                Backbone.instance.gameUI.tooltip.HideTooltipAlways();
            });
        });
    }

    private void StartRename()
    {
        zoneToggle.SelectInput();
    }

    private void FinishRename(string newText)
    {
        // The label changes at once; the zone's name in the model is written later on the model
        // thread.
        zoneToggle.Text(newText);
        ModelThread.Do(() =>
        {
            ModelThread.model.playerData.zoneManager.GetZone(zoneId).name = newText;
        });
    }

    public static ColorBlock GetFontColorBlock(Color color)
    {
        // Text colors: the normal color forced opaque, with hover and press raising the value by
        // 0.12 and 0.18.
        var colorBlock = new ColorBlock()
        {
            normalColor = color.SetAlpha(1), 
            highlightedColor = color.AddHSV(0,0,0.12f), 
            pressedColor = color.AddHSV(0,0,0.18f), 
            colorMultiplier = 1
        };

        return colorBlock;
    }

    internal int GetRows()
    {
        return currentRows;
    }

    public static Color GetToggleOnFontColor(Color color)
    {
        // Text color while the toggle is on: saturation and value each raised by 0.1.
        return color.AddHSV(0, 0.1f, 0.1f);
    }

    public static ColorBlock GetColorBlock(Color color)
    {
        // Background colors: a fixed tint when idle or disabled, and the zone color at 40% alpha
        // on hover and 80% when pressed.
        var colorBlock = new ColorBlock()
        {
            normalColor = Utility.ColorFromHex(0x00000077),
            highlightedColor = color.SetAlpha(0.4f),
            pressedColor = color.SetAlpha(0.8f),
            disabledColor = Utility.ColorFromHex(0x00000077),
            colorMultiplier = 1
        };

        return colorBlock;
    }

    public static Color GetToggleHighlightColor(Color color)
    {
        return color.SetAlpha(0.694f);
    }

  
    internal void SetOn()
    {
        // Flips the toggle: an entry already on is turned off, any other is turned on, and within
        // a ToggleGroup turning one on turns the others off.
        if(zoneToggle.isOn)
        {
            zoneToggle.isOn = false;
            return;
        }
        zoneToggle.isOn = true;
    }

    private void OnValueChanged(bool isOn)
    {
        if(isOn)
        {
            // Selecting the create entry makes a new zone in the model and asks ZoneUI to add a
            // toggle for it, which CreateNewToggle then turns on.
            if(zoneId == -1)
            {
                ModelThread.Do(() =>
                {
                    var data = new ZoneUI.ZoneButtonData(ModelThread.model.playerData.zoneManager.CreateZone());
                    RenderThread.Do(() =>
                    {
                        zoneUI.CreateNewToggle(data);
                    });
                });
            }
            else
            {
                // Any other entry makes its zone the current one in ZoneUI and the zone tool.
                zoneUI.SetCurrentZoneUI(zoneId);
            }
        }
    }

    private void OnPointerEnter()
    {
        // Hover highlighting skips the create entry and the everywhere zone.
        if(zoneId != -1 && !isEverywhereZone)
        {
            ModelThread.Do(() =>
            {
                var z = ModelThread.model.playerData.zoneManager.GetZone(zoneId);
                RenderThread.Do(() =>
                {
                    ZoneTool.instance.HighlightCurrentZone(z);
                });
            });
        }
    }

    internal bool IsThisZone(Zone currentZone)
    {
        // A null current zone never matches, so no entry is reselected when no zone is current.
        if (currentZone == null)
            return false;
        return currentZone.uid == zoneId;
    }

    private void OnPointerExit()
    {
        if (zoneId != -1 && !isEverywhereZone)
        {
            ModelThread.Do(() =>
            {
                var z = ModelThread.model.playerData.zoneManager.GetZone(zoneId);
                RenderThread.Do(() =>
                {
                    ZoneTool.instance.UnhighlightCurrentZone(z);
                });
            });
        }
    }

    public bool IsEverywhereZone()
    {
        return isEverywhereZone;
    }
}
