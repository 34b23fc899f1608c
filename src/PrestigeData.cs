/// <summary>
/// Records one prestige thought a guest had: its value, its text, the generator it was about and
/// the tick bucket it happened in. Equality and hashing compare all five fields, so the same
/// thought from the same guest and generator within one bucket counts as a duplicate.
/// </summary>
public class PrestigeData : System.IEquatable<object>
{
    public string thought;
    public int value;
    public int guestUID;
    /// <summary>
    /// Stays 0 when no generator is given.
    /// </summary>
    public int pointGeneratorUID; // optional
    public int tickBucket;

    public PrestigeData() { }

    public PrestigeData(int value, string thought, ObjectData pointGenerator, ObjectData guest)
    {
        this.thought = thought;
        this.value = value;
        guestUID = guest.uid;
        if (pointGenerator != null)
        {
            pointGeneratorUID = pointGenerator.uid;
        }
        // Thoughts are bucketed by the guest's model time, not by the generator's.
        tickBucket = guest.model.dateAndTimeData.GetTickBucket();
    }

    public override string ToString()
    {
        return value.ToStringWithSign() + Utility.PointSprite(PointType.Prestige) + ": " + thought;
    }

    public bool Equals(PrestigeData other)
    {
        if (other == null)
        {
            return false;
        }
        return (guestUID == other.guestUID) &&
            (pointGeneratorUID == other.pointGeneratorUID) &&
            (tickBucket == other.tickBucket) &&
                (value == other.value) &&
                (thought == other.thought);
    }

    public override int GetHashCode()
    {
        int hash = 17;
        hash = hash * 23 + guestUID.GetHashCode();
        hash = hash * 23 + pointGeneratorUID.GetHashCode();
        hash = hash * 23 + tickBucket.GetHashCode();
        hash = hash * 23 + value.GetHashCode();
        hash = hash * 23 + thought.GetHashCode();
        return hash;
    }

    public override bool Equals(object obj)
    {
        // Any object that is not a PrestigeData becomes null and compares unequal.
        return Equals(obj as PrestigeData);
    }
}
