using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button showing a 3D model portrait above a caption, stacked in `layout` (subclasses add more
/// rows to it).
/// </summary>
public class FlatModelButton : BasicButton
{
    public Layout layout;
    public TextWrapper textWrapper;
    ModelWrapper model;
    ColorBlock fontColorBlock;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out layout).Vertical().Anchor(UIAnchor.Stretch, false).Finish();
        layout.contentSizeFitter.enabled = false;
        layout.Add(out model).FlexibleHeight().Finish();
        layout.Add(out textWrapper).Alignment(TextAlignmentOptions.Midline).EnableWordWrapping(true).Finish();
    }

    public override void Style()
    {
        fontColorBlock = style.fontColorBlock;
        base.Style();
    }

    public FlatModelButton Text(string text)
    {
        textWrapper.Text(text);
        return this;
    }

    /// <summary>
    /// Puts the model on a layer that a scroll view's mask can clip.
    /// </summary>
    public FlatModelButton SetMaskable(bool maskable = true)
    {
        model.SetMaskable(maskable);
        return this;
    }

    public FlatModelButton Model(string specId)
    {
        model.Model(specId);
        return this;
    }

    public FlatModelButton Model(ObjectData o)
    {
        model.Model(o);
        return this;
    }

    /// <summary>
    /// Hides the model; the next Model call shows it again.
    /// </summary>
    public FlatModelButton Clear()
    {
        model.Clear();
        return this;
    }

    public FlatModelButton Desaturate()
    {
        model.Desaturate();
        return this;
    }

    public FlatModelButton Resaturate()
    {
        model.Resaturate();
        return this;
    }

    protected override void ShowState()
    {
        base.ShowState();
        if (textWrapper != null) {
            textWrapper.Color(FlatTextButton.StateColor(fontColorBlock, interactable, isHovered));
        }
    }
}
