/*
 * Debug overlay: a right-aligned vertical column of text rows in the top-right corner. It shows
 * five free debug lines, the tick number, model speed, model FPS and render FPS. Every setter does
 * nothing while the overlay's GameObject is inactive, so callers can push values every frame
 * without checking. UpdateMemoryUsage is meant to be called each frame: it counts down with
 * Time.deltaTime and about once a second rewrites debug row 3 with the memory reading and resets
 * MeshController.NumberOfBlends.
 */
using System;
using UnityEngine;

public class DiagnosticUI : UIObject {
    
    /// <summary>
    /// Rows appear top to bottom in the order CreateUI adds them: five debug lines, then tick,
    /// speed, model FPS and render FPS.
    /// </summary>
    private TextWrapper modelFpsText;
    private TextWrapper modelSpeedText;
    private TextWrapper renderFpsText;
    private TextWrapper tickNumberText;
    private TextWrapper debugText1;
    private TextWrapper debugText2;
    private TextWrapper debugText3;
    private TextWrapper debugText4;
    private TextWrapper debugText5;
    /// <summary>
    /// Seconds left until the next memory refresh. It starts at 0, so the first active frame
    /// refreshes at once.
    /// </summary>
    private float memoryTimer;

    public override void CreateUI() {
        Anchor (UIAnchor.TopLeft);
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        
        OpenStyle (StyleSheet.GameUI)
			.OpenStyle (StyleSheet.DiagnosticUI)
			.Add<Layout> ()
            .Vertical()
			.Padding(0, 30, 0, 0)
			.Anchor (UIAnchor.TopRight)
			.Pivot (UIAnchor.TopRight)
			.Width (700)

            .Add (out debugText1)
                .Alignment(TMPro.TextAlignmentOptions.BottomRight)
                .Height(30)
                .Finish ()
            .Add (out debugText2)
                .Alignment(TMPro.TextAlignmentOptions.MidlineRight)
                .Height(30)
                .Finish ()
            .Add (out debugText3)
                .Alignment(TMPro.TextAlignmentOptions.MidlineRight)
                .Height(30)
                .Finish ()
            .Add (out debugText4)
                .Alignment(TMPro.TextAlignmentOptions.MidlineRight)
                .Height(30)
                .Finish ()
            .Add (out debugText5)
                .Alignment(TMPro.TextAlignmentOptions.MidlineRight)
                .Height(30)
                .Finish ()

            .Add (out tickNumberText)
            .Alignment(TMPro.TextAlignmentOptions.MidlineRight)
                .Height(30)
                .Finish ()
            .Add (out modelSpeedText)
            .Alignment(TMPro.TextAlignmentOptions.MidlineRight)
                .Height(30)
                .Finish ()
			.Add (out modelFpsText)
                .Alignment(TMPro.TextAlignmentOptions.MidlineRight)
                .Height(30)
                .Finish ()
            .Add (out renderFpsText)
                .Alignment(TMPro.TextAlignmentOptions.MidlineRight)
                .Height(30)
                .Finish ()
			.Add<Spacer> ()
			    .Height (85) // Get out the way of the main game UI
				.Finish ()
			.Finish ()
			.CloseStyle ()
			.CloseStyle ();
    }

    public override void Style() {
    }

    public void SetTickNumber(int tickNumber) {
        if (this.gameObject.activeSelf) {
            tickNumberText.Text("Tick number: " + tickNumber);
        }
    }

    /// <summary>
    /// Produces, for example, "Model FPS: 59.9gs: 1.50" for fps 59.94 and gameSpeed 1.5.
    /// </summary>
    public void SetModelFPS(float fps, float gameSpeed) {
        if (this.gameObject.activeSelf) {
            modelFpsText.Text("Model FPS: " + fps.ToString("0.0") + "gs: " + gameSpeed.ToString("0.00"));
        }
    }

    public void SetModelSpeed(float gameSpeed) {
        if (this.gameObject.activeSelf) {
            // The "0%" format multiplies by 100, so 0.75 shows as "Model Speed: 75%".
            modelSpeedText.Text("Model Speed: " + gameSpeed.ToString("0%"));
        }
    }

    public void SetRenderFPS(float fps) {
        if (this.gameObject.activeSelf) {
            renderFpsText.Text("Render FPS: " + fps.ToString("0.0"));
        }
    }

    public void SetDebugText1(string s) {
        if (this.gameObject.activeSelf) {
            debugText1.Text(s);
        }
    }

    public void SetDebugText2(string s) {
        if (this.gameObject.activeSelf) {
            debugText2.Text(s);
        }
    }

    /// <summary>
    /// Text written here is replaced about once a second by UpdateMemoryUsage, which reuses this
    /// row.
    /// </summary>
    public void SetDebugText3(string s) {
        if (this.gameObject.activeSelf) {
            debugText3.Text(s);
        }
    }

    public void SetDebugText4(string s) {
        if (this.gameObject.activeSelf) {
            debugText4.Text(s);
        }
    }

    public void SetDebugText5(string s) {
        if (this.gameObject.activeSelf) {
            debugText5.Text(s);
        }
    }

    /// <summary>
    /// The timer only runs while the overlay is active, so memory is not sampled while it is
    /// hidden.
    /// </summary>
    internal void UpdateMemoryUsage() {
        if (this.gameObject.activeSelf) {
            memoryTimer -= Time.deltaTime;

            if (memoryTimer <= 0f) {
                memoryTimer = 1;
                // Integer division truncates: 2,500,000 bytes shows as "Memory: 2MB". Passing
                // false means no garbage collection is forced before measuring.
                SetDebugText3("Memory: " + GC.GetTotalMemory (false) / 1000000 + "MB");

                // Reset blends
                MeshController.NumberOfBlends = 0;
            }
        }
    }
}
