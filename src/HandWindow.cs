/*
 * Shows the objects held in the hand after the first one as a grid of models that follows the
 * mouse cursor. UpdateValues reads the hand on the model thread and rebuilds pooled models on the
 * render thread, with both jobs tagged with the id "HandWindow". CancelAllActions sets a flag that
 * makes pending and later updates return early.
 */
using System.Collections.Generic;
using UnityEngine;

public class HandWindow : GridLayoutWrapper
{
    ObjectPoolContainer modelPool;
    bool cancelGracefully;

    /// <summary>
    /// Keeps the window 40 units right of and 30 units below the cursor.
    /// </summary>
    static Vector2 OffsetVector = new Vector2(40, -30);

    public HandWindow()
    {
    }

    public override void CreateUI()
    {
        base.CreateUI();
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        // Four columns across a 300-unit width.
        ColumnsAndWidth(4, 300).Anchor(UIAnchor.BottomLeft).Pivot(UIAnchor.TopLeft).Width(300);
        Add(out modelPool).SetCreateMethod(CreateModel).Finish();
        id = "HandWindow";
    }

    public override void Style()
    {
        base.Style();
    }

    ModelWrapper CreateModel()
    {
        UIKit.OpenStyle(StyleSheet.GameUI);
        modelPool.Add(out ModelWrapper model).Finish().CloseStyle();
        return model;
    }

    void Update()
    {
        // Update is also called directly after the models are rebuilt, so the check on the
        // object's own active state matters for those calls.
        if (gameObject.activeSelf)
        {
            Vector2 vec = Input.mousePosition;
            vec += OffsetVector;
            rectTransform.anchoredPosition = vec;
        }
    }

    public void UpdateValues()
    {
        ModelThread.Do(id, () =>
        {
            if (cancelGracefully) return;
            if (ModelThread.model == null) return;
            // With zero or one object in the hand there is nothing beyond the first to show, so
            // the window hides.
            if (ModelThread.model.playerData.handData.hand.Count <= 1)
            {
                RenderThread.Do(id, () => { gameObject.SetActive(false); });
                return;
            }
            List<ObjectSpec> contentsList = new List<ObjectSpec>();
            // The flag skips the first object in the hand; for example, a hand of 3 shows 2
            // models.
            bool first = false;
            foreach (ObjectData o in ModelThread.model.playerData.handData.GetObjectsInHand())
            {
                if (!first)
                {
                    first = true;
                    continue;
                }
                contentsList.Add(o.GetSpec());
            }
            RenderThread.Do(id, () =>
            {
                if (cancelGracefully) return;
                // Every model is returned before re-adding, so the grid shows exactly the current
                // hand.
                modelPool.ReturnAllToPool();
                foreach (ObjectSpec spec in contentsList)
                {
                    ModelWrapper model = modelPool.GetInstance<ModelWrapper>();
                    model.Model(spec);
                    model.rectTransform.SetParent(rectTransform);
                }
                gameObject.SetActive(true);
                // Positions the window at the cursor right away instead of waiting for the next
                // frame.
                Update();
            });
        });
    }

    public void CancelAllActions()
    {
        cancelGracefully = true;
    }

    
}
