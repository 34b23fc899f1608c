/*
 * Connects the game to Steam through Steamworks. The constructor attaches SteamManager and, if
 * Steam initialised, caches the player's name and id. Achievements and stats are written and
 * stored at once. The Steam UI language is mapped to a two-letter code. Cloud methods do nothing
 * unless cloud storage is enabled for both the app and the account. ReadAndWriteToCloud runs two
 * passes: it first downloads cloud .sav and .png files that are missing locally or newer by over
 * 60 seconds, then uploads save-folder files that are missing from the cloud or newer by over 60
 * seconds.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SteamStorefront : Storefront
{
    /// <summary>
    /// Keys are Steam UI language names. Both "portuguese" and "brazilian" map to "pt". A name not
    /// listed here makes GetStorefrontLanguage log an exception and return null.
    /// </summary>
    static Dictionary<string, string> TwoLetterIsoCode = new Dictionary<string, string>
    {
        { "german", "de" },
        { "english", "en" },
        { "spanish", "es" },
        { "french", "fr" },
        { "polish", "pl" },
        { "schinese", "zh" },
        { "russian", "ru" },
        { "portuguese", "pt" },
        { "brazilian", "pt" },
    };

    public const uint AppId = 0;
    public static AppId_t AppIdObject;

    private CSteamID userId;
    private string username;

    public SteamStorefront()
    {
        // SteamManager is added to the Backbone object first, so the Initialized check below
        // reflects its startup. If that check fails, username and userId are never assigned here.
        SingletonPrefab<Backbone>.instance.gameObject.AddComponent<SteamManager>();

        AppIdObject = new AppId_t(AppId);

        if (!SteamManager.Initialized)
            return;

        username = SteamFriends.GetPersonaName();
        userId = SteamUser.GetSteamID();

        Debug.Log("UserName = " + username);
        Debug.Log("SteamID = " + userId.m_SteamID);
        Debug.Log("AppId = " + SteamUtils.GetAppID().ToString());
    }

    public override bool FailedToInitialise()
    {
        return !SteamManager.Initialized;
    }

    public override string GetStorefrontLanguage()
    {
        string steamLanguage = SteamUtils.GetSteamUILanguage();

        if (TwoLetterIsoCode.ContainsKey(steamLanguage))
        {
            Debug.Log("Setting language from Steam UI = " + TwoLetterIsoCode[steamLanguage]);
            return TwoLetterIsoCode[steamLanguage];
        }
        else
        {
            Debug.LogException(new Exception("Could not find two letter iso language code for " + steamLanguage));
            return null;
        }
    }

    public override void SetAchievement(string aId)
    {
        if (!SteamManager.Initialized)
            return;

        // Each change is committed at once with StoreStats instead of being batched, so every call
        // is stored on its own.
        SteamUserStats.SetAchievement(aId);
        SteamUserStats.StoreStats();
    }

    public override void SetStat(string aId, int v)
    {
        if (!SteamManager.Initialized)
            return;

        SteamUserStats.SetStat(aId, v);
        SteamUserStats.StoreStats();
    }

    public override void ReadAndWriteToCloud()
    {
        // Cloud syncing needs cloud storage to be enabled for both the app and the user's account;
        // if either is off, the whole sync is skipped.
        if (!SteamRemoteStorage.IsCloudEnabledForApp() || !SteamRemoteStorage.IsCloudEnabledForAccount())
            return;

        Debug.Log("Reading saves from Steam cloud...");

        int fSize = 0;
        const string extension = ".sav";
        const string extension2 = ".png";
        int fCount = SteamRemoteStorage.GetFileCount();
        Debug.Log("Steam Cloud: number of cloud files: " + fCount);

        // Download pass: looks at every file in the app's cloud storage. The buffer is sized from
        // the size Steam reports for each file.
        for (int i = 0; i < fCount; i++)
        {
            string fName = SteamRemoteStorage.GetFileNameAndSize(i, out fSize);
            byte[] fileData = new byte[fSize];
            string localFilePath = Backbone.USER_DATA_PATH + fName;
            // Only files whose End(4) equals .sav or .png are handled; any other cloud file is
            // ignored.
            if (fName.End(4) == extension || fName.End(4) == extension2)
            {
                long unixTimestampSaveCloud = SteamRemoteStorage.GetFileTimestamp(fName);
                if (File.Exists(localFilePath))
                {
                    long unixTimestampLocal = File.GetLastWriteTimeUtc(localFilePath).ToUnixTimestampSecs();
                    // Cloud wins only when it is more than 60 seconds newer. For example, cloud
                    // 1000 and local 950 differ by 50, so the local file is kept; cloud 1100
                    // against local 950 gives 150, so the file is downloaded.
                    if (unixTimestampSaveCloud - unixTimestampLocal > 60)
                    {
                        // FileRead returns the number of bytes read, and 0 is treated as a failed
                        // read, which is logged as a warning rather than thrown.
                        if (SteamRemoteStorage.FileRead(fName, fileData, fSize) == 0)
                        {
                            Debug.LogWarning("Steam Cloud: Cloud version of {0} ({2}) is newer than local copy ({3}), but could not read file from cloud in order to copy to local directory: {1}".Insert(fName, localFilePath, unixTimestampSaveCloud.ToUTCDateTimeFromUnixTimestampSecs(), unixTimestampLocal.ToUTCDateTimeFromUnixTimestampSecs()));
                        }
                        else
                        {
                            try
                            {
                                File.WriteAllBytes(localFilePath, fileData);
                                // The local write time is set to the cloud timestamp, so a later
                                // comparison of this file against that same cloud timestamp gives
                                // a difference of 0 and doesn't copy it again.
                                File.SetLastWriteTimeUtc(localFilePath, unixTimestampSaveCloud.ToUTCDateTimeFromUnixTimestampSecs());
                                Debug.Log("Steam Cloud: Cloud version of {0} ({2}) is newer than local copy ({3}), copying to local directory: {1}".Insert(fName, localFilePath, unixTimestampSaveCloud.ToUTCDateTimeFromUnixTimestampSecs(), unixTimestampLocal.ToUTCDateTimeFromUnixTimestampSecs()));
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(new Exception("Steam Cloud: Cloud version of {0} ({2}) is newer than local copy ({3}), but could not write file from cloud to local directory: {1}".Insert(fName, localFilePath, unixTimestampSaveCloud.ToUTCDateTimeFromUnixTimestampSecs(), unixTimestampLocal.ToUTCDateTimeFromUnixTimestampSecs()), e));
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("Steam Cloud: Local version of {0} ({3}) is newer or roughly the same as cloud version ({2}).".Insert(fName, localFilePath, unixTimestampSaveCloud.ToUTCDateTimeFromUnixTimestampSecs(), unixTimestampLocal.ToUTCDateTimeFromUnixTimestampSecs()));
                    }
                }
                else
                {
                    // With no local copy, the cloud file is downloaded whatever its age.
                    if (SteamRemoteStorage.FileRead(fName, fileData, fSize) == 0)
                    {
                        Debug.Log("Steam Cloud: Cloud file {0} does not exist locally, but could not read file from cloud in order to copy to local directory: {1}".Insert(fName, localFilePath));
                    }
                    else
                    {
                        try
                        {
                            File.WriteAllBytes(localFilePath, fileData);
                            File.SetLastWriteTimeUtc(localFilePath, unixTimestampSaveCloud.ToUTCDateTimeFromUnixTimestampSecs());
                            Debug.Log("Steam Cloud: Cloud file {0} does not exist locally, copying to local directory: {1}".Insert(fName, localFilePath));
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(new Exception("Steam Cloud: Cloud file {0} does not exist locally, but could not write file from cloud to local directory: {1}".Insert(fName, localFilePath), e));
                        }
                    }
                }
            }
        }

        // Upload pass over the local save folder, run after the download pass.
        DirectoryInfo dir = new DirectoryInfo(Model.GetSavePath(false));
        FileInfo[] allFiles = dir.GetFiles();
        Debug.Log("allFiles.PrintArray() = " + allFiles.PrintArray());
        foreach (FileInfo f in allFiles)
        {
            string name = f.Name;
            // The two autosave files are never uploaded, while other .sav and .png files are.
            if (name == "autosave" + GlobalSave.New + extension || name == "autosave" + GlobalSave.Old + extension)
                continue;
            if (name.End(4) == extension2 || name.End(4) == extension)
            {
                string localPath = f.FullName;
                string cloudPath = Model.GetCloudSavePath(f.Name);
                long unixTimestampSaveCloud = SteamRemoteStorage.GetFileTimestamp(cloudPath);
                long unixTimestampLocal = File.GetLastWriteTimeUtc(localPath).ToUnixTimestampSecs();

                // A cloud timestamp of 0 uploads unconditionally. Otherwise the local file must be
                // more than 60 seconds newer: local 1100 against cloud 1000 uploads, while local
                // 1050 against cloud 1000 does not.
                if (unixTimestampSaveCloud == 0 || unixTimestampLocal - unixTimestampSaveCloud > 60)
                {
                    try
                    {
                        byte[] fileData = File.ReadAllBytes(localPath);
                        
                        if (SteamRemoteStorage.FileWrite(cloudPath, fileData, fileData.Length))
                        {
                            Debug.Log("Steam Cloud: Local file {0} is newer or not in cloud already, writing to cloud.".Insert(cloudPath));
                        }
                        else
                        {
                            // A failed cloud write is thrown so it reaches the same catch as a
                            // local read error and is logged with both paths.
                            throw new Exception("Error writing file to steam cloud.");
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(new Exception("Steam Cloud: Local file {0} is newer or not in cloud already, but encountered error when reading from local directory or when writing to cloud: {1}".Insert(cloudPath, localPath), e));
                    }
                }
            }
        }
    }

    public override void WriteAllBytes(string name, byte[] bytes)
    {
        if (!SteamRemoteStorage.IsCloudEnabledForApp() || !SteamRemoteStorage.IsCloudEnabledForAccount())
            return;

        SteamRemoteStorage.FileWrite(name, bytes, bytes.Length);
        Debug.Log("Steam Cloud: writing file {0} to cloud.".Insert(name));
    }

    public override void Delete(string name)
    {
        if (!SteamRemoteStorage.IsCloudEnabledForApp() || !SteamRemoteStorage.IsCloudEnabledForAccount())
            return;

        Debug.Log("Steam Cloud: deleting file {0} from cloud permanently.".Insert(name));
        SteamRemoteStorage.FileDelete(name);
    }

    public override void Forget(string name)
    {
        if (!SteamRemoteStorage.IsCloudEnabledForApp() || !SteamRemoteStorage.IsCloudEnabledForAccount())
            return;

        Debug.Log("Steam Cloud: forgetting file {0} from cloud permanently.".Insert(name));
        SteamRemoteStorage.FileForget(name);
    }
    
    /// <summary>
    /// The buffer is sized from GetFileSize. A read returning 0 bytes is reported as the file not
    /// existing, and the timestamp is set to 0.
    /// </summary>
    public override byte[] ReadAllBytes(string name, out long timestamp)
	{	
		if (!SteamRemoteStorage.IsCloudEnabledForApp() || !SteamRemoteStorage.IsCloudEnabledForAccount())
        {
            timestamp = 0;
			return null;
        }

        int cubData = SteamRemoteStorage.GetFileSize(name);
        byte[] data = new byte[cubData];
        if (SteamRemoteStorage.FileRead(name, data, data.Length) != 0)
        {
            Debug.Log("Steam Cloud: read file {0} from cloud.".Insert(name));
            // The timestamp comes from the cloud file, so it can be compared with local write
            // times as the sync code does.
            timestamp = SteamRemoteStorage.GetFileTimestamp(name);
            return data;
        }

        Debug.Log("Steam Cloud: File {0} does not exist in cloud.".Insert(name));
        timestamp = 0;
        return null;
    }

    /// <summary>
    /// These two overrides have no body, so calls that reach them through StorefrontManager only
    /// log and change nothing on Steam.
    /// </summary>
    public override void ResetStatsAndAchievements ()
	{
	}

    public override void ClearAchievement(string aId)
    {
    }

    /// <summary>
    /// Returns whatever the constructor stored; if Steam did not initialise, userId was never
    /// assigned there.
    /// </summary>
    public override ulong GetUserId()
    {
        return userId.m_SteamID;
    }

    public override string GetUserName()
    {
        return username;
    }
}
