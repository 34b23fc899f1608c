/*
 * Keeps game-wide settings, key bindings, campaign progress, stat counters and per-level records
 * in one JSON file, reached through a lazily loaded singleton. Load tries the main file, then the
 * "_new" temp file, then the "_old" backup, and falls back to a fresh object; Init then fills
 * missing collections and saves. Save writes the temp file, rotates main to backup, moves temp
 * into place and mirrors the JSON to storefront cloud storage. Saves closer than five seconds
 * apart are deferred until Update runs. Key lookups prefer saved bindings, indexed by string id,
 * over language-dependent defaults.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class GlobalSave {

    /// <summary>
    /// Serialized form of one binding. A stored entry with a null key means the control was
    /// explicitly unbound: GlobalSave.GetKeyCombination returns this entry's null instead of
    /// falling back to the default.
    /// </summary>
    public class SavedKeyBinding {
        public string id;
        public string key;
        public string mod;

        public SavedKeyBinding() {

        }

        /// <summary>
        /// The id must come from GetIdFromControlKey, because that is the key GlobalSave's
        /// keyBindingsById index uses to find this entry.
        /// </summary>
        public void SaveKeyCombination(Control.Key controlKey, KeyCombination keyCombination, bool secondary) {
            id = GetIdFromControlKey(controlKey, secondary);
            UpdateKeyCombination(keyCombination);
        }

        /// <summary>
        /// A null combination clears key and mod but leaves the entry in place, so the control
        /// stays unbound rather than reverting to its default.
        /// </summary>
        public void UpdateKeyCombination(KeyCombination keyCombination) {
            if (keyCombination != null) {
                key = keyCombination.key.ToString();
                mod = keyCombination.mod;
            } else {
                key = null;
                mod = null;
            }
        }

        public KeyCombination GetKeyCombination() {
            if (key == null) return null;

            // key holds a KeyCode name as written by UpdateKeyCombination; a name that is not a
            // KeyCode member makes Enum.Parse throw, and nothing here catches it.
            KeyCode code = (KeyCode)Enum.Parse(typeof(KeyCode), key);
            if (mod == null) return new KeyCombination(code);
            else return new KeyCombination(code, mod);
        }
    }

    /// <summary>
    /// Filled on first access to instance, which runs Load and therefore Init and a save.
    /// </summary>
    static GlobalSave _instance;
    public static GlobalSave instance {
        get {
            if (_instance == null) _instance = Load();
            return _instance;
        }
    }

    /// <summary>
    /// Null and default-valued members are left out of the file, so a volume of 0 or a false flag
    /// is not written and reads back as the field's default.
    /// </summary>
    public static JsonSerializerSettings SETTINGS = new JsonSerializerSettings() {NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore };

    public string lastVersionRun;

    public string resolution;
    public string screenMode;
    public string cursorMode;
    public string secondTimeSelected;
    public string reloadModsButton;

    public float mainVolume;
    public float musicVolume;
    public float interfaceVolume;
    public float voiceVolume;
    public float atmosphereVolume;

    public List<SavedKeyBinding> keyBindings;
    public double keyScrollSensitivity;

    public bool disableAnimCachingToDisc;
    public string autosave;

    public bool showMissingAudioWarnings;

    public string simulationSpeed;
    public int shadowDetailLevel;
    public int generalDetailLevel;

    public string justCompleted;

    public string language;

    public string currentCampaignDifficulty;

    public DifficultyPreset sandboxCustomDifficulty;
    public string sandboxLastPreset;
    public ScenarioSetup sandboxCustomSetup;

    /// <summary>
    /// Maps a campaign name to the highest level number completed in it.
    /// </summary>
    public AutoPrimitiveDictionary<string, int> campaignProgress;

    public AutoPrimitiveDictionary<string, int> values;
    /// <summary>
    /// Maps a map name to its best recorded difficulty and days.
    /// </summary>
    public Dictionary<string, LevelStats> levelStats;

    /// <summary>
    /// Private fields are not serialized by Json.NET by default, so this table and the ones below
    /// exist only at runtime and are rebuilt by Init.
    /// </summary>
    Dictionary<Control.Key, Dictionary<bool, KeyCombination>> defaultKeyById;
    /// <summary>
    /// Index over keyBindings by id; every add or remove must touch both collections or lookups and
    /// the saved list will disagree.
    /// </summary>
    Dictionary<string, SavedKeyBinding> keyBindingsById;

    /// <summary>
    /// File-name suffixes: GetName(New) gives "global_new.data" and GetName(Old) gives
    /// "global_old.data".
    /// </summary>
    public static string New = "_new";
    public static string Old = "_old";

    /// <summary>
    /// Stat increments since AddValue last triggered a save.
    /// </summary>
    int statCount;

    /// <summary>
    /// Time.time of the last successful save; 0 means never saved, which Save treats as "save now".
    /// </summary>
    float lastSaveTime;
    bool doSaveIn5;

    /// <summary>
    /// Last write time of whichever file was loaded, in Unix seconds; UpgradeWithCloudSave compares
    /// the cloud timestamp with it.
    /// </summary>
    [JsonIgnore]
    public long localTimeStampWhenLoaded;

    /// <summary>
    /// Set by Save when writing throws; Load never sets it.
    /// </summary>
    [JsonIgnore]
    public bool loadFailed;

    public GlobalSave() {
        // To make Json serializing happy.
    }

    /// <summary>
    /// Example: GetPath(Old) returns the save directory followed by "/global_old.data".
    /// </summary>
    public static string GetPath(string insert) {
        string p = GetName(insert);
        return Model.GetSavePath(false) + "/" + p;
    }

    public static string GetName(string insert) {
        if (insert == null) return "global.data";

        return "global" + insert + ".data";
    }

    /// <summary>
    /// Each step fails over to the next when the file is missing, unreadable, or deserializes to
    /// null.
    /// </summary>
    static GlobalSave Load() {
        GlobalSave gs;

        try {
            string path = GlobalSave.GetPath(null);
            string data = File.ReadAllText(path);
            gs = JsonConvert.DeserializeObject<GlobalSave>(data);
            if (gs == null) throw new Exception(path + " was corrupt!");
            gs.localTimeStampWhenLoaded = File.GetLastWriteTimeUtc(path).ToUnixTimestampSecs();
            Debug.Log("Loaded " + path);
        } catch (Exception e) {
            Debug.Log(e.ToString());
            try {
                string path = GlobalSave.GetPath(New);
                string data = File.ReadAllText(path);
                gs = JsonConvert.DeserializeObject<GlobalSave>(data);
                if (gs == null) throw new Exception(path + " was corrupt!");
                gs.localTimeStampWhenLoaded = File.GetLastWriteTimeUtc(path).ToUnixTimestampSecs();
                Debug.Log("Loaded " + path);
            } catch (Exception e2) {
                Debug.Log(e2.ToString());
                try {
                    string path = GlobalSave.GetPath(Old);
                    string data = File.ReadAllText(path);
                    gs = JsonConvert.DeserializeObject<GlobalSave>(data);
                    if (gs == null) throw new Exception(path + " was corrupt!");
                    gs.localTimeStampWhenLoaded = File.GetLastWriteTimeUtc(path).ToUnixTimestampSecs();
                    Debug.Log("Loaded " + path);
                } catch (Exception e3) {
                    Debug.Log(e3.ToString());
                    // A fresh object has null keyBindings, so Init will also apply the default
                    // volumes.
                    gs = new GlobalSave();
                    Debug.Log("Created new global.data file.");
                }
            }
        }


        // Runs on every path, so a file recovered from the temp or backup copy is written back as
        // the main file once the save succeeds.
        gs.Init();
        return gs;
    }

    /// <summary>
    /// The out timestamp comes from the storefront; a parse failure is logged and yields null, as
    /// does missing cloud data.
    /// </summary>
    static GlobalSave GetCloudSave(out long cloudTimeStamp) {

        string cloudData = SingletonPrefab<Backbone>.instance.storefront.ReadAllText(Model.GetCloudSavePath(GetName(null)), out cloudTimeStamp);
        if (cloudData != null) {
            try {
                return JsonConvert.DeserializeObject<GlobalSave>(cloudData);
            } catch (Exception e) {
                Debug.Log(e.ToString());
            }
        }
        return null;
    }

    /// <summary>
    /// Load does not call this; it must be run on an already initialized instance. Nothing here
    /// saves, so merged values reach disk on the next Save.
    /// </summary>
    public void UpgradeWithCloudSave() {
        long cloudTimeStamp;
        GlobalSave cloudSave = GetCloudSave(out cloudTimeStamp);

        if(cloudSave == null) {
            return;
        }

        // Let's take all higher campaignProgresses from the cloud
        if(campaignProgress == null) {
            campaignProgress = new AutoPrimitiveDictionary<string, int>();
        }
        // Per-key maximum. Example: local {"main":3}, cloud {"main":5,"extra":1} gives
        // {"main":5,"extra":1}.
        foreach(var ccp in cloudSave.campaignProgress ?? new AutoPrimitiveDictionary<string, int>()) {
            int localCampaignNumber;
            if(campaignProgress.TryGetValue(ccp.Key, out localCampaignNumber)) {
                if(ccp.Value > localCampaignNumber) {
                    campaignProgress[ccp.Key] = ccp.Value;
                }
            } else {
                campaignProgress[ccp.Key] = ccp.Value;
            }
        }

        // Let's take all higher stats from the cloud
        if(values == null) {
            values = new AutoPrimitiveDictionary<string, int>();
        }
        // Same per-key maximum for stat counters, so a counter never drops below either copy.
        foreach(var csv in cloudSave.values ?? new AutoPrimitiveDictionary<string, int>()) {
            int localValue;
            if(values.TryGetValue(csv.Key, out localValue)) {
                if(csv.Value > localValue) {
                    values[csv.Key] = csv.Value;
                }
            } else {
                values[csv.Key] = csv.Value;
            }
        }

        // Highest recorded solo difficulty per level
        if(levelStats == null) {
            levelStats = new Dictionary<string, LevelStats>();
        }
        foreach(var csv in cloudSave.levelStats ?? new Dictionary<string, LevelStats>()) {
            LevelStats localStat;
            // With a local record, LevelStats.HighestDifficulty decides what to keep; otherwise
            // the cloud entry is stored as is.
            if(levelStats.TryGetValue(csv.Key, out localStat) && localStat != null) {
                localStat.HighestDifficulty(csv.Value.highestDifficulty, csv.Value.days);
            } else {
                levelStats[csv.Key] = csv.Value;
            }
        }

        // If the cloud version is more than 60 seconds newer than the local version, better to keep the cloud version.
        if(cloudTimeStamp - localTimeStampWhenLoaded > 60) {
            currentCampaignDifficulty = cloudSave.currentCampaignDifficulty;
            sandboxCustomDifficulty = cloudSave.sandboxCustomDifficulty;
            sandboxLastPreset = cloudSave.sandboxLastPreset;
            sandboxCustomSetup = cloudSave.sandboxCustomSetup;
            justCompleted = cloudSave.justCompleted;
        }
    }

    /// <summary>
    /// Must run before any key lookup, since it builds both key tables.
    /// </summary>
    public void Init() {
        GenerateDefaultKeyCombinations();

        // Save writes keyBindings even when empty (an empty list is not a default value), so this
        // branch normally runs only for a newly created object and sets its starting volumes.
        if (keyBindings == null) {
            keyBindings = new List<SavedKeyBinding>();

            mainVolume = 1f;
            musicVolume = 0.5f;
            interfaceVolume = 0.5f;
            voiceVolume = 0.5f;
            atmosphereVolume = 0.5f;
        }

        // Rebuilt from the list; if two entries share an id, the later one wins in the index while
        // both stay in the list.
        keyBindingsById = new Dictionary<string, SavedKeyBinding>();
        foreach (SavedKeyBinding skb in keyBindings) {
            keyBindingsById[skb.id] = skb;
        }

        if (campaignProgress == null) {
            campaignProgress = new AutoPrimitiveDictionary<string, int>();
        }

        if (levelStats == null) {
            levelStats = new Dictionary<string, LevelStats>();
        }

        if (values == null) {
            values = new AutoPrimitiveDictionary<string, int>();
        }

        // lastSaveTime is still 0 on a new instance, so this save is not deferred.
        Save();
    }

    /// <summary>
    /// Order of choice: stored language if still available, then storefront language, then OS
    /// language, then "en", then the first available. Example: storefront null, OS "de", available
    /// ["en","fr"] gives "en".
    /// </summary>
    public void DetectLanguage() {
        List<string> availableLanguages = SS.GetAvailableLanguages();

        if (language != null && availableLanguages.Contains(language)) {
            // Nothing changed, so no save, but the movement defaults still have to match the
            // language.
            SetupFrenchDefaults();
            return;
        }

        try {
            string localLanguage = SingletonPrefab<Backbone>.instance.storefront.GetStorefrontLanguage();
            if (localLanguage == null) localLanguage = DetectLanguageFromOS();
            Debug.Log("localLanguage = " + localLanguage);
            if (availableLanguages.Contains(localLanguage)) {
                language = localLanguage;
            } else if (availableLanguages.Contains("en")) {
                language = "en";
            } else {
                language = availableLanguages[0];
            }
        } catch (Exception ex) {
            if (availableLanguages.Contains("en")) {
                language = "en";
            } else {
                language = availableLanguages[0];
            }
            Debug.LogException(new Exception(ex.Message + ". Defaulting to " + language));
        }

        Save();
        // Runs after language is set so the UP and LEFT defaults follow the new value.
        SetupFrenchDefaults();
    }

    /// <summary>
    /// Uses the OS install UI culture rather than the current thread culture; returns a two-letter
    /// code such as "fr".
    /// </summary>
    string DetectLanguageFromOS() {
        var cultureInfo = System.Globalization.CultureInfo.InstalledUICulture;
        return cultureInfo.TwoLetterISOLanguageName;
    }

    void Save() {
        // Throttle. Example: saved at Time.time 10; a call at 13 fails 10 < 8 and only sets
        // doSaveIn5; Update at 16 passes 10 < 11 and writes.
        if (lastSaveTime == 0 || lastSaveTime < Time.time - 5) {
            try {
                string path = GetPath(GlobalSave.New);
                string realPath = GetPath(null);
                string oldPath = GetPath(GlobalSave.Old);

                string json = JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented, SETTINGS);

                // Writing the temp file first means the main file is never half written; an
                // interrupted save leaves the temp or backup copy for Load's fallback order.
                File.WriteAllText(path, json);
                // File.Move throws when the destination exists, so the old backup is removed
                // first; File.Delete does not throw when the file is absent.
                File.Delete(oldPath);
                
                // The main file does not exist before the first save, so a failed move is ignored.
                try { File.Move(realPath, oldPath); } catch (Exception) { /* Do nothing. */ }
                File.Move(path, realPath);

                // Cloud upload waits until the main menu has been reached and a storefront exists.
                if (SingletonPrefab<Backbone>.instance.storefront != null && SingletonPrefab<Backbone>.instance.reachedMainMenu) {
                    SingletonPrefab<Backbone>.instance.storefront.WriteAllText(Model.GetCloudSavePath(GetName(null)), json);
                }

                Debug.Log("Saved file to {0}".Insert(realPath));
                lastSaveTime = Time.time;
                doSaveIn5 = false;
            } catch (Exception e) {
                // On failure lastSaveTime and doSaveIn5 keep their values, so a pending deferred
                // save stays pending.
                loadFailed = true;
                Debug.LogException(new Exception("Unable to save game global save file.", e));
            }
        } else {
            doSaveIn5 = true;
        }
    }

    /// <summary>
    /// Only bypasses the throttle: Update saves only when a deferred save is pending, so with
    /// nothing pending this writes nothing.
    /// </summary>
    public void ForceSave() {
        lastSaveTime = 0;
        Update();
    }

    /// <summary>
    /// Meant to be called repeatedly; within five seconds of the last save, Save just sets the flag
    /// again.
    /// </summary>
    public void Update() {
        if (doSaveIn5) Save();
    }

    /// <summary>
    /// Non-digits and non-dots are stripped first. Example: "v1.2.3b" becomes "1.2.3"; against
    /// (1,2,4) the majors and minors tie and 3 &lt;= 4, so true. Fewer than three parts or an empty
    /// part returns false.
    /// </summary>
    internal bool IsLastVersionOlderOrEqualTo(int v1, int v2, int v3) {
        if (lastVersionRun == null) {
            Debug.Log("First time game has been run");
            return false;
        }
        try {
            string[] vParts = Regex.Replace(lastVersionRun, "[^0-9.]", string.Empty).Split('.');
            int oldVersionPart0 = int.Parse(vParts[0]);
            int oldVersionPart1 = int.Parse(vParts[1]);
            int oldVersionPart2 = int.Parse(vParts[2]);

            return oldVersionPart0 < v1 || (oldVersionPart0 == v1 && (oldVersionPart1 < v2 || (oldVersionPart1 == v2 && oldVersionPart2 <= v3)));
        } catch (Exception) {
            Debug.LogException(new Exception("Could not parse old version number " + lastVersionRun));
            return false;
        }
    }

    /// <summary>
    /// Unlike the instance method, a null version counts as older, returning true.
    /// </summary>
    public static bool IsVersionOlderOrEqualTo(string version, int v1, int v2, int v3) {
        if (version == null) return true;

        try {
            string[] vParts = Regex.Replace(version, "[^0-9.]", string.Empty).Split('.');
            int oldVersionPart0 = int.Parse(vParts[0]);
            int oldVersionPart1 = int.Parse(vParts[1]);
            int oldVersionPart2 = int.Parse(vParts[2]);

            return oldVersionPart0 < v1 || (oldVersionPart0 == v1 && (oldVersionPart1 < v2 || (oldVersionPart1 == v2 && oldVersionPart2 <= v3)));
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// Progress only rises; justCompleted becomes e.g. "main-4". The save happens even when nothing
    /// changed.
    /// </summary>
    internal void UpdateCampaignProgress(string campaign, int campaignNumber) {
        int cur = campaignProgress[campaign];
        if (campaignNumber > cur) {
            campaignProgress[campaign] = Mathf.Max(campaignProgress[campaign], campaignNumber);
            justCompleted = campaign + "-" + campaignNumber;

            SingletonPrefab<Backbone>.instance.storefront.CheckLevelAchievements();
        }
        Save();
    }

    /// <summary>
    /// An existing record is updated through HighestDifficulty; otherwise a new one is created from
    /// these arguments.
    /// </summary>
    internal void SaveLevelStats(string mapName, string difficulty, int days) {
        LevelStats stat;
        if(levelStats.TryGetValue(mapName, out stat) && stat != null) {
            stat.HighestDifficulty(difficulty, days);
        } else {
            stat = new LevelStats { highestDifficulty = difficulty, days = days };
        }
        levelStats[mapName] = stat;
        Save();
    }

    /// <summary>
    /// Every call reports the new count to the storefront, but the file is saved only every 20
    /// increments, so up to 19 increments can be lost if the game ends without another save.
    /// </summary>
    public void AddValue(string s) {
        try {
            values[s]++;
            statCount++;
            SingletonPrefab<Backbone>.instance.storefront.CheckStat(s, values[s]);
            if (statCount >= 20) {
                Save();
                statCount = 0;
            }
        } catch (Exception) {
            Debug.LogException(new Exception("Error trying to increment stat " + s));
        }
    }

    /// <summary>
    /// "main-4" is reached when progress for "main" is at least 3. Names without a numeric second
    /// part return false.
    /// </summary>
    internal bool ReachedCampaignLevel(string m) {
        try {
            string[] split = m.Split('-');
            return campaignProgress[split[0]] + 1 >= int.Parse(split[1]);
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// With progress 3, "main-3" is complete and "main-4" is not.
    /// </summary>
    internal bool IsComplete(string mapName) {
        try {
            string[] split = mapName.Split('-');
            return campaignProgress[split[0]] >= int.Parse(split[1]);
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// Only the first two dash-separated parts count, so "main-3-b" matches justCompleted "main-3".
    /// </summary>
    internal bool IsJustCompleted(string mapName) {
        try {
            string[] split = mapName.Split('-');
            return justCompleted == split[0] + "-" + split[1];
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// A level counts as just unlocked when the one before it was just completed: "main-4" matches
    /// "main-3".
    /// </summary>
    internal bool IsJustUnlocked(string mapName) {
        try {
            string[] split = mapName.Split('-');
            return justCompleted == split[0] + "-" + (int.Parse(split[1]) - 1);
        } catch (Exception) {
            return false;
        }
    }

    internal void ResetJustCompleted() {
        justCompleted = null;
        Save();
    }

    /// <summary>
    /// Reads a public field by name through reflection; an unknown id gives a null FieldInfo and
    /// throws. A stored default such as a mainVolume of 0 returns defaultValue instead.
    /// </summary>
    public T GetGenericSetting<T>(string id, T defaultValue) {
        T val = (T)GetType().GetField(id).GetValue(this);
        if (EqualityComparer<T>.Default.Equals(val, default(T))) return defaultValue;
        return val;
    }

    /// <summary>
    /// Goes through the throttled Save, so the write may be deferred to Update.
    /// </summary>
    public void SetGenericSetting<T>(string id, T value) {
        GetType().GetField(id).SetValue(this, value);
        Save();
    }

    /// <summary>
    /// Only "cursorModeUnconfined" frees the cursor; null or any other value confines it.
    /// </summary>
    public UnityEngine.CursorLockMode GetCursorMode() {
        if(cursorMode == "cursorModeUnconfined") {
            return CursorLockMode.None;
        }

        return CursorLockMode.Confined;
    }

    /// <summary>
    /// Only the exact value "limited" enables the limit.
    /// </summary>
    internal bool GetLimitModelThread() {
        return simulationSpeed == "limited";
    }

    /// <summary>
    /// Only CENTER_CAMERA has a secondary default; a secondary lookup for any other key misses here
    /// and GetKeyCombination returns null.
    /// </summary>
    void GenerateDefaultKeyCombinations() {
        defaultKeyById = new Dictionary<Control.Key, Dictionary<bool, KeyCombination>>() {
            {Control.Key.UP, new Dictionary<bool, KeyCombination> { { false, new KeyCombination(KeyCode.W) } } },
            {Control.Key.DOWN, new Dictionary<bool, KeyCombination>{ { false, new KeyCombination(KeyCode.S) } } },
            {Control.Key.LEFT, new Dictionary<bool, KeyCombination>{ { false, new KeyCombination(KeyCode.A) } } },
            {Control.Key.RIGHT, new Dictionary<bool, KeyCombination>{ { false, new KeyCombination(KeyCode.D) } } },

            {Control.Key.PAUSE, new Dictionary<bool, KeyCombination>{ { false, new KeyCombination(KeyCode.Space) } } },
            {Control.Key.PRINT_SCREEN, new Dictionary<bool, KeyCombination>{ { false, new KeyCombination(KeyCode.F12) } } },
            {Control.Key.SPEED_UP, new Dictionary<bool, KeyCombination>{ { false, new KeyCombination(KeyCode.Equals) } } },
            {Control.Key.SPEED_DOWN, new Dictionary<bool, KeyCombination>{ { false, new KeyCombination(KeyCode.Minus) } } },
            {Control.Key.CENTER_CAMERA, new Dictionary<bool, KeyCombination>{ { false, new KeyCombination(KeyCode.H) }, { true, new KeyCombination(KeyCode.Home) } } },
            {Control.Key.TOGGLE_UI, new Dictionary<bool, KeyCombination>{ { false, new KeyCombination(KeyCode.F11) } } },
            {Control.Key.ZOOM_IN, new Dictionary<bool, KeyCombination>{ { false, new KeyCombination(KeyCode.M) } } },
            {Control.Key.ZOOM_OUT, new Dictionary<bool, KeyCombination>{ { false, new KeyCombination(KeyCode.R) } } },
        };
    }

    /// <summary>
    /// Swaps the movement defaults between ZQSD and WASD by language. Only defaults change; saved
    /// bindings still take priority in GetKeyCombination.
    /// </summary>
    public void SetupFrenchDefaults() {
        // New inner dictionaries replace the UP and LEFT entries, and any secondary defaults for
        // them are dropped.
        if (language == "fr") {
            defaultKeyById[Control.Key.UP] = new Dictionary<bool, KeyCombination> { { false, new KeyCombination(KeyCode.Z) } };
            defaultKeyById[Control.Key.LEFT] = new Dictionary<bool, KeyCombination> { { false, new KeyCombination(KeyCode.Q) } };
        } else {
            defaultKeyById[Control.Key.UP] = new Dictionary<bool, KeyCombination> { { false, new KeyCombination(KeyCode.W) } };
            defaultKeyById[Control.Key.LEFT] = new Dictionary<bool, KeyCombination> { { false, new KeyCombination(KeyCode.A) } };
        }

        // Reload so the control layer picks up the changed defaults.
        if (SingletonPrefab<Backbone>.instance.control != null) {
            SingletonPrefab<Backbone>.instance.control.LoadControlSettings();
        }
    }

    /// <summary>
    /// A saved entry wins even when its key is null; the default is used only when no entry exists
    /// for this id.
    /// </summary>
    public KeyCombination GetKeyCombination(Control.Key k, bool secondary = false) {
        SavedKeyBinding skb;

        keyBindingsById.TryGetValue(GetIdFromControlKey(k, secondary), out skb);
        if (skb != null) return skb.GetKeyCombination();

        try {
            return defaultKeyById[k][secondary];
        } catch (Exception) { return null; }
    }

    public void SaveKeyCombination(Control.Key key, KeyCombination keyCombination, bool secondary = false) {
        SavedKeyBinding skb;

        // An existing entry is updated in place, so the list and the index keep the same object.
        keyBindingsById.TryGetValue(GetIdFromControlKey(key, secondary), out skb);
        if (skb != null) {
            skb.UpdateKeyCombination(keyCombination);
        } else {
            skb = new SavedKeyBinding();
            skb.SaveKeyCombination(key, keyCombination, secondary);
            keyBindings.Add(skb);
            keyBindingsById[GetIdFromControlKey(key, secondary)] = skb;
        }

        // The control layer reloads before the save, so the new binding applies even if the write
        // is deferred.
        if (SingletonPrefab<Backbone>.instance.control != null) {
            SingletonPrefab<Backbone>.instance.control.LoadControlSettings();
        }

        Save();
    }

    /// <summary>
    /// Removing the entry, unlike saving a null combination, lets the default apply again.
    /// </summary>
    void RemoveKeyCombination(Control.Key key, bool secondary) {
        SavedKeyBinding skb;

        string id = GetIdFromControlKey(key, secondary);
        keyBindingsById.TryGetValue(id, out skb);
        if (skb != null) {
            keyBindingsById.Remove(id);
            keyBindings.Remove(skb);

            if (SingletonPrefab<Backbone>.instance.control != null) {
                SingletonPrefab<Backbone>.instance.control.LoadControlSettings();
            }

            Save();
        }
    }

    static string GetIdFromControlKey(Control.Key k, bool secondary) {
        // Primary and secondary bindings of the same key must get distinct ids. For example,
        // UP and UP_SEC.
        if (secondary) return k + "_SEC";
        return k.ToString();
    }

    /// <summary>
    /// With both collections empty, every lookup falls back to defaultKeyById.
    /// </summary>
    internal void ResetKeyBindingsToDefault() {
        keyBindings.Clear();
        keyBindingsById.Clear();

        if (SingletonPrefab<Backbone>.instance.control != null) {
            SingletonPrefab<Backbone>.instance.control.LoadControlSettings();
        }

        Save();
    }

    /// <summary>
    /// Only the pending deferred save is cancelled; any later Save call still uploads the local
    /// file to the cloud.
    /// </summary>
    internal void WipeGlobalSaveFromCloud() {
        if (SingletonPrefab<Backbone>.instance.storefront != null) {
            SingletonPrefab<Backbone>.instance.storefront.DeleteFile("Saves/global.data");

            // If the game was exited and cloudsave deleted, the stale version would be uploaded again at exit if we don't prevent this.
            doSaveIn5 = false;
        }
    }
}
