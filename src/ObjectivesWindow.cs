/*
 * Fixed, non-dismissable window listing one scenario section's objectives as alternately shaded
 * pooled rows under a title bar showing the section's title and reward. SetSection records the
 * section and reads each objective's completion on the model thread. Then, on the render thread,
 * it opens and fades in the window if hidden, rebuilds the rows and sizes the window to its
 * panel's height. ObjectiveToggles forwards updates through UpdateObjectiveText and
 * SetObjectiveComplete. On section completion it calls AnimateOut, which bounces and fades the
 * window, dismisses it and then notifies the section on the model thread.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectivesWindow : UIObject,IWindow
{
    ObjectPoolContainer rowPool;
    TitleBar titleBar;
    Layout mainPanel;
    Dictionary<Objective, ObjectiveRow> objectiveRows = new Dictionary<Objective, ObjectiveRow>();
    LayoutPanel container;
    public ScenarioSection currentSection;

    public bool dismissable
    {
        get
        {
            return false;
        }
    }

    public bool immobile
    {
        get
        {
            return true;
        }
    }

    public override void CreateUI()
    {
        Anchor(UIAnchor.LowerCenter).Pivot(UIAnchor.Center).Width(295).Height(325);
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Add<ObjectPoolContainer>(out rowPool).SetCreateMethod(CreateRow).Finish();
        OpenStyle(StyleSheet.Window);
        Add<Layout>(out mainPanel).Vertical().DisableChildForceExpandHeight()
            .Anchor(UIAnchor.Center).Pivot(UIAnchor.Center)
                .Width(295f)
                .OpenStyle(StyleSheet.WindowTopLine)
                .Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.UpperCenter).Finish()
                .CloseStyle()
                .OpenStyle(StyleSheet.TitleBar)
                .OpenStyle(StyleSheet.ObjectivesTitleBar)
                    .Add<TitleBar>(out titleBar).ShowDismiss(false).SetNotDraggable().Height(73f)
                    .Finish()
                .CloseStyle()
                .CloseStyle();
        mainPanel.Add<LayoutPanel>(out container).Vertical().DisableChildForceExpandHeight().Finish();
        mainPanel.Finish().CloseStyle();
        // The container's height follows its children's preferred size, which lets ResizeCoroutine
        // read a panel height that fits the rows.
        container.contentSizeFitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;
        container.contentSizeFitter.horizontalFit = UnityEngine.UI.ContentSizeFitter.FitMode.Unconstrained;
    }

    public override void Style()
    {
    }

    internal void SetSection(ScenarioSection section)
    {
        UnityEngine.Debug.Log("SetSection: " + section.sectionId);
        // currentSection changes at once, before the model-thread work, so ObjectiveToggle
        // comparisons see the new section immediately.
        currentSection = section;
        ModelThread.Do(() =>
        {
            // Completion flags are copied on the model thread, so the render-thread code below
            // reads only this snapshot.
            List<Tuple<Objective,bool>> objectives = new List<Tuple<Objective, bool>>();
            foreach (Objective o in section.objectives)
            {
                objectives.Add(new Tuple<Objective,bool>(o, o.IsComplete(ModelThread.model)));
            }
            RenderThread.Do(() =>
            {
                if (!gameObject.activeSelf)
                {
                    Backbone.instance.gameUI.windowManager.OpenWindow(this);
                    UITransitions.FadeIn(gameObject, 0.5f);
                }
                // sectionId stands in when titleId is null, and null inserts become an empty array
                // for both the title and reward strings; the reward line is drawn at 70% size.
                titleBar.Text(SS.Get(section.titleId == null ? section.sectionId : section.titleId, section.inserts != null ? section.inserts.SSAll().ToArray() : new string[0]) + "\n" +
                    "<size=70%>" + SS.Get("rewardColon", section.reward.GetString(section.inserts != null? section.inserts.SSAll().ToArray() : new string[0])) + "</size>");
                // All rows go back to the pool and the map is cleared, so rows from a previously
                // shown section do not remain.
                rowPool.ReturnAllToPool();
                objectiveRows.Clear();
                bool highlight = false;
                foreach (Tuple<Objective,bool> objectivePair in objectives)
                {
                    ObjectiveRow row = rowPool.GetInstance<ObjectiveRow>();
                    row.rectTransform.SetParent(container.rectTransform, false);
                    row.SetObjectiveRenderThread(objectivePair.obj1, objectivePair.obj2);
                    objectiveRows[objectivePair.obj1] = row;
                    // Shading alternates from the first row: rows one, three and five get true,
                    // rows two and four get false.
                    if (highlight)
                    {
                        row.SetBackgroundHighlight(false);
                    }
                    else
                    {
                        row.SetBackgroundHighlight(true);
                    }
                    highlight = !highlight;
                }
                Resize();
            });
        });
    }

    void Resize()
    {
        Backbone.instance.StartCoroutine(ResizeCoroutine());
    }

    IEnumerator ResizeCoroutine()
    {
        // Polls each frame until the window is active in the hierarchy, then waits one more frame
        // so layout has set the panel height before it is copied.
        while (true) {
            if (gameObject.activeInHierarchy) {
                yield return null;
                this.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, mainPanel.rectTransform.rect.height);
                break;
            }
            yield return null;
        }
    }

    ObjectiveRow CreateRow()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.Window);
        ObjectiveRow result;
        container.Add<ObjectiveRow>(out result).Finish();
        CloseStyle();
        CloseStyle();
        return result;
    }

    internal void UpdateObjectiveText()
    {
        foreach (ObjectiveRow row in objectiveRows.Values) {
            row.UpdateText();
        }
    }

    internal void SetObjectiveComplete(Objective objective, bool value)
    {
        // Objectives not in the current section are ignored.
        if (objectiveRows.ContainsKey(objective)) {
            objectiveRows[objective].SetComplete(value);
        }
    }

    internal void AnimateOut()
    {
        Backbone.instance.control.currentTool = NoTool.instance;
        Backbone.instance.PlaySound(SoundData.Create("section_complete"));
        // When the fade ends the window is dismissed, and PostAnimationSectionComplete runs on the
        // model thread for whatever currentSection holds at that time.
        UITransitions.FadeOut(gameObject, 0.2f, delegate {
            Backbone.instance.gameUI.windowManager.DismissSingleWindow(this);
            ModelThread.Do(()=> {
                currentSection.PostAnimationSectionComplete();
            });}, 0.65f);
        // Both tweens are relative: the window moves down 25 scaled units over 0.3s and then back
        // up 25, so it ends where it started.
        Go.to(rectTransform, 0.3f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0,-UIKit.ScaleYDimension(25)), true).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler(delegate {
            Go.to(rectTransform, 0.3f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0,UIKit.ScaleYDimension(25)), true).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler(delegate{});
        });
    }

    internal void SetVisible(bool value)
    {
        // Hides only the main panel; the window object itself stays active.
        mainPanel.gameObject.SetActive(value);
    }

    #region IWindow implementation

    public void UpdateValues()
    {
    }

    public void SetObject(ObjectData o)
    {
    }

    public void PostDismiss()
    {
    }

    public void OnOpen()
    {
    }

    GameObject IWindow.gameObject
    {
        get
        {
            return this.gameObject;
        }
    }
    #endregion
}
