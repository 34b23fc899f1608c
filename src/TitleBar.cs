/*
 * Builds a window title bar with a title label, a dismiss button that can be hidden, and a
 * full-size drag area that moves a target rect transform. The target defaults to the bar's parent
 * and is resolved on the first drag. If the target carries an IWindow, each drag also unpins and
 * clamps that window through the window manager.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TitleBar : UIObject
{
    TextWrapper title;
    FlatImageButton dismissButton;
    RectTransform _dragTarget;
    IWindow iWindow;
    bool draggable = true;

    /// <summary>
    /// Falls back to the parent's rect transform and its IWindow on first use when SetDragTarget
    /// was not called before.
    /// </summary>
    private RectTransform dragTarget
    {
        get
        {
            if(this._dragTarget == null)
            {
                this._dragTarget = this.transform.parent.GetRectTransform();
                this.iWindow = this._dragTarget.GetComponent<IWindow>();
            }
            return this._dragTarget;
        }
    }

    public TitleBar()
    {

    }

    public override void CreateUI()
    {
        this.Pivot(UIAnchor.UpperLeft);

        // The drag button stretches over the whole bar and passes its deltas to Drag; the title
        // and the dismiss button are nested under it.
        Add<DragButton>().Drag(Drag).Anchor(UIAnchor.StretchAll, false)
            .Add<TextWrapper>(out title).Margin(5, 5, 0, 0).Alignment(TextAlignmentOptions.Midline).Anchor(UIAnchor.StretchAll, false).Finish()
            .OpenStyle(StyleSheet.DismissButton)
                .Add<FlatImageButton>(out dismissButton).Image("close", 0.5f).Anchor(UIAnchor.MiddleRight, false).Pivot(UIAnchor.MiddleRight).X(-32).Y(0).Finish()
            .CloseStyle()
        .Finish();
    }

    internal TitleBar SetNotDraggable()
    {
        // Once cleared, Drag ignores every delta for this bar.
        draggable = false;
        return this;
    }

    internal TitleBar SetDragTarget(RectTransform dragTarget)
    {
        _dragTarget = dragTarget;
        // The IWindow stays null when the target has none, and drags then only move it.
        iWindow = dragTarget.GetComponent<IWindow>();
        return this;
    }

    internal TitleBar ShowDismiss(bool value)
    {
        dismissButton.gameObject.SetActive(value);
        return this;
    }

    public override void Style()
    {
        
    }

    public TitleBar Text(string s)
    {
        this.title.Text(s);
        return this;
    }

    public TitleBar OnDismiss(Action onDismiss)
    {
        this.dismissButton.OnClick(onDismiss);
        return this;
    }

    public void Drag(Vector2 delta)
    {
        if(draggable)
        {
            dragTarget.anchoredPosition = (dragTarget.anchoredPosition + delta).Round();
            if(iWindow != null)
            {
                // Unpins the window once it has moved, then has the window manager clamp it.
                Backbone.instance.gameUI.windowManager.UnpinWindow(iWindow);
                Backbone.instance.gameUI.windowManager.Clamp(iWindow);
            }
        }
    }
}
