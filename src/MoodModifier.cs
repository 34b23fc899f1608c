/*
 * Holds a mood change with its reason and an optional tick after which it expires.
 */
using Newtonsoft.Json;
using UnityEngine;

public class MoodModifier
{
    public int value;
    public string why;
    public DayTick timeoutTick;
    
    public MoodModifier()
	{
    }

	public MoodModifier(int value, string why)
	{
        this.value = value;
        this.why = why;
    }
    public MoodModifier(int value, string why, DayTick timeoutTick)
    {
        this.value = value;
        this.why = why;
        this.timeoutTick = timeoutTick;
    }

    /// <summary>
    /// Without a timeout the modifier never ends; otherwise it has ended once the current tick
    /// reaches the timeout.
    /// </summary>
    public bool CheckEnded(DayTick current)
    {
        if (timeoutTick == null)
        {
            return false;
        }
        return timeoutTick <= current;
    }
}
