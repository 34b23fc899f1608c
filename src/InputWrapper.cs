using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A one-line text input (TMP_InputField) with a placeholder shown while it is empty. OnFinished
/// actions get the text when editing ends (submit or deselect).
/// </summary>
public class InputWrapper : UIObject
{
    public TMP_InputField inputField;
    TextWrapper textWrapper;
    TextWrapper placeholder;

    public override void CreateUI()
    {
        Pivot(UIAnchor.LowerLeft);
        Add(out placeholder).Anchor(UIAnchor.Stretch, false).Finish();
        Add(out textWrapper).Anchor(UIAnchor.Stretch, false).Finish();
        textWrapper.EnableWordWrapping(false);
        inputField = AddComponent<TMP_InputField>();
        inputField.textComponent = textWrapper.text;
        inputField.placeholder = placeholder.text;
        inputField.lineType = TMP_InputField.LineType.SingleLine;
        inputField.DisableNavigation();
    }

    /// <summary>
    /// The placeholder is the font colour at half strength.
    /// </summary>
    public override void Style()
    {
        placeholder.Color(style.fontColor.SetAlpha(0.5f));
    }

    public InputWrapper Placeholder(string text)
    {
        placeholder.Text(text);
        return this;
    }

    public InputWrapper Text(string text)
    {
        inputField.text = text;
        return this;
    }

    public string GetText()
    {
        return inputField.text;
    }

    public InputWrapper Alignment(TextAlignmentOptions alignment)
    {
        textWrapper.Alignment(alignment);
        placeholder.Alignment(alignment);
        return this;
    }

    public InputWrapper Margin(float left, float right, float top, float bottom)
    {
        textWrapper.Margin(left, right, top, bottom);
        placeholder.Margin(left, right, top, bottom);
        return this;
    }

    public InputWrapper OnSelect(Action<string> onSelect)
    {
        inputField.onSelect.AddListener(s => onSelect(s));
        return this;
    }

    public InputWrapper OnValueChanged(Action<string> onValueChanged)
    {
        inputField.onValueChanged.AddListener(s => onValueChanged(s));
        return this;
    }

    public InputWrapper OnFinished(Action<string> onFinished)
    {
        inputField.onEndEdit.AddListener(s => onFinished(s));
        return this;
    }

    /// <summary>
    /// Gives the input the keyboard focus so typing goes into it.
    /// </summary>
    public void Select()
    {
        inputField.Select();
        inputField.ActivateInputField();
    }
}
