using Steamworks;
using TMPro;
using UnityEngine;

/// <summary>
/// The mod manager's upload button, shown for a mod the player may publish: a local mod not yet on
/// the Workshop, or one the player owns there. It opens uploadDialog (a change note, a status line,
/// upload and cancel) over the mod list. The upload goes through ModInfo's workshop code: a new
/// item is created first, an existing one is updated. With Steam not running the dialog says so
/// and nothing is sent.
/// </summary>
public class UploadToWorkshopButton : FlatTextButton
{
    public LayoutPanel uploadDialog;
    SelectMod selectMod;
    ModInfo currentModInfo;
    TextWrapper dialogTitle;
    InputWrapper changeNote;
    TextWrapper status;
    FlatTextButton confirmButton;

    public override void CreateUI()
    {
        base.CreateUI();
        Text(SS.Get("uploadToWorkshop")).OnClick(OpenDialog);
        Anchor(0.661f, 1f, 0f, 0.08f);
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.UploadToWorkshop);
        base.Style();
        CloseStyle();
    }

    /// <summary>
    /// Keeps the mod screen whose layout shows or hides this button, and builds the dialog on it.
    /// </summary>
    public UploadToWorkshopButton SetParent(SelectMod parent)
    {
        selectMod = parent;
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);
        parent.Add(out uploadDialog).Vertical().Spacing(10).Padding(30, 30, 30, 30).DisableChildForceExpandHeight()
            .Anchor(UIAnchor.Center).Width(600)
            .Add(out dialogTitle).Alignment(TextAlignmentOptions.Midline).Height(50).Finish()
            .Add(out changeNote).Placeholder(SS.Get("changeNote")).Alignment(TextAlignmentOptions.TopLeft).Height(150).Finish()
            .OpenStyle(StyleSheet.UploadProgress)
                .Add(out status).Alignment(TextAlignmentOptions.Midline).Height(40).Finish()
            .CloseStyle()
            .OpenStyle(StyleSheet.ConfirmationDialogButtons)
                .Add<Layout>().Horizontal().Spacing(10).Height(60)
                    .Add(out confirmButton).Text(SS.Get("upload")).OnClick(Upload).Finish()
                    .Add<FlatTextButton>().Text(SS.Get("cancel")).OnClick(CloseDialog).Finish()
                .Finish()
            .CloseStyle()
        .Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        uploadDialog.gameObject.SetActive(false);
        return this;
    }

    /// <summary>
    /// Shows the button only for a mod the player may publish; a change of mod closes the dialog.
    /// </summary>
    public void SetCurrentModInfo(ModInfo modInfo)
    {
        currentModInfo = modInfo;
        CloseDialog();
        selectMod.SetUploadButtonVisibility(modInfo != null && !modInfo.officialContent && (modInfo.workshopId == 0 || modInfo.ownedByThisUser));
    }

    void OpenDialog()
    {
        if (currentModInfo == null)
        {
            return;
        }
        dialogTitle.Text(currentModInfo.folderName);
        changeNote.Text(string.Empty);
        status.Text(string.Empty);
        confirmButton.gameObject.SetActive(true);
        uploadDialog.gameObject.SetActive(true);
        uploadDialog.rectTransform.SetAsLastSibling();
    }

    void CloseDialog()
    {
        uploadDialog.gameObject.SetActive(false);
    }

    void Upload()
    {
        if (!SteamManager.Initialized)
        {
            Debug.Log("[" + currentModInfo.folderName + "] Steamworks is not initialised. Not uploading.");
            status.Text(SS.Get("steamNotRunning"));
            return;
        }
        confirmButton.gameObject.SetActive(false);
        status.Text(SS.Get("uploading"));
        currentModInfo.changeNote = changeNote.GetText();
        currentModInfo.SetUploadToWorkshopCallback(OnUploaded);
        if (currentModInfo.workshopId == 0)
        {
            currentModInfo.CreateItemOnWorkshop();
        }
        else
        {
            currentModInfo.UpdateItemOnWorkshop();
        }
    }

    void OnUploaded(SubmitItemUpdateResult_t result)
    {
        status.Text(result.m_eResult == EResult.k_EResultOK ? SS.Get("uploadComplete") : SS.Get("uploadFailed", result.m_eResult));
        confirmButton.gameObject.SetActive(true);
    }
}
