/*
 * A floating panel over a staff member that shows the current task icon and an item count bar.
 * UpdateValues reads the task, counts and position on the model thread and applies them on the
 * render thread. Update then places the panel above the stored position every frame and turns it
 * to match the camera. With no task, the panel fades out and deactivates; ShowHide keeps such idle
 * panels hidden when all panels are toggled on.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class StaffWorldUI : Panel, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// This is the resting alpha; with a value of 1, the hover fades start and end at full opacity.
    /// </summary>
    static float FadedAlpha = 1f;

    ImageWrapper task;
    ProgressBar itemCountBar;
    ObjectData currentObject;
    Vector3 worldPosition;
    GoTweenChain fadeTween;
    /// <summary>
    /// Starts false, so the first update with no task fades the panel out.
    /// </summary>
    bool currentlyIdle;

    public override void CreateUI()
    {
        base.CreateUI();
        rectTransform.localScale = Vector3.one * WorldUI.ScaleFactor;
        Pivot(UIAnchor.BottomCenter).FixedWidth(100).FixedHeight(100);
        Add(out task).Anchor(Vector2.one * 0.08f, Vector2.one * 0.92f).Finish();
        OpenStyle(StyleSheet.ItemCountBar);
        Add(out itemCountBar).Padding(2).Anchor(UIAnchor.BottomCenter).Pivot(UIAnchor.BottomCenter).FixedHeight(14)
                             .FixedWidth(86).FixedY(-48).Finish();
        CloseStyle();
        canvasGroup.alpha = FadedAlpha;
    }

    public override void Style()
    {
        base.Style();
        Image("circle");
    }

    void Update()
    {
        transform.position = worldPosition + new Vector3(0f, GetHeightFromCameraAngle());
        transform.eulerAngles = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles;
    }

    public void UpdateValues()
    {
        if (currentObject == null) return;
        // Captured so the closure keeps this object even if Unassign clears the field before it
        // runs.
        var cachedObject = currentObject;
        ModelThread.Do(() =>
        {
            if (!cachedObject.isAlive) return;
            string taskId = null;
            var taskData = cachedObject.taskfinder.currentTask;
            if (taskData != null) taskId = taskData.taskId;
            var itemCount = cachedObject.Get<int>(Events.GetItemCount);
            var itemCountMax = cachedObject.Get<int>(Events.GetItemCountMax);
            // Written from the model thread and read by Update every frame.
            worldPosition = cachedObject.Get<Vector3>(Events.GetPosition) + cachedObject.Get<Vector3>(Events.GetCenter);
            RenderThread.Do(() =>
            {
                if (taskId != null)
                {
                    if (currentlyIdle)
                    {
                        // Cleared before ShowHide, which would otherwise return early for an idle
                        // panel.
                        currentlyIdle = false;
                        ShowHide(true);
                    }

                    task.Image(taskId);
                    if (itemCountMax > 0)
                    {
                        itemCountBar.gameObject.SetActive(true);
                        // For example, 3 of 4 items gives 0.75; a maximum of 0 hides the bar
                        // instead of dividing.
                        itemCountBar.SetProgress((float)itemCount / itemCountMax);
                    }
                    else
                    {
                        itemCountBar.gameObject.SetActive(false);
                    }
                }
                else if (!currentlyIdle)
                {
                    currentlyIdle = true;
                    ShowHide(false);
                }
            });
        });
    }

    internal void ShowHide(bool value)
    {
        // An idle panel stays hidden when it is shown through Toggle.
        if (value && currentlyIdle) return;
        var tween = Go.to(canvasGroup, 0.3f, new GoTweenConfig().floatProp("alpha", value ? 1f : 0f)
                                                                .setEaseType(GoEaseType.QuadInOut));
        tween.interruptable = true;
        if (value)
            gameObject.SetActive(true);
        else
            tween.setOnCompleteHandler(t => { gameObject.SetActive(false); });
    }

    float GetHeightFromCameraAngle()
    {
        // Height rises with camera pitch: 0 degrees gives 2.1, 45 gives 2.45, and 90 gives 2.8.
        return 2.1f + SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles.x / 90 * 0.7f;
    }

    internal void Assign(ObjectData o, bool currentlyVisible)
    {
        currentObject = o;
        canvasGroup.alpha = 0f;
        // When visible, values are read at once and the panel fades in over 0.5 seconds; otherwise
        // it is deactivated without reading anything.
        if (currentlyVisible)
        {
            UpdateValues();
            Go.to(canvasGroup, 0.5f, new GoTweenConfig().floatProp("alpha", FadedAlpha)
                                                        .setEaseType(GoEaseType.QuadInOut));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void Hide()
    {
    }

    internal void Unassign()
    {
        currentObject = null;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        fadeTween = new GoTweenChain();
        // The chain is dropped once it finishes, so OnPointerExit can tell whether the hover fade
        // is still running.
        fadeTween.setOnCompleteHandler(t => { fadeTween = null; });
        fadeTween.append(new GoTween(canvasGroup, 0.1f,
            new GoTweenConfig().floatProp("alpha", 1f).setEaseType(GoEaseType.QuadInOut)));
        fadeTween.play();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // If the chain is still running, the fade-back is appended so it starts only after the
        // hover fade ends.
        if (fadeTween == null)
            Go.to(canvasGroup, 0.1f, new GoTweenConfig().floatProp("alpha", FadedAlpha)
                                                        .setEaseType(GoEaseType.QuadInOut));
        else
            fadeTween.append(new GoTween(canvasGroup, 0.1f,
                                new GoTweenConfig().floatProp("alpha", FadedAlpha)
                                                   .setEaseType(GoEaseType.QuadInOut)));
    }
}
