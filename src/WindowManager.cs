using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens, places and closes the game windows. The staff, cashflow and objectives windows are built
/// once and shown on demand; object windows come from a pool, one per shown object.
/// A window is pinned while it sits where the manager put it: opening another object's window
/// reuses the pinned object window in place, while a window the player has dragged (unpinned)
/// stays with its object. Windows are clamped to the screen and the last one touched is in front.
/// </summary>
public class WindowManager : UIObject
{
    public ObjectivesWindow objectivesWindow;
    public StaffWindow staffWindow;
    public CashflowWindow cashflowWindow;
    public AnimalWindow animalWindow;
    public ObjectPoolContainer objectWindowPool;
    public List<ObjectWindow> activeObjectWindows = new List<ObjectWindow>();

    List<IWindow> openWindows = new List<IWindow>();
    HashSet<IWindow> pinnedWindows = new HashSet<IWindow>();

    /// <summary>
    /// Unscaled distance of the first window from the screen's left and top edges, and the gap
    /// between windows when they are tidied.
    /// </summary>
    const float Margin = 20f;
    const float TopMargin = 110f;

    public override void CreateUI()
    {
        Anchor(UIAnchor.Stretch);
        Add(out objectWindowPool).SetCreateMethod(CreateObjectWindow).Finish();
        OpenStyle(StyleSheet.Window)
            .Add(out staffWindow).Finish()
            .Add(out cashflowWindow).Finish()
            .Add(out objectivesWindow).Finish()
            .Add(out animalWindow).Finish()
        .CloseStyle();
        staffWindow.gameObject.SetActive(false);
        cashflowWindow.gameObject.SetActive(false);
        objectivesWindow.gameObject.SetActive(false);
        animalWindow.gameObject.SetActive(false);
    }

    public override void Style()
    {
    }

