/*
 * Shows a scrollable table of prestige thoughts, one row per group with its signed total and guest
 * count. On the model thread, UpdateValuesModelThread builds this summary; when it differs from
 * the last one, it starts a coroutine on the game UI that fills or hides pooled rows, three per
 * frame. The currentlyUpdating flag is set and cleared on the model thread and stops a second
 * update from starting while one runs. OnDismiss clears lastData, so the next update always
 * rebuilds the rows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using TMPro;
using UnityEngine.UI;
using System.Linq;

public class RecentThoughts : UIObject {
  ObjectPoolContainer logRowPool;
  Layout table;
  List<ThoughtRow> currentLogRows;
  ScrollViewWrapperPanel scrollView;
  List<ThoughtRow.Data> lastData;
  ColorBlock noBackground;
  ColorBlock withBackground;

  static Color guestColor = Utility.ColorFromHex(0x71B8CEFF);
  static Color posColor = Utility.ColorFromHex(0x8FD67CFF);
  static Color negColor = Utility.ColorFromHex(0xD3644EFF);

  private bool currentlyUpdating = false;
  private Coroutine currentUpdate;

  public override void CreateUI() {
    Add(out logRowPool);
    logRowPool.SetCreateMethod(CreateLogRow);
    logRowPool.Finish();

    currentLogRows = new List<ThoughtRow>();
    OpenStyle(StyleSheet.DaySummaryTableBackground);
    Add(out scrollView).AddScrollBar(18).Anchor(0, 1, 0, 1).Finish();
    CloseStyle();
    Add(out table).Vertical().Anchor(UIAnchor.TopRight).Finish();
    scrollView.SetScrollableArea(table.rectTransform);
    table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    table.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
  }

  public override void Style() {
    OpenStyle(StyleSheet.DaySummaryTableHighlight);
    withBackground = style.buttonColorBlock;
    CloseStyle();
    // ColorBlock is a struct, so noBackground is a separate copy of withBackground with only its
    // normal colour made transparent.
    noBackground = withBackground;
    noBackground.normalColor = new Color(0, 0, 0, 0);
  }

  ThoughtRow CreateLogRow() {
    OpenStyle(StyleSheet.GameUI);
    OpenStyle(StyleSheet.DaySummaryTableHighlight);
    table.Add(out ThoughtRow row).Finish();
    CloseStyle();
    CloseStyle();
    return row;
  }

  public void UpdateValuesModelThread() {
    if (currentlyUpdating) {
      return;
    }

    var thisThread = GetSummarisedThoughts();
    if (lastData == null || !thisThread.ContentEquals(lastData)) {
      lastData = thisThread;
      currentlyUpdating = true;
      RenderThread.Do(() => {
        // If the game UI is missing or inactive, no rows change and the flag is cleared on the
        // model thread. lastData keeps the new value, so the same data is not tried again until it
        // changes or OnDismiss runs.
        if (SingletonPrefab<Backbone>.instance.gameUI != null && SingletonPrefab<Backbone>.instance.gameUI.gameObject.activeInHierarchy) {
          currentUpdate = SingletonPrefab<Backbone>.instance.gameUI.StartCoroutine(UpdateThoughts(thisThread));
        }
        else {
          currentUpdate = null;
          ModelThread.Do(() => {
            currentlyUpdating = false;
          });
        }
      });
    }
  }

  IEnumerator UpdateThoughts(List<ThoughtRow.Data> data) {
    int updatesPerFrame = 3;
    var updatesThisFrame = 0;
    // Runs to the larger of the two counts: rows past the end of data are deactivated but stay in
    // currentLogRows for reuse.
    for (int i = 0; i < data.Count || i < currentLogRows.Count; i++) {
      if (i < data.Count) {
        var row = data[i];
        ThoughtRow thoughtRow;
        if (i < currentLogRows.Count) {
          thoughtRow = currentLogRows[i];
          thoughtRow.gameObject.SetActive(true);
        }
        else {
          thoughtRow = logRowPool.GetInstance<ThoughtRow>();
          currentLogRows.Add(thoughtRow);
          thoughtRow.rectTransform.SetParent(table.rectTransform);
        }
        // Stripes count from the bottom, so the last row always gets the highlight. With 4 rows, i
        // = 0 gives false ^ true (no background) and i = 3 gives true ^ true = false (background).
        // With 3 rows, i = 2 gives false ^ false (background).
        if ((i % 2 != 0) ^ data.Count % 2 == 0) {
          thoughtRow.Color(noBackground.normalColor);
        }
        else {
          thoughtRow.Color(withBackground.normalColor);
        }
        thoughtRow.SetData(row);

      }
      else if (i < currentLogRows.Count) {
        var row = currentLogRows[i];
        row.gameObject.SetActive(false);
      }
      updatesThisFrame++;
      // Every iteration counts, hidden rows included, so at most three rows change per frame.
      if (updatesThisFrame == updatesPerFrame) {
        updatesThisFrame = 0;
        yield return null;
      }
    }
    currentUpdate = null;
    // The flag is cleared through ModelThread.Do because it is read on the model thread.
    ModelThread.Do(() => {
      currentlyUpdating = false;
    });
  }

  /// <summary>
  /// This must be run on the Model thread
  /// </summary>
  private List<ThoughtRow.Data> GetSummarisedThoughts() {
    var grouped = ModelThread.model.playerData.prestigeList.GetGroupedThoughts();
    var thisThread = new List<ThoughtRow.Data>();
    // For each group, the thought values are summed and its entries counted. The row text combines
    // the signed, coloured total and prestige sprite, the key and the coloured guest count. The
    // negated total is passed as the row's second value, and Sort then uses Data's own ordering.
    foreach (var key in grouped.Keys) {
      var total = 0;
      var guestCounter = 0;
      foreach (var thought in grouped[key]) {
        total += thought.value;
        guestCounter++;
      }
      thisThread.Add(new ThoughtRow.Data(
          "{0}: {1}    {2}".Insert(total.ToStringWithSign().ColoriseText(Col(total)) + Utility.PointSprite(PointType.Prestige),
          key, SS.Get("thoughtGuestCount", guestCounter).ColoriseText(guestColor)),
          -total));
    }
    thisThread.Sort();
    return thisThread;
  }

  /// <summary>
  /// NOT thread safe.
  /// </summary>
  public void OnDismiss() {
    // This data object was getting passed to the model thread and updated
    // in such a way that a message was never sent to update the view
    // Simple workaround is just to make sure the lists get rebuilt when
    // the page is re-opened.
    lastData = null;
  }

  private void ClearThoughts() {
    // Each row gets PostDismiss before it returns to the pool, and the list is emptied so
    // UpdateThoughts takes new rows from the pool next time.
    foreach (var item in currentLogRows) {
      item.PostDismiss();
      logRowPool.ReturnToPool(item);
    }
    currentLogRows.Clear();
  }

  /// <summary>
  /// Returns negColor below zero, posColor above zero and white for exactly zero.
  /// </summary>
  private static Color Col(int value) {
    if (value < 0) {
      return negColor;
    }
    if (value > 0) {
      return posColor;
    }
    return Color.white;
  }
}
