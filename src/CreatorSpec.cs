/*
 * Supplies creator data for an object, attaching a fresh CreatorData only when none exists yet.
 */
using UnityEngine;

public class CreatorSpec : AbstractObjectSpec
{
    public string creates;
    public int[] period;
    public int count;

    public override void CreateData(ObjectData o)
    {
        if (o.creator == null)
        {
            o.creator = new CreatorData();
        }
    }
}
