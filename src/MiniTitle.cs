/*
 * Builds a centered heading row: a text label between two thin background lines. Text and Margin
 * forward to the label and return the row for chaining, so CreateUI must have run first.
 */
using UnityEngine;

public class MiniTitle : Layout
{
    TextWrapper title;

    public MiniTitle() { }

    public override void CreateUI()
    {
        base.CreateUI();

        Horizontal().DisableChildForceExpandWidth().DisableChildForceExpandHeight().ChildAlignment(TextAnchor.MiddleCenter).Height(0);
        // Both lines take flexible width 1 against the label's 0.01, so spare width goes to the
        // lines and the label stays centered.
        OpenStyle(StyleSheet.MiniTitle)
            .Add<BackgroundImage>().FixedHeight(1).FlexibleWidth(1).Finish()
            .Add(out title).Alignment(TMPro.TextAlignmentOptions.Midline).FlexibleWidth(0.01f).Height(0).Finish()
            .Add<BackgroundImage>().FixedHeight(1).FlexibleWidth(1).Finish()
            .CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    public MiniTitle Text(string t)
    {
        title.Text(t);
        return this;
    }

    public MiniTitle Margin(int left, int right, int top, int bottom)
    {
        title.Margin(left, right, top, bottom);
        return this;
    }
}
