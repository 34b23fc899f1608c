/*
 * Gives each assigned staff object a pooled StaffWorldUI and drives those panels. UpdateValues
 * refreshes every panel, Toggle shows or hides all of them, and Unassign fades one out over 0.5
 * seconds before returning it to the pool. A new panel starts visible only when the top right
 * bar's task bubble flag is off.
 */
using System.Collections.Generic;

public class StaffWorldUIManager : UIObject
{
    ObjectPoolContainer pool;

    Dictionary<ObjectData, StaffWorldUI> staffUIByObject = new Dictionary<ObjectData, StaffWorldUI>();

    public override void CreateUI()
    {
        Add(out pool).SetCreateMethod(CreateStaffWorldUI).Finish();
    }

    public override void Style()
    {
    }

    public void UpdateValues()
    {
        foreach (var s in staffUIByObject.Values) s.UpdateValues();
    }

    StaffWorldUI CreateStaffWorldUI()
    {
        UIKit.OpenStyle(StyleSheet.Global);
        UIKit.OpenStyle(StyleSheet.GameUI);
        UIKit.OpenStyle(StyleSheet.StaffWorldUI);
        StaffWorldUI staffWorldUI;
        Add(out staffWorldUI)
            .Finish();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        return staffWorldUI;
    }

    internal void Assign(ObjectData o)
    {
        var staffWorldUI = pool.GetInstance<StaffWorldUI>();
        staffWorldUI.rectTransform.SetParent(transform, false);
        // The flag is negated here: true means new panels start hidden.
        staffWorldUI.Assign(o, !SingletonPrefab<Backbone>.instance.gameUI.topRightBar.currentTaskBubbleValue);
        staffUIByObject[o] = staffWorldUI;
    }

    internal void Unassign(ObjectData o)
    {
        // The dictionary entry is removed at once, so the panel is no longer updated or toggled
        // while it fades out before going back to the pool.
        var staffWorldUI = staffUIByObject[o];
        // The object must already be assigned, since the dictionary lookup just before this throws
        // for an unknown key.
        staffUIByObject.Remove(o);
        // Clearing the panel's object makes its own UpdateValues return early during the fade.
        staffWorldUI.Unassign();
        // just to have a delayed release.
        Go.to(staffWorldUI.canvasGroup, 0.5f, new GoTweenConfig().floatProp("alpha", 0f)
                                                                       .setEaseType(GoEaseType.QuadInOut)
                                                                       .onComplete(t =>
                                                                       {
                                                                           pool.ReturnToPool(staffWorldUI);
                                                                       }));
    }

    internal void Toggle(bool value)
    {
        // When value is true, each panel's ShowHide still keeps idle ones hidden.
        foreach (var item in staffUIByObject.Values) item.ShowHide(value);
    }
}
