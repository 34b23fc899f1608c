using System;
using UnityEngine;

/// <summary>
/// A text toggle whose label can be renamed in place (zones): SelectInput opens an input over the
/// label with the current text, and when editing ends the input closes and SetOnFinished actions
/// get the new text.
/// </summary>
public class FlatTextToggleInputButton : FlatTextToggleButton
{
    InputWrapper input;
    Action<string> finished;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out input).OnFinished(Finished).Anchor(UIAnchor.Stretch, false).Finish();
        input.gameObject.SetActive(false);
    }

    public FlatTextToggleInputButton SetOnFinished(Action<string> onFinished)
    {
        finished += onFinished;
        return this;
    }

    public void SelectInput()
    {
        input.gameObject.SetActive(true);
        textWrapper.gameObject.SetActive(false);
        input.Text(textWrapper.text.text);
        input.Select();
    }

    void Finished(string text)
    {
        input.gameObject.SetActive(false);
        textWrapper.gameObject.SetActive(true);
        if (finished != null) {
            finished(text);
        }
    }

    /// <summary>
    /// With false the toggle never looks on (a fixed entry such as the everywhere zone).
    /// </summary>
    public void ShowToggleOnGraphic(bool show)
    {
        showOnGraphic = show;
        ShowState();
    }
}
