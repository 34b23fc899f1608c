/*
 * A draggable inspector window for one object: a title bar with portrait, renameable name, type,
 * pick-up and close buttons, then a fixed stack of IWindowComponent sections. SetObject stores the
 * object, and UpdateValues reads it on the model thread, pushes the title and portrait to the
 * render thread and passes the object to every section. A dead or removed object makes the window
 * dismiss itself. PostDismiss releases the object, returns the window to its pool and lets each
 * section reset. A small registry lets callers attach named handlers whose listeners are held only
 * weakly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ObjectWindow : LayoutPanel, IWindow, IPointerDownHandler
{
    // UI elements
    TextWrapper nameText;
    TextWrapper typeText;
    InputWrapper nameInput;
    ObjectButton portrait;

    /// <summary>
    /// Null once PostDismiss runs; UpdateValues with null dismisses the window.
    /// </summary>
    public ObjectData currentObject;

    LayoutPanel componentContainer;

    List<IWindowComponent> components;

    // Buttons
    FlatImageButton dismissButton;
    FlatImageButton pickUpButton;

    public ObjectWindow() { }

    public bool dismissable
    {
        get { return true; }
    }

    public bool immobile
    {
        get { return false; }
    }

    public override void CreateUI()
    {
        base.CreateUI();

        Vertical()
            .DisableChildForceExpandHeight()
            .DisableChildForceExpandWidth()
            .Width(295f)
            .Anchor(UIAnchor.TopLeft, false)
            .Pivot(UIAnchor.TopRight);

        // The instance id gives each open window its own key for queued model and render work.
        id = "ObjectWindow" + GetInstanceID();

        ScaleBy(UIKit.ScaleType.ScreenHeight);

        OpenStyle(StyleSheet.WindowTopLine);
        Add<BackgroundImage>().FixedHeight(2f).Anchor(UIAnchor.HorStretchTop, false).Finish();
        CloseStyle();

        OpenStyle(StyleSheet.TitleBar);

        OpenStyle(StyleSheet.PortraitBar);
        using (var i = Add<LayoutPanel>().Horizontal().Height(73f))
        {
            i.OpenStyle(StyleSheet.Portrait);
            i.Add<ObjectButton>(out portrait).RemoveText()
                .OnClick(OnPortraitClick).OnHoverOver(OnPortraitEnter).OnHoverOut(OnPortraitExit)
            .Width(73f).Finish();
            i.CloseStyle();

            // Dragging the title moves the window; double-clicking it swaps the name text for the
            // input field.
            using (var title = i.Add<DragButton>().OnDoubleClick(Rename).Drag(Drag).Width(222f))
            {
                title.OpenStyle(StyleSheet.ObjectWindowName);
                // Sits over the same spot as nameText with the same margins; only one of the two
                // is active at a time, and the input starts hidden.
                title.Add<InputWrapper>(out nameInput)
                    .OnFinished(OnChangeName)
                    .Alignment(TMPro.TextAlignmentOptions.Left).Margin(11f, 10f, 5f, 22f).Anchor(UIAnchor.VertStretchLeft, false).Width(138f).Finish();

                title.Add<TextWrapper>(out nameText)
                    .Alignment(TMPro.TextAlignmentOptions.Left).Margin(11f, 10f, 5f, 22f).Anchor(UIAnchor.VertStretchLeft, false).Width(138f).Finish();
                title.CloseStyle();

                title.OpenStyle(StyleSheet.ObjectWindowType);
                title.Add<TextWrapper>(out typeText)
                    .Alignment(TMPro.TextAlignmentOptions.Left).Margin(11f, 10f, 0f, 7f).Anchor(UIAnchor.BottomLeft, false).Pivot(UIAnchor.BottomLeft).Height(24f).Width(138f).Finish();
                title.CloseStyle();

                title.OpenStyle(StyleSheet.DismissButton);
                // The pick-up button sits 73 units in from the right edge and the close button 32
                // units.
                title.Add<FlatImageButton>(out pickUpButton).Image("grab_circle", 0.5f).OnClick(PickUp)
                    .Anchor(UIAnchor.MiddleRight, false).Pivot(UIAnchor.MiddleRight).X(-73f).Y(0f).Finish();
                title.Add<FlatImageButton>().Image("close", 0.5f).OnClick(Dismiss)
                    .Anchor(UIAnchor.MiddleRight, false).Pivot(UIAnchor.MiddleRight).X(-32f).Y(0f).Finish();
                title.CloseStyle();
            }
        }
        CloseStyle();

        CloseStyle();

        // The order of these Add calls is the top-to-bottom order of the sections.
        components = new List<IWindowComponent>();

        components.Add(Add<WindowComponents.Staff>());
        components.Add(Add<WindowComponents.StickerGridSpec>());
        components.Add(Add<WindowComponents.Tank>());
        components.Add(Add<WindowComponents.Pump>());
        components.Add(Add<WindowComponents.Chemistry>());
        components.Add(Add<WindowComponents.Animal>());
        components.Add(Add<WindowComponents.Entrance>());
        components.Add(Add<WindowComponents.Guest>());
        components.Add(Add<WindowComponents.VendingMachine>());
        components.Add(Add<WindowComponents.Podium>());
        components.Add(Add<WindowComponents.Autofeeder>());

        // Finish all components
        foreach (var c in this.components)
        {
            c.Finish();
        }

        this.nameInput.gameObject.SetActive(false);

        this.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    public override void Style()
    {
        base.Style();
    }

    public override void Dismiss()
    {
        Backbone.instance.gameUI.windowManager.DismissSingleWindow(this);
    }

    public void PostDismiss()
    {
        // Cleared first, so a window handed out again from the pool starts with no object.
        this.currentObject = null;
        Backbone.instance.gameUI.windowManager.objectWindowPool.ReturnToPool(this);
        Backbone.instance.gameUI.windowManager.activeObjectWindows.Remove(this);

        foreach (var comp in this.components)
        {
            comp.PostDismiss();
        }
    }

    void PickUp()
    {
        // Captured now because currentObject may change before the queued pick-up runs.
        var cachedObject = currentObject;

        ModelThread.Do(() =>
        {
            ModelThread.model.playerData.handData.AttemptPickUp(cachedObject, NoTool.instance);
        });
    }

    public void SetObject(ObjectData o)
    {
        currentObject = o;
        // Cleared at once; the new portrait data arrives only when the queued render work runs.
        portrait.data = null;
        UpdateValues();
    }

    public void UpdateValues()
    {
        if (currentObject != null)
        {
            var cachedObject = currentObject;

            ModelThread.Do(this.id, () =>
            {
                // An object that has died or has left the game world closes the window instead.
                if (cachedObject.isAlive && cachedObject.inGameWorld)
                {
                    // All values are read here on the model thread, so the render closure uses
                    // only these copies.
                    var data = new ObjectButton.Data(cachedObject);
                    var name = cachedObject.name;
                    var specId = cachedObject.GetSpec().GetModifiedId();

                    var cachedObjectIsEntrance = (cachedObject.entrance != null);

                    RenderThread.Do(this.id, () =>
                    {
                        nameText.Text(name);
                        typeText.Text(SS.Get(specId));
                        portrait.SetData(data);

                        // Entrances get no pick-up button.
                        if (cachedObjectIsEntrance)
                        {
                            pickUpButton.gameObject.SetActive(false);
                        }
                        else
                        {
                            pickUpButton.gameObject.SetActive(true);
                        }
                    });

                    // Update all subcomponents
                    foreach (var c in this.components)
                    {
                        c.UpdateValues(cachedObject);
                    }
                }
                else
                {
                    RenderThread.Do(id, () =>
                    {
                        Dismiss();
                    });
                }
            });
        }
        else
        {
            this.Dismiss();
        }
    }

    private void Drag(Vector2 delta)
    {
        // Rounded to whole units, then clamped by the window manager and unpinned.
        rectTransform.anchoredPosition = (rectTransform.anchoredPosition + delta).Round();

        Backbone.instance.gameUI.windowManager.Clamp(this);
        Backbone.instance.gameUI.windowManager.UnpinWindow(this);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Backbone.instance.gameUI.windowManager.BringToFront(this);
    }

    void Rename()
    {
        nameInput.gameObject.SetActive(true);
        nameText.gameObject.SetActive(false);

        nameInput.Select();
        // The input starts with the name currently shown.
        nameInput.Text(nameText.text.text);
    }

    void OnChangeName(string newName)
    {
        if (currentObject != null)
        {
            var cachedObject = currentObject;

            // New names are added to the model thread and set to the render
            // thread once complete
            ModelThread.Do(() =>
            {
                // Runs on the model thread and reassigns the captured newName, so the render step
                // shows the same capitalised name that was stored.
                newName = newName.UppercaseAllFirsts();
                cachedObject.name = newName;

                RenderThread.Do(() =>
                {
                    nameInput.gameObject.SetActive(false);
                    nameText.Text(newName);
                    nameText.gameObject.SetActive(true);

                    // Fires on every rename that completes, not just the first.
                    Backbone.instance.storefront.SetAchievement("name_something");
                });
            });
        }
    }

    void OnPortraitClick(ObjectData obj)
    {
        Backbone.instance.worldCamera.CenterOnObject(obj);
    }

    public void OnPortraitEnter(ObjectData o)
    {
        // Highlights only when the window has an object and the portrait reports one; the exit
        // handler removes the same highlight.
        if (currentObject != null && o != null)
        {
            Backbone.instance.gameUI.highlightManager.AddHighlight(o, 0);
        }
    }

    public void OnPortraitExit(ObjectData o)
    {
        if (currentObject != null && o != null)
        {
            Backbone.instance.gameUI.highlightManager.RemoveHighlight(o);
        }
    }

    public void OnOpen()
    {
    }

    /// <summary>
    /// Stores the handler together with a weak reference to the listener; the handler itself is
    /// held strongly.
    /// </summary>
    public void RegisterDo(object listener, string eventName, Action handler)
    {
        AddListener(eventName, listener, handler);
    }

    public void Do(string eventName)
    {
        // Dead listeners are pruned before any handler runs; an event that was never registered
        // yields null, and nothing runs.
        var liveListeners = GetLiveListeners(eventName);
        if (liveListeners != null)
        {
            foreach (var weak in liveListeners)
            {
                // AddListener accepts any object as a handler, so a handler that is not an Action
                // is logged and skipped.
                if (weak.Handler is Action action)
                {
                    action();
                }
                else
                {
                    Debug.LogWarning($"Handler for event '{eventName}' was of unexpected type. Listener is '{weak.Listener.Target}'");
                }
            }
        }
    }

    #region Events

    Dictionary<string, List<WeakListener>> _listeners = new Dictionary<string, List<WeakListener>>();

    private void AddListener(string eventName, object listener, object handler)
    {
        if (!_listeners.ContainsKey(eventName))
        {
            _listeners[eventName] = new List<WeakListener>();
        }

        _listeners[eventName].Add(new WeakListener(listener, handler));
    }

    private List<WeakListener> GetLiveListeners(string eventName)
    {
        if (!_listeners.ContainsKey(eventName))
            return null;

        var result = _listeners[eventName];

        // Walks backward so that RemoveAt does not shift entries still to be checked.
        for (int i = result.Count - 1; i >= 0; i--)
        {
            if (!result[i].IsAlive)
            {
                Debug.Log("Dead listener");
                result.RemoveAt(i);
            }
        }

        return result;
    }

    public void ClearAllListeners()
    {
        _listeners.Clear();
    }

    #endregion

    #region Event Management

    /// <summary>
    /// Holds a listener reference that does not keep the listener from being collected; once it is
    /// collected, GetLiveListeners drops the entry.
    /// </summary>
    private class WeakListener
    {
        public readonly WeakReference Listener;
        public readonly object Handler;

        public WeakListener(object listener, object handler)
        {
            Listener = new WeakReference(listener);
            Handler = handler;
        }

        public bool IsAlive
        {
            get { return Listener.IsAlive && Listener.Target != null; }
        }
    }

    protected override void OnDestroy()
    {
        ClearAllListeners();

        base.OnDestroy();
    }

    /// <summary>
    /// Explicit interface implementation that exposes the component's gameObject through IWindow.
    /// </summary>
    GameObject IWindow.gameObject => gameObject;

    #endregion
}
