/*
 * Builds a clickable bar that shows prestige income, progress toward the next rank and the rank
 * number on a cube icon, all tinted a fixed yellow. CreateUI lays out the children at anchor
 * fractions taken from the constants and hides the bar while the player has zero prestige points.
 * SetIncome later shows the bar and fills in the values. A click opens the prestige window.
 */
using UnityEngine;
using TMPro;

public class PrestigeBar : BasicButton
{
    public static Color color = Utility.ColorFromHex(0xFFD800FF);
    TextWrapper income;
    TextWrapperPanel rankIcon;
    ProgressBar progress;
    const float StartModelX = 0.08f;
    const float EndModelX = 0.4f;
    const float EndTextX = 0.92f;
    const float StartBarY = 0.16f;
    const float EndBarY = 0.22f;
    const float EndModelY = 0.84f;
    string visibleString;

    public override void CreateUI()
    {
        OpenStyle(StyleSheet.ResearchBar);
        base.CreateUI();
        // Style opens and closes must pair up: RankText and RankTextSmall wrap only the rank icon,
        // while ResearchBar stays open until after the income text.
        Add(out progress).Anchor(new Vector2(StartModelX, StartBarY), new Vector2(EndTextX, EndBarY)).Finish();
        OpenStyle(StyleSheet.RankText);
        OpenStyle(StyleSheet.RankTextSmall);
        Add(out rankIcon).Alignment(TextAlignmentOptions.Midline).BackgroundImage("rank_cube").PreserveAspectRatio().
            Anchor(StartModelX, EndModelX, 0.3f, 0.8f).Finish();
        CloseStyle();
        CloseStyle();
        Add(out income).Alignment(TextAlignmentOptions.Midline).Anchor(new Vector2(EndModelX, EndBarY),
            new Vector2(EndTextX, EndModelY)).Finish();
        CloseStyle();
        OnClick(OpenWindow);
        visibleString = "prestigeIncome";

        // With no model, the bar keeps its default active state and the colours below are never
        // applied.
        if (ModelThread.model == null)
            return;
        int rev = ModelThread.model.playerData.resources.GetPoints(PointType.Prestige);

        if (rev == 0)
            gameObject.SetActive(false);
        else
            gameObject.SetActive(true);
        income.Color(color);
        progress.Color(color);
        progress.ColorBackground(color.SetAlpha(0.1f));
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.ResearchBar);
        base.Style();
        CloseStyle();
    }

    public PrestigeBar SetIncome(int i, int nextRankAt, int rankNumber)
    {
        gameObject.SetActive(true);
        income.Text(visibleString.Get().Insert(i));
        // A threshold of zero or less means there is no next rank, so the bar is hidden instead of
        // being divided into; for example, 30 of 120 fills it to 0.25.
        if (nextRankAt > 0)
        {
            progress.SetProgress((float)i / nextRankAt);
        }
        else
        {
            progress.gameObject.SetActive(false);
        }
        // The stored rank number is shown one-based.
        rankIcon.Text((rankNumber + 1).ToString());
        return this;
    }

    private void OpenWindow()
    {
        Backbone.instance.gameUI.prestigeWindow.Open(false);
    }
}
