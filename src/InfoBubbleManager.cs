/*
 * Owns a pool of info bubbles and one per-object bubble manager for each object that needs one.
 * Assign and Unassign change the object map and the update list only inside render-thread
 * closures. UpdateValues walks that list round-robin, a few managers per call. Per-object managers
 * draw bubbles through GetInfoBubble and hand them back through Return, which fades them out
 * before pooling. Switches read by the components, such as warningsAlwaysOff and needsAlwaysOff,
 * live here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InfoBubbleManager : UIObject
{
    Dictionary<ObjectData, ObjectInfoBubbleManager> infoBubbleManagerByObject =
        new Dictionary<ObjectData, ObjectInfoBubbleManager>();

    ObjectPoolContainer pool;
    BubblePositioner bubbleParent;

    internal bool sizeBubblesAlwaysOn;
    internal bool pointBubblesAlwaysOn;
    internal bool needsAlwaysOff;
    internal bool warningsAlwaysOff;
    internal bool viewRateOn;

    /// <summary>
    /// Holds the same managers as the map's values, in the order the round-robin update uses; the
    /// counter below persists across calls.
    /// </summary>
    List<ObjectInfoBubbleManager> bubbleManagerList = new List<ObjectInfoBubbleManager>();
    int updateCounter;
    int updatesPerTick;

    public override void CreateUI()
    {
        Add(out pool).SetCreateMethod(CreateInfoBubble).Finish();
        bubbleParent = SingletonPrefab<Backbone>.instance.worldUI.bubbleParent;
        // Clamped so each call updates between 1 and 10 managers, whatever the parameter holds.
        updatesPerTick = Mathf.Clamp(Parameters.values.bubblesToUpdatePerTick, 1, 10);
    }

    public override void Style()
    {
    }

    public void UpdateValues()
    {
        try
        {
            // For example, with 3 managers and 2 per call, the first call updates 0 and 1, and the
            // next updates 2 and then wraps to 0; with 1 manager and 3 per call, that manager is
            // updated 3 times.
            if (bubbleManagerList.Count > 0)
                for (var i = 0; i < updatesPerTick; i++)
                {
                    // The wrap is checked before indexing because Unassign can shrink the list
                    // between calls.
                    if (updateCounter >= bubbleManagerList.Count) updateCounter = 0;
                    if (updateCounter < 0) updateCounter = 0;
                    bubbleManagerList[updateCounter].UpdateValues();
                    updateCounter++;
                }
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Error doing InfoBubbleManager.UpdateValues()", e));
            // After any failure, the next call starts again from the first manager.
            updateCounter = 0;
        }
    }

    InfoBubble CreateInfoBubble()
    {
        UIKit.OpenStyle(StyleSheet.Global);
        UIKit.OpenStyle(StyleSheet.GameUI);
        UIKit.OpenStyle(StyleSheet.InfoBubble);
        InfoBubble infoBubble;
        Add(out infoBubble)
            .Finish();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        return infoBubble;
    }

    internal InfoBubble GetInfoBubble(ObjectData o, bool hasBubble, float scale)
    {
        var infoBubble = pool.GetInstance<InfoBubble>();
        infoBubble.SetInteractable(SingletonPrefab<Backbone>.instance.worldUI.AreBubblesInteractable());
        // Pooled bubbles are reused, so earlier callbacks are cleared before the caller sets new
        // ones.
        infoBubble.ResetCallbacks();
        // The requested scale is multiplied by the world UI factor; for example, 1 with a factor
        // of 0.5 gives 0.5.
        infoBubble.rectTransform.localScale = Vector3.one * scale * WorldUI.ScaleFactor;
        infoBubble.cachedObject = o;
        bubbleParent.AssignBubble(infoBubble);
        infoBubble.canvasGroup.alpha = 0f;
        Go.to(infoBubble.canvasGroup, 0.3f, new GoTweenConfig().floatProp("alpha", 1f).setEaseType(GoEaseType.QuadInOut));
        return infoBubble;
    }

    internal void Return(InfoBubble i, float fadeDuration = 0.3f)
    {
        Go.to(i.canvasGroup, fadeDuration, new GoTweenConfig().floatProp("alpha", 0f)
                                                              .setEaseType(GoEaseType.QuadInOut)
                                                              .onComplete(t =>
                                                              {
                                                                  bubbleParent.RemoveBubble(i);
                                                                  i.cachedObject = null;
                                                                  pool.ReturnToPool(i);
                                                                  i.OnPointerExit(null);
                                                              }));
    }

    internal void Assign(ObjectData o)
    {
        RenderThread.Do(() =>
        {
            // Objects that need no bubbles get no manager, so a later Unassign finds nothing and
            // does nothing.
            if (ObjectInfoBubbleManager.RequiresManager(o))
            {
                var objectBubbleManager = new ObjectInfoBubbleManager();
                objectBubbleManager.Assign(o, this);
                infoBubbleManagerByObject[o] = objectBubbleManager;
                bubbleManagerList.Add(objectBubbleManager);
            }
        });
    }

    internal void Unassign(ObjectData o)
    {
        RenderThread.Do(() =>
        {
            ObjectInfoBubbleManager ibm;
            if (infoBubbleManagerByObject.TryGetValue(o, out ibm))
            {
                ibm.Unassign();
                infoBubbleManagerByObject.Remove(o);
                bubbleManagerList.Remove(ibm);
            }
        });
    }

    internal void SetBubblesInteractable(bool value)
    {
        foreach (var ibm in bubbleManagerList) ibm.SetBubblesInteractable(value);
    }
}
