/*
 * Lays out a right-aligned text label beside a 25 by 25 check box in a horizontal row, with the
 * box starting unchecked. Text and OnValueChanged pass their values to the label and the box and
 * return this for chaining.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextCheck : Layout
{
    private TextWrapper text;
    private CheckBox checkBox;

    public TextCheck()
    {

    }

    public override void CreateUI()
    {
        base.CreateUI();
        this.Horizontal().ChildAlignment(TextAnchor.MiddleRight).DisableChildForceExpandWidth().DisableChildForceExpandHeight();
        this.Add<TextWrapper>(out text).Alignment(TextAlignmentOptions.Right).Margin(0, 6, 0, 0).Finish();
        this.Add<CheckBox>(out checkBox).Height(25).Width(25).Finish();
        this.checkBox.SetChecked(false, false);
        // Turns off the content size fitter so the row's size is not driven by its children's
        // preferred sizes.
        this.contentSizeFitter.enabled = false;
    }

    public override void Style()
    {
        base.Style();
    }

    public TextCheck Text(string t)
    {
        this.text.Text(t);
        return this;
    }

    public TextCheck OnValueChanged(System.Action<bool> onValueChanged)
    {
        this.checkBox.SetOnValueChanged(onValueChanged);
        return this;
    }
}
