/*
 * Lends out short-lived sound players from a shared pool: a caller takes one, calls PlaySound with
 * a delay, and Update counts that delay down each frame, returning the object to the pool at zero.
 * Pooled objects sit under an inactive parent, so their Update does not run until they are taken
 * and detached.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class TempAudioSource : MonoBehaviour {

	private static int idCount = 0;
    private static ObjectPool<TempAudioSource> audioSourcePool;
    private static Transform audioSourceParent;

    private AudioSource audioSource;
    public int id;
    private float untilReturn;

    private static void SetupGlobalPoolIfNeeded()
    {
        if (audioSourcePool == null)
        {
            // The pool and parent are built lazily, on the first GetTempAudioSource call.
            audioSourcePool = new ObjectPool<TempAudioSource>(() => CreateTempAudioSource());
        }

        if (audioSourceParent == null)
        {
            GameObject tasGO = new GameObject();
            // Inactive, so parented sources stop updating while pooled.
            tasGO.SetActive(false);
            tasGO.name = "TempAudioSources";
            audioSourceParent = tasGO.transform;
        }
    }

    static TempAudioSource CreateTempAudioSource()
    {
        GameObject tempSource = new GameObject();
        TempAudioSource newTempAudioSource = tempSource.AddComponent<TempAudioSource>();
        tempSource.transform.SetParent(audioSourceParent);
        return newTempAudioSource;
    }

    public static TempAudioSource GetTempAudioSource()
    {
        SetupGlobalPoolIfNeeded();
        TempAudioSource newOne = audioSourcePool.GetInstance();
        // Detaching makes it active in the hierarchy, so its countdown starts.
        newOne.transform.SetParent(null);
        return newOne;
    }

    public static void ReturnTempAudioSourceToPool(TempAudioSource tas)
    {
        // Relies on the pool already existing, so GetTempAudioSource must have run first.
        audioSourcePool.ReturnToPool(tas);
        tas.transform.SetParent(audioSourceParent);
    }

	void Awake () 
    {
        // The counter gives each created instance its own id, used in its name, e.g.
        // TempAudioSource0.
        id = idCount++;
		audioSource = GetComponent<AudioSource>();
		audioSource.spatialBlend=  SingletonPrefab<Backbone>.instance.store.parameters.worldSoundSpatialBlend;
		audioSource.dopplerLevel = SingletonPrefab<Backbone>.instance.store.parameters.worldSoundDopplerLevel;
		audioSource.minDistance = SingletonPrefab<Backbone>.instance.store.parameters.defaultMinDistance;
		audioSource.maxDistance = SingletonPrefab<Backbone>.instance.store.parameters.defaultMaxDistance;
		audioSource.spread = SingletonPrefab<Backbone>.instance.store.parameters.spread;
        audioSource.playOnAwake = false;
        name = "TempAudioSource" + id;
    }

	void Update()
	{
		// If PlaySound was never called, untilReturn is still zero or below, so the source goes
		// back to the pool on its first Update.
		untilReturn -= Time.deltaTime;
		if(untilReturn<=0)
		{
			ReturnToPool();
			return;
		}
	}

    public void PlaySound(SoundData data, float returnToSource)
    {
        data.Type("atmosphereVolume");
        SingletonPrefab<Backbone>.instance.soundManager.PlaySoundAtSource(data, audioSource);
        // Time is in seconds: 2.5 returns the source after about 2.5 s of frames.
        untilReturn = returnToSource;
    }

    void ReturnToPool()
    {
        ReturnTempAudioSourceToPool(this);
    }
	
}
