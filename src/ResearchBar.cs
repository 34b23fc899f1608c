/*
 * A clickable bar for one point type that shows the current research model, a progress bar and an
 * income text, all tinted with that type's color. SetPointType chooses the color and the income
 * localization key. Init reads the unlockable manager and then shows the bar with its research,
 * shows it empty, or hides it. A click opens the ResearchWindow supplied through SetWindow.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TMPro;

public class ResearchBar : BasicButton
{
    /// <summary>
    /// Looked up by SetPointType; a point type missing from this map throws.
    /// </summary>
    public static Dictionary<PointType, Color> ColorByType = new Dictionary<PointType, Color>
    {
        { PointType.Ecology, Utility.ColorFromHex(0xAADB47FF) },
        { PointType.Science, Utility.ColorFromHex(0x00BAFFFF) },
        { PointType.Prestige, Utility.ColorFromHex(0xFFD800FF) }
    };

    TextWrapper income;
    ModelWrapper model;
    ProgressBar progress;

    /// <summary>
    /// Anchor fractions: the progress bar spans x .08–.92 at y .16–.22; above it, the model takes x
    /// .08–.4 and the income text x .4–.92, both reaching up to y .84.
    /// </summary>
    const float StartModelX = .08f;
    const float EndModelX = .4f;
    const float EndTextX = .92f;
    const float StartBarY = .16f;
    const float EndBarY = .22f;
    const float EndModelY = .84f;

    PointType pointType;
    string incomeString;
    ResearchWindow window;

    public ResearchBar()
    {

    }

    public override void CreateUI()
    {
        OpenStyle(StyleSheet.ResearchBar);
        base.CreateUI();
        Add(out progress).Anchor(new Vector2(StartModelX, StartBarY), new Vector2(EndTextX, EndBarY)).Finish()
        .Add(out model).Anchor(new Vector2(StartModelX, EndBarY), new Vector2(EndModelX, EndModelY)).Finish()
        .Add(out income).Alignment(TextAlignmentOptions.Midline)
            .Anchor(new Vector2(EndModelX, EndBarY), new Vector2(EndTextX, EndModelY)).Finish();
        CloseStyle();
        OnClick(OpenResearchWindow);
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.ResearchBar);
        base.Style();
        CloseStyle();
    }

    public ResearchBar Color(Color color)
    {
        income.Color(color);
        progress.Color(color);
        // The bar background uses the same color at 10% alpha.
        progress.ColorBackground(color.SetAlpha(.1f));
        return this;
    }

    public ResearchBar SetPointType(PointType pointType)
    {
        this.pointType = pointType;
        // For example, Ecology gives the key "ecologyIncome".
        incomeString = pointType.ToString().ToLowerInvariant() + "Income";
        Color(ColorByType[pointType]);
        return this;
    }

    internal void Init()
    {
        ObjectSpec current = ModelThread.model.playerData.unlockableManager.GetCurrentResearch(pointType);
        if (current != null)
        {
            gameObject.SetActive(true);
            model.Model(current);
            SetProgress(ModelThread.model.playerData.unlockableManager.GetCurrentProgress(pointType));
        }
        else
        { //nothing researching, but we have earned more of this, so let's show this bar
            // For example, the key "scienceEarned". If it exists, the bar stays in its current
            // active state with its model and progress hidden; otherwise the whole bar is hidden.
            if (ModelThread.model.playerData.values.ContainsKey(pointType.ToString().ToLowerInvariant() + "Earned"))
            {
                NothingResearching();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    public ResearchBar SetIncome(int i)
    {
        income.Text(SS.Get(incomeString).Insert(i));
        return this;
    }

    public ResearchBar SetWindow(ResearchWindow w)
    {
        window = w;
        return this;
    }

    private void OpenResearchWindow()
    {
        // Requires SetWindow to have been called before the first click; GameUI does this for the
        // ecology and science bars.
        window.Open(false);
    }

    /// <summary>
    /// Re-shows the progress bar that NothingResearching hid.
    /// </summary>
    internal void SetProgress(float p)
    {
        progress.gameObject.SetActive(true);
        progress.SetProgress(p);
    }

    /// <summary>
    /// Reactivates both the bar and its model, undoing a hidden state left by Init or
    /// NothingResearching.
    /// </summary>
    internal void SetModel(ObjectSpec spec)
    {
        gameObject.SetActive(true);
        model.gameObject.SetActive(true);
        model.Model(spec);
    }

    internal void NothingResearching()
    {
        model.gameObject.SetActive(false);
        progress.gameObject.SetActive(false);
    }
}
