using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Lists the logged message titles. Rows are pooled and reused by position.
/// </summary>
public class MessageList : UIObject
{
    private static UnityEngine.Color posColor = Utility.ColorFromHex(0x8FD67CFF);
    private static UnityEngine.Color negColor = Utility.ColorFromHex(0xD3644EFF);

    ObjectPoolContainer logRowPool;
    Layout table;
    List<LogRow> currentLogRows;
    ScrollViewWrapperPanel scrollView;
    List<LogRow.Data> lastData = null;
    ColorBlock noBackground;
    ColorBlock withBackground;
    ColorBlock selectedBackground;
    public int lastSelected = 0;
    public bool importantMessagesOnly = false;

    public MessageList() { }

    public override void CreateUI()
    {
        Add(out logRowPool).SetCreateMethod(CreateLogRow).Finish();
        currentLogRows = new List<LogRow>();
        OpenStyle(StyleSheet.MessageListBackground)
            .Add(out scrollView)
                .AddScrollBar()
                .Anchor(0, 1, 0, 1)
            .Finish()
        .CloseStyle();

        this.Add(out table)
            .Vertical()
            .Spacing(1)
            .Anchor(UIAnchor.FillHorizonatally)
        .Finish();

        scrollView.SetScrollableArea(table.rectTransform);
        table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;
        table.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
    }

    /// <summary>
    /// All three colour blocks share the row style's colours. Unselected rows get normal alpha
    /// 0.13, selected rows 0.75, and new rows keep the style's own alpha.
    /// </summary>
    public override void Style()
    {
        OpenStyle(StyleSheet.MessageListRow);
        withBackground = style.buttonColorBlock;
        CloseStyle();
        noBackground = withBackground;
        noBackground.normalColor = noBackground.normalColor.SetAlpha(0.13f);
        selectedBackground = withBackground;
        selectedBackground.normalColor = noBackground.normalColor.SetAlpha(0.75f);

    }

    private LogRow CreateLogRow()
    {
        LogRow logRow;
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.MessageListRow);

        table.Add(out logRow).Finish();
        // The row id is the message uid as a string, set in UpdateValuesModelThread. Clicking a
        // row opens that message and remembers it as selected.
        logRow.OnClick(()=>{
            OpenMessage(logRow);
            lastSelected = int.Parse(logRow.id);
        });

        CloseStyle();
        CloseStyle();
        return logRow;
    }

    /// <summary>
    /// Runs on the model thread. Row widgets are touched only inside the RenderThread.Do block.
    /// </summary>
    public void UpdateValuesModelThread()
    {
        List<LogRow.Data> data = GetMessages();
        bool matched = false;
        foreach (LogRow.Data d in data)
        {
            if (d.messageUID == lastSelected)
            {
                d.isCurrent = true;
                matched = true;
            }
        }
        // Selection is reset to 0 only when the message is gone from the log. A message hidden by
        // the filter stays selected.
        if (!matched && !ModelThread.model.playerData.logManager.IsMessageExists(lastSelected))
        {
            lastSelected = 0;
        }

        // Rows are rebuilt only when the data differs from the last build. OnDismiss clears
        // lastData so the next update always rebuilds.
        if (lastData == null || !data.ContentEquals(lastData))
        {
            lastData = data;
            RenderThread.Do(() =>
            {
                gameObject.SetActive(true);
                // Surplus rows are removed from the end and returned to the pool.
                while (currentLogRows.Count > data.Count)
                {
                    LogRow row = currentLogRows[currentLogRows.Count - 1];
                    row.PostDismiss();
                    logRowPool.ReturnToPool(row);
                    currentLogRows.RemoveAt(currentLogRows.Count - 1);
                }
                // Data is walked backwards, so row 0 shows the last entry from GetMessages.
                for (int i = data.Count - 1, j = 0; i >= 0; i--, j++)
                {
                    LogRow logRow;
                    if (currentLogRows.Count > j)
                    {
                        logRow = currentLogRows[j];
                    }
                    else
                    {
                        logRow = logRowPool.GetInstance<LogRow>();
                        currentLogRows.Add(logRow);
                        logRow.rectTransform.SetParent(table.rectTransform);
                    }
                    LogRow.Data d = data[i];
                    logRow.delete.gameObject.SetActive(false);
                    // Colour priority is: selected, then new, then plain.
                    if (d.isCurrent)
                        logRow.SetColorBlock(selectedBackground);
                    else if (d.isNew)
                        logRow.SetColorBlock(withBackground);
                    else
                        logRow.SetColorBlock(noBackground);

                    logRow.SetData(d);
                    logRow.id = d.messageUID.ToString();
                }
            });
        }
    }

    internal void AnimateDeleteAllMessagesOfType(string type)
    {
        foreach (LogRow row in currentLogRows)
            row.AnimateDeleteIfType(type);
    }

    List<LogRow.Data> GetMessages()
    {
        var dataList = ModelThread.model.playerData.logManager.GetMessages();
        List<LogRow.Data> dataOut = new List<LogRow.Data>();
        foreach (MessageData d in dataList)
        {
            // With the filter on, tidyable messages are left out.
            if (importantMessagesOnly && d.IsTidyable())
                continue;
            if (d.inserts != null)
                dataOut.Add(new LogRow.Data(SS.Get(d.id + ".title", d.inserts.SSAll().ToArray()), d.uid, true, null, 0, d.GetIcon(), d.IsHighlighted()));
            else
                dataOut.Add(new LogRow.Data(SS.Get(d.id + ".title"), d.uid, true, null, 0, d.GetIcon(), d.IsHighlighted()));
        }
        return dataOut;
    }

    /// <summary>
    /// The message is shown at once. The list and the new-message count are refreshed afterwards on
    /// the model thread.
    /// </summary>
    void OpenMessage(LogRow logRow)
    {
        if (ModelThread.model == null) return;
        SingletonPrefab<Backbone>.instance.gameUI.messageWindow.messageArea.SetMessage(ModelThread.model.playerData.logManager.GetMessage(int.Parse(logRow.id)));
        ModelThread.Do(() => 
        {
            UpdateValuesModelThread();
            ModelThread.model.playerData.logManager.RefreshNewMessageCountModel();
        });
    }

    /// <summary>
    /// Negative values map to negColor, positive to posColor, and zero to white.
    /// </summary>
    static UnityEngine.Color Col(int value)
    {
        if (value < 0)
            return negColor;
        if (value > 0)
            return posColor;
        return UnityEngine.Color.white;
    }

    public void OnDismiss()
    {
        lastData = null;
    }
}
