/*
 * Draws a 0–1 fraction as a foreground image over a background image on the same object. A
 * horizontal bar stretches the foreground's right anchor to the fraction. A vertical bar sets the
 * foreground's height to that fraction of the bar's current height, so Vertical must be called
 * before SetProgress for that mode. Colors come from the style and can be overridden with Color
 * and ColorBackground.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : UIObject
{
    private Image background;
    private ImageWrapper foreground;
    public ImageWrapper line;

    private float _progress;

	public float progress {
		get {
		    return _progress;
        }
		set {
			SetProgress (value);
		}
	}
    public bool vertical;

	public override void CreateUI()
    {
        Pivot(UIAnchor.Center);
        background = gameObject.AddComponent<Image>();
        Add<ImageWrapper>(out foreground).Anchor(UIAnchor.UpperLeft).Pivot(UIAnchor.LowerLeft).Finish();
    }

    public override void Style()
    {
        background.color = style.backgroundColor;
        foreground.image.color = style.toggleOnColor;
    }

    public void SetProgress(float p)
    {
        // Out-of-range values are clamped: 1.3 is stored as 1 and -0.2 as 0.
        p = Mathf.Clamp01(p);
        if (vertical) {
            // Uses the current rect height, for example 0.25 of 200 gives 50, so a later resize of
            // the bar does not change the foreground until SetProgress runs again.
            foreground.FixedHeight(p * rectTransform.rect.height);
        }
        else {
            // For p = 0.4 the foreground spans anchors 0 to 0.4 horizontally and the full height.
            foreground.Anchor(new Vector2(0,0), new Vector2(p, 1));
        }
        _progress = p;
    }

    internal ProgressBar Padding(int padding)
    {
        foreground.Offset(padding, padding, padding, padding);
        return this;
    }

    public virtual ProgressBar Vertical()
    {
        vertical = true;
        foreground.Anchor(UIAnchor.LowerCenter).Pivot(UIAnchor.LowerCenter);
        return this;
    }

    public virtual ProgressBar Color(Color color)
    {
        foreground.image.color = color;
        return this;
    }

	public virtual ProgressBar ColorBackground(Color color)
	{
		background.color = color;

        return this;
	}

    public ProgressBar AddBackgroundKnobOnRight (float size)
    {
        Add<BackgroundImage>().Image("circle").Anchor(UIAnchor.MiddleRight).Pivot(UIAnchor.MiddleRight).Width(size).Height(size).Finish();
        return this;
    }
}
