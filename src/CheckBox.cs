using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A check box: a UI Toggle over a background, with a tick icon shown while checked. A click flips
/// it; SetChecked sets it from code and calls the SetOnValueChanged actions unless told to stay silent.
/// </summary>
public class CheckBox : UIObject
{
    public Toggle toggle;
    Image background;
    ImageWrapper tick;
    Action<bool> valueChanged;

    public override void CreateUI()
    {
        Pivot(UIAnchor.Center);
        background = AddComponent<Image>();
        Add(out tick).Image("tick").Anchor(UIAnchor.Stretch, false).Finish();
        toggle = AddComponent<Toggle>();
        toggle.targetGraphic = background;
        toggle.graphic = tick.image;
        toggle.isOn = false;
        toggle.DisableNavigation();
        toggle.onValueChanged.AddListener(ValueChanged);
        tick.gameObject.SetActive(false);
    }

    public override void Style()
    {
        toggle.colors = style.buttonColorBlock;
        tick.Color(style.iconColorBlock.normalColor);
    }

    public CheckBox SetOnValueChanged(Action<bool> onValueChanged)
    {
        valueChanged += onValueChanged;
        return this;
    }

    public void SetChecked(bool value, bool silent)
    {
        if (!silent) {
            toggle.isOn = value;
        } else {
            toggle.SetIsOnWithoutNotify(value);
            tick.gameObject.SetActive(value);
        }
    }

    public CheckBox Interactable(bool value)
    {
        toggle.interactable = value;
        return this;
    }

    void ValueChanged(bool value)
    {
        tick.gameObject.SetActive(value);
        if (valueChanged != null) {
            valueChanged(value);
        }
    }
}
