using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A clickable widget: a UI Button tinted through the style's button colour block over the Image
/// `background`. Clicks, hovers and exits reach it through the pointer handlers and run the
/// registered actions while it is interactable; the On* methods add with +=, so ClearCallbacks is
/// needed before registering afresh.
/// </summary>
public class BasicButton : UIObject, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Image background;
    public Button button;
    Action leftClick;
    Action rightClick;
    Action hoverOver;
    Action hoverOut;
    bool colorBlockSet;
    bool borderOnlyOnHover;
    bool hovered;

    public override void CreateUI()
    {
        Pivot(UIAnchor.Center);
        background = AddComponent<Image>();
        button = AddComponent<Button>();
        button.targetGraphic = background;
        button.DisableNavigation();
    }

    /// <summary>
    /// A colour block given through SetColorBlock and a sound id given through SoundId are kept.
    /// </summary>
    public override void Style()
    {
        if (!colorBlockSet) {
            button.colors = style.buttonColorBlock;
        }
        if (soundId == null) {
            soundId = style.soundId;
        }
        // A border of 0 keeps a plain filled background; 1 or 2 draws only a frame of that width.
        if (style.buttonBorder != 0) {
            background.sprite = UIKit.GetSprite(style.buttonBorder + "pxborder");
            background.type = UnityEngine.UI.Image.Type.Sliced;
            background.fillCenter = false;
        }
        ShowState();
    }

    /// <summary>
    /// Mirrors button.interactable; a button that is not interactable ignores clicks and hovers.
    /// </summary>
    public bool interactable
    {
        get { return button.interactable; }
        set {
            button.interactable = value;
            ShowState();
        }
    }

    public BasicButton Interactable(bool value)
    {
        interactable = value;
        return this;
    }

    public override BasicButton OnClick(Action onClick)
    {
        leftClick += onClick;
        return this;
    }

    public override BasicButton OnRightClick(Action onClick)
    {
        rightClick += onClick;
        return this;
    }

    public BasicButton OnHoverOver(Action onHoverOver)
    {
        hoverOver += onHoverOver;
        return this;
    }

    public BasicButton OnHoverOut(Action onHoverOut)
    {
        hoverOut += onHoverOut;
        return this;
    }

    public BasicButton ClearCallbacks()
    {
        leftClick = null;
        rightClick = null;
        hoverOver = null;
        hoverOut = null;
        return this;
    }

    public BasicButton SetColorBlock(ColorBlock colorBlock)
    {
        colorBlockSet = true;
        button.colors = colorBlock;
        return this;
    }

    /// <summary>
    /// Pressed takes the highlight colour too; normal and disabled colours stay.
    /// </summary>
    public BasicButton SetHighlightColor(Color color)
    {
        ColorBlock colors = button.colors;
        colors.highlightedColor = color;
        colors.pressedColor = color;
        return SetColorBlock(colors);
    }

    public BasicButton SetDisabled(Color color)
    {
        ColorBlock colors = button.colors;
        colors.disabledColor = color;
        return SetColorBlock(colors);
    }

    /// <summary>
    /// The background is filled only while the pointer is away; under the pointer only its frame
    /// shows.
    /// </summary>
    public BasicButton SetBorderOnlyOnHover()
    {
        borderOnlyOnHover = true;
        background.sprite = UIKit.GetSprite("2pxborder");
        background.type = UnityEngine.UI.Image.Type.Sliced;
        ShowState();
        return this;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (!interactable) {
            return;
        }
        PlayUISound("click_");
        if (eventData.button == PointerEventData.InputButton.Left) {
            if (leftClick != null) {
                leftClick();
            }
        } else if (eventData.button == PointerEventData.InputButton.Right) {
            if (rightClick != null) {
                rightClick();
            }
        }
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (!interactable) {
            return;
        }
        hovered = true;
        PlayUISound("hover_");
        if (hoverOver != null) {
            hoverOver();
        }
        ShowState();
    }

    /// <summary>
    /// Also called by hand when the button goes away under the pointer (no exit event comes then).
    /// </summary>
    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (!hovered) {
            return;
        }
        hovered = false;
        if (hoverOut != null) {
            hoverOut();
        }
        ShowState();
    }

    public void OnPointerExit()
    {
        OnPointerExit(null);
    }

    protected bool isHovered
    {
        get { return hovered; }
    }

    /// <summary>
    /// Shows the hover and interactable state on the parts the button draws itself; subclasses add
    /// their label and icon colours.
    /// </summary>
    protected virtual void ShowState()
    {
        if (borderOnlyOnHover) {
            background.fillCenter = !hovered;
        }
    }
}
