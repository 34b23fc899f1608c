/*
 * Pairs a skill toggle with a skill bar in a horizontal row 20 units high. Label, Value, Max,
 * Tooltip and HideBar pass their values to the bar and return this for chaining. SetupToggle
 * configures the toggle and sets the bar's colour by priority.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSkillBar : Layout
{
    SkillToggle skillToggle;
    SkillBar skillBar;

    public ToggleSkillBar()
    {

    }


    public override void CreateUI()
    {
        base.CreateUI();
        // Child force-expand is off, so each child keeps its own 20-unit height instead of filling
        // the row.
        this.Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Pivot(UIAnchor.UpperLeft).Height(20);
        this.Add<SkillToggle>(out skillToggle).Height(20).Finish();
        this.Add<SkillBar>(out skillBar).Height(20).Finish();

        this.OpenStyle(StyleSheet.TraitBar);
        this.CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    public ToggleSkillBar Label(string v)
    {
        this.skillBar.Label(v);
        return this;
    }

    public ToggleSkillBar Value(int value)
    {
        this.skillBar.Value(value);
        return this;
    }

    public ToggleSkillBar SetupToggle(ObjectData cachedObject, int priority, string skillName)
    {
        this.skillToggle.SetupToggle(cachedObject, priority, skillName);
        // A priority of 0 shows the bar in its disabled colour; any other priority, including a
        // negative one, shows it normally.
        if(priority == 0)
        {
            this.skillBar.SetDisabledColor(true);
        }
        else
        {
            this.skillBar.SetDisabledColor(false);
        }
        return this;
    }

    public ToggleSkillBar Max(int max)
    {
        this.skillBar.Max(max);
        return this;
    }

    public ToggleSkillBar Tooltip(string tooltip)
    {
        this.skillBar.Tooltip(tooltip);
        return this;
    }

    internal ToggleSkillBar HideBar()
    {
        this.skillBar.HideBar();
        return this;
    }
}
