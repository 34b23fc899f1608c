/*
 * Shows a scrollable table of what guests have seen, with two toggles choosing between animals and
 * decorations. Model-thread code builds the rows in GetSummarisedInsights. UpdateValuesModelThread
 * hands them to the render thread only when they differ from the last set. There, a coroutine on
 * the game UI fills pooled ThoughtRow objects a few per frame. The currentlyUpdating flag blocks a
 * new update while one runs and is cleared through ModelThread.Do when the coroutine ends or
 * cannot start, while SwitchList and OnDismiss restart or invalidate this cycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public partial class ThoughtAnalysis : UIObject
{
    /// <summary>
    /// Creates ThoughtRow instances on demand through CreateLogRow; UpdateThoughts takes rows from
    /// it.
    /// </summary>
    ObjectPoolContainer logRowPool;
    Layout table;

    /// <summary>
    /// Rows already placed in the table, in display order; they are reused by index and hidden
    /// rather than removed when the list shrinks.
    /// </summary>
    private List<ThoughtRow> currentLogRows;
    private ScrollViewWrapperPanel scrollView;
    /// <summary>
    /// Last list sent for drawing, compared against fresh data to skip redundant redraws; null
    /// forces the next update to draw.
    /// </summary>
    private List<ThoughtRow.Data> lastData;
    private ColorBlock noBackground;
    private ColorBlock withBackground;

    // Update stuff
    bool currentlyUpdating;
    Coroutine currentUpdate;
    private Layout toggleContainer;
    private ToggleGroup toggleGroup;
    /// <summary>
    /// Selects which list GetSummarisedInsights counts; it matches the toggle turned on by SetOn at
    /// creation.
    /// </summary>
    private Tag currentToggle = Tag.Animals;

    enum Tag
    {
        Animals,
        Decorations
    }

    const int AnimalOrder = 0;
    /// <summary>
    /// Sort base for decoration rows, which places them after every animal key, since those range
    /// from 0 to 100.
    /// </summary>
    const int AquascapingOrder = 201;

    static Color guestColor = Utility.ColorFromHex(0x71B8CEFF);

    public override void CreateUI()
    {
        this.Add<ObjectPoolContainer>(out logRowPool).SetCreateMethod(CreateLogRow).Finish();

        currentLogRows = new List<ThoughtRow>();
        toggleGroup = gameObject.AddComponent<ToggleGroup>();

        OpenStyle(StyleSheet.DaySummaryTableBackground)
        .Add<ScrollViewWrapperPanel>(out scrollView)
            .AddScrollBar()
            .Anchor(0, 0.75f, 0, 1)
            .Offset(0, 0, 1, 0)
        .Finish()
        .CloseStyle()
        .OpenStyle(StyleSheet.ThoughtAnalysisToggles)
        .Add<Layout>(out toggleContainer)
        .Vertical()
        .Spacing(1)
        .PaddingFixed(1, 0, 0, 0)
        .Anchor(0.75f, 1, 0, 1)
        .Offset(0, 0, -1, 0)
        .Add<FlatTextToggleButton>()
            .Text(SS.Get("animalsHeading"))
            .SetOn()
            .SetToggleGroup(toggleGroup)
            .OnValueChanged(b => SwitchList(Tag.Animals, b))
            .LeftBar(5)
            .Height(50)
        .Finish()
        .Add<FlatTextToggleButton>()
            .Text(SS.Get("decorationsHeading"))
            .SetToggleGroup(toggleGroup)
            .OnValueChanged(b => SwitchList(Tag.Decorations, b))
            .LeftBar(5)
            .Height(50)
        .Finish()
        .Add<BackgroundImage>()
            .FlexibleHeight()
        .Finish()
        .Finish()
        .CloseStyle()
        ;

        // With switch-off disabled the group keeps one toggle on, so one list is always selected.
        toggleGroup.allowSwitchOff = false;

        // Turn off size fitter because otherwise the parent will always
        // resize to fit the hidden children.
        toggleContainer.contentSizeFitter.enabled = false;

        this.Add<Layout>(out table)
            .Vertical()
            .Anchor(0, 1, 0, 1)
        .Finish();

        scrollView.SetScrollableArea(table.rectTransform);

        // Lets the table grow to its rows' preferred height so the scroll view has content to
        // scroll.
        table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        table.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
    }

    void SwitchList(Tag tag, bool b)
    {
        // Only the toggle being turned on acts; the off event from the other toggle in the group
        // is ignored.
        if (b)
        {
            currentToggle = tag;
            if (currentUpdate != null && Backbone.instance.gameUI != null)
            {
                // Stops a draw of the previous list so it cannot keep writing rows. The flag is
                // then cleared on the model thread before rebuilding, since a stopped coroutine
                // never reaches its own clearing step.
                Backbone.instance.gameUI.StopCoroutine(currentUpdate);
            }
            currentUpdate = null;
            ModelThread.Do(() => 
            {
                currentlyUpdating = false;
                UpdateValuesModelThread();
            });
        }
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.DaySummaryTableHighlight);
        withBackground = style.buttonColorBlock;
        CloseStyle();

        // Same colors as the highlight block but with a transparent normal color, giving the
        // unstriped rows for alternation.
        noBackground = withBackground;
        noBackground.normalColor = new Color(0, 0, 0, 0);
    }

    ThoughtRow CreateLogRow()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.DaySummaryTableHighlight);
        table.Add<ThoughtRow>(out var row).Finish();
        CloseStyle();
        CloseStyle();

        return row;
    }

    public void UpdateValuesModelThread()
    {
        // An update already in flight is left to finish, and this call is simply dropped.
        if (currentlyUpdating)
        {
            return;
        }
        var myData = GetSummarisedInsights();

        if (lastData == null || !myData.ContentEquals(lastData))
        {
            
            lastData = myData;
            currentlyUpdating = true;
            RenderThread.Do(() =>
            {
                // If the game UI is missing or inactive no coroutine can run, so the flag is
                // released at once; lastData keeps the new list either way.
                if (Backbone.instance.gameUI != null &&
                    Backbone.instance.gameUI.gameObject.activeInHierarchy)
                {
                    currentUpdate = Backbone.instance.gameUI.StartCoroutine(UpdateThoughts(myData));
                }
                else
                {
                    currentUpdate = null;
                    ModelThread.Do(() =>
                    {
                        currentlyUpdating = false;
                    });
                }
            });
        }
    }

    IEnumerator UpdateThoughts(List<ThoughtRow.Data> data)
    {
        int counter = 0;
        // Runs to the longer of the new data and the existing rows, so surplus old rows are
        // reached and hidden.
        for (int i = 0; i < data.Count || i < currentLogRows.Count; i++)
        {
            if (i < data.Count)
            {
                var d = data[i];
                ThoughtRow row;
                if (i < currentLogRows.Count)
                {
                    row = currentLogRows[i];
                    row.gameObject.SetActive(true);
                }
                else
                {
                    row = logRowPool.GetInstance<ThoughtRow>();
                    currentLogRows.Add(row);
                    row.rectTransform.SetParent(table.rectTransform);
                }
                // Parity is an odd index XOR an even count, so the last row always gets the
                // highlight and the stripes alternate upward. With 4 rows, index 0 is transparent
                // and index 3 highlighted; with 3 rows, indices 0 and 2 are highlighted.
                if (!(i % 2 == 0) ^ data.Count % 2 == 0)
                {
                    row.Color(noBackground.normalColor);
                }
                else
                {
                    row.Color(withBackground.normalColor);
                }
                row.SetData(d);
            }
            else
            {
                if (i < currentLogRows.Count)
                {
                    var row = currentLogRows[i];

                    row.gameObject.SetActive(false);
                }
            }

            counter++;
            // Yields after every third row, spreading the work over frames.
            if (counter == 3)
            {
                counter = 0;
                yield return null;
            }
        }
        // Reached once the loop completes; it releases the flag on the model thread so the next
        // UpdateValuesModelThread call can draw.
        currentUpdate = null;

        ModelThread.Do(() =>
        {
            currentlyUpdating = false;
        });
    }

    static Color neutralColor = Utility.ColorFromHex(0xEFCB6EFF);
    static Color posColor = Utility.ColorFromHex(0x61D35BFF);
    static Color negColor = Utility.ColorFromHex(0xD3644EFF);


    /// <summary>
    /// Zero percent shows in the negative color; otherwise the color moves from neutral toward
    /// positive, so 50 sits halfway.
    /// </summary>
    private string ColorP(int p) => p == 0 ? (p + "%").ColoriseText(negColor)
                                 : (p + "%").ColoriseText(Color.Lerp(neutralColor, posColor, p / 100f));

    /// <summary>
    /// Chooses the sort block from the spec itself, so any spec with aquascaping data lands in the
    /// decoration block.
    /// </summary>
    int GetSpecOrder(ObjectSpec spec)
    {
        if (spec.aquascaping != null)
        {
            return AquascapingOrder;
        }
        return AnimalOrder;
    }

    public void OnDismiss()
    {
        // With no cached list, the next update skips the comparison and redraws even if the data
        // is unchanged.
        lastData = null;
    }

    /// <summary>
    /// Returns each tracked row to the pool after its PostDismiss and empties the list, so later
    /// updates take rows from the pool again.
    /// </summary>
    void ClearThoughts()
    {
        foreach (var log in currentLogRows)
        {
            log.PostDismiss();
            logRowPool.ReturnToPool(log);
        }

        currentLogRows.Clear();
    }

    /// <summary>
    /// Model thread. A first row counts the guests inside; then one row per spec of the chosen
    /// list (animals or decorations) standing in the aquarium, most seen first: how many stand,
    /// their prestige value and the share of those guests who have seen the spec.
    /// </summary>
    List<ThoughtRow.Data> GetSummarisedInsights()
    {
        var model = ModelThread.model;
        // Guests lacking a seen record are left out, so they count neither in the header total nor
        // in any percentage.
        var guests = model.GetObjectsByTag("guest").Where(g => g.guest != null && g.guest.seen != null).ToList();
        var counts = new AutoPrimitiveDictionary<ObjectSpec, int>();
        foreach (var o in model.objects)
        {
            // Counts per spec only objects that are placed in the world and are of the selected
            // kind.
            if (o.inGameWorld && (currentToggle == Tag.Animals ? o.animal != null : o.aquascaping != null))
            {
                counts[o.GetSpec()]++;
            }
        }

        // The header row uses order -1, so sorting keeps it above every spec row.
        var rows = new List<ThoughtRow.Data> { new ThoughtRow.Data(SS.Get("guestsInAquarium", guests.Count.ToString().ColoriseText(guestColor)), -1) };
        foreach (var spec in counts.Keys)
        {
            // Share of guests whose seen set holds this spec's id, as a rounded percent: 1 of 3
            // gives 33, and no guests gives 0 without dividing.
            int p = guests.Count == 0 ? 0 : Mathf.RoundToInt(100f * guests.Count(g => g.guest.seen.unique.ContainsKey(spec.id)) / guests.Count);
            var stats = spec.Get<AnimalStats>(Events.GetAnimalStats);
            // Specs without stats or without prestige show 0.
            int value = stats != null && stats.prestige != null ? stats.prestige.value : 0;
            // Sort key is the block plus 100 minus the share: an animal seen by 80% gets 20 and
            // one seen by 30% gets 70, so more-seen specs come first.
            rows.Add(new ThoughtRow.Data(SS.Get("thoughtInsight", counts[spec], SS.Get(spec.GetModifiedId()), value.ToStringWithSign().ColoriseText(Col(value)), ColorP(p)), GetSpecOrder(spec) + 100 - p));
        }
        // Sorts by Data.CompareTo, that is by order alone.
        rows.Sort();
        return rows;
    }

    /// <summary>
    /// Maps a prestige sign to its color; zero is white.
    /// </summary>
    static Color Col(int value)
    {
        if (value < 0)
        {
            return negColor;
        }
        else if (value > 0)
        {
            return posColor;
        }
        else
        {
            return Color.white;
        }
    }

}
