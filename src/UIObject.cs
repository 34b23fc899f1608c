using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base of every code-built widget. A widget builds its children in CreateUI (UIKit.CreateUI calls
/// it right after the component is added) and applies the current style in Style, which Finish
/// calls before handing back the parent, so a chain reads
/// Add&lt;T&gt;()...setters...Finish() and goes on with the parent. Sizes and positions given to the
/// plain setters are in native 1920x1080 units and are scaled through UIKit; the Fixed* setters
/// take values that are already scaled.
/// </summary>
public abstract class UIObject : MonoBehaviour, IDisposable
{
    /// <summary>
    /// A free tag set by UIKit.CreateUI (pooled rows and buttons keep their spec id here).
    /// </summary>
    public string id;
    /// <summary>
    /// Buttons play "click_" + soundId and "hover_" + soundId; null until SoundId or Style sets it.
    /// </summary>
    public string soundId;
    UIObject parent;
    RectTransform _rectTransform;
    CanvasGroup _canvasGroup;
    LayoutElement _layoutElement;
    ContentSizeFitter _contentSizeFitter;
    /// <summary>
    /// Set by FitHeightToWidth/FitWidthToHeight; null until one of them is called.
    /// </summary>
    public AspectRatioFitter widthAndHeightFitter;
    PointerActions pointerActions;

    public abstract void CreateUI();

    public abstract void Style();

    public RectTransform rectTransform
    {
        get {
            if (_rectTransform == null) {
                _rectTransform = gameObject.GetRectTransform();
            }
            return _rectTransform;
        }
    }

    /// <summary>
    /// The style on top of the stack. Each read restarts UIKit's lookup, so every attribute read
    /// through it falls back from the newest open style to the oldest.
    /// </summary>
    public Style style
    {
        get { return UIKit.GetFirstStyle(); }
    }

    /// <summary>
    /// Added on first use; DoesCanvasGroupAlreadyExist asks without adding one.
    /// </summary>
    public CanvasGroup canvasGroup
    {
        get {
            if (_canvasGroup == null) {
                _canvasGroup = AddComponent<CanvasGroup>();
            }
            return _canvasGroup;
        }
    }

    public LayoutElement layoutElement
    {
        get {
            if (_layoutElement == null) {
                _layoutElement = AddComponent<LayoutElement>();
            }
            return _layoutElement;
        }
    }

    /// <summary>
    /// Added on first use with both axes unconstrained; Layout and the grids add theirs in CreateUI.
    /// </summary>
    public ContentSizeFitter contentSizeFitter
    {
        get {
            if (_contentSizeFitter == null) {
                _contentSizeFitter = AddComponent<ContentSizeFitter>();
            }
            return _contentSizeFitter;
        }
    }

    public bool DoesCanvasGroupAlreadyExist()
    {
        if (_canvasGroup == null) {
            _canvasGroup = GetComponent<CanvasGroup>();
        }
        return _canvasGroup != null;
    }

    /// <summary>
    /// Returns the component of that type on this object, adding it when there is none.
    /// </summary>
    public T AddComponent<T>() where T : Component
    {
        T component = GetComponent<T>();
        if (component == null) {
            component = gameObject.AddComponent<T>();
        }
        return component;
    }

    public UIObject AddComponent<T>(out T component) where T : Component
    {
        component = AddComponent<T>();
        return this;
    }

    /// <summary>
    /// Creates a child widget (CreateUI runs at once); its Style runs when the chain calls Finish.
    /// </summary>
    public T Add<T>() where T : UIObject
    {
        T child = UIKit.CreateUI<T>(rectTransform);
        child.parent = this;
        return child;
    }

    public T Add<T>(out T child) where T : UIObject
    {
        child = Add<T>();
        return child;
    }

    /// <summary>
    /// Adds a plain Layout child.
    /// </summary>
    public Layout Add()
    {
        return Add<Layout>();
    }

    /// <summary>
    /// Applies the current style and returns the parent (null for an object made on a canvas).
    /// </summary>
    public UIObject Finish()
    {
        Style();
        return parent;
    }

    /// <summary>
    /// Finishes the widget at the end of a using block that built it.
    /// </summary>
    public void Dispose()
    {
        Finish();
    }

    public UIObject OpenStyle(string styleName)
    {
        UIKit.OpenStyle(styleName);
        return this;
    }

    public UIObject CloseStyle()
    {
        UIKit.CloseStyle();
        return this;
    }

    /// <summary>
    /// Hides the widget; windows and dialogs override it with their own closing.
    /// </summary>
    public virtual void Dismiss()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets the anchors for a UIAnchor position, keeping size and anchored position as they are.
    /// With withoutForceFill false the offsets are zeroed as well, so the rect fills its anchors
    /// exactly (a point anchor then has no size until Width/Height).
    /// </summary>
    public UIObject Anchor(UIAnchor anchor, bool withoutForceFill = true)
    {
        rectTransform.anchorMin = UIKit.GetAnchorMin(anchor);
        rectTransform.anchorMax = UIKit.GetAnchorMax(anchor);
        if (!withoutForceFill) {
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
        }
        return this;
    }

    public UIObject Anchor(AnchorPresets preset)
    {
        return Anchor((UIAnchor)preset);
    }

    public UIObject Anchor(Vector2 min, Vector2 max)
    {
        rectTransform.anchorMin = min;
        rectTransform.anchorMax = max;
        return this;
    }

    public UIObject Anchor(float minX, float maxX, float minY, float maxY)
    {
        return Anchor(new Vector2(minX, minY), new Vector2(maxX, maxY));
    }

    public UIObject Pivot(UIAnchor anchor)
    {
        rectTransform.pivot = UIKit.GetAnchorMin(anchor);
        return this;
    }

    public UIObject Pivot(PivotPresets preset)
    {
        return Pivot((UIAnchor)preset);
    }

    public UIObject Pivot(float x, float y)
    {
        rectTransform.pivot = new Vector2(x, y);
        return this;
    }

    /// <summary>
    /// Switches UIKit's scale type, which every later scaled size uses.
    /// </summary>
    public UIObject ScaleBy(UIKit.ScaleType scaleType)
    {
        UIKit.ScaleBy(scaleType);
        return this;
    }

    public UIObject Width(float width)
    {
        return FixedWidth(UIKit.ScaleXDimension(width));
    }

    public UIObject Height(float height)
    {
        return FixedHeight(UIKit.ScaleYDimension(height));
    }

    /// <summary>
    /// Sets the rect width and the layout's minimum and preferred width, so a layout group keeps it.
    /// </summary>
    public UIObject FixedWidth(float width)
    {
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        layoutElement.minWidth = width;
        layoutElement.preferredWidth = width;
        return this;
    }

    public UIObject FixedHeight(float height)
    {
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        layoutElement.minHeight = height;
        layoutElement.preferredHeight = height;
        return this;
    }

    public UIObject PreferredWidth(float width)
    {
        layoutElement.preferredWidth = UIKit.ScaleXDimension(width);
        return this;
    }

    public UIObject PreferredHeight(float height)
    {
        layoutElement.preferredHeight = UIKit.ScaleYDimension(height);
        return this;
    }

    /// <summary>
    /// Without a value the rect fits its own preferred width through the content size fitter.
    /// </summary>
    public UIObject PreferredWidth()
    {
        contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        return this;
    }

    public UIObject PreferredHeight()
    {
        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        return this;
    }

    public UIObject FlexibleWidth(float weight = 1)
    {
        layoutElement.flexibleWidth = weight;
        return this;
    }

    public UIObject FlexibleHeight(float weight = 1)
    {
        layoutElement.flexibleHeight = weight;
        return this;
    }

    /// <summary>
    /// Keeps a layout group from giving this object any spare room.
    /// </summary>
    public UIObject DontExpand()
    {
        layoutElement.flexibleWidth = 0;
        layoutElement.flexibleHeight = 0;
        return this;
    }

    public UIObject X(float x)
    {
        return FixedX(UIKit.ScaleXDimension(x));
    }

    public UIObject Y(float y)
    {
        return FixedY(UIKit.ScaleYDimension(y));
    }

    /// <summary>
    /// Depth is not scaled; a more negative z is nearer the viewer.
    /// </summary>
    public UIObject Z(float z)
    {
        Vector3 position = rectTransform.anchoredPosition3D;
        rectTransform.anchoredPosition3D = new Vector3(position.x, position.y, z);
        return this;
    }

    public UIObject FixedX(float x)
    {
        rectTransform.anchoredPosition = new Vector2(x, rectTransform.anchoredPosition.y);
        return this;
    }

    public UIObject FixedY(float y)
    {
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y);
        return this;
    }

    /// <summary>
    /// Insets from the anchors, each edge scaled on its own axis; positive values move inwards.
    /// </summary>
    public UIObject Offset(float left, float right, float top, float bottom)
    {
        rectTransform.offsetMin = new Vector2(UIKit.ScaleXDimension(left), UIKit.ScaleYDimension(bottom));
        rectTransform.offsetMax = new Vector2(-UIKit.ScaleXDimension(right), -UIKit.ScaleYDimension(top));
        return this;
    }

    /// <summary>
    /// Sets the rotation about the screen axis in degrees (not cumulative).
    /// </summary>
    public UIObject Rotate(float angle)
    {
        rectTransform.localEulerAngles = new Vector3(0, 0, angle);
        return this;
    }

    /// <summary>
    /// The height follows the width: height = width * ratio.
    /// </summary>
    public UIObject FitHeightToWidth(float ratio)
    {
        SetAspect(AspectRatioFitter.AspectMode.WidthControlsHeight, 1f / ratio);
        return this;
    }

    /// <summary>
    /// The width follows the height: width = height * ratio.
    /// </summary>
    public UIObject FitWidthToHeight(float ratio)
    {
        SetAspect(AspectRatioFitter.AspectMode.HeightControlsWidth, ratio);
        return this;
    }

    void SetAspect(AspectRatioFitter.AspectMode mode, float widthOverHeight)
    {
        if (widthAndHeightFitter == null) {
            widthAndHeightFitter = AddComponent<AspectRatioFitter>();
        }
        widthAndHeightFitter.aspectMode = mode;
        widthAndHeightFitter.aspectRatio = widthOverHeight;
        widthAndHeightFitter.enabled = true;
    }

    public UIObject DisableContentSizeFitter()
    {
        contentSizeFitter.enabled = false;
        return this;
    }

    public UIObject SoundId(string soundId)
    {
        this.soundId = soundId;
        return this;
    }

    PointerActions pointer
    {
        get {
            if (pointerActions == null) {
                pointerActions = AddComponent<PointerActions>();
            }
            return pointerActions;
        }
    }

    /// <summary>
    /// Shows the translated text of key in the game's tooltip while the pointer is over this object.
    /// </summary>
    public UIObject Tooltip(string key, bool fade = true)
    {
        pointer.tooltip = SS.Get(key);
        pointer.fade = fade;
        return this;
    }

    /// <summary>
    /// The hotkey text comes from Control.GetTranslatedHotkeyFor, already in the form " (key)".
    /// </summary>
    public UIObject Tooltip(string key, string hotkey)
    {
        Tooltip(key);
        pointer.tooltip += hotkey;
        return this;
    }

    /// <summary>
    /// Runs the action on a left click on this object; buttons override it with their own clicks.
    /// </summary>
    public virtual UIObject OnClick(Action onClick)
    {
        pointer.leftClick += onClick;
        return this;
    }

    public virtual UIObject OnRightClick(Action onClick)
    {
        pointer.rightClick += onClick;
        return this;
    }

    /// <summary>
    /// Stacks the children in a column; Layout keeps its own group for this.
    /// </summary>
    public virtual UIObject Vertical()
    {
        AddComponent<VerticalLayoutGroup>();
        return this;
    }

    /// <summary>
    /// Plays prefix + soundId ("click_", "hover_") once the game's sound manager exists.
    /// </summary>
    protected void PlayUISound(string prefix)
    {
        Backbone backbone = Backbone.instance;
        if (soundId != null && backbone != null && backbone.soundManager != null) {
            backbone.PlaySound(SoundData.Create(prefix + soundId));
        }
    }

    protected virtual void OnEnable()
    {
        // A widget that appears changes the size its parent's layout needs.
        LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
    }

    /// <summary>
    /// A widget hidden under the pointer gets no pointer-exit, so its tooltip is hidden here.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (pointerActions != null) {
            pointerActions.HideTooltip();
        }
    }

    protected virtual void OnDestroy()
    {
        if (pointerActions != null) {
            pointerActions.HideTooltip();
        }
    }

    protected virtual void OnRectTransformDimensionsChange()
    {
        if (_contentSizeFitter != null && _contentSizeFitter.enabled) {
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }

    /// <summary>
    /// The pointer side of a plain widget: its tooltip (shown in GameUI.tooltip while the pointer is
    /// over it) and its click actions.
    /// </summary>
    class PointerActions : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public string tooltip;
        public bool fade;
        public Action leftClick;
        public Action rightClick;

        static Tooltip gameTooltip
        {
            get {
                Backbone backbone = Backbone.instance;
                if (backbone == null || backbone.gameUI == null) {
                    return null;
                }
                return backbone.gameUI.tooltip;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Action action = eventData.button == PointerEventData.InputButton.Right ? rightClick : leftClick;
            if (eventData.button != PointerEventData.InputButton.Middle && action != null) {
                action();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Tooltip tooltipWindow = gameTooltip;
            if (tooltipWindow != null && tooltip != null) {
                tooltipWindow.SetTooltipNow(tooltip, this, fade);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HideTooltip();
        }

        public void HideTooltip()
        {
            Tooltip tooltipWindow = gameTooltip;
            if (tooltipWindow != null) {
                tooltipWindow.HideTooltip(this);
            }
        }
    }
}
