using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A widget holding a UI Toggle over the Image `background`. A click switches the toggle (within
/// its ToggleGroup, which keeps one member on unless it allows switching off); OnValueChanged
/// actions run on every change, SetOnClick actions only after a click, with the new value. While
/// on, the background takes the style's toggle-on colour.
/// </summary>
public class BasicToggleButton : UIObject, IPointerEnterHandler, IPointerExitHandler
{
    public Image background;
    public Toggle toggle;
    Action<bool> valueChanged;
    Action<bool> clicked;
    Action pointerEnter;
    Action pointerExit;
    bool colorBlockSet;
    bool hovered;
    protected Color toggleOnColor = Color.white;
    protected Color counterToggleOnColor = Color.white;
    /// <summary>
    /// Whether the on state is shown at all (see FlatTextToggleInputButton.ShowToggleOnGraphic).
    /// </summary>
    protected bool showOnGraphic = true;

    public override void CreateUI()
    {
        Pivot(UIAnchor.Center);
        background = AddComponent<Image>();
        ClickToggle clickToggle = AddComponent<ClickToggle>();
        clickToggle.clicked = Clicked;
        toggle = clickToggle;
        toggle.targetGraphic = background;
        toggle.isOn = false;
        toggle.DisableNavigation();
        toggle.onValueChanged.AddListener(ValueChanged);
    }

    public override void Style()
    {
        if (!colorBlockSet) {
            toggle.colors = style.buttonColorBlock;
        }
        if (soundId == null) {
            soundId = style.soundId;
        }
        toggleOnColor = StyleColor(() => style.toggleOnColor, toggle.colors.pressedColor);
        counterToggleOnColor = StyleColor(() => style.counterToggleOnColor, style.fontColorBlock.pressedColor);
        ShowState();
    }

    /// <summary>
    /// The toggle-on colours are set only by the styles made for toggles (which give them the values
    /// of the pressed colours); under other styles the pressed colour stands in, instead of the
    /// style lookup running off the stack.
    /// </summary>
    static Color StyleColor(Func<Color> read, Color fallback)
    {
        try {
            return read();
        } catch (Exception) {
            return fallback;
        }
    }

    public bool isOn
    {
        get { return toggle.isOn; }
        set { toggle.isOn = value; }
    }

    public bool interactable
    {
        get { return toggle.interactable; }
    }

    protected bool isHovered
    {
        get { return hovered; }
    }

    public BasicToggleButton OnValueChanged(Action<bool> onValueChanged)
    {
        valueChanged += onValueChanged;
        return this;
    }

    public BasicToggleButton SetOnClick(Action<bool> onClick)
    {
        clicked += onClick;
        return this;
    }

    public BasicToggleButton SetOnPointerEnter(Action onPointerEnter)
    {
        pointerEnter += onPointerEnter;
        return this;
    }

    public BasicToggleButton SetOnPointerExit(Action onPointerExit)
    {
        pointerExit += onPointerExit;
        return this;
    }

    public BasicToggleButton SetToggleGroup(ToggleGroup group)
    {
        toggle.group = group;
        return this;
    }

    public BasicToggleButton SetInteractable(bool value)
    {
        toggle.interactable = value;
        ShowState();
        return this;
    }

    public BasicToggleButton SetColorBlock(ColorBlock colorBlock)
    {
        colorBlockSet = true;
        toggle.colors = colorBlock;
        return this;
    }

    /// <summary>
    /// Pressed takes the highlight colour too.
    /// </summary>
    public BasicToggleButton SetHighlightColor(Color color)
    {
        ColorBlock colors = toggle.colors;
        colors.highlightedColor = color;
        colors.pressedColor = color;
        return SetColorBlock(colors);
    }

    public BasicToggleButton SetOn()
    {
        isOn = true;
        return this;
    }

    void ValueChanged(bool value)
    {
        ShowState();
        if (valueChanged != null) {
            valueChanged(value);
        }
    }

    void Clicked()
    {
        PlayUISound("click_");
        if (clicked != null) {
            clicked(isOn);
        }
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (!interactable) {
            return;
        }
        hovered = true;
        PlayUISound("hover_");
        if (pointerEnter != null) {
            pointerEnter();
        }
        ShowState();
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (!hovered) {
            return;
        }
        hovered = false;
        if (pointerExit != null) {
            pointerExit();
        }
        ShowState();
    }

    /// <summary>
    /// Shows on/off on the background; subclasses add their label and icon colours.
    /// </summary>
    protected virtual void ShowState()
    {
        background.color = isOn && showOnGraphic ? toggleOnColor : Color.white;
    }

    /// <summary>
    /// The Toggle that reports clicks that reached it, after it has switched.
    /// </summary>
    class ClickToggle : Toggle
    {
        public Action clicked;

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) {
                return;
            }
            base.OnPointerClick(eventData);
            clicked();
        }
    }
}
