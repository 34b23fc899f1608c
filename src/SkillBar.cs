/*
 * Builds a horizontal row of a name label, a short progress bar and a number, all styled from the
 * TraitBar sheet, and configures it through chained setters that each return the bar. Style caches
 * the sheet's normal and disabled font colors for SetDisabledColor. Pointer enter and exit show or
 * hide the stored tooltip through the shared game UI tooltip.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillBar : Layout, IPointerEnterHandler, IPointerExitHandler
{
    TextWrapper skillName;
    ProgressBar bar;
    TextWrapper skillValue;
    /// <summary>
    /// Divisor for the bar fraction; it stays 10 until Max is called.
    /// </summary>
    float max = 10;
    private string tooltip;
    private Color normal;
    private Color disabled;

    public override void CreateUI()
    {
        base.CreateUI();
        Height(26);
        Horizontal().ChildAlignment(TextAnchor.MiddleLeft)
                    .DisableChildForceExpandHeight().DisableChildForceExpandWidth();

        OpenStyle(StyleSheet.TraitBar)
        .Add<TextWrapper>(out skillName).Margin(10, 0, 0, 0).Alignment(TextAlignmentOptions.MidlineLeft).RaycastTarget(true)
            .PreferredWidth(140)
            .Height(26)
        .Finish()
        .Add<ProgressBar>(out bar)
            .PreferredWidth(80)
            .Height(14)
        .Finish()
        .Add<TextWrapper>(out skillValue).Alignment(TextAlignmentOptions.Center).RaycastTarget(true)
        .PreferredWidth(42)
        .Height(26)
        .Finish()
        .CloseStyle();
    }

    /// <summary>
    /// Relies on Style having run, since normal and disabled are only filled there; before that
    /// both hold the default Color.
    /// </summary>
    internal SkillBar SetDisabledColor(bool v)
    {
        skillName.Color(v ? disabled : normal);
        skillValue.Color(v ? disabled : normal);
        return this;
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.TraitBar);
        normal = style.fontColor;
        disabled = style.fontColorBlock.disabledColor;
        CloseStyle();
        base.Style();
    }

    public SkillBar Label(string label)
    {
        skillName.Text(label);
        return this;
    }

    public SkillBar Max(int max)
    {
        this.max = max;
        return this;
    }

    /// <summary>
    /// The fill is value divided by the current max, so call Max first: with max 20, a value of 5
    /// fills a quarter of the bar while the text shows 5.
    /// </summary>
    public SkillBar Value(int value)
    {
        bar.SetProgress(value / max);
        skillValue.Text(value.ToString());
        return this;
    }
    public SkillBar Tooltip(string tooltip)
    {
        this.tooltip = tooltip;
        return this;
    }

    /// <summary>
    /// Hides only the bar and leaves the number visible, whereas ShowBar toggles both together.
    /// </summary>
    internal SkillBar HideBar()
    {
        bar.gameObject.SetActive(false);
        return this;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Passes this bar along with the stored text; OnPointerExit passes the same bar when
        // hiding.
        Backbone.instance.gameUI.tooltip.SetTooltipNow(tooltip, this);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Backbone.instance.gameUI.tooltip.HideTooltip(this);
    }

    internal SkillBar ShowBar(bool v)
    {
        bar.gameObject.SetActive(v);
        skillValue.gameObject.SetActive(v);
        return this;
    }
}
