/*
 * Bottom-centred popup that announces a new day, with a mail icon when there are messages. SetDay
 * drives the whole sequence: it sets the text, places the panel, and slides and fades it in over
 * 0.4s. From the fade-in callback it sends the mail icon toward the lower-left after 0.8s, then
 * slides the panel up and fades it out after 1.5s.
 */
using TMPro;
using UnityEngine;

public class DayAnnouncer : UIObject {

	private TextWrapper textPanel;
	private ImageWrapper mailIcon;

	public override void CreateUI() {
		Anchor(UIAnchor.BottomCenter);
		Pivot (UIAnchor.BottomCenter);
		ScaleBy (UIKit.ScaleType.ScreenHeight);
		Width (500).Height (267);
		
		OpenStyle(StyleSheet.DayAnnouncerText)
			.Add (out textPanel)
			.Alignment(TextAlignmentOptions.Midline)
			.Anchor(UIAnchor.TopLeft)
				.Finish ()
			.Add (out mailIcon)
			.Image ("message_popup")
			.Width (150)
			.Height (150)
				.Finish ()
			.CloseStyle ();
	}

	public override void Style() {}

	/// <summary>
	/// Each call restarts from Y 100. The delays run as coroutines on the Backbone singleton rather
	/// than on this object.
	/// </summary>
	public void SetDay(int d, int messages) {
		// Set text
		textPanel.Text(SS.Get("newDay", d));

		// Configure mail
		if (messages > 0) {
			mailIcon.gameObject.SetActive (true);
			// Position and alpha are reset on every call because the previous announcement moved
			// the icon away and faded it out.
			mailIcon.X (0).Y (-100);
			mailIcon.canvasGroup.alpha = 1;
		} else {
			mailIcon.gameObject.SetActive (false);
		}

		// Go up
		X(0).Y(100);

		// Slide down
		Go.from (this.rectTransform, 0.4f, new GoTweenConfig ()
			.vector2Prop ("anchoredPosition", new Vector2 (0, -(UIKit.ScaleYDimension (300))), true)
			.setEaseType (GoEaseType.QuadOut));

		// Both delays are started inside the fade-in callback, so they count from when that
		// callback fires, not from the SetDay call.
		UITransitions.FadeIn (this.gameObject, 0.4f, () => {
			if (mailIcon.gameObject.activeSelf) {
				// Wait 0.8 seconds before slide down
				SingletonPrefab<Backbone>.instance.StartCoroutine (Utility.DoWithDelay (0.8f, () => {
					// The final true makes the target relative, so the icon moves by half the
					// screen left and down from where it is.
					Go.to (mailIcon.rectTransform, 0.5f, new GoTweenConfig ()
						.vector2Prop ("anchoredPosition", new Vector2(-UIKit.screenWidth / 2, -UIKit.screenHeight / 2), true)
						.setEaseType (GoEaseType.QuadInOut));
					UITransitions.FadeOut (mailIcon.gameObject, 0.5f);
				}));
			}

			// Wait 1.5s before sliding off
			SingletonPrefab<Backbone>.instance.StartCoroutine (Utility.DoWithDelay (1.5f, () => {
				Go.to (this.rectTransform, 0.4f, new GoTweenConfig ()
					.vector2Prop ("anchoredPosition", new Vector2 (0, UIKit.ScaleYDimension (300)), true)
					.setEaseType (GoEaseType.QuadIn));
				UITransitions.FadeOut (this.gameObject, 0.4f);
			}));
		}, 0, true);

		SingletonPrefab<Backbone>.instance.PlaySound (SoundData.Create ("new_day"));
	}
}
