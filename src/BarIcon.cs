/*
 * Shows one of three mood faces for a value, picked by the happy and sad cutoffs in Parameters,
 * and hides itself for negative values or when the face is turned off. ColoriseMood uses the same
 * cutoffs and colours to format mood text, so icons and text agree on where each band starts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BarIcon : BackgroundImage, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Shared with MoodBar, which colours its fill with these same three colours.
    /// </summary>
    public static Color HappyColor = Utility.ColorFromHex(0x73C83AFF);
    public static Color MediumColor = Utility.ColorFromHex(0xFFB026FF);
    public static Color SadColor = Utility.ColorFromHex(0xD4311AFF);

    /// <summary>
    /// Holds the object this icon stands for; SetAverageValue sets it to null because an average
    /// has no single object.
    /// </summary>
    public ObjectData cachedObject;

    public BarIcon() : base() { }

    public override void CreateUI()
    {
        base.CreateUI();
        Image("mood_happy");
    }

    public override void Style()
    {
        base.Style();
        image.color = UnityEngine.Color.white;
    }

    /// <summary>
    /// A value of 0 still shows an icon, since only negative values hide it; the call returns this
    /// so it can be chained.
    /// </summary>
    public BarIcon SetValue(int value, bool showFace, ObjectData cachedObject)
    {
        this.cachedObject = cachedObject;
        if (value >= 0 && showFace)
        {
            this.gameObject.SetActive(true);
            SetIconForValue(value);
        }
        else
        {
            this.gameObject.SetActive(false);
        }

        return this;
    }

    public BarIcon SetAverageValue(int value)
    {
        cachedObject = null;
        if (value >= 0)
        {
            this.gameObject.SetActive(true);
            SetIconForValue(value);
        }
        else
        {
            this.gameObject.SetActive(false);
        }

        return this;
    }

    private void SetIconForValue(int value)
    {
        Image(GetIconForValue(value));
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Backbone.instance.gameUI.tooltip.HideTooltip(this);
    }

    /// <summary>
    /// When overall is false the mood is a signed change: zero or more is shown in HappyColor with
    /// its sign, anything below zero in SadColor.
    /// </summary>
    public static string ColoriseMood(int mood, bool overall)
    {
        if (overall)
        {
            if (mood >= Parameters.values.happyMoodCutoff)
                return Utility.ColoriseText(HappyColor, mood);
            else if (mood >= Parameters.values.sadMoodCutoff)
                return Utility.ColoriseText(MediumColor, mood);
            else
                return Utility.ColoriseText(SadColor, mood);
        }

        if (mood >= 0)
            return Utility.ColoriseText(HappyColor, mood.ToStringWithSign());
        else if (mood >= -25)
            return Utility.ColoriseText(SadColor, mood.ToStringWithSign());
        else
            return Utility.ColoriseText(SadColor, mood.ToStringWithSign());
    }

    /// <summary>
    /// The tests run from the happy cutoff down, so a value that reaches both cutoffs gets the
    /// happy face.
    /// </summary>
    static internal string GetIconForValue(int value)
    {
        if (value >= Parameters.values.happyMoodCutoff)
            return "mood_happy";
        else if (value >= Parameters.values.sadMoodCutoff)
            return "mood_medium";
        else
            return "mood_sad";
    }
}
