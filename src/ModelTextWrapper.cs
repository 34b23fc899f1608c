/*
 * A UI element that shows a model above a caption and reacts to the pointer. CreateUI builds the
 * child layout and a background image. The Text, Model, Desaturate and Resaturate methods forward
 * to the children and return this for chaining. Hover handlers registered through OnHoverOver and
 * OnHoverOut run only while interactable is true.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModelTextWrapper : UIObject, IPointerEnterHandler, IPointerExitHandler
{
    public bool interactable = true;
    public Layout layout;
    private ModelWrapper model;
    public TextWrapper textWrapper;

    private System.Action HoverOver;
    private System.Action HoverOut;
    private Image background;

    public ModelTextWrapper()
    {
    }

    public override void CreateUI()
    {
        Pivot(UIAnchor.UPPER_CENTER);
        // The layout is vertical: first the model at preferred height 80, then the text at 44. The
        // BestFit style opens after the model and closes after the text, so it covers only the
        // text wrapper.
        Add<Layout>(out layout).Vertical()
            .Anchor(UIAnchor.LEFT | UIAnchor.STRETCH_VERTICAL)
            .Add<ModelWrapper>(out model).PreferredHeight(80)
            .Finish().OpenStyle(StyleSheet.BestFit)
            .Add<TextWrapper>(out textWrapper)
                .Alignment(TextAlignmentOptions.Midline)
                .EnableWordWrapping(true)
                .Margin(3, 3, 0, 3)
                .PreferredHeight(44)
            .Finish().CloseStyle().Finish();
        background = gameObject.AddComponent<Image>();
        background.color = Utility.ColorFromHex(0x000000);
    }

    public override void Style()
    {
        // A soundId set beforehand takes priority over the style's default.
        if (soundId == null)
        {
            soundId = style.soundId;
        }
    }

    public ModelTextWrapper Text(string s)
    {
        textWrapper.Text(s);
        return this;
    }

    public ModelTextWrapper SetMaskable()
    {
        model.SetMaskable(true);
        return this;
    }

    public ModelTextWrapper Model(string spec)
    {
        model.Model(spec);
        return this;
    }

    public ModelTextWrapper Model(ObjectSpec spec)
    {
        model.Model(spec);
        return this;
    }

    public ModelTextWrapper Model(ObjectData o)
    {
        model.Model(o);
        return this;
    }


    internal ModelTextWrapper Desaturate()
    {
        model.Desaturate();
        return this;
    }

    internal ModelTextWrapper Resaturate()
    {
        model.Resaturate();
        return this;
    }

    public ModelTextWrapper OnHoverOver(System.Action onHoverOver)
    {
        // Handlers are combined with +=, so repeated calls add more handlers and none are removed.
        HoverOver += onHoverOver;
        return this;
    }

    public ModelTextWrapper OnHoverOut(System.Action onHoverOut)
    {
        HoverOut += onHoverOut;
        return this;
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (interactable && HoverOver != null)
        {
            // The sound plays only when a hover-over handler exists; a soundId of "click" plays
            // "hover_click". Pointer exit plays no sound.
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("hover_" + soundId));
            HoverOver();
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (interactable && HoverOut != null)
        {
            HoverOut();
        }
    }


    public ModelTextWrapper Interactable(bool v)
    {
        interactable = v;
        return this;
    }

    public ModelTextWrapper BlockRaycasts(bool v)
    {
        // False is always written. True is written only when DoesCanvasGroupAlreadyExist returns
        // true.
        if (!v || DoesCanvasGroupAlreadyExist())
            canvasGroup.blocksRaycasts = v;
        return this;
    }
}
