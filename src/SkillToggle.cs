/*
 * Shows a skill's priority, from 0 to 3, as three bars that all take that priority's colour, with
 * the first priority-many bars opaque. Each click moves to the next priority, redraws the bars and
 * queues the new value on the model thread.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SkillToggle : LayoutPanel, IPointerClickHandler, IPointerDownHandler
{
    /// <summary>
    /// UpdateBars looks up the current priority here, so a priority outside 0–3 passed to
    /// SetupToggle throws on lookup.
    /// </summary>
    private static Dictionary<int, Color> ColorByPriority = new Dictionary<int, Color>()
    {
        { 0, Utility.ColorFromHex(0x989898ff) },
        { 1, Utility.ColorFromHex(0x6dd84cff) },
        { 2, Utility.ColorFromHex(0x2de3e5ff) },
        { 3, Utility.ColorFromHex(0xdd44dfff) },
    };

    ImageWrapper[] priorityBars = new ImageWrapper[3];

    int priority;
    ObjectData o;
    string skillName;

    public SkillToggle() { }

    public override void CreateUI()
    {
        base.CreateUI();

        Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
            .Spacing(1)
            .Padding(10, 5, 0, 0)
            .Pivot(UIAnchor.MiddleCenter)
            .Height(14)
            .FlexibleWidth(0);

        Add(out priorityBars[0]).Height(20).Width(9).Finish();
        Add(out priorityBars[1]).Height(20).Width(9).Finish();
        Add(out priorityBars[2]).Height(20).Width(9).Finish();
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.NoBackground);
        base.Style();
        CloseStyle();
    }

    public void SetupToggle(ObjectData cachedObject, int priority, string skillName)
    {
        o = cachedObject;
        this.skillName = skillName;
        this.priority = priority;

        UpdateBars();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // With three bars this wraps modulo 4, for example 3 → 0.
        priority = (priority + 1) % (priorityBars.Length + 1);
        UpdateBars();

        // The queued lambda uses these captured copies as they were at the click, while skillName
        // is still read from the field.
        ObjectData cachedObject = o;
        int cachedPriority = priority;
        ModelThread.Do(() =>
        {
            if (cachedObject != null && cachedObject.isAlive && skillName != null)
                cachedObject.staff.ChangePriority(skillName, cachedPriority);
        });
    }

    void UpdateBars()
    {
        for (int i = 0; i < priorityBars.Length; i++)
            priorityBars[i].Color(ColorByPriority[priority].SetAlpha(priority > i ? 1f : 0.14f));
    }

    public void OnPointerDown(PointerEventData eventData) { }
}
