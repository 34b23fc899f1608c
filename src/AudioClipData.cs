public class AudioClipData : ISpec
{
	/// <summary>
	/// Returned by GetId, so it serves as this clip's identifier.
	/// </summary>
	public string id;

	// A audioclip file path.
	public string file;

	// A cycled file path list.
	public string[] files;

	// How to cycle files.
	public CycleMode cycleMode;

	// Play sound with substracted volume.
	public float volume;

	// Play sound delayed.
	public float delay;

	// For random cycle mode only.
	public int lastRandom;

	public string GetId() {
		return id;
	}
}
