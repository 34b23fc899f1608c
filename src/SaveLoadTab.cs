using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu's save/load page. Both modes list the player's saves with their thumbnails
/// (autosave first, then newest first); the rotation copies of the autosave are left out. In save
/// mode the list leaves out the autosave too, a name can be typed for a new save, and a listed save
/// is overwritten when clicked; in load mode a click loads the save.
/// </summary>
public class SaveLoadTab : Layout
{
    TextWrapper title;
    Layout newSaveRow;
    InputWrapper nameInput;
    ScrollViewWrapperPanel scrollView;
    Layout table;
    ObjectPoolContainer itemPool;
    bool forSave;

    /// <summary>
    /// Counts listings, so a listing still reading files when the mode changes is dropped.
    /// </summary>
    int listing;

    public override void CreateUI()
    {
        base.CreateUI();
        Vertical().Offset(373f, 0, 0, 0).Anchor(AnchorPresets.StretchAll);
        Add(out itemPool).SetCreateMethod(CreateItem).Finish();
        OpenStyle(StyleSheet.DarkerBackground)
            .Add(out scrollView).AddScrollBar(18f).Anchor(AnchorPresets.StretchAll).Finish()
        .CloseStyle();
        Add(out table).Vertical().Spacing(2).Padding(20, 38, 20, 20).DisableChildForceExpandHeight().Anchor(AnchorPresets.StretchAll).Finish();
        scrollView.SetScrollableArea(table.rectTransform);
        table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;

        OpenStyle(StyleSheet.SaveLoadTitle);
        table.Add(out title).Alignment(TextAlignmentOptions.Midline).Height(99).Finish();
        CloseStyle();

        OpenStyle(StyleSheet.SaveItem);
        table.Add(out newSaveRow).Horizontal().Spacing(2).DisableChildForceExpandWidth().Height(60)
            .OpenStyle(StyleSheet.SaveTitleText)
                .Add(out nameInput).OnFinished(name => SaveAs(name)).Alignment(TextAlignmentOptions.MidlineLeft).Margin(20, 20, 0, 0).FlexibleWidth().Finish()
            .CloseStyle()
            .Add<FlatTextButton>().Text(SS.Get("saveGame")).OnClick(() => SaveAs(nameInput.GetText())).Width(250).Finish()
        .Finish();
        CloseStyle();
    }

    public override void Style()
    {
        base.Style();
    }

    FlatTextButton CreateItem()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.SaveItem);
        FlatTextButton item;
        table.Add(out item).Height(60).Finish();
        item.Add<RawImageWrapper>().Anchor(UIAnchor.MiddleLeft).Pivot(UIAnchor.MiddleLeft).Finish();
        item.OnClick(() => Choose(item.id));
        CloseStyle();
        CloseStyle();
        return item;
    }

    public void SetForSave()
    {
        forSave = true;
        title.Text(SS.Get("saveGame"));
        newSaveRow.gameObject.SetActive(true);
        string current = ModelThread.model == null ? null : ModelThread.model.saveName;
        nameInput.Text(current == null || current == "autosave" ? string.Empty : current);
        List();
    }

    public void SetForLoad()
    {
        forSave = false;
        title.Text(SS.Get("loadGame"));
        newSaveRow.gameObject.SetActive(false);
        List();
    }

    /// <summary>
    /// Leaving the page drops its list, including one still being read.
    /// </summary>
    public override void Dismiss()
    {
        listing++;
        itemPool.ReturnAllToPool();
        base.Dismiss();
    }

    void List()
    {
        itemPool.ReturnAllToPool();
        listing++;
        // Runs on Backbone, which stays active while this tab fades in.
        SingletonPrefab<Backbone>.instance.StartCoroutine(ListCo(listing, forSave));
    }

    IEnumerator ListCo(int thisListing, bool listForSave)
    {
        JobSet<Model> saves = Model.GetSavesJobSet(path => IsListed(path, listForSave), false);
        saves.DoJobsOnThreadPool();
        yield return saves.WaitUntilFinished();
        if (thisListing != listing)
        {
            yield break;
        }
        // The job set keeps the folder's order: autosave first, then newest first. Saves that
        // failed to load come back null and are left out.
        foreach (Model model in saves.GetResults())
        {
            if (model == null) continue;
            string name = Path.GetFileNameWithoutExtension(model.fileName);
            FlatTextButton item = itemPool.GetInstance<FlatTextButton>();
            item.rectTransform.SetParent(table.rectTransform, false);
            item.rectTransform.SetAsLastSibling();
            item.id = name;
            item.Text(name + "   <size=70%>" + File.GetLastWriteTime(model.fullPath).ToString("g", SingletonPrefab<Backbone>.instance.store.GetCulture()) + "</size>");
            // The thumbnail fills the row's height at the screen's aspect.
            RawImageWrapper thumb = item.GetComponentInChildren<RawImageWrapper>();
            thumb.CleanUp();
            SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.GetTextureFromDisc(Model.GetThumbName(name), tex => { if (tex != null && thisListing == listing) thumb.Texture(tex, 107); }));
        }
    }

    static bool IsListed(string path, bool listForSave)
    {
        string name = Path.GetFileNameWithoutExtension(path);
        if (name == "autosave" + GlobalSave.New || name == "autosave" + GlobalSave.Old) return false;
        return !(listForSave && name == "autosave");
    }

    void Choose(string name)
    {
        if (forSave)
        {
            SaveAs(name);
        }
        else
        {
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("do_load"));
            SingletonPrefab<Backbone>.instance.Load(name, false, true);
        }
    }

    /// <summary>
    /// Names that are empty or not valid file names are refused, and nothing is written.
    /// </summary>
    void SaveAs(string name)
    {
        name = name == null ? string.Empty : name.Trim();
        if (!forSave || ModelThread.model == null || name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            Debug.Log("Save refused for name \"" + name + "\"");
            return;
        }
        SingletonPrefab<Backbone>.instance.StartCoroutine(SaveCo(name));
    }

    /// <summary>
    /// The thumbnail is the last one captured, which the autosave made on the way to the menu;
    /// without one a new one is captured first, as the autosave does. A save that fails shows the
    /// save warning (from the model, or here when there is no thumbnail); one that succeeds
    /// refreshes the list.
    /// </summary>
    IEnumerator SaveCo(string name)
    {
        TakeScreenshotCamera screenshotCamera = SingletonPrefab<Backbone>.instance.worldCamera.takeScreenshotCamera;
        if (screenshotCamera.currentThumb == null)
        {
            screenshotCamera.captureNewThumb = true;
            screenshotCamera.enabled = true;
            yield return new WaitForSeconds(.21f);
        }
        if (screenshotCamera.currentThumb == null)
        {
            Debug.LogError("No thumbnail to save with " + name);
            ShowSaveWarning();
            yield break;
        }
        ModelThread.model.SaveFromRenderThread(name, screenshotCamera.currentThumb, () =>
        {
            if (forSave && gameObject.activeInHierarchy)
            {
                SetForSave();
            }
        });
    }

    void ShowSaveWarning()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);
        SingletonPrefab<Backbone>.instance.mainMenu.Add(out ConfirmationDialog dialog)
            .Title(SS.Get("saveWarningTitle"))
            .Text(SS.Get("saveWarningTitleText", Model.GetSavePath().Replace('\\', '/')))
            .FlatTextButton(SS.Get("ok"), null, true)
            .Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        UITransitions.FadeIn(dialog.gameObject);
    }
}
