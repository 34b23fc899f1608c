// Stand-in for the Steamworks.NET API classes the game calls (Steamworks): SteamFriends, SteamUser,
// SteamUtils, SteamUserStats, SteamRemoteStorage, SteamUGC. Steam is not running, so every call
// answers "failed" or "none": false, 0, empty, invalid handles. Nothing acts as if a purchase,
// subscription, upload or cloud write succeeded.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName() { return ""; }
        /// <summary>
        /// An empty body: no overlay opens, whereas Steamworks opens the Steam overlay on the given
        /// page.
        /// </summary>
        public static void ActivateGameOverlayToWebPage(string pchURL) { }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() { return new CSteamID(0); }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() { return new AppId_t(0); }
        public static string GetSteamUILanguage() { return ""; }
    }

    public static class SteamUserStats
    {
        public static bool SetAchievement(string pchName) { return false; }
        public static bool SetStat(string pchName, int nData) { return false; }
        public static bool StoreStats() { return false; }
    }

    public static class SteamRemoteStorage
    {
        public static bool IsCloudEnabledForAccount() { return false; }
        public static bool IsCloudEnabledForApp() { return false; }
        public static int GetFileCount() { return 0; }
        public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes) { pnFileSizeInBytes = 0; return ""; }
        public static int GetFileSize(string pchFile) { return 0; }
        public static long GetFileTimestamp(string pchFile) { return 0; }
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead) { return 0; }
        public static bool FileWrite(string pchFile, byte[] pvData, int cubData) { return false; }
        public static bool FileDelete(string pchFile) { return false; }
        public static bool FileForget(string pchFile) { return false; }
    }

    public static class SteamUGC
    {
        public static uint GetNumSubscribedItems() { return 0; }
        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) { return 0; }
        /// <summary>
        /// Gives no flags, so no item reads as installed; the real call reports that item's state.
        /// </summary>
        public static uint GetItemState(PublishedFileId_t nPublishedFileID) { return (uint)EItemState.k_EItemStateNone; }

        /// <summary>
        /// cchFolderSize is ignored and the folder comes back empty, unlike Steamworks, which fills
        /// in the install folder of an installed item.
        /// </summary>
        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            pchFolder = "";
            punTimeStamp = 0;
            return false;
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return UGCQueryHandle_t.Invalid; }
        public static bool SetReturnMetadata(UGCQueryHandle_t handle, bool bReturnMetadata) { return false; }
        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle) { return SteamAPICall_t.Invalid; }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            // The details also carry k_EResultFail, so code that checks m_eResult rather than the
            // return value still sees a failure; the real call copies the queried item's details.
            pDetails = new SteamUGCDetails_t { m_eResult = EResult.k_EResultFail };
            return false;
        }

        public static bool GetQueryUGCMetadata(UGCQueryHandle_t handle, uint index, out string pchMetadata, uint cchMetadatasize)
        {
            pchMetadata = "";
            return false;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle) { return false; }
        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType) { return SteamAPICall_t.Invalid; }
        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID) { return UGCUpdateHandle_t.Invalid; }
        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) { return false; }
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) { return false; }
        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) { return false; }
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) { return false; }
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) { return false; }
        public static bool SetItemMetadata(UGCUpdateHandle_t handle, string pchMetaData) { return false; }
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote) { return SteamAPICall_t.Invalid; }
        public static SteamAPICall_t SubscribeItem(PublishedFileId_t nPublishedFileID) { return SteamAPICall_t.Invalid; }
        public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority) { return false; }
        public static SteamAPICall_t StartPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return SteamAPICall_t.Invalid; }
        public static SteamAPICall_t StopPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return SteamAPICall_t.Invalid; }
    }
}
