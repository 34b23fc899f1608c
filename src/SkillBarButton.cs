/*
 * Adds a Unity Button and Image to its own game object and sends pointer events to Action
 * callbacks that are registered through chained methods. Style copies colours, a click sound id
 * and an optional sliced border sprite from the inherited style onto those components, so CreateUI
 * must run before Style or any colour setter. Clicks and pointer entry play sounds built from
 * soundId only while interactable is true. Entry also shows the tooltip and exit hides it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillBarButton : SkillBar, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    Image background;
    Button button;

    /// <summary>
    /// Interactable() keeps this field and button.interactable in step. It gates the click and
    /// hover handling, but the Down and Up callbacks fire regardless of it.
    /// </summary>
    public bool interactable = true;

    public Action LeftClick;
    Action RightClick;
    Action MiddleClick;
    Action HoverOver;
    Action HoverOut;
    Action Down;
    Action Up;

    string tooltip;

    public SkillBarButton() { }

    public override void CreateUI()
    {
        base.CreateUI();
        Pivot(UIAnchor.MiddleCenter);

        background = gameObject.AddComponent<Image>();

        button = gameObject.AddComponent<Button>();
        // Targeting the background lets the button's ColorBlock tint the Image added just above.
        button.targetGraphic = background;
        button.DisableNavigation();
    }

    public override void Style()
    {
        base.Style();

        button.colors = style.buttonColorBlock;
        // The style's sound id is only a fallback, so a soundId set before Style is kept.
        if (soundId == null)
        {
            soundId = style.soundId;
        }

        // A non-zero border such as 2 loads the sprite "2pxborder" and draws it sliced with an
        // empty centre, so only an outline is tinted.
        if (style.buttonBorder != 0)
        {
            background.sprite = UIKit.GetSprite(style.buttonBorder + "pxborder");
            background.type = Image.Type.Sliced;
            background.fillCenter = false;
        }
    }

    public void SetHighlightColor(Color color)
    {
        // The block is rebuilt keeping the normal and disabled colours and resetting
        // colorMultiplier to 1. Fields not listed, such as fadeDuration, take the struct's default
        // value.
        button.colors = new ColorBlock()
        {
            normalColor = button.colors.normalColor,
            highlightedColor = color,
            pressedColor = color,
            disabledColor = button.colors.disabledColor,
            colorMultiplier = 1f
        };
    }

    public void SetDisabled(Color color)
    {
        button.colors = new ColorBlock()
        {
            normalColor = button.colors.normalColor,
            highlightedColor = button.colors.highlightedColor,
            pressedColor = button.colors.pressedColor,
            disabledColor = color,
            colorMultiplier = 1f
        };
    }

    public SkillBarButton Interactable(bool v)
    {
        button.interactable = v;
        interactable = v;
        return this;
    }

    public SkillBarButton BlockRaycasts(bool v)
    {
        // False is always written to the canvas group, but true is applied only when the group
        // already exists.
        if (v == false || DoesCanvasGroupAlreadyExist())
            canvasGroup.blocksRaycasts = v;

        return this;
    }

    internal SkillBarButton Tooltip(string v)
    {
        tooltip = v;
        return this;
    }

    public SkillBarButton SetColorBlock(ColorBlock colorBlock)
    {
        button.colors = colorBlock;
        return this;
    }

    /// <summary>
    /// The On methods add with +=, so calling OnClick twice runs both handlers. Clear first to
    /// replace a handler.
    /// </summary>
    public SkillBarButton ClearCallbacks()
    {
        LeftClick = null;
        RightClick = null;
        MiddleClick = null;
        HoverOver = null;
        HoverOut = null;
        Down = null;
        Up = null;
        return this;
    }

    public SkillBarButton OnClick(Action onClick)
    {
        LeftClick += onClick;
        return this;
    }

    public SkillBarButton OnRightClick(Action onClick)
    {
        RightClick += onClick;
        return this;
    }

    public SkillBarButton OnMiddleClick(Action onClick)
    {
        MiddleClick += onClick;
        return this;
    }

    public SkillBarButton OnDown(Action onDown)
    {
        Down += onDown;
        return this;
    }

    public SkillBarButton OnUp(Action onUp)
    {
        Up += onUp;
        return this;
    }

    //ClickHandler
    public void OnPointerClick(PointerEventData eventData)
    {
        if(interactable)
        {
            // The sound plays before the mouse button is checked, so any button click plays
            // "click_" + soundId, even one with no handler.
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("click_" + soundId));

            if (eventData.button == PointerEventData.InputButton.Left)
            {
                if(LeftClick != null)
                    LeftClick();
            }
            else if (eventData.button == PointerEventData.InputButton.Middle)
            {
                if (MiddleClick != null)
                    MiddleClick();
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                if (RightClick != null)
                    RightClick();
            }
        }
    }

    public SkillBarButton OnHoverOver(Action onHoverOver)
    {
        HoverOver += onHoverOver;
        return this;
    }

    public SkillBarButton OnHoverOut(Action onHoverOut)
    {
        HoverOut += onHoverOut;
        return this;
    }

    //HoverHandler
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (interactable)
        {
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("hover_" + soundId));

            if (HoverOver != null)
                HoverOver();

            if (tooltip != null)
                SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(tooltip, this, true);
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (interactable && HoverOut != null)
            HoverOut();

        // Hiding does not check interactable, so a tooltip shown before the button was disabled
        // still closes.
        if (tooltip != null)
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
    }

    //onDownHandler
    public void OnPointerDown(PointerEventData eventData)
    {
        // Press and release fire even when the button is not interactable.
        if (Down != null)
            Down();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (Up != null)
            Up();
    }
}
