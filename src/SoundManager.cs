/*
 * Plays interface sounds and background music, and loads audio clips from disk for a sound table
 * kept in the store. Loading walks a Sounds folder under the game data path, reads each .ogg and
 * .wav file on coroutines, and files every clip in clipByFilename under its name.
 * PlaySoundAtSource maps a sound id to a file name through AudioClipData and looks the clip up
 * there. Init and both source setters must run before any music call, and Update must run every
 * frame so finished game tracks advance and the per-frame duplicate filter resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class SoundManager
{
    public bool isReloading;
    private AudioSource uiSource;
    private AudioSource musicSource;
    private AudioClip[] musicClips;

    /// <summary>
    /// Keyed by the clip name set in LoadFileOnCoroutine; a later clip with the same name replaces
    /// an earlier one, even one from another subfolder.
    /// </summary>
    public Dictionary<string, AudioClip> clipByFilename = new Dictionary<string, AudioClip>();

    HashSet<AudioSource> atmosphereSources = new HashSet<AudioSource>();
    /// <summary>
    /// Base volume from the sound table for each looping atmosphere source, kept so the source can
    /// be rescaled when the atmosphere setting changes.
    /// </summary>
    Dictionary<AudioSource, float> clipVolumeByAtmosphereSource = new Dictionary<AudioSource, float>();
    /// <summary>
    /// Sound ids already played through the UI source since the last Update; a second request for
    /// the same id in that span is dropped.
    /// </summary>
    HashSet<string> playedThisRenderFrame = new HashSet<string>();

    private const float MusicBalanceMultiplier = 0.3f;

    float musicVolume
    {
        get
        {
            // Both settings default to 0 when absent, which silences music. Example: main 1 and
            // music 0.5 give 0.3 × 1 × 0.5 = 0.15.
            return MusicBalanceMultiplier * GlobalSave.instance.GetGenericSetting<float>("mainVolume", 0f) * GlobalSave.instance.GetGenericSetting<float>("musicVolume", 0f);
        }
    }

    public Dictionary<string, AudioClipData> soundById
    {
        get
        {
            return Backbone.instance.store.soundById;
        }
    }

    public void SetUIAudioSource(AudioSource audioSource)
    {
        uiSource = audioSource;
    }

    public void SetMusicSource(AudioSource audioSource)
    {
        musicSource = audioSource;
    }

    public void Init()
    {
        musicClips = new AudioClip[7];
        musicClips[0] = Backbone.instance.resourceManager.musicByName["183_full_foreign-fun_0141"];
        musicClips[1] = Backbone.instance.resourceManager.musicByName["183_full_seize-the-moment_0234"];
        musicClips[2] = Backbone.instance.resourceManager.musicByName["183_full_a-delightful-day_0163"];
        musicClips[3] = Backbone.instance.resourceManager.musicByName["183_full_hopeful-journey_0163"];
        musicClips[4] = Backbone.instance.resourceManager.musicByName["183_full_emancipation_0144"];
        musicClips[5] = Backbone.instance.resourceManager.musicByName["183_full_a-new-way_0126"];
        musicClips[6] = Backbone.instance.resourceManager.musicByName["183_full_escapade_0130"];

    }

    public void Update()
    {
        // Game tracks are set not to loop, so when one ends the source stops and the next track in
        // the list starts; looping title music keeps isPlaying true.
        if (!musicSource.isPlaying && inGameMusicPlaying)
        {
            PlayNextMusic();
        }

        playedThisRenderFrame.Clear();
    }

    /// <summary>
    /// Used for modding! Reloads sound data and loads new clips.
    /// </summary>
    public void ReloadSoundData()
    {
        Debug.Log("Reloading sound data");

        // The sound table is reloaded before any clip is read; registered atmosphere sources then
        // take their spatial settings from the store's parameters.
        Backbone.instance.store.ReloadSoundData();
        UpdateAllAudioSourceParameters();

        // Loading runs as a coroutine, so this returns before any clip is ready; isReloading
        // reports when it has finished.
        Backbone.instance.StartCoroutine(LoadAudioFiles());
    }

    void UpdateAllAudioSourceParameters()
    {
        foreach (var atmosphereSound in atmosphereSources)
        {
            // kind of hacky, but just update all the parameters
            atmosphereSound.spatialBlend = Backbone.instance.store.parameters.worldSoundSpatialBlend;
            atmosphereSound.dopplerLevel = Backbone.instance.store.parameters.worldSoundDopplerLevel;
            atmosphereSound.spread = Backbone.instance.store.parameters.spread;
        }
    }

    public IEnumerator LoadAudioFiles()
    {
        ThreadProfiler.StartProfile("LoadAudioFiles");
        Debug.Log("Start loading sounds");
        isReloading = true;

        yield return LoadAudioFilesFromBasePath(Backbone.GAME_DATA_PATH);

        isReloading = false;
        ThreadProfiler.StopProfile("LoadAudioFiles");
    }

    IEnumerator LoadAudioFilesFromBasePath(string basePath)
    {
        var audioClips = new List<AudioClip>(336);
        yield return ReadAudioFilesFromBasePath(basePath, audioClips, delegate (Exception e)
        {
            Debug.LogException(e);
            return;
        });

        StoreAudioClips(audioClips);
    }

    public void StoreAudioClips(List<AudioClip> audioClips)
    {
        foreach (var audioClip in audioClips)
        {
            clipByFilename[audioClip.name] = audioClip;
        }
    }

    public IEnumerator ReadAudioFilesFromBasePath(string basePath, List<AudioClip> audioClips, Action<Exception> onException)
    {
        // gather files and directories
        var files = new List<string>();
        var directories = new List<string>();

        // Only a folder named Sounds directly under basePath is searched; basePath must already
        // end with a separator, since none is added before Sounds.
        string soundsPath = basePath + "Sounds" + "/";

        if (!System.IO.Directory.Exists(soundsPath))
        {
            yield break;
        }

        directories.Add(soundsPath);
        // Count is re-read on every pass, so subfolders appended during the walk are visited too,
        // giving a breadth-first scan of the whole tree.
        for (int i = 0; i < directories.Count; i++)
        {
            directories.AddRange(System.IO.Directory.GetDirectories(directories[i]));
            files.AddRange(System.IO.Directory.GetFiles(directories[i], "*.ogg"));
            files.AddRange(System.IO.Directory.GetFiles(directories[i], "*.wav"));
        }

        var loadSounds = new CoroutineJobSet<AudioClip>();

        foreach (string file in files)
        {
            loadSounds.Add(CoroutineJob<AudioClip>.Create(LoadFileOnCoroutine, onException, file));
        }

        loadSounds.yieldEveryX = 100;
        yield return loadSounds.DoJobsOnSeparateCoroutines();

        yield return loadSounds.WaitUntilFinished();
        audioClips.AddRange(loadSounds.GetResults());
    }

    IEnumerator LoadFileOnCoroutine(Action<AudioClip> OnFinish, Action<Exception> OnException, object input)
    {
        string file = (string)input;
        // This name becomes the key in clipByFilename, so the file names in the sound table must
        // match it.
        var name = file.TrimBeforeFinalSlash();

        // The extension test is a substring check and .ogg is tested first, so a path containing
        // .ogg anywhere is decoded as Ogg Vorbis.
        if (file.Contains(".ogg"))
        {
            using (var webRequest = UnityWebRequestMultimedia.GetAudioClip("file:///" + file, AudioType.OGGVORBIS))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.isNetworkError)
                {
                    OnException(new Exception("Error loading sound file: {0}.".Insert(file)));
                }
                else
                {
                    var clip = DownloadHandlerAudioClip.GetContent(webRequest);
                    clip.name = name;
                    OnFinish(clip);

                    Backbone.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ": " + name);
                }
            }
        }
        else if (file.Contains(".wav"))
        {
            using (var webRequest = UnityWebRequestMultimedia.GetAudioClip("file:///" + file, AudioType.WAV))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.isNetworkError)
                {
                    OnException(new Exception("Error loading sound file: {0}.".Insert(file)));
                }
                else
                {
                    var clip = DownloadHandlerAudioClip.GetContent(webRequest);
                    clip.name = name;
                    OnFinish(clip);

                    Backbone.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ": " + name);
                }
            }
        }
        else
        {
            OnException(new Exception("File type is incompatible : {0}".Insert(file)));
        }
    }

    /// <summary>
    /// Interface sounds and non-world sounds
    /// </summary>
    public void PlaySound(SoundData data)
    {
        // A non-zero world position marks a world-space sound, which this method leaves alone;
        // only sounds at the default zero position play on the UI source.
        if (data.worldPos != default(Vector3))
        {
            // world-space sounds are not played here
        }
        else
        {
            if (playedThisRenderFrame.Contains(data.id))
            {
                return;
            }

            data.Type("interfaceVolume");
            PlaySoundAtSource(data, uiSource);
            playedThisRenderFrame.Add(data.id);
        }
    }

    public void PlaySoundAtSource(SoundData data, AudioSource audioSource)
    {
        AudioClipData clipData;

        if (data.type == "interfaceVolume")
        {
            Backbone.instance.diagnosticUI.SetDebugText4("Last UI sound played: " + data.id);
        }
        else
        {
            Backbone.instance.diagnosticUI.SetDebugText3("Last sound played: " + data.id);
        }

        if (soundById.TryGetValue(data.id, out clipData))
        {
            AudioClip clip;

            string filename;
            // Linear mode always plays the single file; the other modes pick from files and
            // remember the pick in lastRandom on the shared AudioClipData.
            if (clipData.cycleMode == CycleMode.linear)
            {
                filename = clipData.file;
            }
            else if (clipData.cycleMode == CycleMode.randomNoRepeat)
            {
                // Example with three files: Range(0, 2) yields 0 or 1; if that equals the last
                // pick it is raised by one, so the result lies in 0 to 2 and differs from the
                // previous pick.
                int newValue = UnityEngine.Random.Range(0, clipData.files.Length - 1);
                if (newValue == clipData.lastRandom) { newValue++; }
                clipData.lastRandom = newValue;
                filename = clipData.files[clipData.lastRandom % clipData.files.Length];
            }
            else
            {
                clipData.lastRandom = (clipData.lastRandom + 1) % clipData.files.Length;
                filename = clipData.files[clipData.lastRandom];
            }

            if (clipByFilename.TryGetValue(filename, out clip))
            {
                if (data.loop)
                {
                    audioSource.loop = true;
                    audioSource.clip = clip;
                    // Looping sounds set the source's own volume: clip volume × main volume × the
                    // setting named by data.type, each setting defaulting to 0.
                    audioSource.volume = clipData.volume * GlobalSave.instance.GetGenericSetting<float>("mainVolume", 0f) * GlobalSave.instance.GetGenericSetting<float>(data.type, 0f);
                    audioSource.Play();
                    // Starting at a random point in the clip keeps several sources that loop the
                    // same clip from playing in step.
                    audioSource.time = UnityEngine.Random.Range(0f, 1f) * clip.length;

                    if (data.type == "atmosphereVolume")
                    {
                        atmosphereSources.Add(audioSource);
                        clipVolumeByAtmosphereSource[audioSource] = clipData.volume;
                    }
                }
                else
                {
                    // PlayOneShot scales by the source's own volume, so dividing by it first makes
                    // the heard level clip × main × type. Example: clip 0.5, source 0.5, main 1,
                    // type 0.8 pass 0.8, heard as 0.8 × 0.5 = 0.4.
                    float volume = clipData.volume / audioSource.volume * GlobalSave.instance.GetGenericSetting<float>("mainVolume", 0f) * GlobalSave.instance.GetGenericSetting<float>(data.type, 0f);
                    if (data.delay == 0)
                    {
                        audioSource.PlayOneShot(clip, volume);
                    }
                    else
                    {
                        Backbone.instance.StartCoroutine(Utility.DoWithDelay(data.delay, () =>
                        {
                            audioSource.PlayOneShot(clip, volume);
                        }));
                    }
                }
            }
            else
            {
                Backbone.instance.diagnosticUI.SetDebugText1("No sound played: " + data.id);
                if(clipData.file != string.Empty)
                {
                    Debug.LogWarning("Error: sound id: {0}, could find sound file with name {1}".Insert(data.id, clipData.file));
                }
            }
        }
        else
        {
            Debug.LogError("Error: could not find sound with id {0}".Insert(data.id));
        }
    }

    internal void UpdateAllAtmosphereSounds(float oldVolume, float newVolume)
    {
        foreach (AudioSource source in atmosphereSources)
        {
            // Uses the new setting times the base clip volume stored when the loop started.
            // Example: base 0.8 and new 0.5 give 0.4.
            source.volume = newVolume * clipVolumeByAtmosphereSource[source];
        }
    }

    internal void UpdateMusicVolume()
    {
        musicSource.volume = musicVolume;
    }

    internal void ClearAtmosphereSources()
    {
        atmosphereSources.Clear();
    }

    public void RemoveAtmosphereSource(AudioSource source)
    {
        atmosphereSources.Remove(source);
        clipVolumeByAtmosphereSource.Remove(source);
    }

    internal void PlayTitleMusic()
    {
        musicSource.clip = Backbone.instance.resourceManager.musicByName["183_loop1_hopeful-journey_0009"];
        musicSource.loop = true;
        musicSource.Play();
        musicSource.volume = musicVolume;
    }

    public void FadeMusic()
    {
        // Tweens the music volume to 0 over 0.2 seconds; the clip keeps playing at zero volume.
        Go.to(musicSource, 0.2f, new GoTweenConfig()
                            .floatProp("volume", 0f));
    }

    internal void PlayGameMusic()
    {
        inGameMusicPlaying = true;
        currentMusicNumber = UnityEngine.Random.Range(0, musicClips.Length);
        musicSource.clip = musicClips[currentMusicNumber];
        musicSource.loop = false;
        musicSource.Play();
        musicSource.volume = musicVolume;
    }

    int currentMusicNumber;
    bool inGameMusicPlaying;

    private void PlayNextMusic()
    {
        currentMusicNumber = (currentMusicNumber + 1) % musicClips.Length;
        musicSource.clip = musicClips[currentMusicNumber];
        musicSource.loop = false;
        musicSource.Play();
    }

    internal void PlayGameMusic(int v)
    {
        // Switches to track v by fading out over 0.2 seconds, stopping, swapping the clip and
        // fading back to musicVolume; v must be a valid index into musicClips. Update advances
        // from currentMusicNumber, which this leaves unchanged.
        Go.to(musicSource, 0.2f, new GoTweenConfig()
                            .floatProp("volume", 0f))
                .setOnCompleteHandler((t) =>
           {
               musicSource.Stop();
               musicSource.clip = musicClips[v];
               musicSource.loop = false;
               musicSource.Play();
               Go.to(musicSource, 0.2f, new GoTweenConfig()
                            .floatProp("volume", musicVolume));
           });
    }

    public void ClearStore()
    {
        foreach(var clip in clipByFilename.Values)
        {
            GameObject.Destroy(clip);
        }

        clipByFilename.Clear();
    }
}