    ObjectWindow CreateObjectWindow()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.Window);
        ObjectWindow window = Add<ObjectWindow>();
        window.Finish();
        CloseStyle();
        CloseStyle();
        return window;
    }

    /// <summary>
    /// Shows the object in its window, in the pinned object window, or in a new window placed at
    /// the default spot, and returns that window (null when it closed the window instead).
    /// </summary>
    public ObjectWindow OpenWindow(ObjectData o)
    {
        if (o == null)
        {
            return null;
        }
        ObjectWindow window = GetObjectWindowAssociatedWithObject(o);
        // Selecting a shown object again closes its window unless the player keeps it open.
        if (window != null && GlobalSave.instance.GetGenericSetting("secondTimeSelected", "closeWindow") == "closeWindow")
        {
            window.Dismiss();
            return null;
        }
        if (window == null)
        {
            window = activeObjectWindows.Find(w => pinnedWindows.Contains(w));
            if (window == null)
            {
                window = objectWindowPool.GetInstance<ObjectWindow>();
                window.rectTransform.SetParent(rectTransform, false);
                activeObjectWindows.Add(window);
                Show(window);
                PlaceTopLeft(window, UIKit.ScaleXDimension(Margin), UIKit.ScaleYDimension(TopMargin));
                window.OnOpen();
            }
            window.SetObject(o);
        }
        BringToFront(window);
        return window;
    }

    /// <summary>
    /// Shows a named window, or brings it to front and refreshes it if it is already open.
    /// </summary>
    public void OpenWindow(IWindow window)
    {
        if (!openWindows.Contains(window))
        {
            Show(window);
            if (!window.immobile)
            {
                Clamp(window);
            }
            window.OnOpen();
        }
        window.UpdateValues();
        BringToFront(window);
    }

    void Show(IWindow window)
    {
        window.gameObject.SetActive(true);
        openWindows.Add(window);
        pinnedWindows.Add(window);
    }

    public void DismissSingleWindow(IWindow window)
    {
        if (!openWindows.Remove(window))
        {
            return;
        }
        pinnedWindows.Remove(window);
        window.gameObject.SetActive(false);
        window.PostDismiss();
    }

    /// <summary>
    /// Closes every dismissable window; the objectives window stays.
    /// </summary>
    public void CloseAllWindows()
    {
        foreach (IWindow window in openWindows.ToArray())
        {
            if (window.dismissable)
            {
                DismissSingleWindow(window);
            }
        }
    }

    /// <summary>
    /// Lines the open movable windows up along the top of the screen from the left, in the order
    /// they were opened, wrapping to a new row when one is full, and pins them there.
    /// </summary>
    public void TidyAllWindows()
    {
        float x = UIKit.ScaleXDimension(Margin);
        float y = UIKit.ScaleYDimension(TopMargin);
        float rowHeight = 0f;
        float gap = UIKit.ScaleXDimension(Margin);
        foreach (IWindow window in openWindows)
        {
            if (window.immobile)
            {
                continue;
            }
            Vector2 size = WindowRect(window).rect.size;
            if (x > gap && x + size.x > UIKit.screenWidth)
            {
                x = gap;
                y += rowHeight + gap;
                rowHeight = 0f;
            }
            PlaceTopLeft(window, x, y);
            pinnedWindows.Add(window);
            x += size.x + gap;
            rowHeight = Mathf.Max(rowHeight, size.y);
        }
    }

    public void UnpinWindow(IWindow window)
    {
        pinnedWindows.Remove(window);
    }

    public void BringToFront(IWindow window)
    {
        window.gameObject.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Moves the window back inside the screen if any edge lies outside it. A window larger than
    /// the screen keeps its top-left corner on screen.
    /// </summary>
    public void Clamp(IWindow window)
    {
        RectTransform t = WindowRect(window);
        Vector2 size = t.rect.size;
        Vector2 pivotPosition = GetPivotPosition(t);
        Vector2 min = new Vector2(pivotPosition.x - t.pivot.x * size.x, pivotPosition.y - t.pivot.y * size.y);
        Vector2 shift = Vector2.zero;
        if (min.x + size.x > UIKit.screenWidth) shift.x = UIKit.screenWidth - size.x - min.x;
        if (min.x + shift.x < 0f) shift.x = -min.x;
        if (min.y < 0f) shift.y = -min.y;
        if (min.y + shift.y + size.y > UIKit.screenHeight) shift.y = UIKit.screenHeight - size.y - min.y;
        t.anchoredPosition = (t.anchoredPosition + shift).Round();
    }

    /// <summary>
    /// Puts the window's top-left corner x across from the screen's left edge and y down from its
    /// top edge, then clamps it.
    /// </summary>
    void PlaceTopLeft(IWindow window, float x, float y)
    {
        RectTransform t = WindowRect(window);
        Vector2 size = t.rect.size;
        Vector2 pivotPosition = new Vector2(x + t.pivot.x * size.x, UIKit.screenHeight - y - (1f - t.pivot.y) * size.y);
        t.anchoredPosition = pivotPosition - new Vector2(t.anchorMin.x * UIKit.screenWidth, t.anchorMin.y * UIKit.screenHeight);
        Clamp(window);
    }

    /// <summary>
    /// The window's pivot in screen units from the bottom-left corner of the screen, which this
    /// manager fills.
    /// </summary>
    static Vector2 GetPivotPosition(RectTransform t)
    {
        return new Vector2(t.anchorMin.x * UIKit.screenWidth, t.anchorMin.y * UIKit.screenHeight) + t.anchoredPosition;
    }

    static RectTransform WindowRect(IWindow window)
    {
        return (RectTransform)window.gameObject.transform;
    }

    /// <summary>
    /// Refreshes every open window.
    /// </summary>
    public void UpdateValues()
    {
        foreach (IWindow window in openWindows.ToArray())
        {
            window.UpdateValues();
        }
    }

    public ObjectWindow GetObjectWindowAssociatedWithObject(ObjectData o)
    {
        return activeObjectWindows.Find(w => w.currentObject == o);
    }
}
