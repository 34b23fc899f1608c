/*
 * Adds two triangular badges to a model button: a count at the bottom-right corner and an order
 * count at the middle-right edge. SetCount and SetOrders show a badge and write its number for any
 * non-zero value, and hide it for zero. The order number is formatted through the plusX string.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemCountButton : FlatModelButton
{
    BackgroundImage countBack;
    TextWrapper countText;
    BackgroundImage orderBack;
    TextWrapper orderText;

    public override void CreateUI()
    {
        base.CreateUI();
        // The order badge is rotated 90 degrees and its text -90, so the number stays upright. Its
        // X/Y of -21 is half its 42 size.
        OpenStyle(StyleSheet.ItemCountButton)
            .Add<BackgroundImage>(out countBack).Image("triangle").Width(42).Height(42).Anchor(UIAnchor.BottomRight).Pivot(UIAnchor.BottomRight)
                .Add<TextWrapper>(out countText).Alignment(TextAlignmentOptions.Midline).Anchor(new Vector2(0.4f, 0), new Vector2(0.97f, 0.6f))
                .Finish()
            .Finish()
            .OpenStyle(StyleSheet.ItemOrder)
            .Add<BackgroundImage>(out orderBack).Image("triangle").Width(42).Height(42).Anchor(UIAnchor.MiddleRight).Pivot(UIAnchor.MiddleLeft).X(-21).Y(-21).Rotate(90)
                .Add<TextWrapper>(out orderText).Alignment(TextAlignmentOptions.Midline).Anchor(new Vector2(0.4f, 0), new Vector2(0.97f, 0.6f)).Pivot(UIAnchor.MiddleLeft).Rotate(-90)
                .Finish()
            .Finish()
            .CloseStyle()
            .CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    public void SetCount(int count)
    {
        // Only zero hides the badge; negative counts are shown as written.
        if (count == 0)
        {
            HideCount();
        }
        else
        {
            countBack.gameObject.SetActive(true);
            countText.Text(count.ToString());
        }
    }

    public void SetOrders(int count)
    {
        if (count == 0)
        {
            HideOrders();
        }
        else
        {
            orderBack.gameObject.SetActive(true);
            orderText.Text(SS.Get("plusX", count.ToString()));
        }
    }

    internal void HideCount()
    {
        countBack.gameObject.SetActive(false);
    }

    internal void HideOrders()
    {
        orderBack.gameObject.SetActive(false);
    }
}
