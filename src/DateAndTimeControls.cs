/*
 * Clock button that shows the in-game time and day, toggles the model's pause, and also stands in
 * for opening the entrance and for forced pauses. Model reads happen inside ModelThread.Do, and
 * widget changes are posted back through RenderThread.Do. While a forced pause is active, the
 * button shows that pause's text and image, and a click runs the pause's callback instead of
 * toggling pause; ClearForcedPauseModelThread restores the clock. While the entrance is closed,
 * the button reads as click-to-open, and a click opens the entrance and toggles pause.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DateAndTimeControls : FlatImageTextButton {

    public ImageWrapper pauseIndicator;

    /// <summary>
    /// Set only by UpdateForcedPauseState and cleared by ClearForcedPauseModelThread. While it is
    /// non-null, clicking with the entrance open invokes it instead of toggling pause.
    /// </summary>
    private Action forcedPauseCallback;

    #region Construction
    public override void CreateUI() {
        base.CreateUI();
        SoundId("time_control");
        Image("clock", 0.7f);
        OnClick(ButtonClicked);
        
        Add(out pauseIndicator)
            .Image("pause", 0.5f)
            .Anchor (UIAnchor.BottomRight)
            .X(-20)
            .Y(-20);
        textWrapper.Width(159)
                   .Height(44);

        // Initial state is read on the model thread. If forced pauses exist, only the first one in
        // the list is shown.
        ModelThread.Do(() => {
            if (!ModelThread.model.dateAndTimeData.IsForcedPaused()) {
                UpdateValuesModelThread ();
            } else {
                List<ForcedPause> fp = ModelThread.model.dateAndTimeData.forcedPauses;
                RenderThread.Do(() => UpdateForcedPauseState(fp[0]));
            }
            
            // ModelThread.model.isPaused is read when this lambda runs on the render thread, not
            // at the moment it is queued.
            RenderThread.Do(() => SetPauseIndicator(ModelThread.model.isPaused));
        });
    }

    public override void Style() {
        base.Style();
        pauseIndicator.Color(iconColorBlock.normalColor);
    }
    #endregion


    #region Events
    /// <summary>
    /// Must run on the model thread. It builds the text and reads the pause state there, then hands
    /// only those captured values to the render thread. Days are shown one-based, so dayNumber 0
    /// renders as day 1.
    /// </summary>
    public void UpdateValuesModelThread() {
        if (ModelThread.model.GetObjectByTag("entrance").entrance.open) {
            DayTick t = ModelThread.model.dateAndTimeData.dayTick;
            int day = t.dayNumber + 1;
            string toRender = ExtensionMethods.Insert("<b>{0}</b> - {1}", GetTime(t.timeTickNumber), SS.Get("dayX", day));
            bool isPaused = ModelThread.IsPaused();
            
            RenderThread.Do(() => {
                Text(toRender);
                pauseIndicator.gameObject.SetActive(isPaused);
            }); // RenderThread.Do
        } else { // if open
            SetClickToOpen();
        }
    }
    
    public static string GetTime(int timeTickNumber) {
        // Ticks are divided down to whole clock increments and back to minutes, so the clock steps
        // rather than showing every minute. The integer division rounds down.
        int extraMinutes = timeTickNumber / DateAndTimeData.TicksInGameMinute / DateAndTimeData.MinutesInClockIncrement * DateAndTimeData.MinutesInClockIncrement;
        // Minutes past 24 hours wrap through TimeSpan.Hours, so a total of 1500 minutes shows as
        // 01:00.
        TimeSpan t = new TimeSpan (0, DateAndTimeData.DayStartTimeInMinutes + extraMinutes, 0);
        return string.Format ("{0:00}:{1:00}", t.Hours, t.Minutes);
    }

    
    /// <summary>
    /// With the entrance closed, the model thread opens it and toggles pause unless the scenario
    /// locks opening, in which case a notification is shown instead. The closed check here reads
    /// the model from the UI side, and the lock check repeats on the model thread.
    /// </summary>
    public void ButtonClicked() {
        if (ModelThread.model == null) {
            return;
        }

        if (!ModelThread.model.GetObjectByTag("entrance").entrance.open) {
            ModelThread.Do(() => {
                if (!ModelThread.model.playerData.scenario.IsOpenLocked()) {
                    ModelThread.model.GetObjectByTag("entrance").entrance.SetOpen();
                    ModelThread.TogglePausedModelThread();
                    RenderThread.Do(() => SingletonPrefab<Backbone>.instance.PlaySound ("open_first_time"));
                } else {
                    RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification (SS.Get ("completeOtherObjectivesFirst")));
                }
            });
        } else if (forcedPauseCallback == null) {
            ModelThread.Do (() => {
                ModelThread.TogglePausedModelThread ();
            });
        } else {
            forcedPauseCallback.Invoke ();
        }
    }

    private void SetClickToOpen() {
        RenderThread.Do(() => {
            Text(SS.Get("clickToOpen"));
            pauseIndicator.gameObject.SetActive(false);
        });
    }

    
    /// <summary>
    /// Model-thread entry point. It refreshes the text first, then on the render thread drops the
    /// callback and colour override and restores the clock icon, so clicks toggle pause again.
    /// </summary>
    public void ClearForcedPauseModelThread() {
        UpdateValuesModelThread();
        RenderThread.Do(() => {
            forcedPauseCallback = null;
            tempIgnoreColorBlock = false;
            Image("clock", 0.7f);
        });
    }

    /// <summary>
    /// Render-thread only. It swaps the text, icon and click behaviour for the given pause and
    /// forces the pause indicator on. The colour override follows the pause's own flag.
    /// </summary>
    internal void UpdateForcedPauseState (ForcedPause forcedPause) {
        Text (SS.Get(forcedPause.statementCode));
        SetPauseIndicator(true);
        forcedPauseCallback = forcedPause.GetCallback();
        tempIgnoreColorBlock = forcedPause.ignoreColorBlock;
        Image(forcedPause.image, 0.55f);
    }

    internal void SetPauseIndicator (bool pauseStatus) {
        pauseIndicator.gameObject.SetActive (pauseStatus);
    }


    /// <summary>
    /// The pause indicator follows the button's icon hover colours, but only while the button is
    /// interactable, matching OnPointerExit.
    /// </summary>
    public override void OnPointerEnter (PointerEventData eventData) {
        base.OnPointerEnter (eventData);
        
        if(interactable) {
            pauseIndicator.Color(iconColorBlock.highlightedColor);
        }
    }
    
    
    public override void OnPointerExit (PointerEventData eventData) {
        base.OnPointerExit (eventData);
        
        if(interactable) {
            pauseIndicator.Color(iconColorBlock.normalColor);
        }
    }
    #endregion
}
