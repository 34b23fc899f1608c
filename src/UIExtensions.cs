using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension methods of the UI kit: building on a canvas, RectTransform lookup, fades, layers and
/// screen tests, and the UIAnchor flag test that UIKit's anchor tables use.
/// </summary>
public static class UIExtensions
{
    const UIAnchor Horizontal = UIAnchor.Left | UIAnchor.CenterX | UIAnchor.Right | UIAnchor.FillX;

    /// <summary>
    /// True when anchor holds flag. A flag with a horizontal part (Left, Center, Right, FillX) is
    /// tested on the horizontal axis only, so Center (the middle-centre value) matches TopCenter
    /// and BottomCenter but not MiddleRight; other flags are tested as they are.
    /// </summary>
    public static bool Matches(UIAnchor anchor, UIAnchor flag)
    {
        UIAnchor horizontalPart = flag & Horizontal;
        if (horizontalPart != 0) {
            return (anchor & horizontalPart) == horizontalPart;
        }
        return flag != 0 && (anchor & flag) == flag;
    }

    /// <summary>
    /// Creates a top-level widget on a canvas; its Finish applies the style and returns null.
    /// </summary>
    public static T Add<T>(this Canvas canvas) where T : UIObject
    {
        return UIKit.CreateUI<T>(canvas.gameObject.GetRectTransform());
    }

    public static T Add<T>(this Canvas canvas, out T uiObject) where T : UIObject
    {
        uiObject = canvas.Add<T>();
        return uiObject;
    }

    /// <summary>
    /// The object's RectTransform; one replaces the plain Transform if it has none yet.
    /// </summary>
    public static RectTransform GetRectTransform(this GameObject gameObject)
    {
        RectTransform rectTransform = gameObject.transform as RectTransform;
        if (rectTransform == null) {
            rectTransform = gameObject.AddComponent<RectTransform>();
        }
        return rectTransform;
    }

    public static RectTransform GetRectTransform(this Component component)
    {
        return component.gameObject.GetRectTransform();
    }

    public static void FadeIn(this GameObject gameObject)
    {
        UITransitions.FadeIn(gameObject);
    }

    public static void FadeIn(this GameObject gameObject, float duration, Action callback = null)
    {
        UITransitions.FadeIn(gameObject, duration, callback);
    }

    public static void FadeOut(this GameObject gameObject)
    {
        UITransitions.FadeOut(gameObject);
    }

    public static void FadeOut(this GameObject gameObject, float duration, Action callback = null)
    {
        UITransitions.FadeOut(gameObject, duration, callback);
    }

    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        Transform transform = gameObject.transform;
        for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).gameObject.SetLayerRecursively(layer);
        }
    }

    public static Vector2 GetPositionInScreenSpace(this RectTransform rectTransform, Camera camera)
    {
        return camera.WorldToScreenPoint(rectTransform.position);
    }

    /// <summary>
    /// True when the world position is on the camera's screen or within margin (a fraction of the
    /// screen size) beyond its edges.
    /// </summary>
    public static bool IsOnScreen(this Camera camera, Vector3 worldPosition, float margin)
    {
        Vector3 screen = camera.WorldToScreenPoint(worldPosition);
        float x = screen.x / Screen.width;
        float y = screen.y / Screen.height;
        return x >= -margin && x <= 1 + margin && y >= -margin && y <= 1 + margin;
    }

    /// <summary>
    /// Keeps keyboard and pad navigation from moving the selection onto this control.
    /// </summary>
    public static void DisableNavigation(this Selectable selectable)
    {
        Navigation navigation = new Navigation();
        navigation.mode = Navigation.Mode.None;
        selectable.navigation = navigation;
    }
}
