/*
 * Shows one floating tooltip that follows the mouse and flips its pivot to stay on screen. Each
 * show or hide names an owner object. Hiding, refreshing and late showing act only when the caller
 * is the current owner, so one element's hover-out cannot close another element's tooltip. A right
 * click hides it at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : Layout
{
    /// <summary>
    /// The current owner; it is compared by reference and cleared only by HideTooltip.
    /// </summary>
    private object reference;
    private TextWrapper textWrapper;
    /// <summary>
    /// Moves the tooltip 2 units left of and 2 units above the cursor.
    /// </summary>
    private static Vector2 OffsetVector = new Vector2(-2, 2);

    public Tooltip()
    {

    }

    public override void CreateUI()
    {
        this.OpenStyle(StyleSheet.TooltipStyle);
        base.CreateUI();
        this.Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.LowerRight).Anchor(UIAnchor.LowerLeft, false).Pivot(UIAnchor.LowerRight).Width(290f);

        this.Add<LayoutPanel>().Vertical().DisableChildForceExpandWidth().DontExpand().Add<TextWrapper>(out this.textWrapper).Margin(9, 9, 9, 9).DontExpand().Finish().Finish();

        this.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;


        this.CloseStyle();
    }

    public override void Style()
    {
        this.OpenStyle(StyleSheet.TooltipStyle);
        base.Style();
        this.CloseStyle();
    }

    private void Update()
    {
        Vector2 v = Input.mousePosition;
        v += OffsetVector;

        rectTransform.anchoredPosition = v;

        // Near the left edge the tooltip moves to the cursor's right: the pivot goes left and it
        // shifts 30 units. Example: a mouse at x = 100 gives x = 98, so the tooltip flips whenever
        // the scaled 292 exceeds 98.
        if(this.rectTransform.anchoredPosition.x < UIKit.ScaleXDimension(292))
        {

            // If the top edge would pass the scaled screen height, the upper pivot makes the
            // tooltip hang down from the cursor instead.
            if (rectTransform.anchoredPosition.y > (UIKit.ScaleYDimension(UIKit.NATIVE_SCREEN_HEIGHT)) - rectTransform.rect.size.y)
            {
                this.Pivot(UIAnchor.UpperLeft);
            }
            else
            {
                this.Pivot(UIAnchor.LowerLeft);
            }
            this.ChildAlignment(TextAnchor.LowerLeft);
            rectTransform.anchoredPosition += new Vector2(30, 0);
        }
        else
        {
            if (rectTransform.anchoredPosition.y > (UIKit.ScaleYDimension(UIKit.NATIVE_SCREEN_HEIGHT)) - rectTransform.rect.size.y)
            {
                this.Pivot(UIAnchor.UpperRight);
            }
            else
            {
                this.Pivot(UIAnchor.LowerRight);
            }
            this.ChildAlignment(TextAnchor.LowerRight);
        }

        if (Input.GetMouseButtonDown(1))
        {
            this.HideTooltipAlways();
        }
    }

    public void SetTooltipNow(string text, object reference, bool fade = false)
    {
        if(fade)
        {
            UITransitions.FadeIn(this.gameObject, 0.1f, null, 0, false);
        }
        else
        {
            this.gameObject.SetActive(true);
        }

        // Positions the tooltip at once, so it does not show at its old spot for a frame.
        Update();
        this.reference = reference;
        this.textWrapper.Text(text);
    }

    public void HideTooltip(object reference)
    {
        if(this.reference == reference)
        {
            HideTooltipAlways();
            this.reference = null;
        }
    }

    /// <summary>
    /// Leaves the owner set, so the same owner can still refresh the tooltip or show it later.
    /// </summary>
    public void HideTooltipAlways()
    {
        this.gameObject.SetActive(false);
    }

    internal void SetPreReference(object reference)
    {
        this.reference = reference;
    }

    /// <summary>
    /// Shows only if the owner recorded by SetPreReference or SetTooltipNow is still the current
    /// one.
    /// </summary>
    public void SetTooltipLater(string text, object reference)
    {
        if(reference != this.reference)
        {
            return;
        }
        this.gameObject.SetActive(true);
        Update();
        this.textWrapper.Text(text);
    }

    internal void RefreshTooltip(string text, object reference)
    {
        if(this.reference == reference)
        {
            this.textWrapper.Text(text);
        }
    }
}
