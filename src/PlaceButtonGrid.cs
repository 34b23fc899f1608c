/*
 * Build-menu grid that lists object specs as place buttons grouped under category labels, with a
 * search field above a scroll view. Buttons come from a pool and are cached per spec, so a spec
 * keeps the same button across rebuilds. ShowSpecs, run as the build window's
 * setUpCategoriesCoroutine, clears the grid, sorts specs by menu-tag order and adds a label
 * whenever the category changes, followed by that category's unlocked specs. Search text is
 * matched on the model thread and shown on the render thread, replacing any rebuild still running.
 * Clicking a button selects the place tool with its spec, or the paint tool with its theme for
 * paint specs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PlaceButtonGrid : UIObject
{
    public List<ObjectInfoButton> infoButtons = new List<ObjectInfoButton>();
    OnceLayout placeButtonGrid;
    ObjectPoolContainer placeButtonPool;
    Spacer cachedInfoButtonContainer;
    HoverBackgroundImage inputWrapperPanel;
    ObjectPoolContainer categoryButtonPool;
    ObjectPoolContainer horizontalLayoutPool;
    ScrollViewWrapper scrollView;
    InputWrapper inputWrapper;
    SpecSearch specSearch;
    Dictionary<ObjectSpec, ObjectInfoButton> infoButtonBySpec = new Dictionary<ObjectSpec, ObjectInfoButton>();
    string lastSearch;

    public override void CreateUI()
    {
        Anchor(UIAnchor.Center).Pivot(UIAnchor.Center);
        Add<ObjectPoolContainer>(out placeButtonPool).SetCreateMethod(CreatePlaceButton).Finish();
        Add<ObjectPoolContainer>(out categoryButtonPool).SetCreateMethod(CreateCategoryLabel).Finish(); 
        Add<ObjectPoolContainer>(out horizontalLayoutPool).SetCreateMethod(CreateHorizontalLayout).Finish();
        Add<Spacer>(out cachedInfoButtonContainer).Finish();
        // This inactive container parks place buttons that are off the grid.
        cachedInfoButtonContainer.gameObject.SetActive(false);

        OpenStyle(StyleSheet.PlaceButtonGridBackground)
        .Add<LayoutPanel>().Vertical().DisableChildForceExpandHeight()
        .Padding(60,42,60,60).Height(864).Width(1045)
        .OpenStyle(StyleSheet.Search)
            .Add<HoverBackgroundImage>(out inputWrapperPanel).Tooltip("searchTooltip").FlexibleWidth(1f).Height(39f)
                .Add<InputWrapper>(out inputWrapper).Placeholder(SS.Get("searchPlaceholder")).OnSelect(OnSearchChanged).OnValueChanged(OnSearchChanged)
                    .Anchor(UIAnchor.Center).Width(929f).Height(25f).X(7f).Y(-11f)
                .Finish()
            .Finish()
        .CloseStyle()
        .Add<Spacer>().Height(6).Finish()
        .OpenStyle(StyleSheet.PlaceButtonGridScrollView)
            .Add<ScrollViewWrapper>(out scrollView).AddScrollBar(18).SetMovementType(ScrollRect.MovementType.Clamped)
                .PreferredHeight(734)
            .Finish()
        .CloseStyle()
        .Finish()
        .CloseStyle();

        // The grid is created outside the styled panel and then given to the scroll view as its
        // scrollable content.
        Add<OnceLayout>(out placeButtonGrid).Spacing(10).Anchor(UIAnchor.UpperCenter).Finish();
        scrollView.SetScrollableArea(placeButtonGrid.rectTransform);

        specSearch = new SpecSearch();
    }

    internal bool IsSearchMode()
    {
        // Search mode requires both a visible search field and an open grid.
        return inputWrapperPanel.gameObject.activeSelf && IsOpen();
    }

    public override void Style()
    {
    }

    ObjectInfoButton CreatePlaceButton()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.BuildGridButtons);
        ObjectInfoButton button;
        placeButtonPool.Add<ObjectInfoButton>(out button).SetMaskable().OnClick(() => {
            // The spec is looked up by button.id at click time; GetButton sets that id.
            ObjectSpec spec = Backbone.instance.store.allObjectSpecs[button.id];
            Backbone.instance.gameUI.buildWindow.DeselectAllTools();
            // A spec with a paint entry selects PaintTool instead of PlaceTool.
            if (spec.paint == null) {
                Backbone.instance.gameUI.buildWindow.SetToolOnOff(PlaceTool.instance, true);
                PlaceTool.instance.SetCurrentSpec(Backbone.instance.store.allObjectSpecs[button.id]);
            } else {
                Backbone.instance.gameUI.buildWindow.SetToolOnOff(PaintTool.instance, true);
                PaintTool.instance.SetTheme(spec.paint.theme);
            }
        }).Finish();
        CloseStyle();
        CloseStyle();
        return button;
    }

    TextWrapper CreateCategoryLabel()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.BuildGridButtons);
        OpenStyle(StyleSheet.CategoryButtons);
        TextWrapper label;
        categoryButtonPool.Add<TextWrapper>(out label).Alignment(TMPro.TextAlignmentOptions.MidlineLeft).PreferredHeight(20).Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        return label;
    }

    internal bool IsOpen()
    {
        // A zero alpha counts as closed even while the object is active.
        return gameObject.activeInHierarchy && canvasGroup.alpha > 0;
    }

    OnceGridLayout CreateHorizontalLayout()
    {
        OpenStyle(StyleSheet.GameUI);
        OnceGridLayout panel;
        horizontalLayoutPool.Add<OnceGridLayout>(out panel).FixedSpacing(2).CellSize(307,166).Columns(3).Finish();
        CloseStyle();
        return panel;
    }

    public IEnumerator SetUpCategories(string buttonName, bool scrollToTop = false)
    {
        // Passes false for scrollToTop, so the scroll position is kept.
        yield return ShowSpecs(Backbone.instance.store.GetSpecsWithMenuButton(buttonName), false);
    }
    void OnSearchChanged(string search)
    {
        // Lowercasing means a change in letter case alone is not a new search; null passes through
        // unchanged.
        if (search != null) {
            search = search.ToLowerInvariant();
        }
        // The same text arriving again, for example from OnSelect after OnValueChanged, skips the
        // search.
        if (search == lastSearch) { return; }
        lastSearch = search;
        ModelThread.Do(()=> {
            HashSet<ObjectSpec> searchResults = specSearch.Search(search);
            RenderThread.Do(()=>{
                // Stopping the running rebuild keeps two ShowSpecs runs from filling the grid at
                // the same time.
                if (Backbone.instance.gameUI.buildWindow.setUpCategoriesCoroutine != null)
                    Backbone.instance.gameUI.buildWindow.StopCoroutine(Backbone.instance.gameUI.buildWindow.setUpCategoriesCoroutine);
                Backbone.instance.gameUI.buildWindow.setUpCategoriesCoroutine = ShowSpecs(searchResults, true);
                Backbone.instance.gameUI.buildWindow.StartCoroutine(Backbone.instance.gameUI.buildWindow.setUpCategoriesCoroutine);
            });
        });
    }

    public IEnumerator ShowSpecs(HashSet<ObjectSpec> specs, bool scrollToTop = false)
    {
        // With no model nothing is shown, but the coroutine field is still cleared at the end.
        if (ModelThread.model != null) {
            if (scrollToTop) {
                scrollView.ScrollToTop();
            }
            ReturnCategoryButtonsToPool();
            ReturnPlaceButtonsToPool();
            placeButtonGrid.ResetLayout();
            List<ObjectSpec> listGroupedByCategory = specs.OrderBy(s => {
                return Backbone.instance.store.GetMenuTagOrder(s.menuTag);
            }).ToList();
            string lastCategory = null;
            List<ObjectSpec> unlockedList = new List<ObjectSpec>();
            foreach (ObjectSpec spec in listGroupedByCategory) {
                if (ModelThread.model.playerData.unlockableManager.IsUnlocked(spec)) {
                    string thisCategory = spec.GetMenuTag();
                    // For sorted categories A, A, B: label A is added, both A buttons are flushed
                    // when B appears, label B follows, and B's buttons are flushed after the loop.
                    // Locked specs add neither a label nor a button, so a category with only
                    // locked specs gets no label.
                    if (lastCategory == null || thisCategory != lastCategory) {
                        if (unlockedList.Count > 0) {
                            yield return SetupPlaceButtonsForGrid(unlockedList);
                            unlockedList.Clear();
                        }
                        TextWrapper label = categoryButtonPool.GetInstance<TextWrapper>();
                        label.Text(SS.Get(thisCategory));
                        placeButtonGrid.AddUIObject(label, 24, false);
                        lastCategory = thisCategory;
                    }
                    unlockedList.Add(spec);
                }
            }
            if (unlockedList.Count > 0) {
                yield return SetupPlaceButtonsForGrid(unlockedList);
                unlockedList.Clear();
            }
            // Scroll speed is 3.3% of the larger of the content and viewport heights; content 2000
            // high gives 66.
            scrollView.SetScrollSpeed(Mathf.RoundToInt(Mathf.Max(placeButtonGrid.rectTransform.rect.size.y, scrollView.rectTransform.rect.size.y) * 0.033f));
        }
        Backbone.instance.gameUI.buildWindow.setUpCategoriesCoroutine = null;
    }

    internal IEnumerator Refresh()
    {
        // Counts are updated five buttons per frame to spread the work.
        int yieldCount = 0;
        foreach (ObjectInfoButton button in infoButtons) {
            button.UpdateCount();
            ++yieldCount;
            if (yieldCount >= 5) {
                yieldCount = 0;
                yield return null;
            }
        }
        Backbone.instance.gameUI.buildWindow.setUpCategoriesCoroutine = null;
    }

    IEnumerator SetupPlaceButtonsForGrid(ICollection<ObjectSpec> objectSpecIds)
    {
        // Unlockable specs are keyed by fractional cost and the others by their id's order value,
        // all in one sort.
        foreach(ObjectSpec spec in objectSpecIds.OrderBy(spec => {
            if (spec.unlockable != null) {
                return ModelThread.model.costData.GetFractionalCost(spec);
            }
            return spec.id.ToOrderInt();
        })) {
            ObjectInfoButton button = GetButton(spec);
            placeButtonGrid.AddUIObject(button, 123 * 3f + 10f, false);
            infoButtons.Add(button);
        }
        // The body runs without pausing; the yield break only makes this an iterator so ShowSpecs
        // can yield it.
        yield break;
    }

    ObjectInfoButton GetButton(ObjectSpec spec)
    {
        ObjectInfoButton button;
        // A cached button is reused as is and its spec set only once; its count is refreshed on
        // every call.
        if (!infoButtonBySpec.TryGetValue(spec, out button)) {
            button = placeButtonPool.GetInstance<ObjectInfoButton>();
            button.background.fillCenter = true;
            button.Spec(spec, false, true, true);
            button.id = spec.id;
            infoButtonBySpec[spec] = button;
        }
        button.UpdateCount();
        return button;
    }

    public void ReturnPlaceButtonsToPool()
    {
        // move these back into the cachedInfoButtonContainer so they can't receive any events
        foreach (ObjectInfoButton button in infoButtons) {
            button.rectTransform.SetParent(cachedInfoButtonContainer.rectTransform);
        }
        infoButtons.Clear();
    }

    void ReturnCategoryButtonsToPool()
    {
        // Labels and layouts are deactivated and reparented under their own pools.
        categoryButtonPool.ReturnAllToPool();
        horizontalLayoutPool.ReturnAllToPool();
    }

    internal void SwitchToSearch(bool value)
    {
        inputWrapperPanel.gameObject.SetActive(value);
        if (value) {
            inputWrapper.Select();
        } else {
            // Clearing lastSearch lets reopening the search with the same text run it again.
            lastSearch = null;
        }
    }
}
