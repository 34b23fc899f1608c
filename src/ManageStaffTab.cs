using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The staff window's manage tab: one row per hired staff member, in hiring order, with the
/// number hired below. Rows come from a pool and are kept per staff member, so a refresh only
/// updates their values; rows of staff who left go back to the pool.
/// </summary>
public class ManageStaffTab : Layout
{
    ScrollViewWrapperPanel scrollView;
    LayoutPanel table;
    ObjectPoolContainer rowPool;
    TextWrapper staffCount;
    Dictionary<ObjectData, StaffRow> rowByStaff = new Dictionary<ObjectData, StaffRow>();

    public override void CreateUI()
    {
        base.CreateUI();
        Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth();
        Add(out rowPool).SetCreateMethod(CreateRow).Finish();
        OpenStyle(StyleSheet.StaffContentBackground)
            .Add(out scrollView).AddScrollBar(18).Width(700).Height(539).Finish()
        .CloseStyle();
        Add(out table).Vertical().DisableChildForceExpandHeight().Spacing(2).Anchor(UIAnchor.Top).Finish();
        scrollView.SetScrollableArea(table.rectTransform);
        table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;
        OpenStyle(StyleSheet.HireTabBottomBar)
            .Add<LayoutPanel>().Horizontal().ChildAlignment(TextAnchor.MiddleCenter).Height(62)
                .Add(out staffCount).Alignment(TextAlignmentOptions.Midline).Width(300).Height(30).Finish()
            .Finish()
        .CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    StaffRow CreateRow()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.StaffRowBackground);
        StaffRow row;
        table.Add(out row).Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        return row;
    }

    /// <summary>
    /// Reads the hired staff on the model thread and lays out their rows on the render thread.
    /// </summary>
    public void UpdateValues()
    {
        ModelThread.Do(() =>
        {
            if (ModelThread.model == null) return;
            List<ObjectData> staff = ModelThread.model.playerData.staffManager.GetStaffCopy();
            RenderThread.Do(() => ShowStaff(staff));
        });
    }

    void ShowStaff(List<ObjectData> staff)
    {
        foreach (ObjectData o in new List<ObjectData>(rowByStaff.Keys))
        {
            if (!staff.Contains(o))
            {
                rowPool.ReturnToPool(rowByStaff[o]);
                rowByStaff.Remove(o);
            }
        }
        for (int i = 0; i < staff.Count; i++)
        {
            StaffRow row;
            if (rowByStaff.TryGetValue(staff[i], out row))
            {
                row.UpdateValuesRenderThread();
            }
            else
            {
                row = rowPool.GetInstance<StaffRow>();
                row.rectTransform.SetParent(table.rectTransform, false);
                rowByStaff[staff[i]] = row;
                row.SetStaffObjectRenderThread(staff[i]);
            }
            row.rectTransform.SetSiblingIndex(i);
            // Alternate rows get the background, starting with the first.
            row.background.enabled = i % 2 == 0;
        }
        staffCount.Text(SS.Get("staff") + ": " + staff.Count);
    }

    /// <summary>
    /// Called on the render thread when a staff member is hired or leaves; a shown list is rebuilt
    /// at once rather than at the next refresh.
    /// </summary>
    public void SetNumberOfStaffUpdated()
    {
        if (gameObject.activeInHierarchy) UpdateValues();
    }

    /// <summary>
    /// Rows go back to the pool while the window is closed, so they stop refreshing.
    /// </summary>
    public void PostDismiss()
    {
        rowPool.ReturnAllToPool();
        rowByStaff.Clear();
    }
}
