/*
 * Finds mods in the DLC folder and the user's Mods folder, reads each folder's info.data JSON into
 * a ModInfo, syncs them with the user's Steam Workshop subscriptions, and loads the enabled ones
 * into the game's shared stores. LoadMods is the entry coroutine. It fills StaticModList and
 * StaticModDict through LoadModInfoFromPath, then runs CheckWorkshopItems, which waits on an async
 * metadata query (tracked in subscribedQueryStatus) for folder names and timestamps. It then
 * numbers and sorts mods by load order, deletes unsubscribed workshop mods and runs TryLoad for
 * each enabled mod in turn. Each instance also owns Steam CallResults for its own workshop query,
 * creation, update, subscription and playtime tracking. Creating an item chains into subscribing
 * and uploading, and a successful upload opens the item's workshop page.
 */
using Newtonsoft.Json;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZalsaRix.Fbx;
using UnityEngine;

/// <summary>
/// Fields not marked JsonIgnore form the JSON that SaveToDisc writes to info.data and TryLoadAt
/// reads back; the JsonIgnore fields are set at runtime on every load.
/// </summary>
[System.Serializable]
public class ModInfo {

    /// <summary>
    /// Cleared at the start of LoadMods and filled by LoadModInfoFromPath, DLC folders first. It is
    /// then sorted by loadOrder, and mods no longer subscribed are removed.
    /// </summary>
    public static List<ModInfo> StaticModList = new List<ModInfo>();                // Loaded mods on the system
    /// <summary>
    /// Holds the highest non-zero loadOrder seen. LoadMods hands out the next values to mods whose
    /// loadOrder is 0: with existing orders 3 and 7, two unnumbered mods get 8 and 9.
    /// </summary>
    private static int StaticNextLoadOrder = 0;
    /// <summary>
    /// Only mods with a non-zero workshopId are added, and the indexer replaces any earlier entry.
    /// Because DLC folders are read first, a Mods folder entry with the same id wins.
    /// </summary>
    public static Dictionary<ulong, ModInfo> StaticModDict = new Dictionary<ulong, ModInfo>();  //mapping of loaded workshopIds to modinfo
    /// <summary>
    /// Filled by OnSubscribedItemsQueryCallback from the part of each item's metadata before the
    /// first '/'. CheckWorkshopItems uses it to name the folder for a first-time install.
    /// </summary>
    public static Dictionary<ulong, string> StaticFolderNameByWorkshopId = new Dictionary<ulong, string>();  //mapping of loaded workshopids to folder names
    /// <summary>
    /// Taken from the second '/' segment of the metadata. Items without one have no entry, and a
    /// lookup then yields 0.
    /// </summary>
    public static Dictionary<ulong, long> StaticLastUpdatedByWorkshopId = new Dictionary<ulong, long>();  //mapping of last updated time stamps to workshop ids
    /// <summary>
    /// Filled by CheckWorkshopItems. LoadMods removes any workshop mod not listed here, but only
    /// while Steam is initialised.
    /// </summary>
    public static List<ulong> StaticSubscribedItemsList = new List<ulong>();        // Subscribed workshopIds to this user (requires Steamworks)

    [JsonIgnore]
    public string folderName;
    public string desc;
    public string[] tags;
    public string author;
    public string version;
    public bool disabled = false;
    public ulong workshopId;
    /// <summary>
    /// Compared with the workshop's metadata timestamp in CheckWorkshopItems to decide whether to
    /// reinstall. It is set only by UpdateItemOnWorkshop.
    /// </summary>
    public long lastUpdated;    //Unix timestamp
    /// <summary>
    /// Zero means no order has been assigned yet; LoadMods numbers those mods after the workshop
    /// sync.
    /// </summary>
    public int loadOrder;
    /// <summary>
    /// Set when CheckWorkshopItems reinstalls a newer version, newMod when it installs a new one.
    /// IsRecentlyUpdated reports them, and SetNotNewlyUpdated or an upload clears them.
    /// </summary>
    public bool newUpdate = false;
    public bool newMod = false;
    [JsonIgnore]
    public bool ownedByThisUser = false;
    [JsonIgnore]
    public bool officialContent = false;

    [JsonIgnore]
    private string pathToFile;
    [JsonIgnore]
    private List<Exception> exceptionsOnLoad;

    [JsonIgnore]
    private List<string> fileList;
    [JsonIgnore]
    public string changeNote;

    [JsonIgnore]
    public bool thumbMissing = false;

    [JsonIgnore]
    public List<string> maps;

    [JsonIgnore]
    private bool doNotOverwrite = false;

