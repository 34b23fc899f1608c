/*
 * One row of an objective list: a checkbox, localized text and an info button whose hover shows a
 * tooltip. Text is built in two steps: inserts are computed on the model thread and cached in a
 * field, then the string is set on the render thread. A change in completion toggles the checkbox
 * and, while the row is visible, plays a sound and flashes the background. Objectives without
 * conditions show text only.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveRow : LayoutPanel
{
    CheckBox checkbox;
    TextWrapper text;
    FlatImageButton infoButton;
    Objective objective;
    Color highlightColor;
    Color flashColor;
    Color badFlashColor;
    string[] inserts;
    /// <summary>
    /// Tracks the checked state so SetComplete reacts only to changes.
    /// </summary>
    public bool alreadyComplete;

    public ObjectiveRow() { }

    public override void CreateUI()
    {
        base.CreateUI();
        Horizontal().DisableChildForceExpandHeight().ChildAlignment(TextAnchor.MiddleLeft).Padding(12, 12, 0, 0).Height(50);
        OpenStyle(StyleSheet.CheckBox);
        Add(out checkbox).Interactable(false).Width(26).Height(26).Finish();
        CloseStyle();
        OpenStyle(StyleSheet.ObjectiveRow);
        Add(out text).Alignment(TMPro.TextAlignmentOptions.MidlineLeft).Margin(12, 12, 0, 0).Width(219).Height(50).Finish();
        CloseStyle();
        OpenStyle(StyleSheet.InfoButton);
        Add(out infoButton)
            .Image("info", 0.6f)
            .OnHoverOver(OnHoverOver)
            .OnHoverOut(OnHoverOut)
            .Width(26).Height(26).Finish();
        CloseStyle();
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.ObjectiveRow);
        highlightColor = style.backgroundColor;
        flashColor = style.toggleOnColor;
        badFlashColor = Utility.ColorFromHex(0x994747FF);
        base.Style();
        CloseStyle();
    }

    internal void SetObjectiveRenderThread(Objective objective, bool alreadyChecked)
    {
        gameObject.SetActive(true);

        this.objective = objective;
        ModelThread.Do(() =>
        {
            // The reset is queued on the model thread before UpdateText's own model work, so the
            // new objective's inserts are computed afresh.
            inserts = null;
        });
        // Blanks the old text until the queued render update arrives.
        text.Text(string.Empty);
        UpdateText();

        if (objective.conditions == null)
        {
            checkbox.gameObject.SetActive(false);
            infoButton.gameObject.SetActive(false);
        }
        else
        {
            checkbox.gameObject.SetActive(true);
            infoButton.gameObject.SetActive(true);
            checkbox.SetChecked(alreadyChecked, false);
        }
        alreadyComplete = alreadyChecked;
    }

    public void UpdateText()
    {
        // Local copies keep this request bound to the current objective, even if another is set
        // before the queued work runs.
        Objective cachedObjective = objective;
        string id = cachedObjective.id;
        ModelThread.Do(() =>
        {
            bool updateInserts;
            if(cachedObjective.HasInserts(out updateInserts))
            {
                // Inserts are recomputed when the objective asks for it or nothing is cached;
                // otherwise the cached array is reused.
                if (updateInserts || inserts == null)
                    inserts = cachedObjective.GetInserts(ModelThread.model);

                // Captured so the render closure uses this array even if the field changes later.
                var cachedInserts = inserts;
                RenderThread.Do(() =>
                {
                    text.Text(SS.Get(id, cachedInserts));
                });
            }
            else
            {
                RenderThread.Do(() =>
                {
                    text.Text(SS.Get(id));
                });
            }
        });
    }

    internal void SetBackgroundHighlight(bool v)
    {
        // Turning the highlight off keeps the color but makes it fully transparent.
        if (v)
            background.color = highlightColor;
        else
            background.color = highlightColor.SetAlpha(0);
    }

    internal void SetComplete(bool value)
    {
        // Rows without conditions never change their check state.
        if (objective.conditions == null)
            return;

        // Only a change acts. Sound and flash are skipped while the row is hidden, but the state
        // still updates.
        if (value && !alreadyComplete)
        {
            alreadyComplete = true;
            checkbox.SetChecked(true, false);
            if (gameObject.activeInHierarchy)
            {
                SingletonPrefab<Backbone>.instance.PlaySound("objective_complete");
                UITransitions.Flash(background, flashColor, 0.2f);
            }
        }
        else if (!value && alreadyComplete)
        {
            alreadyComplete = false;
            checkbox.SetChecked(false, false);
            if (gameObject.activeInHierarchy)
            {
                SingletonPrefab<Backbone>.instance.PlaySound("objective_incomplete");
                UITransitions.Flash(background, badFlashColor, 0.2f);
            }
        }
    }

    void OnHoverOver()
    {
        // Registers the row with the tooltip at once; the text follows after the model-thread
        // lookup.
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetPreReference(this);
        ModelThread.Do(() =>
        {
            bool updateInserts;
            if (objective.HasInserts(out updateInserts))
            {
                // Hover always computes fresh inserts and leaves the row's cache alone.
                string[] inserts = objective.GetInserts(ModelThread.model);
                RenderThread.Do(() =>
                {
                    SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(SS.Get(objective.id + ".tooltip", inserts), this);
                });
            }
            else
            {
                RenderThread.Do(() =>
                {
                    SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(SS.Get(objective.id + ".tooltip"), this);
                });
            }
        });

        // Marks the scenario as hovered, when a model exists.
        if(ModelThread.model != null)
        {
            ModelThread.model.playerData.scenario.didHover = true;
        }
    }

    void OnHoverOut()
    {
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
    }
}
