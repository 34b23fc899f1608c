/*
 * Renders a cashflow table as pooled text rows, one per entry in rowStrings, with each day of
 * money history appended as a further column. CreateUI creates the rows in rowStrings order, so
 * rows[i] always pairs with rowStrings[i]. UpdateValues reads the history on the model thread and,
 * only when it has changed, rewrites every row on the render thread. Each cell comes from
 * GetRowData, which maps a row index to a sum of MoneyType entries. GetMoneyString then blanks
 * zero amounts and colours the rest by sign.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CashflowContent : LayoutPanel
{
    /// <summary>
    /// Indent in em of the first day column; each further day moves right by NextIndent, so the
    /// columns sit at 54, 78, 102 em and so on.
    /// </summary>
    const float FirstIndent = 54;
    const float NextIndent = 24;

    static string[] rowStrings = new string[]
        {
            "cashflowHeading0",
            "cashflowHeading1",
            "cashflowHeading2",
            "cashflowHeading3",
            "cashflowHeading4",
            "cashflowHeading5",
            "cashflowHeading6",
            "cashflowHeading0",
            "cashflowHeading0",
            "cashflowHeading8",
            "cashflowHeading9",
            "cashflowHeading10",
            "cashflowHeading11"
        };

    /// <summary>
    /// Pool whose factory is CreateRow; CreateUI takes one row from it per heading and keeps them
    /// in rows.
    /// </summary>
    ObjectPoolContainer rowPool;
    List<TextWrapperPanel> rows = new List<TextWrapperPanel>();

    Color positiveColor = Utility.ColorFromHex(0xa2ff26ff);
    Color negativeColor = Utility.ColorFromHex(0xff3333ff);

    public override void CreateUI()
    {
        base.CreateUI();

        Add(out rowPool).SetCreateMethod(CreateRow).Finish();

        Vertical().DisableChildForceExpandHeight().Height(614);

        for (int i = 0; i < rowStrings.Length; i ++)
        {
            TextWrapperPanel row = rowPool.GetInstance<TextWrapperPanel>();
            rows.Add(row);
            row.rectTransform.SetParent(rectTransform, false);

            // Stripes alternate so that the last row is always highlighted. With 13 rows the
            // length is odd, the XOR reduces to "i is odd", and rows 0, 2, …, 12 keep their image.
            // An even count would flip this to the odd rows.
            if ((i % 2 != 0) ^ (rowStrings.Length % 2 == 0))
            {
                row.image.enabled = false;
            }
            else
            {
                row.image.enabled = true;
            }
        }
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.StaffContentBackground);
        base.Style();
        CloseStyle();
    }

    /// <summary>
    /// The three styles are closed in the same number as opened, so the style stack is left as it
    /// was found.
    /// </summary>
    private UIObject CreateRow()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.DaySummaryTableHighlight);
        OpenStyle(StyleSheet.CashflowText);

        TextWrapperPanel row;
        Add(out row).Alignment(TMPro.TextAlignmentOptions.MidlineLeft).Margin(20, 0, 0, 0).Height(33).Finish();

        CloseStyle();
        CloseStyle();
        CloseStyle();

        return row;
    }

    internal void UpdateValues()
    {
        // Model data is read only inside ModelThread.Do, and row text is written only inside
        // RenderThread.Do. The history list and first day are captured for the render closure.
        ModelThread.Do(() =>
        {
            if (ModelThread.model.playerData.resources.IsMoneyHistoryChanged())
            {
                var allHistories = ModelThread.model.playerData.resources.GetMoneyHistory();
                var firstDay = ModelThread.model.playerData.resources.GetFirstDayOfHistory();
                RenderThread.Do(() =>
                {
                    for (int i = 0; i < rowStrings.Length; i++)
                    {
                        rows[i].Text(GenerateRowText(i, allHistories, firstDay));
                    }
                });
            }
        });
    }

    private string GenerateRowText(int i, List<AutoPrimitiveDictionary<ResourceData.MoneyType, int>> allHistories, int firstDay)
    {
        var text = SS.Get(rowStrings[i]);
        float indent = FirstIndent;
        // Each history entry adds one indented cell. Example: firstDay 3 with two entries gives
        // day 3 at 54em and day 4 at 78em.
        for (int d = 0; d < allHistories.Count; d++)
        {
            text += GetIndent(indent, GetRowData(i, allHistories[d], firstDay + d));
            indent += NextIndent;
        }
        return text;
    }

    private string GetIndent(float indent, string data)
    {
        return string.Format("<indent={0}em>{1}</indent>", indent, data);
    }

    /// <summary>
    /// Rows 4, 8 and 10 and any index past 12 fall through to an empty cell. Costs are added, never
    /// subtracted, so net figures rely on cost entries carrying their own sign: food sales 200 and
    /// food costs -80 show 120 on row 2.
    /// </summary>
    private string GetRowData(int i, AutoPrimitiveDictionary<ResourceData.MoneyType, int> dayHistory, int day)
    {
        if (i == 0)
        {
            return SS.Get("dayX", day);
        }
        else if (i == 1)
        {
            return GetMoneyString(dayHistory[ResourceData.MoneyType.EntranceTickets]);
        }
        else if (i == 2)
        { 
            return GetMoneyString(dayHistory[ResourceData.MoneyType.FoodAndDrinkSales] + dayHistory[ResourceData.MoneyType.FoodAndDrinkCosts]);
        }
        else if (i == 3)
        { 
            return GetMoneyString(dayHistory[ResourceData.MoneyType.GiftShopSales] + dayHistory[ResourceData.MoneyType.GiftShopCosts]);
        }
        else if (i == 5)
        { 
            return GetMoneyString(dayHistory[ResourceData.MoneyType.StaffSalaries]);
        }
        else if (i == 6)
        { 
            return GetMoneyString(dayHistory[ResourceData.MoneyType.AnimalFood]);
        }
        else if (i == 7)
        { 
            return string.Empty;
        }
        else if (i == 9)
        { 
            // Row 9 sums all revenue and expense entries; row 12 adds building spending on top of
            // that.
            return GetMoneyString(GetRevenue(dayHistory) + GetExpenses(dayHistory));
        }
        else if (i == 11)
        { 
            return GetMoneyString(dayHistory[ResourceData.MoneyType.Building]);
        }
        else if (i == 12)
        { 
            return GetMoneyString(GetRevenue(dayHistory) + GetExpenses(dayHistory) + dayHistory[ResourceData.MoneyType.Building]);
        }
        return string.Empty;
    }

    private string GetMoneyString(int i)
    {
        // A zero amount leaves the cell blank rather than printing a zero.
        if (i == 0)
        {
            return string.Empty;
        }
        return Utility.GetMoneyString(i, 0.8f).ColoriseText(i >= 0? positiveColor: negativeColor);
    }

    private int GetExpenses(AutoPrimitiveDictionary<ResourceData.MoneyType, int> dayHistory)
    {
        return dayHistory[ResourceData.MoneyType.StaffSalaries] + 
            dayHistory[ResourceData.MoneyType.AnimalFood] + 
            dayHistory[ResourceData.MoneyType.FoodAndDrinkCosts] + 
            dayHistory[ResourceData.MoneyType.GiftShopCosts];
    }

    private int GetRevenue(AutoPrimitiveDictionary<ResourceData.MoneyType, int> dayHistory)
    {
        return dayHistory[ResourceData.MoneyType.EntranceTickets] +
            dayHistory[ResourceData.MoneyType.FoodAndDrinkSales] +
            dayHistory[ResourceData.MoneyType.GiftShopSales];
    }

    internal void PostDismiss()
    {
    }
}
