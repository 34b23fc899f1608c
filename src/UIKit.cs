/*
 * Static hub for the UI. Init builds the screen-space UI and back canvases with their cameras, a
 * world-space canvas, an event system and the sprite list. The scale helpers convert sizes
 * designed for 1920x1080 into current screen pixels using widths and heights cached by
 * UpdateScales. A named Style registry feeds a stack that OpenStyle and CloseStyle push to and pop
 * from the front, and Style getters walk that stack through GetNextStyle using the shared
 * currentStyleNumber cursor. Init must run before scaling or GetSprite, and styles must be added
 * and opened before any Style getter falls back.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public static class UIKit
{
    /// <summary>
    /// ScreenWidth and ScreenHeight scale both axes by one screen dimension; XByWidthYByHeight
    /// scales each axis by its own dimension.
    /// </summary>
    public enum ScaleType
    {
        ScreenWidth, 
        ScreenHeight, 
        XByWidthYByHeight
    }
    public static ScaleType scaleBy = ScaleType.ScreenHeight;

    /// <summary>
    /// Design resolution; each scale factor is the actual screen size divided by these values.
    /// </summary>
    public const float NATIVE_SCREEN_WIDTH = 1920.0f;
    public const float NATIVE_SCREEN_HEIGHT = 1080.0f;

    /// <summary>
    /// Adding a style under an existing name replaces the earlier entry.
    /// </summary>
    private static Dictionary<string, Style> styleByName = new Dictionary<string, Style>();

    /// <summary>
    /// Index 0 holds the most recently opened style, and higher indexes hold older ones.
    /// </summary>
    private static List<Style> styleStack = new List<Style>();
    /// <summary>
    /// Both scale factors stay 0 until UpdateScales runs, so scaling yields 0 and unscaling divides
    /// by zero before Init.
    /// </summary>
    private static float widthScale;
    private static float heightScale;

    public static Canvas uiCanvas;
    public static Canvas backCanvas;
    public static Canvas worldCanvas;

    public static GraphicRaycaster uiCanvasCaster;
    public static GraphicRaycaster backCanvasCaster;
    public static GraphicRaycaster worldCanvasCaster;

    /// <summary>
    /// Cursor into styleStack, shared by every Style getter; GetNextStyle increments it before
    /// indexing.
    /// </summary>
    private static int currentStyleNumber;

    private static SpriteList spriteList;

    /// <summary>
    /// Resolves y first and then x, and the first flag that UIExtensions.Matches reports in the
    /// listed order wins. Fill flags give 0 here and 1 in GetAnchorMax, which stretches the element
    /// along that axis.
    /// </summary>
    public static Vector2 GetAnchorMin(UIAnchor anchor) {
        float minY;
        if (UIExtensions.Matches(anchor, UIAnchor.Upper)) {
            minY = 1.0f;
        }
        else if (UIExtensions.Matches(anchor, UIAnchor.Middle)) {
            minY = 0.5f;
        }
        else if (UIExtensions.Matches(anchor, UIAnchor.Lower)) {
            minY = 0.0f;
        }
        else if (UIExtensions.Matches(anchor, UIAnchor.FillY)) {
            minY = 0.0f;
        }
        else {
            // With no y flag, this logs an error and centers vertically so the element is still
            // placed.
            Debug.LogError("Error: No anchor set in y direction.");
            minY = 0.5f;
        }

        float minX;
        if (UIExtensions.Matches(anchor, UIAnchor.Left)) {
            minX = 0.0f;
        }
        else if (UIExtensions.Matches(anchor, UIAnchor.Center)) {
            minX = 0.5f;
        }
        else if (UIExtensions.Matches(anchor, UIAnchor.Right)) {
            minX = 1.0f;
        }
        else if (UIExtensions.Matches(anchor, UIAnchor.FillX)) {
            minX = 0.0f;
        }
        else {
            Debug.LogError("Error: No anchor set in x direction.");
            minX = 0.5f;
        }

        return new Vector2(minX, minY);
    }

    /// <summary>
    /// Only the Fill cases differ from GetAnchorMin. For example, an anchor matching FillX and
    /// Upper gives min (0, 1) and max (1, 1): a strip along the top edge.
    /// </summary>
    public static Vector2 GetAnchorMax(UIAnchor anchor) {
        float maxY;
        if (UIExtensions.Matches(anchor, UIAnchor.Upper)) {
            maxY = 1.0f;
        }
        else if (UIExtensions.Matches(anchor, UIAnchor.Middle)) {
            maxY = 0.5f;
        }
        else if (UIExtensions.Matches(anchor, UIAnchor.Lower)) {
            maxY = 0.0f;
        }
        else if (UIExtensions.Matches(anchor, UIAnchor.FillY)) {
            maxY = 1.0f;
        }
        else {
            Debug.LogError("Error: No anchor set in y direction.");
            maxY = 0.5f;
        }

        float maxX;
        if (UIExtensions.Matches(anchor, UIAnchor.Left)) {
            maxX = 0.0f;
        }
        else if (UIExtensions.Matches(anchor, UIAnchor.Center)) {
            maxX = 0.5f;
        }
        else if (UIExtensions.Matches(anchor, UIAnchor.Right)) {
            maxX = 1.0f;
        }
        else if (UIExtensions.Matches(anchor, UIAnchor.FillX)) {
            maxX = 1.0f;
        }
        else {
            Debug.LogError("Error: No anchor set in x direction.");
            maxX = 0.5f;
        }

        return new Vector2(maxX, maxY);
    }

    public static float screenWidth {
        // Returned as float so the divisions in UpdateScales produce fractional factors.
        get { return Screen.width; }
    }

    public static float screenHeight {
        get { return Screen.height; }
    }

    // Initialize the system
    public static void Init() {
        // Create the UI canvas's holder GameObject
        GameObject uiCanvasHolder = new GameObject();
        uiCanvas = uiCanvasHolder.AddComponent<Canvas>();
        uiCanvas.name = "UICanvas";
        // A screen-space camera canvas renders through the camera assigned below and scales its
        // contents to the screen.
        uiCanvas.renderMode = RenderMode.ScreenSpaceCamera;

        // Put it in the 5th Unity layer for UI elements
        uiCanvasHolder.layer = LayerMask.NameToLayer("UI");

        // Set up the UI canvas's canvas scaler
        CanvasScaler uiCanvasScaler = uiCanvasHolder.AddComponent<CanvasScaler>();
        // Uses a fixed scale factor of 1, so on-screen sizes come from UIKit's own scale helpers
        // rather than from the scaler.
        uiCanvasScaler.scaleFactor = 1.0f;
        uiCanvasScaler.referencePixelsPerUnit = 100;

        // Add the graphics raycaster to the ui canvas holder
        uiCanvasCaster = uiCanvasHolder.AddComponent<GraphicRaycaster>();

        // Create the UI camera's holder GameObject
        GameObject uiCameraHolder = new GameObject();
        Camera uiCamera = uiCameraHolder.AddComponent<Camera>();
        uiCamera.name = "UICamera";
        // Tell the UI canvas to use this camera for rendering
        uiCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        uiCanvas.worldCamera = uiCamera;

        // Set up the UI camera's camera component
        uiCamera.depth = 1.0f;
        // Clears only depth, so UI is drawn on top of whatever lower-depth cameras have already
        // rendered.
        uiCamera.clearFlags = CameraClearFlags.Depth;
        // Draws only the "UI" layer, which is why CreateUI copies the parent's layer onto new
        // objects. The layers "UI", "WorldUI" and "BackUI" must be defined in the project.
        uiCamera.cullingMask = 1 << LayerMask.NameToLayer("UI");
        uiCamera.orthographic = true;
        uiCamera.orthographicSize = 1.0f;

        // Create the event system for HUD interactions (like buttons)
        GameObject eventSystemHolder = new GameObject();
        eventSystemHolder.name = "EventSystem";
        eventSystemHolder.AddComponent<EventSystem>();
        eventSystemHolder.AddComponent<StandaloneInputModule>();

        // Create the world canvas's holder GameObject
        GameObject worldCanvasHolder = new GameObject();
        worldCanvas = worldCanvasHolder.AddComponent<Canvas>();
        worldCanvas.name = "WorldCanvas";
        // The world canvas has no camera assigned here; it lives in the scene as a world-space
        // object.
        worldCanvas.renderMode = RenderMode.WorldSpace;

        // Put it in the world UI layer
        worldCanvasHolder.layer = LayerMask.NameToLayer("WorldUI");

        // Add the graphics raycaster to the world canvas holder
        worldCanvasCaster = worldCanvasHolder.AddComponent<GraphicRaycaster>();

        // Create the back UI canvas's holder GameObject
        GameObject backCanvasHolder = new GameObject();
        backCanvas = backCanvasHolder.AddComponent<Canvas>();
        backCanvas.name = "BackCanvas";

        // Put it in the back UI layer
        backCanvasHolder.layer = LayerMask.NameToLayer("BackUI");

        // Set up the back canvas's canvas scaler
        CanvasScaler backCanvasScaler = backCanvasHolder.AddComponent<CanvasScaler>();
        backCanvasScaler.scaleFactor = 1.0f;
        backCanvasScaler.referencePixelsPerUnit = 100;

        // Add the graphics raycaster to the back canvas holder
        backCanvasCaster = backCanvasHolder.AddComponent<GraphicRaycaster>();

        // Create the back ui camera's holder GameObject
        GameObject backCameraHolder = new GameObject();
        Camera backCamera = backCameraHolder.AddComponent<Camera>();
        backCamera.name = "BackUICamera";
        // Tell the back canvas to use this camera for rendering
        backCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        backCanvas.worldCamera = backCamera;

        // Set up the back ui camera's camera component
        backCamera.depth = -2.0f;
        // With depth -2, this camera renders before the higher-depth cameras and clears to a solid
        // color, so the back canvas becomes the backdrop.
        backCamera.clearFlags = CameraClearFlags.SolidColor;
        backCamera.cullingMask = 1 << LayerMask.NameToLayer("BackUI");
        backCamera.orthographic = true;
        backCamera.orthographicSize = 1.0f;

        // Scales are computed here and whenever UpdateScales is called again; a change in screen
        // size is not picked up until it is called.
        UpdateScales();

        // Loads the asset named "SpriteList" from Resources and initializes it; GetSprite depends
        // on this.
        spriteList = Resources.Load<SpriteList>("SpriteList");
        spriteList.Init();
    }

    public static void UpdateScales() {
        widthScale = screenWidth / NATIVE_SCREEN_WIDTH;
        heightScale = screenHeight / NATIVE_SCREEN_HEIGHT;
    }

    // Create a new UI element of some type
    public static T CreateUI<T>(RectTransform parent, string id = null) where T : UIObject {
        GameObject uiObject = new GameObject();
        RectTransform rectTransform = uiObject.AddComponent<RectTransform>();
        // Passing false keeps local values instead of world position, so the new rect is laid out
        // relative to its parent.
        rectTransform.SetParent(parent, false);
        // The layer is inherited from the parent so the camera that culls by that layer also draws
        // the child.
        uiObject.layer = parent.gameObject.layer;
        // With both offsets zero, the rect spans exactly its anchors, so its size comes from the
        // anchor settings alone.
        rectTransform.offsetMin = Vector2.zero; // set left and bottom to 0
        rectTransform.offsetMax = Vector2.zero; // set right and top to 0
        uiObject.name = typeof(T).ToString();
        T uiObjectScript = uiObject.AddComponent<T>();
        // AddComponent has already run the component's Awake, so id is not yet set there; CreateUI
        // is called after id is assigned and can use it.
        uiObjectScript.id = id;
        uiObjectScript.CreateUI();
        return uiObjectScript;
    }

    public static void ScaleBy(ScaleType scaleType) {
        // Affects only later scale calls; values already computed are not rescaled.
        scaleBy = scaleType;
    }

    public static Vector3 ScaleVector(Vector3 v) {
        // Only x and y are scaled; z passes through unchanged.
        return new Vector3(ScaleXDimension(v.x), ScaleYDimension(v.y), v.z);
    }

    public static float ScaleFont(float fontSize) {
        // Always uses the y axis, so under XByWidthYByHeight font sizes follow screen height.
        return Mathf.Round(ScaleDimension(fontSize, false));
    }

    public static float ScaleXDimension(float dim) {
        return ScaleDimension(dim, true);
    }

    public static float ScaleYDimension(float dim) {
        return ScaleDimension(dim, false);
    }

    /// <summary>
    /// Every result is rounded to whole pixels. For example, at 2560x1080 widthScale is 1.333 and
    /// heightScale is 1. Under XByWidthYByHeight, 100 becomes 133 on x and 100 on y; under
    /// ScreenHeight, it becomes 100 on both.
    /// </summary>
    private static float ScaleDimension(float dim, bool isX) {
        switch(scaleBy) {
            case ScaleType.ScreenWidth:
                return Mathf.Round(dim * widthScale);
            case ScaleType.ScreenHeight:
                return Mathf.Round(dim * heightScale);
            case ScaleType.XByWidthYByHeight:
                if (isX) {
                    return Mathf.Round(dim * widthScale);
                }
                else {
                    return Mathf.Round(dim * heightScale);
                }
            default:
                return Mathf.Round(dim * heightScale);
        }
    }

    public static float UnscaleXDimension(float dim) {
        return UnscaleDimension(dim, true);
    }

    public static float UnscaleYDimension(float dim) {
        return UnscaleDimension(dim, false);
    }

    /// <summary>
    /// Inverse of ScaleDimension, rounded again, so a round trip can drift. For example, at
    /// 1280x720, 47 scales to round(31.33) = 31, and 31 unscales to round(46.5) = 46.
    /// </summary>
    private static float UnscaleDimension(float dim, bool isX) {
        switch(scaleBy) {
            case ScaleType.ScreenWidth:
                return Mathf.Round(dim / widthScale);
            case ScaleType.ScreenHeight:
                return Mathf.Round(dim / heightScale);
            case ScaleType.XByWidthYByHeight:
                if (isX) {
                    return Mathf.Round(dim / widthScale);
                }
                else {
                    return Mathf.Round(dim / heightScale);
                }
            default:
                return Mathf.Round(dim / heightScale);
        }
    }

    public static void AddStyle(string styleName, Style style) {
        // The registration key is stamped onto the style so its exception messages can name it.
        style.name = styleName;
        styleByName[styleName] = style;
    }

    public static void OpenStyle(string styleName) {
        // Inserting at the front makes the newest style the first one consulted. An unregistered
        // name throws KeyNotFoundException, and the same style may be opened more than once.
        styleStack.Insert(0, styleByName[styleName]);
    }

    public static void CloseStyle()
    {
        // Removes the most recently opened style, so calls must pair with OpenStyle in reverse
        // order; on an empty stack this throws ArgumentOutOfRangeException.
        styleStack.RemoveAt(0);
    }

    public static Style GetFirstStyle()
    {
        // Starting at -1 lets the pre-increment in GetNextStyle land on index 0.
        currentStyleNumber = -1;
        return GetNextStyle();
    }

    public static Style GetNextStyle()
    {
        currentStyleNumber++;
        // Reaching past the end means no style on the stack sets the requested attribute.
        if ((styleStack.Count <= currentStyleNumber)) {
            throw new Exception("Error: No default style set for this attribute.");
        }
        return styleStack[currentStyleNumber];
    }

    internal static void CheckStyleStackGlobalOnly()
    {
    }

    public static void ResetStyleNumber()
    {
        // Sets the same state as right after GetFirstStyle, so the next fallback reads index 1.
        currentStyleNumber = 0;
    }

    public static Sprite GetSprite(string name) {
        // Relies on the sprite list that Init loaded and initialized.
        return spriteList.GetSprite(name);
    }
}