    /**
     * START = Steamworks stuff
     */
    private static UGCQueryHandle_t subscribedItemsQueryHandle;
    /// <summary>
    /// One static CallResult serves the subscribed-items query, so only the most recent query's
    /// response is handled.
    /// </summary>
    private static CallResult<SteamUGCQueryCompleted_t> subscribedItemsQueryCallback = CallResult<SteamUGCQueryCompleted_t>.Create(OnSubscribedItemsQueryCallback);
    /// <summary>
    /// CheckWorkshopItems polls this value while GetSubscribedItemsMetadataFolderNames and its
    /// callback drive it.
    /// </summary>
    private static int subscribedQueryStatus = 0; // 0 = idle/done, 1 = in progress, -1 = failed
    /// <summary>
    /// Created by CheckIfModExistsInWorkshop and released, then reset, in OnThisItemQueryComplete.
    /// </summary>
    private UGCQueryHandle_t thisItemQueryHandle;
    private CallResult<SteamUGCQueryCompleted_t> thisItemQueryCallback;
    private CallResult<CreateItemResult_t> createItemCallback;
    private UGCUpdateHandle_t updateHandle;
    private CallResult<SubmitItemUpdateResult_t> submitItemUpdateCallback;
    private CallResult<RemoteStorageSubscribePublishedFileResult_t> subscribeItemCallback;
    /// <summary>
    /// Invoked once by OnSubmitItemUpdateResult and then cleared, so each upload needs a fresh
    /// SetUploadToWorkshopCallback.
    /// </summary>
    private Action<SubmitItemUpdateResult_t> uploadResultCallback;
    private CallResult<StartPlaytimeTrackingResult_t> onStartPlaytimeTrackingResult;
    private CallResult<StopPlaytimeTrackingResult_t> onStopPlaytimeTrackingResult;
    /**
     * END = Steamworks stuff
     */


