/*
 * Shows a scrolling table with one row per animal object and, when the animal has a host, the
 * object hosting it. AnimalWindow.UpdateValues reads the model's animals and sorts them by spec
 * id. For each animal it reuses the row already mapped to it or pulls a new one from a pool, then
 * orders and stripes the rows and returns rows whose animals dropped out. Each AnimalRow keeps the
 * animal given by SetAnimal. In its own UpdateValues it builds a RowData snapshot on the model
 * thread and updates its widgets on the render thread only when that snapshot differs from the
 * last one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimalRow : LayoutPanel {
    private ObjectButton portrait;
    private TextWrapper animalName;
    private ObjectButton tankPortrait;
    private TextWrapper tankName;
    private StickerGrid stickerGrid;

    private ObjectData currentAnimal;

    private RowData oldData;

    /// <summary>
    /// Snapshot of what a row displays; its equality decides whether the render step can be
    /// skipped. tankData stays null when the animal has no host object.
    /// </summary>
    public class RowData : IEquatable<RowData> {
        public ObjectButton.Data portraitData;
        public ObjectButton.Data tankData;
        public RowData(ObjectData o) {
            portraitData = new ObjectButton.Data(o);
            tankData = o.hosting.hostObject == null ? null : new ObjectButton.Data(o.hosting.hostObject);
        }

        public bool Equals(RowData other) {
            if (other == null) return false;
            // Static object.Equals treats two null tankData values as equal and a null against a
            // non-null one as unequal.
            return Equals(portraitData, other.portraitData) && Equals(tankData, other.tankData);
        }
        public override int GetHashCode() {
            int hash = 17;
            hash = hash * 23 + portraitData.GetHashCode();
            hash = hash * 23 + (tankData == null ? 0 : tankData.GetHashCode());
            return hash;
        }
    }


    public override void CreateUI() {
        base.CreateUI();
        // Row layout, 55 high: portrait 55 wide, name 200, host portrait 55, host name 160, then
        // the sticker grid, whose huge flexible width takes whatever space remains.
        Horizontal().Height(55);
        // Styles form a stack: AnimalRow stays open until the CloseStyle after the sticker grid,
        // and Portrait is pushed and popped around each portrait.
        OpenStyle(StyleSheet.AnimalRow);
        OpenStyle(StyleSheet.Portrait);
        Add(out portrait).RemoveText().SetMaskable().Width(55).Finish();
        CloseStyle();
        Add(out animalName).Margin(left: 6).Alignment(TMPro.TextAlignmentOptions.MidlineLeft).Width(200).Finish();
        OpenStyle(StyleSheet.Portrait);
        Add(out tankPortrait).RemoveText().SetMaskable().Width(55).Finish();
        CloseStyle();
        Add(out tankName).Margin(left: 6).Alignment(TMPro.TextAlignmentOptions.MidlineLeft).Width(160).Finish();
        Add(out stickerGrid).FlexibleWidth(10000).Finish();
        CloseStyle();
        height = UIKit.ScaleYDimension(55);
    }
    private float height;
    public override void Style() {
        // Pushing the background style before base.Style makes the base styling pick it up.
        OpenStyle(StyleSheet.AnimalRowBackground);
        base.Style();
        CloseStyle();
    }

    public void SetAnimal(ObjectData o) {
        currentAnimal = o;
    }

    public void UpdateValues() {
        // Copied into a local so that a SetAnimal call made before the queued work runs does not
        // change which animal this pass reads.
        ObjectData cachedAnimal = currentAnimal;
        ModelThread.Do(() => {
            RowData newData = new RowData(cachedAnimal);
            // oldData starts null and Equals(null) is false, so the first call always renders.
            // After that, an unchanged snapshot ends the work before anything is queued for the
            // render thread.
            if (!newData.Equals(oldData)) {
                oldData = newData;
            }
            else {
                return;
            }
            RenderThread.Do(() => {
                portrait.SetData(newData.portraitData);
                animalName.Text(newData.portraitData.name);
                if (newData.tankData != null) {
                    tankPortrait.canvasGroup.alpha = 1;
                    tankPortrait.SetData(newData.tankData);
                    tankName.Text(newData.tankData.name);
                    tankName.canvasGroup.alpha = 1;
                }
                else {
                    tankPortrait.canvasGroup.alpha = 0;
                    tankName.canvasGroup.alpha = 0;
                }
            });
        });
    }

    void Update() {
        if (IsOnScreen()) {
            canvasGroup.alpha = 1;
        }
        else {
            canvasGroup.alpha = 0;
        }
    }

    private bool IsOnScreen() {
        return false;
    }
}

public class AnimalWindow : Layout, IWindow {
    public ScrollViewWrapperPanel scrollView;
    private ObjectPoolContainer rowPool;
    public LayoutPanel table;
    private Dictionary<ObjectData, AnimalRow> rowByAnimal = new Dictionary<ObjectData, AnimalRow>();

    public override void CreateUI() {
        base.CreateUI();
        Anchor(UIAnchor.Center).Pivot(UIAnchor.BottomCenter);
        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Add(out rowPool).SetCreateMethod(CreateRow).Finish();
        
        // Window column, 686 wide: a 2-high top line, a 73-high title bar whose dismiss action
        // calls Dismiss, and a 509-high scroll area.
        Vertical()
			.DisableChildForceExpandHeight()
			.ChildAlignment(TextAnchor.UpperLeft)
			.Width(686)
				.OpenStyle(StyleSheet.WindowTopLine)
					.Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.Top).Finish()
				.CloseStyle()
				.OpenStyle(StyleSheet.TitleBar)
					.Add<TitleBar>()
						.Text(SS.Get("animalWindowTitle"))
						.OnDismiss(Dismiss)
						.Height(73)
						.Finish()
				.CloseStyle()
				.OpenStyle(StyleSheet.MessageAreaBackground)
					.Add(out scrollView).AddScrollBar(18).Height(509).Finish()
				.CloseStyle()
			.Finish();
        // The table is added here and then handed to the scroll view as its scrollable content.
        // The MinSize vertical fit lets its height grow with its rows, so the scroll range follows
        // the row count.
        Add(out table).Vertical().Anchor(UIAnchor.Top).Finish();
        scrollView.SetScrollableArea(table.rectTransform);
        table.contentSizeFitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.MinSize;
    }

    public override void Style() {
        base.Style();
    }
    /// <summary>
    /// Create method for the row pool: each new row is built inside the table under two style
    /// pushes, which are popped in reverse before returning.
    /// </summary>
    private AnimalRow CreateRow() {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.DaySummaryTableHighlight);
        AnimalRow row;
        table.Add(out row).Finish();
        CloseStyle();
        CloseStyle();
        return row;
    }

    public override void Dismiss() {
        SingletonPrefab<Backbone>.instance.gameUI.windowManager.DismissSingleWindow(this);
    }

    public bool dismissable {
        get { return true; }
    }

    public bool immobile {
        get { return false; }
    }

    public void PostDismiss() {  }

    public void UpdateValues() {
        
        // Sorting by specId groups animals of one spec. List.Sort is not stable, so animals
        // sharing a spec id can trade places between calls.
        List<ObjectData> animals = ModelThread.model.GetObjectsByHasSpec("animal");
        animals.Sort((ObjectData obj1, ObjectData obj2) => {
            return obj1.specId.CompareTo(obj2.specId);
        });
        int index = 0;
        foreach (ObjectData animal in animals) {
            // Animals flagged isFromMessage get no row; if one already has a row, the cleanup loop
            // below returns it.
            if (animal.isFromMessage) continue;

            AnimalRow row;
            // A row is fetched from the pool and bound to an animal only once; later calls reuse
            // the mapped row and only refresh it.
            if (!rowByAnimal.TryGetValue(animal, out row)) {
                row = rowPool.GetInstance<AnimalRow>();
                row.rectTransform.SetParent(table.rectTransform);
                rowByAnimal[animal] = row;
                row.SetAnimal(animal);
            }

            row.UpdateValues();

            // index counts only listed animals, so sibling order matches the sorted list; the
            // index is set only when it differs.
            if (row.rectTransform.GetSiblingIndex() != index) {
                row.rectTransform.SetSiblingIndex(index);
            }

            // Even positions show their background, giving alternating stripes: rows 0, 2 and 4
            // are filled, while 1 and 3 are not.
            row.background.enabled = (index % 2 == 0);

            index++;
        }

        // Rows of animals no longer listed go back to the pool, as in ManageStaffTab.
        foreach (ObjectData animal in new List<ObjectData>(rowByAnimal.Keys)) {
            // The keys are copied into a new list before this loop because entries are removed
            // during it; animals.Contains is a linear search for each mapped row.
            if (animal.isFromMessage || !animals.Contains(animal)) {
                rowPool.ReturnToPool(rowByAnimal[animal]);
                rowByAnimal.Remove(animal);
            }
        }

        // Scroll speed is 3.3% of the larger of the table and viewport heights, rounded: a
        // 1200-high table over the 509 viewport gives 40.
        scrollView.SetScrollSpeed(Mathf.RoundToInt(Mathf.Max(table.rectTransform.rect.size.y, scrollView.rectTransform.rect.size.y) * 0.033f));
    }

    public void OnOpen() {
        
    }

    GameObject IWindow.gameObject {
        get { return base.gameObject; }
    }
}
