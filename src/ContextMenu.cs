/*
 * A horizontal strip of pooled image buttons that pops up at the mouse and closes on the next
 * mouse action. Callers build items with NewItem and chain And: the first And turns a single Data
 * into a two-item list, and the extension appends the rest. OpenMenu empties the pool, binds each
 * item's image and callback to a button, and moves the strip to the cursor. Dismiss returns the
 * buttons and hides the strip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ContextMenu : UIObject
{
    public class Data
    {
        public string image;
        public Action callback;

        public Data(string image, Action callback)
        {
            this.image = image;
            this.callback = callback;
        }

        public List<Data> And(string image, Action callback)
        {
            var list = new List<Data>();
            list.Add(this);
            list.Add(new Data(image, callback));
            return list;
        }
    }

    ObjectPoolContainer menuButtonPool;
    Layout buttonContainer;
    static Vector2 OffsetVector = new Vector2(-5, 5);

    public override void CreateUI()
    {
        Anchor(UIAnchor.MiddleLeft);

        Add(out menuButtonPool).SetCreateMethod(CreateMenuButton).Finish();

        OpenStyle(StyleSheet.ContextMenu);
        Add(out buttonContainer).Horizontal().Spacing(1).DisableControlChildWidth().Height(60).Pivot(UIAnchor.TopLeft).Finish();
        CloseStyle();
    }

    public override void Style()
    {
    }

    FlatImageButton CreateMenuButton()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.ContextMenu);
        FlatImageButton menuButton;
        menuButtonPool.Add(out menuButton).Width(59).Finish();
        CloseStyle();
        CloseStyle();
        return menuButton;
    }

    void Update()
    {
        // Any left release, including one that clicks a menu button, or any right or middle press
        // closes the menu.
        if (Input.GetMouseButtonUp((int)MouseButton.Left) || Input.GetMouseButtonDown((int)MouseButton.Right) || Input.GetMouseButtonDown((int)MouseButton.Middle))
        {
            Dismiss();
        }
    }

    public void OpenMenu(Data menuItem)
    {
        List<Data> menuItems = new List<Data>();
        menuItems.Add(menuItem);
        OpenMenu(menuItems);
    }

    public void OpenMenu(List<Data> menuItems)
    {
        gameObject.SetActive(true);

        // Returning all buttons first drops the items of an earlier opening, since OpenMenu can
        // run while the menu is shown.
        menuButtonPool.ReturnAllToPool();

        foreach (var item in menuItems)
        {
            var menuButton = menuButtonPool.GetInstance<FlatImageButton>();

            menuButton.Image(item.image, 0.3f);
            // A pooled button may still carry the handler of an earlier item; clearing it stops
            // one click from running both.
            menuButton.ClearCallbacks();
            menuButton.OnClick(item.callback);

            menuButton.GetRectTransform().SetParent(buttonContainer.rectTransform, false);
        }

        // Input.mousePosition is in screen pixels; the (-5, 5) offset shifts the strip 5 left and
        // 5 up from the cursor.
        Vector2 pos = Input.mousePosition;
        pos += OffsetVector;
        rectTransform.anchoredPosition = pos;
    }

    public override void Dismiss()
    {
        menuButtonPool.ReturnAllToPool();
        gameObject.SetActive(false);
    }

    public static Data NewItem(string image, Action callback)
    {
        return new Data(image, callback);
    }
}

public static class ContextMenuExtensions
{
    public static List<ContextMenu.Data> And(this List<ContextMenu.Data> list, string image, Action callback)
    {
        list.Add(new ContextMenu.Data(image, callback));
        return list;
    }
}