    public ModInfo() {
        /**
         * START = Steamworks stuff
         */
        thisItemQueryCallback = CallResult<SteamUGCQueryCompleted_t>.Create(OnThisItemQueryComplete);
        // Each instance creates its own CallResults so that async Steam responses reach the
        // ModInfo that made the call. JSON deserialization also goes through this parameterless
        // constructor, so loaded mods get them too.
        createItemCallback = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
        submitItemUpdateCallback = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemUpdateResult);
        subscribeItemCallback = CallResult<RemoteStorageSubscribePublishedFileResult_t>.Create(OnRemoteStorageSubscribePublishedFileResult);
        onStartPlaytimeTrackingResult = CallResult<StartPlaytimeTrackingResult_t>.Create(OnStartPlaytimeTrackingResult);
        onStopPlaytimeTrackingResult = CallResult<StopPlaytimeTrackingResult_t>.Create(OnStopPlaytimeTrackingResult);
        /**
         * END = Steamworks stuff
         */
    }

    internal string GetPath() {
        // For a non-DLC mod in folder "Foo" this gives USER_DATA_PATH + "Mods/Foo/". The trailing
        // slash lets callers append file names directly, and GetPathToModsFolder creates the Mods
        // folder if needed.
        return officialContent ? GetPathToDLCFolder() + "/" + folderName + "/" : GetPathToModsFolder() + "/" + folderName + "/";
    }

    internal string GetThumbName() {
        return GetPath() + "thumb.png";
    }

    /// <summary>
    /// Reads all of the mod's content into local lists first and collects every reader error.
    /// Nothing reaches the shared stores unless all reads succeed.
    /// </summary>
    private IEnumerator TryLoad() {
        // Reset on every attempt so errors from an earlier load don't carry over.
        exceptionsOnLoad = new List<Exception>();
        fileList = new List<string>();

        //read files & copy into memory for read and write access
        //add all ids read to fileList

        List<DataFile> data = SingletonPrefab<Backbone>.instance.store.ReadDataFromPath(GetPath(), e => exceptionsOnLoad.Add(e));
        foreach (DataFile df in data) fileList.Add(df.fileName);

        List<Store.StringFileLanguageCode> strings = SingletonPrefab<Backbone>.instance.store.ReadStringsFromPath(GetPath(), e => exceptionsOnLoad.Add(e));
        foreach (Store.StringFileLanguageCode sf in strings) fileList.Add(sf.stringFile.fileName);

        List<FBXModel> models = new List<FBXModel>();
        // Yielding the nested coroutines makes this wait for FBX, texture and audio reading to
        // finish before the lists are used.
        yield return SingletonPrefab<Backbone>.instance.fbxImporter.ReadFBXFilesIn(GetPath(), models, e => exceptionsOnLoad.Add(e));
        // Models are listed by their id with a .tc3d suffix, not by their source file name.
        foreach (FBXModel m in models) fileList.Add(m.id + ".tc3d");

        List<Texture2D> textures = new List<Texture2D>();
        yield return SingletonPrefab<Backbone>.instance.meshStore.ReadAllTexturesIn(GetPath(), textures, e => exceptionsOnLoad.Add(e));
        foreach (Texture2D t in textures) fileList.Add(t.name);

        List<AudioClip> audio = new List<AudioClip>();
        yield return SingletonPrefab<Backbone>.instance.soundManager.ReadAudioFilesFromBasePath(GetPath(), audio, e => exceptionsOnLoad.Add(e));
        foreach (AudioClip clip in audio) fileList.Add(clip.name);

        List<string> mapPaths = SingletonPrefab<Backbone>.instance.store.ReadMapsFromPath(GetPath(), e => exceptionsOnLoad.Add(e));
        foreach (string s in mapPaths) fileList.Add(s.TrimBeforeFinalSlash());

        List<KeyValuePair<string,string>> mapImages = SingletonPrefab<Backbone>.instance.store.ReadMapImagesFromPath(GetPath(), e => exceptionsOnLoad.Add(e));
        foreach (KeyValuePair<string, string> img in mapImages) fileList.Add(img.Value.TrimBeforeFinalSlash());

        //thumb
        if (!File.Exists(GetThumbName())) {
            thumbMissing = true;
        } else {
            fileList.Add("thumb.png");
        }

        //if all goes well, clear old data from memory and store new versions
        if (exceptionsOnLoad.Count == 0) {
            SingletonPrefab<Backbone>.instance.store.StoreDataFiles(data);
            SingletonPrefab<Backbone>.instance.store.StoreStrings(strings);
            if (officialContent) {
                // For a DLC mod only the paths are kept, in maps; StoreMaps is never called for
                // it.
                maps = mapPaths;    //do not store DLC maps in file system, just keep path in RAM.
            } else {
                SingletonPrefab<Backbone>.instance.store.StoreMaps(mapPaths, false, true);
            }
            SingletonPrefab<Backbone>.instance.store.StoreMapImages(mapImages);
            SingletonPrefab<Backbone>.instance.fbxImporter.StoreModels(models);
            SingletonPrefab<Backbone>.instance.meshStore.StoreTextures(textures);
            SingletonPrefab<Backbone>.instance.soundManager.StoreAudioClips(audio);
            // The workshop lookup runs only for mods that loaded cleanly, so ownership is never
            // set for disabled mods.
            CheckIfModExistsInWorkshop();
        } else {
            Debug.Log("Mod {0} loaded with errors. Mod disabled.".Insert(folderName));
            SetEnabled(false);
        }
        yield break;
    }

    /// <summary>
    /// Persists right away, so a reorder survives a restart without any further save.
    /// </summary>
    internal void SetLoadOrder(int loadOrder) {
        this.loadOrder = loadOrder;
        SaveToDisc();
    }

    /// <summary>
    /// Disabled mods show either a plain disabled message or every load error, each on its own
    /// line. Enabled mods that are local (workshopId 0) or owned by this user show success, plus a
    /// note if the thumbnail is missing. Subscribed mods owned by others get an empty string.
    /// </summary>
    internal string GetValidationString() {
        if (disabled) {
            if (exceptionsOnLoad == null || exceptionsOnLoad.Count == 0) return SS.Get("modIsDisabled");
            else {
                string exceptionList = string.Empty;
                foreach (Exception e in exceptionsOnLoad) {
                    exceptionList += "\n" + e.Message;
                }
                return SS.Get("exceptionList", exceptionList);
            }
        } else if (workshopId == 0 || ownedByThisUser) {
            string additonalInfo = string.Empty;
            if (thumbMissing) {
                additonalInfo = "\n\n" + SS.Get("missingThumb");
            }
            return SS.Get("modLoadedSuccessfully") + additonalInfo;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns empty before TryLoad has run; otherwise each file name is on its own line.
    /// </summary>
    internal string GetFileList() {
        if (fileList == null) return string.Empty;
        string list = string.Empty;
        foreach (string f in fileList) {
            list += "\n" + f;
        }
        return SS.Get("fileList", list);
    }

    /// <summary>
    /// Saves before calling Steam so the new state persists even when Steam is unavailable.
    /// Playtime tracking is only touched for workshop items while Steam is initialised.
    /// </summary>
    public void SetEnabled(bool value) {
        disabled = !value;
        SaveToDisc();

        if (workshopId != 0 && SteamManager.Initialized) {
            if (disabled) onStopPlaytimeTrackingResult.Set(SteamUGC.StopPlaytimeTracking(new PublishedFileId_t[] { new PublishedFileId_t(workshopId) }, 1));
            else onStartPlaytimeTrackingResult.Set(SteamUGC.StartPlaytimeTracking(new PublishedFileId_t[] { new PublishedFileId_t(workshopId) }, 1));
        }
    }

    /**
     * Serializes this object to JSON and writes to disc at its pathToFile
     */
    private void SaveToDisc() {
        // Mods whose info.data could not be parsed are never written back.
        if (doNotOverwrite) return;
        try {
            File.WriteAllText(pathToFile,
                JsonConvert.SerializeObject(this, Formatting.Indented, Model.SETTINGS));
        } catch (Exception e) {
            // A write failure is only logged; the in-memory change stays, but it is lost on the
            // next start.
            Debug.LogException(new Exception("Error writing modinfo.data to disc", e));
        }
    }

    private void DeleteFromDisc() {
        try {
            // Removes the whole mod folder recursively. A failure is only logged, so the folder
            // may be read again by the next LoadMods.
            Directory.Delete(GetPath(), true);
        } catch (Exception) {
            Debug.Log("[{0}|{1}] Could not delete mod, ignoring for now..".Insert(folderName, workshopId.ToString()));
        }
    }

    public override string ToString() {
        return folderName;
    }

    /// <summary>
    /// newUpdate takes precedence when both flags are set.
    /// </summary>
    internal string IsRecentlyUpdated() {
        if (newUpdate) return SS.Get("newUpdate");
        if (newMod) return SS.Get("newMod");
        else return string.Empty;
    }

    internal void SetNotNewlyUpdated() {
        newUpdate = false;
        newMod = false;
        SaveToDisc();
    }

    //Folder for user generated mods
    public static string GetPathToModsFolder() {
        // Creates the folder on demand, so every non-DLC path built from it has an existing
        // parent.
        string modPath = Backbone.USER_DATA_PATH + "Mods";
        if (!Directory.Exists(modPath)) {
            Directory.CreateDirectory(modPath);
        }
        return modPath;
    }

    public static string GetPathToDLCFolder() {
        string dlcPath = Backbone.GAME_DATA_PATH + "DLC";
        // Returns null when the game has no DLC folder, which makes LoadMods skip DLC entirely.
        return Directory.Exists(dlcPath) ? dlcPath : null;
    }

    internal static string GetModPath(string folderName) {
        return GetPathToModsFolder() + "/" + folderName + "/";
    }

    internal static string GetDLCPath(string folderName) {
        return GetPathToDLCFolder() + "/" + folderName + "/";
    }

    /// <summary>
    /// The order of steps matters. StaticModDict must be filled before CheckWorkshopItems so
    /// existing installs are recognised. Numbering follows the sync so newly copied mods get orders
    /// too. Unsubscribed mods are removed before anything is loaded.
    /// </summary>
    public static IEnumerator LoadMods() {

        if (SingletonPrefab<Backbone>.instance.loadingScreen != null) SingletonPrefab<Backbone>.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ":" + SS.Get("modsAndOtherData"));
        StaticModList.Clear();

        //read DLC
        string dlcPath = GetPathToDLCFolder();
        if (dlcPath != null) {
            DirectoryInfo dirInfo = new DirectoryInfo(dlcPath);
            DirectoryInfo[] allFolders = dirInfo.GetDirectories();
            Debug.Log("DLC: " + allFolders.PrintArray());

            foreach (DirectoryInfo di in allFolders) {
                //find in directory all mod_info.data files and deserialize the constructed mod object
                LoadModInfoFromPath(di, true);
            }
        }

        //read installed mods
        DirectoryInfo dirInfo2 = new DirectoryInfo(GetPathToModsFolder());
        DirectoryInfo[] allFolders2 = dirInfo2.GetDirectories();
        Debug.Log("Installed mods: " + allFolders2.PrintArray());

        foreach (DirectoryInfo di in allFolders2) {
            //find in directory all mod_info.data files and deserialize the constructed mod object
            LoadModInfoFromPath(di, false);
        }

        // Runs to completion, including its metadata wait, before any load order is assigned.
        yield return CheckWorkshopItems();

        foreach (ModInfo modInfo in StaticModList) {
            // Example: if the highest stored order is 5, the first unnumbered mod gets 6 and its
            // info.data is rewritten.
            if (modInfo.loadOrder == 0) {
                modInfo.loadOrder = ++StaticNextLoadOrder;
                modInfo.SaveToDisc();
            }
        }

        // order via load order property:
        StaticModList.Sort(delegate (ModInfo x, ModInfo y) {
            return x.loadOrder.CompareTo(y.loadOrder);
        });

        // An index loop is used because items are removed while iterating; the i-- makes the next
        // item the one examined.
        for (int i = 0; i < StaticModList.Count; i++) {
            ModInfo modInfo = StaticModList[i];

            // While Steam is not initialised the subscription list is empty, so this check is
            // skipped and workshop mods stay and load.
            if (SteamManager.Initialized && modInfo.workshopId != 0
                && !StaticSubscribedItemsList.Contains(modInfo.workshopId)) {

                //no longer subscribed so remove it
                Debug.Log("[{0}|{1}] No longer subscribed to this item. Removing mod.".Insert(
                    modInfo.folderName, modInfo.workshopId));

                StaticModList.RemoveAt(i);
                i--;
                StaticModDict.Remove(modInfo.workshopId);
                modInfo.DeleteFromDisc();
            } else {
                if (!modInfo.disabled) {
                    // Mods load one after another in sorted order, so each store receives their
                    // content in load order.
                    yield return modInfo.TryLoad();     //if not disabled then try loading
                }
            }
        }
    }

    /// <summary>
    /// Folders without an info.data are skipped. Folders whose info.data fails to parse are still
    /// added, as disabled placeholders.
    /// </summary>
    public static void LoadModInfoFromPath(DirectoryInfo di, bool isDLC) {
        //find in directory all mod_info.data files and deserialize the constructed mod object
        ModInfo modInfo = Load(di.FullName);
        if (modInfo == null) return;
        // folderName is never stored in the JSON; it always comes from the directory's actual
        // name.
        modInfo.folderName = di.Name;
        modInfo.officialContent = isDLC;
        StaticModList.Add(modInfo);
        // Keeps StaticNextLoadOrder at the highest order seen, so new numbers never collide with
        // stored ones.
        if (modInfo.loadOrder != 0) StaticNextLoadOrder = Mathf.Max(modInfo.loadOrder, StaticNextLoadOrder);
        if (modInfo.workshopId != 0) StaticModDict[modInfo.workshopId] = modInfo;
    }

    /**
     * Will try to load a modInfo object from the supplied directory
     * Returns null if no info.data file is found
     */
    public static ModInfo Load(string pathToFolder) {
        //check if data/info.data exists
        string path = pathToFolder + "/data/info.data";
        // data/info.data takes priority; the root info.data is only tried when it is absent.
        if (File.Exists(path)) {
            return TryLoadAt(path);
        } else {
            //otherwise check if info.data exists in the directory
            path = pathToFolder + "/info.data";
            if (File.Exists(path)) {
                return TryLoadAt(path);
            } else {
                Debug.Log("Could not find a modinfo.data file in the mod folder: "
                    + pathToFolder + "/data/info.data or " + pathToFolder + "/info.data. " +
                    "Add one if you want the game to recognise this as a mod!");
            }
        }
        return null;
    }

    /// <summary>
    /// On any read or parse error this returns a disabled placeholder that carries the error
    /// message. The folder then still appears, and GetValidationString can explain the problem. The
    /// placeholder's other fields are defaults, so its workshopId is 0.
    /// </summary>
    private static ModInfo TryLoadAt(string pathToFile) {
        try {
            ModInfo info = JsonConvert.DeserializeObject<ModInfo>(File.ReadAllText(pathToFile));
            info.pathToFile = pathToFile;
            return info;
        } catch (Exception e) {
            ModInfo modInfo = new ModInfo();
            modInfo.exceptionsOnLoad = new List<Exception>();
            string extraMessage = string.Empty;
            extraMessage = "\n\nIf you did not create this mod then it probably became corrupted during the download process. Delete it from the following locations and try unsubscribing and resubscribing via Steam:\n\n" + Backbone.USER_DATA_PATH.Replace('\\', '/') + "Mods\n\n<steam install directory>/steamapps/workshop/content/600480";

            modInfo.exceptionsOnLoad.Add(new Exception("Error reading modInfo.data: " + e.Message + extraMessage));
            modInfo.pathToFile = pathToFile;
            modInfo.disabled = true;
            // Protects the unreadable file from SaveToDisc, which would otherwise overwrite it
            // with the placeholder's default values.
            modInfo.doNotOverwrite = true;
            return modInfo;
        }
    }

    /// <summary>
    /// Compares folderName across all loaded mods, DLC or not, and returns the first match in the
    /// current list order, or null.
    /// </summary>
    internal static ModInfo GetDLCMod(string campaignName) {
        foreach (ModInfo modInfo in StaticModList) {
            if (modInfo.folderName == campaignName) return modInfo;
        }
        return null;
    }

    /// <summary>
    /// Only workshop items are queried; the response arrives in OnThisItemQueryComplete. If the
    /// calls throw, for example when Steam is not running, the error is only logged and
    /// ownedByThisUser stays false.
    /// </summary>
    private void CheckIfModExistsInWorkshop() {
        if (workshopId != 0) {
            Debug.Log("[{0}|{1}] Getting mod details from workshop...".Insert(folderName, workshopId));

            try {
                thisItemQueryHandle = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[] { new PublishedFileId_t(workshopId) }, 1);
                SteamAPICall_t handle = SteamUGC.SendQueryUGCRequest(thisItemQueryHandle);
                thisItemQueryCallback.Set(handle);
            } catch (Exception) {
                Debug.Log("[{0}|{1}] Could not retrieve details from workshop. Uploading will be disabled for this item for now.".Insert(folderName, workshopId));
            }
        }
    }

    /**
     * For mods not loaded this will copy any subscribed ones into Mods folder and delete unsubscribed ones
     */
    private static IEnumerator CheckWorkshopItems() {

        //get subscribed items
        PublishedFileId_t[] subscribedItems;
        try {
            // A thrown exception (Steam not running) or zero subscriptions ends the coroutine, so
            // no metadata query is sent and nothing is installed.
            uint subscribedItemsCount = SteamUGC.GetNumSubscribedItems();
            if (subscribedItemsCount > 0) {
                subscribedItems = new PublishedFileId_t[subscribedItemsCount];
                SteamUGC.GetSubscribedItems(subscribedItems, subscribedItemsCount);
                foreach (PublishedFileId_t i in subscribedItems) StaticSubscribedItemsList.Add(i.m_PublishedFileId);
                // Starts the async query that the wait loop below depends on.
                GetSubscribedItemsMetadataFolderNames(subscribedItems);
            } else {
                yield break;
            }
        } catch (Exception) {
            Debug.Log("Steamworks is not initialised. Continuing to load game without checking for Workshop items.");
            yield break;
        }

        // Polls once per frame. After 20 seconds of Time.time the status is forced to -1 so the
        // loop ends.
        float startTime = Time.time;
        while (subscribedQueryStatus == 1) {
            if (Time.time > startTime + 20) {
                Debug.Log("Mod metadata query timed out. Cannot install new mods without metadata. Please try restarting the game.");
                subscribedQueryStatus = -1;
            }
            yield return null;
        }
        // On a failed or timed-out query no item is installed or updated; mods already on disk are
        // still loaded by LoadMods.
        if (subscribedQueryStatus == -1) yield break;

        //for all subscribed items, check if they have been installed
        foreach (PublishedFileId_t i in subscribedItems) {
            try {
                Debug.Log("[" + i.m_PublishedFileId + "] Subscribed item. Is it downloaded?");

                // Only items Steam reports as installed are handled; others are skipped this run.
                EItemState state = (EItemState)SteamUGC.GetItemState(i);

                if (state.ContainsFlag(EItemState.k_EItemStateInstalled)) {
                    //get the download location
                    ulong punSizeOnDisk;
                    string pchFolder;
                    uint punTimeStamp;
                    // 1024 is the buffer length allowed for the returned folder path.
                    bool success = SteamUGC.GetItemInstallInfo(i, out punSizeOnDisk, out pchFolder, 1024, out punTimeStamp);

                    if (success) {
                        // An item with no timestamp in its metadata reads as 0. Since 0 is not
                        // greater than any stored value of 0 or more, such an item is never
                        // reinstalled.
                        StaticLastUpdatedByWorkshopId.TryGetValue(i.m_PublishedFileId, out long workshopNewTimestamp);

                        Debug.Log("[" + i.m_PublishedFileId + "] Downloaded in: " + pchFolder + ", lastUpdated = " + workshopNewTimestamp);
                        string modFolderName = null;
                        bool disabled = false;
                        int loadOrder = 0;
                        bool newUpdate = false;

                        // An existing install is replaced only when the workshop is newer. It
                        // keeps its folder name, enabled state and load order. Example: stored
                        // 1000 and workshop 1200 causes a delete and recopy; equal values leave
                        // modFolderName null and nothing is copied.
                        if (StaticModDict.TryGetValue(i.m_PublishedFileId, out ModInfo existingModInfo)) {
                            //mod previously installed - check new metadata before replacing
                            DirectoryInfo di = new DirectoryInfo(existingModInfo.GetPath());
                            long storedLastUpdated = existingModInfo.lastUpdated;
                            bool workshopNewer = workshopNewTimestamp > storedLastUpdated;

                            Debug.Log("[" + existingModInfo.folderName + "|" + i.m_PublishedFileId + "] Already installed. " +
                                "Last updated = " + storedLastUpdated + ". WorkshopNewer = " + workshopNewer);

                            if (workshopNewer) {
                                Debug.Log("[" + modFolderName + "|" + i.m_PublishedFileId + "] Deleting existing version of mod.");
                                Directory.Delete(existingModInfo.GetPath(), true);
                                StaticModList.Remove(existingModInfo);
                                StaticModDict.Remove(existingModInfo.workshopId); //remove old entry in dict
                                modFolderName = existingModInfo.folderName;
                                disabled = existingModInfo.disabled;
                                loadOrder = existingModInfo.loadOrder;
                                newUpdate = true;
                            }
                        } else {
                            // A first-time install needs the folder name from the metadata;
                            // without it the item is skipped.
                            if (!StaticFolderNameByWorkshopId.TryGetValue(i.m_PublishedFileId, out modFolderName)) {
                                Debug.Log("[" + i.m_PublishedFileId + "] Could not retrieve folder name from metadata. Item not installed..");
                                modFolderName = null;
                            }                           
                        }

                        if (modFolderName != null) {
                            // The downloaded content is copied into the Mods folder, and the
                            // returned directory is renamed to the mod's folder name.
                            DirectoryInfo di2 = Utility.CopyFilesRecursively(new DirectoryInfo(pchFolder), new DirectoryInfo(GetPathToModsFolder()));
                            Debug.Log("[" + modFolderName + "|" + i.m_PublishedFileId + "] Installed to local mod folder.");
                            di2 = di2.Rename(modFolderName);

                            // Registers the new copy, then looks it up again to restore the
                            // carried-over settings. A first install keeps loadOrder 0, so
                            // LoadMods numbers it afterwards.
                            LoadModInfoFromPath(di2, false);
                            //update other properties from existing mod to save across runs
                            if (StaticModDict.TryGetValue(i.m_PublishedFileId, out existingModInfo)) {
                                existingModInfo.disabled = disabled;
                                existingModInfo.loadOrder = loadOrder;
                                existingModInfo.newUpdate = newUpdate;
                                // A reinstall is flagged as updated and a first install as new,
                                // never both.
                                existingModInfo.newMod = !newUpdate;
                                existingModInfo.SaveToDisc();
                            }
                        }
                    } else {
                        Debug.Log("[" + i.m_PublishedFileId + "] Failed to find download folder.");
                    }
                }
            } catch (Exception e) {
                // Errors are caught per item, so one failing install does not stop the others.
                Debug.LogException(new Exception("Error encountered when trying to install/update mods with id: " + i.m_PublishedFileId, e));
            }
        }
    }

    /// <summary>
    /// The status is set to in-progress before sending, so the wait loop in CheckWorkshopItems
    /// blocks until the callback runs.
    /// </summary>
    private static void GetSubscribedItemsMetadataFolderNames(PublishedFileId_t[] itemsToQuery) {
        subscribedQueryStatus = 1;
        subscribedItemsQueryHandle = SteamUGC.CreateQueryUGCDetailsRequest(itemsToQuery, (uint)itemsToQuery.Length);
        // Without this the query results carry no metadata string, and no folder names could be
        // read.
        SteamUGC.SetReturnMetadata(subscribedItemsQueryHandle, true);
        SteamAPICall_t handle = SteamUGC.SendQueryUGCRequest(subscribedItemsQueryHandle);
        subscribedItemsQueryCallback.Set(handle);
    }

    /* only used to store metadata of folder names for subscribed items */

    private static void OnSubscribedItemsQueryCallback(SteamUGCQueryCompleted_t pCallback, bool bIOFailure) {
        //check for failure
        if (bIOFailure) {
            Debug.Log("Subscribed items query failed");
            subscribedQueryStatus = -1;
        } else {
            Debug.Log("Subscribed items query succeeded. Retrieving details...");
            //iterate results and retrieve them
            for (uint i = 0; i < pCallback.m_unNumResultsReturned; i++) {

                bool result = SteamUGC.GetQueryUGCResult(subscribedItemsQueryHandle, i, out SteamUGCDetails_t pDetails);

                if (result) {
                    result = SteamUGC.GetQueryUGCMetadata(subscribedItemsQueryHandle, i, out string metadata, 1024);
                    // The expected metadata is "folder/timestamp", as written by
                    // UpdateItemOnWorkshop, for example "MyMod/1234". The folder part must pass
                    // IsPlainFolderName before it is used as a directory name.
                    if (result && metadata != string.Empty && IsPlainFolderName(metadata.Split('/')[0])) {
                        string[] metaDataArr = metadata.Split('/');
                        StaticFolderNameByWorkshopId[pDetails.m_nPublishedFileId.m_PublishedFileId] = metaDataArr[0];
                        long lastUpdatedInWorkshop = 0;
                        if (metaDataArr.Length >= 2) {
                            lastUpdatedInWorkshop = long.Parse(metaDataArr[1]);
                            StaticLastUpdatedByWorkshopId[pDetails.m_nPublishedFileId.m_PublishedFileId] = lastUpdatedInWorkshop;
                        }

                        Debug.Log("[" + metaDataArr[0] + "|" + pDetails.m_nPublishedFileId.m_PublishedFileId + "] Folder name found. Last updated = " + lastUpdatedInWorkshop);
                    } else {
                        Debug.Log("[" + pDetails.m_nPublishedFileId.m_PublishedFileId + "] Could not retrieve meta data, folder name not found.");
                    }
                } else {
                    Debug.Log("Failed to retrieve details for an item.");
                }
            }
            // Marks the query done even if some items gave no metadata; those items simply have no
            // folder name and are not installed.
            subscribedQueryStatus = 0; //done
        }
        // The handle is released on both success and IO failure.
        SteamUGC.ReleaseQueryUGCRequest(subscribedItemsQueryHandle);
        subscribedItemsQueryHandle = default(UGCQueryHandle_t);
    }

    /// <summary>
    /// Rejects names that are empty, made only of dots and spaces (such as ".."), contain a slash
    /// or backslash, or contain characters the file system forbids. For example, "Maps" passes and
    /// "../x" fails.
    /// </summary>
    private static bool IsPlainFolderName(string name) {
        return !string.IsNullOrEmpty(name)
            && name.TrimEnd('.', ' ').Length > 0
            && name.IndexOfAny(new[] { '/', '\\' }) < 0
            && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
    }

    /// <summary>
    /// Stores a one-shot handler for the result of the next upload.
    /// </summary>
    public void SetUploadToWorkshopCallback(Action<SubmitItemUpdateResult_t> uploadResultCallback) {
        this.uploadResultCallback = uploadResultCallback;
    }

    /// <summary>
    /// Async chain: OnCreateItemResult stores the new workshopId, then subscribes and uploads
    /// through UpdateItemOnWorkshop.
    /// </summary>
    public void CreateItemOnWorkshop() {
        Debug.Log("[" + folderName + "|" + workshopId + "] Create item for first time.");
        SteamAPICall_t handle = SteamUGC.CreateItem(SteamStorefront.AppIdObject, EWorkshopFileType.k_EWorkshopFileTypeFirst);
        createItemCallback.Set(handle);
    }

    /// <summary>
    /// Stamps lastUpdated and saves before uploading. The info.data inside the uploaded folder then
    /// carries the same timestamp as the metadata, so CheckWorkshopItems on other machines can
    /// compare them.
    /// </summary>
    internal void UpdateItemOnWorkshop() {
        Debug.Log("[" + folderName + "|" + workshopId + "] Updating item details.");
        //update timestamp
        lastUpdated = DateTime.UtcNow.ToUnixTimestampSecs();
        author = SingletonPrefab<Backbone>.instance.storefront.GetStorefrontUsername();
        newUpdate = false;
        newMod = false;
        SaveToDisc();

        //wrap in a coroutine and start the update after a short delay
        SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.3f, () => {
            updateHandle = SteamUGC.StartItemUpdate(SteamStorefront.AppIdObject, new PublishedFileId_t(workshopId));
            SteamUGC.SetItemTitle(updateHandle, folderName);
            if (desc != null && desc != string.Empty) SteamUGC.SetItemDescription(updateHandle, desc);
            if (tags != null && tags.Length > 0) SteamUGC.SetItemTags(updateHandle, tags);
            SteamUGC.SetItemContent(updateHandle, GetPath());
            string thumbPath = GetThumbName();
            if (File.Exists(thumbPath)) SteamUGC.SetItemPreview(updateHandle, thumbPath);
            // CheckWorkshopItems later reads this back as the install folder name and update
            // timestamp.
            SteamUGC.SetItemMetadata(updateHandle, folderName + "/" + lastUpdated);

            SteamAPICall_t handle = SteamUGC.SubmitItemUpdate(updateHandle, changeNote);
            submitItemUpdateCallback.Set(handle);
        }));
    }

    /// <summary>
    /// Handles the single-item query from CheckIfModExistsInWorkshop, setting ownership and
    /// starting playtime tracking on success.
    /// </summary>
    private void OnThisItemQueryComplete(SteamUGCQueryCompleted_t pCallback, bool bIOFailure) {
        //check for failure
        if (bIOFailure) {
            Debug.Log("[" + folderName + "|" + workshopId + 
                "] Could not find item in Steam Workshop. Blanking workshopId in info.data.");
            // Cleared in memory only; it reaches info.data with the next SaveToDisc.
            workshopId = 0;
        } else {
            Debug.Log("[" + folderName + "|" + workshopId + "] Found item. Retrieving details...");
            // Index 0 is used because the query asked for exactly one item.
            bool result = SteamUGC.GetQueryUGCResult(thisItemQueryHandle, 0, out SteamUGCDetails_t pDetails);
            if (result) {
                // When the current user owns the item, the author is refreshed from the storefront
                // name.
                ownedByThisUser = pDetails.m_ulSteamIDOwner == SingletonPrefab<Backbone>.instance.storefront.GetStorefrontUserId();
                if (ownedByThisUser) author = SingletonPrefab<Backbone>.instance.storefront.GetStorefrontUsername();
                Debug.Log("[" + folderName + "|" + workshopId + "] Details: OwnerId = " +
                    pDetails.m_ulSteamIDOwner + ", ownedByYou = " + ownedByThisUser);
                onStartPlaytimeTrackingResult.Set(SteamUGC.StartPlaytimeTracking(new PublishedFileId_t[] { pDetails.m_nPublishedFileId }, 1));
            } else {
                Debug.Log("[" + folderName + "|" + workshopId + "] Error encountered when trying to retrieve details after successful query for item.");
            }
        }
        SteamUGC.ReleaseQueryUGCRequest(thisItemQueryHandle);
        thisItemQueryHandle = default(UGCQueryHandle_t);
    }

    /// <summary>
    /// Uses the new workshopId for the following subscribe and upload, which both read that field.
    /// </summary>
    private void OnCreateItemResult(CreateItemResult_t pCallback, bool bIOFailure) {
        if (!bIOFailure && pCallback.m_eResult == EResult.k_EResultOK) {
            Debug.Log("[" + folderName + "|" + workshopId + "] Item created successfully!");
            //dirty hack
            workshopId = pCallback.m_nPublishedFileId.m_PublishedFileId;
            ownedByThisUser = true;   // item created so we must own this

            if (pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement) {
                Debug.Log("User needs to agree to Steam legal agreement.");
            }
            // Subscribing runs alongside the upload; each reports to its own callback.
            SubscribeToItem();
            UpdateItemOnWorkshop();
        } else {
            Debug.LogError("[" + folderName + "|" + workshopId + "] Failed to create item. " + (pCallback.m_eResult.GetType()));
        }
    }

    /// <summary>
    /// The workshop page opens only on success, but the stored caller callback runs on either
    /// outcome.
    /// </summary>
    private void OnSubmitItemUpdateResult(SubmitItemUpdateResult_t pCallback, bool bIOFailure) {
        if (!bIOFailure && pCallback.m_eResult == EResult.k_EResultOK) {
            Debug.Log("[" + folderName + "|" + workshopId + "] Item update completed successfully!");
            OpenInWorkshop();
        } else {
            Debug.LogError("[" + folderName + "|" + workshopId + "] Item update failed. " + pCallback.m_eResult);
        }
        //execute callback from function caller
        if (uploadResultCallback != null) {
            uploadResultCallback(pCallback);
            uploadResultCallback = null;
        }
    }

    private void SubscribeToItem() {
        Debug.Log("[" + folderName + "|" + workshopId + "] Subscribing to item.");
        SteamAPICall_t handle = SteamUGC.SubscribeItem(new PublishedFileId_t(workshopId));
        subscribeItemCallback.Set(handle);
    }

    /// <summary>
    /// The true argument asks Steam for a high-priority download; the result only says whether the
    /// request was queued.
    /// </summary>
    public void DownloadItem() {
        bool success = SteamUGC.DownloadItem(new PublishedFileId_t(workshopId), true);
        Debug.Log("[" + folderName + "|" + workshopId + "] Downloading item, successful? = " + success);
    }

    private void OnRemoteStorageSubscribePublishedFileResult(RemoteStorageSubscribePublishedFileResult_t pCallback, bool bIOFailure) {
        if (!bIOFailure && pCallback.m_eResult == EResult.k_EResultOK) {
            Debug.Log("[" + folderName + "|" + workshopId + "] Subscribe item completed successfully!");
        } else {
            Debug.LogError("[" + folderName + "|" + workshopId + "] Subscribe item failed. " + pCallback.m_eResult);
        }
    }

    private void OnStopPlaytimeTrackingResult(StopPlaytimeTrackingResult_t pCallback, bool bIOFailure) {
        if (!bIOFailure && pCallback.m_eResult == EResult.k_EResultOK) {
            Debug.Log("[" + folderName + "|" + workshopId + "] Playtime tracking stopped successfully.");
        } else {
            Debug.LogError("[" + folderName + "|" + workshopId + "] Playtime tracking failed to stop." + pCallback.m_eResult);
        }
    }

    private void OnStartPlaytimeTrackingResult(StartPlaytimeTrackingResult_t pCallback, bool bIOFailure) {
        if (!bIOFailure && pCallback.m_eResult == EResult.k_EResultOK) {
            Debug.Log("[" + folderName + "|" + workshopId + "] Playtime tracking started successfully.");
        } else {
            Debug.LogError("[" + folderName + "|" + workshopId + "] Playtime tracking failed to start." + pCallback.m_eResult);
        }
    }

    internal void OpenInWorkshop() {
        // Opens the item's community page in the Steam overlay, using the current workshopId.
        SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/" + workshopId);
    }
}
