/*
 * Loading screen with a logo, a "loading" label and a log text that can be fed from any thread.
 * AddLoadingTextThreadSafe prepends lines under a lock and marks them as changed. Each Update
 * copies the pending log under the same lock and sets the label outside it. After Stop, Update
 * does one more pass and then returns at once on every later frame.
 */
using System;
using UnityEngine;

public class LoadingScreen : UIObject {

    private TextWrapper loadingText;
    private object Lock = new object();
    private string latestLog;
    private string visibleLog;
    private bool textChanged = false;

    public override void CreateUI() {
        OpenStyle(StyleSheet.LoadingScreen)
            .Add<ImageWrapper>()
                .Image("logo", scale: 0.4f)
                .X(0).Y(230)
                .Anchor(UIAnchor.Center)
                .Pivot(UIAnchor.Center)
            .Finish()
            .Add<TextWrapper>()
                .Text(SS.Get("loading") + "...")
                .Alignment(TMPro.TextAlignmentOptions.Bottom)
                .Width(1000)
                .Height(200)
                .X(0).Y(-100)
                .Anchor(UIAnchor.Center)
                .Pivot(UIAnchor.Top)
            .Finish()
            .OpenStyle(StyleSheet.LoadingScreenSubText)
                .Add(out loadingText)
                    .Alignment(TMPro.TextAlignmentOptions.Top)
                    .OverflowMode(TMPro.TextOverflowModes.Truncate)
                    .Width(1000)
                    .Height(540)
                    .X(0).Y(-120)
                    .Anchor(UIAnchor.Center)
                    .Pivot(UIAnchor.BottomLeft)
                .Finish()
            .CloseStyle()
        .CloseStyle();
    }

    public void FadeIn(Action callback) {
        UITransitions.FadeIn(gameObject, 0.3f, callback, 0.2f);
    }

    public void FadeOut(Action callback) {
        UITransitions.FadeOut(gameObject, 0.3f, callback, delay: 0.0f);
    }

    public void AddLoadingTextThreadSafe(string newText) {
        lock (Lock) {
            // The newest entry goes first. latestLog starts null, which concatenates as empty, so
            // adding "A" then "B" gives "B\nA\n".
            latestLog = newText + "\n" + latestLog;
            textChanged = true;
        }
    }

    bool stop = false;
    bool stopped = false;
    public bool loadFailed = false;
    
    internal void Stop() {
        stop = true;
    }

    private void Update() {
        if (stopped) return;
        // This local flag shadows the field, so the label update can happen after the lock is
        // released.
        bool textChanged = false;
        lock (Lock) {
            if (this.textChanged) {
                textChanged = true;
                this.textChanged = false;
                this.visibleLog = this.latestLog;
            }
        }
        if (textChanged) {
            loadingText.Text(visibleLog);
        }
        // The stop flag is checked after the text pass, so text added before Stop still reaches
        // the label once.
        if (stop) {
            stopped = true;
        }
    }

    public override void Style() {
        
    }

    public void Clear() {
        loadingText.Text(string.Empty);
        latestLog = string.Empty;
    }
}
