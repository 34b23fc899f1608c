/// <summary>
/// Serializable enumeration of four modes, from none to linear, for cycling.
/// </summary>
[System.Serializable]
public enum CycleMode
{
    none,
    randomNoRepeat,
    cycle,
    linear,
}
