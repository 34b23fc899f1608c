using TMPro;

/// <summary>
/// Research-window card that keeps the place of a spec which is already unlocked (or, when the
/// window also lists them, not yet available): the spec's name over its state, on the style's
/// background, with nothing to click.
/// </summary>
public class AlreadyUnlockedSpacer : BackgroundImage
{
    TextWrapper title;
    TextWrapper state;

    public override void CreateUI()
    {
        base.CreateUI();
        Add(out title).Alignment(TextAlignmentOptions.Midline).Margin(10, 10, 0, 0).Anchor(0, 1, 0.5f, 1).Finish();
        Add(out state).Alignment(TextAlignmentOptions.Midline).Margin(10, 10, 0, 0).Anchor(0, 1, 0, 0.5f).Finish();
    }

    public override void Style()
    {
        base.Style();
    }

    public AlreadyUnlockedSpacer Spec(ObjectSpec spec, bool unlocked)
    {
        title.Text(SS.Get(spec.GetModifiedId()));
        state.Text(SS.Get(unlocked ? "alreadyUnlocked" : "researchUnavailable"));
        return this;
    }
}
