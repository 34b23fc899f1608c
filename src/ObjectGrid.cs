/*
 * Grid that lays out ObjectButtons for a list of entries, drawing buttons from one static pool
 * shared by every grid. SetObjectsAndNames sorts the entries, reuses the grid's buttons by
 * position, takes more from the pool when needed and returns the surplus. Unused buttons wait
 * under an inactive object on the canvas. The grid's click and hover delegates are copied onto
 * each button only when its entry changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ObjectGrid : GridLayoutWrapperPanel
{
    static ObjectPool<ObjectButton> buttonPool;
    static RectTransform buttonPoolParent;
    System.Action<ObjectData> DoOnClick;
    System.Action<ObjectButton.Data> DoOnClickFullData;
    System.Action<ObjectData> DoOnRightClick;
    System.Action<ObjectData> DoOnHoverOver;
    System.Action<ObjectData> DoOnHoverOut;
    List<ObjectButton> currentObjectButtons = new List<ObjectButton>();
    bool maskable;

    public ObjectGrid() { }

    public override void CreateUI()
    {
        base.CreateUI();

        SetupGlobalObjectButtonPool();
        Spacing(1, 1).Anchor(UIAnchor.Center);
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.ObjectGridBackground);
        base.Style();
        CloseStyle();
    }

    public ObjectGrid OnClick(System.Action<ObjectData> onClick)
    {
        // Buttons receive a copy of the delegate at setup, so handlers added later reach only
        // buttons set up afterwards.
        DoOnClick += onClick;
        return this;
    }

    public ObjectGrid OnClickFullData(System.Action<ObjectButton.Data> onClick)
    {
        DoOnClickFullData += onClick;
        return this;
    }

    public ObjectGrid OnRightClick(System.Action<ObjectData> onClick)
    {
        DoOnRightClick += onClick;
        return this;
    }

    public ObjectGrid OnHoverOver(System.Action<ObjectData> onHoverOver)
    {
        this.DoOnHoverOver += onHoverOver;
        return this;
    }

    internal ObjectGrid Maskable(bool v = true)
    {
        maskable = v;
        return this;
    }

    public ObjectGrid OnHoverOut(System.Action<ObjectData> onHoverOut)
    {
        this.DoOnHoverOut += onHoverOut;
        return this;
    }

    static void SetupGlobalObjectButtonPool()
    {
        if (buttonPool == null)
            buttonPool = new ObjectPool<ObjectButton>(CreateContentsButton);
        // The inactive parent keeps pooled buttons hidden and out of any layout.
        if (buttonPoolParent == null)
        {
            GameObject go = new GameObject();
            buttonPoolParent = go.AddComponent<RectTransform>();
            buttonPoolParent.SetParent(UIKit.uiCanvas.transform);
            go.SetActive(false);
            go.name = "UnusedObjectButtons";
        }
    }

    private static ObjectButton CreateContentsButton()
    {
        UIKit.OpenStyle(StyleSheet.GameUI);
        UIKit.OpenStyle(StyleSheet.ContentsGridButtons);
        var result = UIKit.CreateUI<ObjectButton>(buttonPoolParent);
        result.Finish();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        return result;
    }

    public void SetObjectsAndNames(List<ObjectButton.Data> contentsList)
    {
        // Sorts the caller's list in place by GetOrder.
        contentsList.Sort((a, b) => a.GetOrder().CompareTo(b.GetOrder()));

        int i = 0;
        foreach (ObjectButton.Data d in contentsList)
        {
            if (currentObjectButtons.Count > i)
            {
                var b = currentObjectButtons[i];
                SetUpButton(b, d);
            }
            else
            {
                var b = buttonPool.GetInstance();
                // Maskable is applied only here, to buttons newly taken from the pool.
                b.SetMaskable(maskable);
                SetUpButton(b, d);
                b.rectTransform.SetParent(this.transform, false);
                currentObjectButtons.Add(b);
            }
            i++;
        }

        // Surplus buttons leave from the end, e.g. 5 buttons for 3 entries return the last 2.
        while (currentObjectButtons.Count > i)
        {
            int ii = currentObjectButtons.Count - 1;
            ReturnToPool(currentObjectButtons[ii]);
            currentObjectButtons.RemoveAt(ii);
        }
    }

    void SetUpButton(ObjectButton b, ObjectButton.Data d)
    {
        // Equal entries skip both callback and data setup. Otherwise the callbacks are cleared
        // first so they don't pile up across reuses.
        if (b.data != d)
        {
            b.ClearCallbacks();
            b.OnClick(DoOnClick);
            b.OnClickFullData(DoOnClickFullData);
            b.OnRightClick(DoOnRightClick);
            b.OnHoverOver(DoOnHoverOver);
            b.OnHoverOut(DoOnHoverOut);
            b.SetData(d);
        }
    }

    public void ReturnContentsButtonsToPool()
    {
        // Returns every ObjectButton found under the grid, then empties the tracked list.
        ObjectButton[] buttons = transform.GetComponentsInChildren<ObjectButton>();
        foreach (ObjectButton b in buttons)
        {
            ReturnToPool(b);
        }
        currentObjectButtons.Clear();
    }

    private void ReturnToPool(ObjectButton b)
    {
        // Clearing data makes the next SetUpButton on this button always apply its entry.
        b.data = null;
        buttonPool.ReturnToPool(b);
        b.GetRectTransform().SetParent(buttonPoolParent.transform, false);
    }
}
