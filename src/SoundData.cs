/*
 * Holds the settings for one sound request, built with Create and a chain of setters that each
 * assign one field and return the same instance. At stores a world position and sets the type to
 * "atmosphereVolume", replacing any earlier Type call; a later Type call replaces it in turn.
 */
using UnityEngine;

public class SoundData
{
    public string id;
    public bool loop;
    public float delay;
    public int cycle;
    public string type;
    public Vector3 worldPos;

    public SoundData() { }

    SoundData(string id)
    {
        this.id = id;
    }

    public static SoundData Create(string id)
    {
        return new SoundData(id);
    }

    public SoundData Cycle(int next)
    {
        this.cycle = next;
        return this;
    }

    public SoundData Loop()
    {
        loop = true;
        return this;
    }

    internal SoundData Delay(float delay)
    {
        this.delay = delay;
        return this;
    }

    internal SoundData Type(string type)
    {
        this.type = type;
        return this;
    }

    /// Ignored if at global source
    internal SoundData At(Vector3 worldPos)
    {
        this.worldPos = worldPos;
        this.type = "atmosphereVolume";
        return this;
    }
}
