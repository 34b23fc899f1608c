/*
 * World-space bubble for one task, showing the item model, a progress bar, a prevented or assigned
 * badge, a skill icon and a tooltip. Assign binds a task and sizes the bubble. UpdateValues reads
 * the task on the model thread, applies the results on the render thread, and stores the tooltip
 * text and whether the feed list and priority lines may be shown. Hovering shows that tooltip plus
 * a feed list computed on the model thread, and clicking flips the task's priority and refreshes
 * it. Unassign clears the task, which turns UpdateValues, ShowTooltip and clicks into no-ops.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class TaskBubble : Panel, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IBubble {
    private ImageWrapper task;
    private ImageWrapper prevent;
    private ImageWrapper assigned;
    private ModelWrapper model;
    private ProgressBar taskProgress;
    private ImageWrapper skillNumber;
    private Tasking.Task assignedTask;
    private ObjectData cachedObject;
    private GoTweenChain fadeTween;
    private string tooltip;
    /// <summary>
    /// Starting alpha, and the target of the fade-in in Assign.
    /// </summary>
    private static float FadedAlpha = 1;

    private bool _important;
    private bool important {
        get {
            return _important;
        }
        // The image is swapped only when the flag changes, between "bubble" and
        // "bubble_prioritised".
        set {
            if (_important != value) {
                _important = value;
                Image("bubble" + (_important ? "_prioritised" : string.Empty));
            }
        }
    }
    /// <summary>
    /// False while the task is shown as prevented; it then suppresses both the feed list and the
    /// priority line in the tooltip.
    /// </summary>
    private bool showImportantTooltip;

    public override void CreateUI() {
        base.CreateUI();
        rectTransform.localScale = Vector3.one * WorldUI.ScaleFactor;
        Pivot(UIAnchor.BottomCenter).FixedWidth(Parameters.values.bubbleSize).FixedHeight(Parameters.values.bubbleSize);
        // The model fills the inner 8%–92% of the bubble. prevent and assigned share one
        // lower-right rect, and UpdateValues never leaves both active.
        Add(out model).Anchor(Vector2.one * 0.08f, Vector2.one * 0.92f).Finish();
        Add(out prevent).BackgroundImage("prevent_v02").Anchor(new Vector2(0.63f, 0.12f), new Vector2(0.88f, 0.37f)).Finish();
        Add(out assigned).BackgroundImage("assign_v06").Anchor(new Vector2(0.63f, 0.12f), new Vector2(0.88f, 0.37f)).Finish();
        Add(out skillNumber).Anchor(0.61f, 0.95f - 0f, 0.66f, 1 - 0f).Finish();
        OpenStyle(StyleSheet.TaskProgressBar);
        Add(out taskProgress).Padding(2).Anchor(UIAnchor.BottomCenter, withoutForceFill: false).Pivot(UIAnchor.BottomCenter).FixedHeight(14.0f).FixedWidth(81).FixedY(-46).Finish();
        CloseStyle();

        canvasGroup.alpha = FadedAlpha;
    }
    public override void Style() {
        base.Style();
        Image("bubble");
    }
    private void Update() {
        // Copying the camera's rotation keeps the bubble facing the camera every frame.
        transform.eulerAngles = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles;
    }
    public void UpdateValues() {
        if (assignedTask == null)
            return;
        // The task is copied locally and rechecked on the model thread, since it may have been
        // unassigned or died before the queued work runs.
        Tasking.Task cachedTask = assignedTask;
        ModelThread.Do(() => {
            if (cachedTask == null || !cachedTask.isAlive)
                return;

            string taskPrevented = cachedTask.IsPrevented();
            string taskfinder = cachedTask.GetNameOfTaskfinder();
            string taskfinderTag = cachedTask.taskfinderTag;
            // A null tag logs an exception and leaves the bubble as it was.
            if (taskfinderTag == null) {
                Debug.LogException(new Exception("taskfinderTag is null in TaskBubble.UpdateValues()"));
                return;
            }
            string item = cachedTask.item;
            string colourString = string.Empty;
            string info;
            // When the task carries an item, the item's name is coloured with its spec's colour
            // and passed into the per-tag info string.
            if (item != null) {
                colourString = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[item].item.color;
                info = SS.Get(cachedTask.taskfinderTag + ".taskinfo", new object[] { SS.Get(item).ColoriseText(colourString) });
            }
            else {
                info = SS.Get(cachedTask.taskfinderTag + ".taskinfo");
            }
            int skillNumberInt = cachedTask.skillNumber;
            // Skill numbers above zero add a required-skill sentence; the same number picks the
            // skill icon later.
            if (skillNumberInt > 0) {
                info += " " + SS.Get("taskRequiresSkill", new object[] { SS.Get("skill_" + skillNumberInt + "_Insert") });
            }
            float progress = cachedTask.GetProgress();
            // Also refreshes the object returned by GetObjectData, in case the task's parent
            // changed.
            cachedObject = cachedTask.parent;
            bool prioritised = cachedTask.isPrioritised;

            RenderThread.Do(() => {
                try {
                    if (item != null) {
                        model.gameObject.SetActive(true);
                        model.Model(item);
                    }
                    else {
                        model.gameObject.SetActive(false);
                    } 
                }
                catch (NullReferenceException) {
                    Debug.LogException(new Exception("TaskBubble-Model must be null"));
                }
                try {
                    // The bar is hidden only at exactly zero progress.
                    if (progress == 0) {
                        taskProgress.gameObject.SetActive(false);
                    }
                    else {
                        taskProgress.gameObject.SetActive(true);
                        taskProgress.SetProgress(progress);
                    }
                }
                catch (NullReferenceException) {
                    Debug.LogException(new Exception("TaskBubble-taskProgress must be null"));
                }
                try {
                    // The prevented reason is shown only when nobody has taken the task. A
                    // prevented task with a taskfinder falls to the other branch and shows the
                    // assigned badge without the reason.
                    if (taskPrevented != null && taskfinder == null) {
                        tooltip = info + "\n\n" + taskPrevented.ColoriseText(AnimalStats.negColor);
                        showImportantTooltip = false;
                        prevent.gameObject.SetActive(true);
                        assigned.gameObject.SetActive(false);
                    }
                    else {
                        showImportantTooltip = true;
                        prevent.gameObject.SetActive(false);
                        if (taskfinder != null) {
                            assigned.gameObject.SetActive(true);
                        }
                        else {
                            // With no taskfinder, the tooltip names "nobody" through the string
                            // table and no badge shows.
                            taskfinder = SS.Get("nobody");
                            assigned.gameObject.SetActive(false);
                        }
                        tooltip = info + "\n\n" + SS.Get("taskAssignedTo", new object[] { taskfinder });
                    }
                }
                catch (NullReferenceException ) {
                    Debug.LogException(new Exception("TaskBubble-prevent or assigned must be null"));
                }

                Color colorBeingUsed = AnimalStats.GetColorBySkillNumber(skillNumberInt);
                if (skillNumberInt > 0) {
                    skillNumber.gameObject.SetActive(true);
                    skillNumber.BackgroundImage("skill_" + skillNumberInt);
                }
                else {
                    skillNumber.gameObject.SetActive(false);
                }

                important = prioritised;
            });
        });
    }

    internal void SetInteractable(bool value) {
        canvasGroup.blocksRaycasts = value;
    }

    internal void ShowHide(bool value) {
        gameObject.SetActive(value);
    }

    internal void FadeOut(Action callback) {
        model.FadeOut(0.33f);
        // Fades the model and the bubble to zero alpha over 0.3 before the callback. The tooltip
        // is hidden at once, and OnPointerExit ignores its argument, so null is accepted.
        Go.to(canvasGroup, 0.3f, new GoTweenConfig().floatProp("alpha", 0f).setEaseType(GoEaseType.QuadInOut).onComplete((AbstractGoTween t) => {
            callback?.Invoke();
        }));
        OnPointerExit(null);
    }


    private float GetHeightFromCameraAngle() {
        return 2.5f;
    }

    internal void Assign(Tasking.Task task, bool currentlyVisible) {
        assignedTask = task;
        cachedObject = task.parent;
        // Size scales with the task: a scale of 1.5 gives a bubble 1.5 times bubbleSize on each
        // side.
        FixedWidth(task.scale * Parameters.values.bubbleSize).FixedHeight(task.scale * Parameters.values.bubbleSize);
        if (currentlyVisible) {
            UpdateValues();
            // A visible bubble fades in from zero. A hidden one gets alpha 1, so a pooled bubble
            // left at zero by FadeOut is opaque when ShowHide later shows it.
            canvasGroup.alpha = 0f;
            Go.to(canvasGroup, 0.3f, new GoTweenConfig().floatProp("alpha", FadedAlpha).setEaseType(GoEaseType.QuadInOut));
        }
        else {
            ShowHide(false);
            canvasGroup.alpha = 1;
        }
    }

    public void Hide() {

    }

    internal void Unassign() {
        assignedTask = null;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        eventData?.Reset();
        if (tooltip != null) {
            // Shows a tooltip only once UpdateValues has built its text.
            ShowTooltip(false);
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
    }

    public void OnPointerClick(PointerEventData eventData) {
        Tasking.Task cachedTask = assignedTask;
        // The priority flag is flipped on the model thread, and the tooltip refresh then runs on
        // the render thread. UpdateValues is requested too, so the bubble image can follow the new
        // priority.
        ModelThread.Do(() => {
            if (cachedTask != null) {
                cachedTask.isPrioritised = !cachedTask.isPrioritised;
                RenderThread.Do(() => {
                    ShowTooltip(true);
                });
            }
        });
        UpdateValues();
        eventData.Reset();
    }

    private void ShowTooltip(bool refreshOnly) {
        if (assignedTask != null) {
            // Only a first show registers this bubble with the tooltip; a refresh just replaces
            // the text.
            if (!refreshOnly) {
                SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetPreReference(this);
            }
            Tasking.Task cachedTask = assignedTask;
            ModelThread.Do(() => {
                string feedList = GetFeedListIfAny(cachedTask);
                RenderThread.Do(() => {
                    // tooltip is read when this render step runs, so it includes any text
                    // UpdateValues has stored by then.
                    SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(tooltip + feedList + ImportantTooltip(), this);
                });
            });
            
        }
    }

    private string GetFeedListIfAny(Tasking.Task task) {
        if (!showImportantTooltip) return string.Empty;
        // Only feeding tasks whose parent hosts objects produce a list; everything else yields an
        // empty string.
        if (task.taskfinderTag == "feeding") {
            if (task.parent != null && task.parent.hosting != null) {
                string feedListString = "\n";
                OrderedSet<ObjectData> animalsToBeFed = task.parent.hosting.GetObjectsHostedOnMe();
                FeedData dataHolder;
                AutoDictionary<ObjectSpec, FeedData> feedDataByAnimalSpec = new AutoDictionary<ObjectSpec, FeedData>();
                foreach (ObjectData animal in animalsToBeFed) {
                    if (animal.animal != null) {
                        // Animals eating the task's item add their fed amount and food
                        // requirement. For "supplement" tasks, each animal needing one adds 1 to
                        // the total, and 1 to fed when daysUntilNextSupplement is not zero.
                        if (animal.animal.GetFoodType() == task.item) {
                            dataHolder = feedDataByAnimalSpec[animal.GetSpec()];
                            dataHolder.howManyAnimals++;
                            dataHolder.howMuchFed += animal.animal.fedAmount;
                            dataHolder.howMuchTotalFeed += animal.animal.foodReq;
                        }
                        else if (task.item == "supplement") {
                            if (animal.animal.RequiresSupplement()) {
                                dataHolder = feedDataByAnimalSpec[animal.GetSpec()];
                                dataHolder.howManyAnimals++;
                                if (animal.animal.daysUntilNextSupplement != 0) {
                                    dataHolder.howMuchFed++;
                                }
                                dataHolder.howMuchTotalFeed++;
                            }
                        }
                    }
                }
                // One line per spec, coloured positive when fed equals total. The string starts
                // with a newline, so even with no matching animals it returns "\n" rather than
                // empty.
                foreach (ObjectSpec spec in feedDataByAnimalSpec.Keys) {
                    dataHolder = feedDataByAnimalSpec[spec];
                    if (dataHolder.howMuchFed == dataHolder.howMuchTotalFeed) {
                        // GetIndent receives the digit count of fed plus total, plus one: 12 of 15
                        // gives 5.
                        feedListString += ("\n" + SS.Get("feeding.feedList", 
                            new object[] {dataHolder.howManyAnimals, SS.Get(spec.id), dataHolder.howMuchFed, dataHolder.howMuchTotalFeed, GetIndent(dataHolder.howMuchFed.ToString().Length + dataHolder.howMuchTotalFeed.ToString().Length+1)})).ColoriseText(AnimalStats.posColor);
                    }
                    else {
                        feedListString += "\n" + SS.Get("feeding.feedList",
                            new object[] { dataHolder.howManyAnimals, SS.Get(spec.id), dataHolder.howMuchFed, dataHolder.howMuchTotalFeed, GetIndent(dataHolder.howMuchFed.ToString().Length + dataHolder.howMuchTotalFeed.ToString().Length+1) });
                    }
                }
                return feedListString;
            }
        }
        return string.Empty;
    }

    private int GetIndent(int characters) {
        // 96 minus three per character, capped at 87: 5 characters give 81, and 3 or fewer all
        // give 87.
        return Mathf.Min(96 - (characters*3), 87);
    }

    class FeedData {
        public int howManyAnimals = 0;
        public int howMuchFed = 0;
        public int howMuchTotalFeed = 0;
        
    }

    private string ImportantTooltip() {
        // The priority line appears under the same condition as the feed list.
        if (showImportantTooltip) return "\n\n" + SS.Get("taskImportant", new object[] { SS.Get(important ? "importantTask" : "unimportantTask") });
        return string.Empty;
    }



    public ObjectData GetObjectData() {
        return cachedObject;
    }

    public UIObject GetUIObject() {
        return this;
    }

    public int GetHeightPriority() {
        return 1;
    }

    public float GetLocalScale() {
        return 1;
    }
}
