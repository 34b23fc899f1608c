/*
 * Progress bar with an extra segment that shows a pending change, in one of two colors derived
 * from the bar color. A gain is drawn as the top part of the filled length. A loss is drawn as the
 * stretch just past it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModifiedProgressBar : ProgressBar
{
    ImageWrapper modifier;
    Color positiveColor;
    Color negativeColor;

    public ModifiedProgressBar() { }

    public override void CreateUI()
    {
        base.CreateUI();

        Add(out modifier).Anchor(UIAnchor.WestStretch).Pivot(UIAnchor.West).Finish();
        // Moves the existing line to the end of the children so it draws over the new segment.
        line.transform.SetAsLastSibling();
    }

    public override void Style()
    {
        base.Style();

        positiveColor = style.toggleOnColor.AddHSV(0, -0.4f, 1);
        negativeColor = style.toggleOnColor.AddHSV(0, 0, -0.7f);

        modifier.image.color = positiveColor;
    }

    public void SetProgressAndModifier(float p, float mod)
    {
        // Example: p 0.8 with mod 0.2 fills to 0.6 and paints 0.6 to 0.8; p 0.8 with mod -0.2
        // fills to 0.8 and paints 0.8 to 1.0.
        if(mod >= 0)
        {
            p -= mod;
            modifier.Color(positiveColor);
        }
        else
        {
            mod = -mod;
            modifier.Color(negativeColor);
        }

        SetProgress(p);

        if(vertical)
        {
            modifier.Y(p * rectTransform.rect.height);
            modifier.FixedHeight(mod * rectTransform.rect.height);
        }
        else
        {
            modifier.X(p * rectTransform.rect.width);
            modifier.FixedWidth(mod * rectTransform.rect.width);
        }
    }

    public override ProgressBar Vertical()
    {
        base.Vertical();
        // Anchoring to the south edge makes the Y offset set in SetProgressAndModifier count from
        // the bottom.
        modifier.Anchor(UIAnchor.SouthStretch).Pivot(UIAnchor.South);
        return this;
    }

    public override ProgressBar Color(Color color)
    {
        base.Color(color);
        positiveColor = color.AddHSV(0, -0.4f, 0.1f);
        negativeColor = color.AddHSV(0, 0, -0.7f);
        return this;
    }
}
