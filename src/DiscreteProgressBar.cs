/*
 * Horizontal row of equal segments that shows an integer value by hiding the segments past it.
 * SetIncrements must run before Style, Value or ValueWithMod, since they all loop over the segment
 * array. Color stores the normal colour and derives the positive and negative tints that
 * ValueWithMod uses.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiscreteProgressBar : Layout {

	private Color normalColor;
	private Color negativeColor;
	private Color positiveColor;
	private Image background;

	private ImageWrapper[] bars;

	public override void CreateUI () {
		Pivot (UIAnchor.Center);

		background = gameObject.AddComponent<Image> ();
		Horizontal ().Spacing (1);

	}

	public override void Style() {
		background.color = style.backgroundColor;

		// Sets every segment to the style's toggleOnColor, overwriting any colours from an earlier
		// ValueWithMod call.
		for(int i = 0; i < bars.Length; i++) {
			bars [i].image.color = style.toggleOnColor;
		}
	}

	/// <summary>
	/// Segments are rebuilt only when the count changes; the same count returns with the existing
	/// segments untouched.
	/// </summary>
	public DiscreteProgressBar SetIncrements(int count) {
		if(bars != null) {
			if (bars.Length == count)
				return this;

			// Clear them out and start again
			for(int i = 0; i < bars.Length; i++) {
				Destroy (bars [i].gameObject);
			}

			bars = null;
		}

		bars = new ImageWrapper [count];

		for(int i = 0; i < bars.Length; i++) {
			Add (out bars [i])
				.Anchor (UIAnchor.StretchCenter)
				.Pivot (UIAnchor.CenterLeft)
				.Finish ();
		}

		return this;
	}

	/// <summary>
	/// Segments 0 to value-1 become visible. For example, 3 on five bars shows three; a value at or
	/// above the count shows all, and zero or less shows none.
	/// </summary>
	public void Value(int value) {
		for (int i = 0; i < bars.Length; i++) {
			if (i < value) {
				bars[i].canvasGroup.alpha = 1;
			} else {
				bars[i].canvasGroup.alpha = 0;
			}
		}
	}

	/// <summary>
	/// With mod ≤ 0, for value 3 and mod -2 on six bars: bars 0–2 are normal, 3–4 use the negative
	/// colour, and 5 is hidden. With mod &gt; 0, for value 5 and mod 2: bars 0–2 are normal and 3–4
	/// use the positive colour.
	/// </summary>
	public void ValueWithMod (int value, int mod) {
		for (int i = 0; i < bars.Length; i++) {
			// Negative
			if (mod <= 0) {
				// Under "normal" 
				if (i < value) {
					bars [i].canvasGroup.alpha = 1;
					bars [i].Color (normalColor);
				} else if (i < value - mod) {
					bars [i].canvasGroup.alpha = 1;
					bars [i].Color (negativeColor);
				} else {
					bars [i].canvasGroup.alpha = 0;
				}
			}

			// Positive
			else {
				// Under "normal" 
				if (i < value - mod) {
					bars [i].canvasGroup.alpha = 1;
					bars [i].Color (normalColor);
				}
				// Positive section
				else if (i < value) {
					bars [i].canvasGroup.alpha = 1;
					bars [i].Color (positiveColor);
				} else {
					bars[i].canvasGroup.alpha = 0;
				}
			}
		}
	}

	/**
	 * Set the color scheme
	 */
	public DiscreteProgressBar Color(Color color) {
		normalColor = color;
		positiveColor = ExtensionMethods.AddHSV(color, 0, -0.4f, 0.1f);
		negativeColor = ExtensionMethods.AddHSV (color, 0, 0, -0.7f);

		return this;
	}
}
