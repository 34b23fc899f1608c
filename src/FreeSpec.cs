/*
 * Creates free-movement data for an object and passes loading and data creation on to the movement
 * spec when one is set.
 */
using UnityEngine;

public class FreeSpec : AbstractObjectSpec
{
    public MoveSpec move;

    public FreeSpec()
    {

    }

    public override void Load(ObjectSpec spec)
    {
        if(move != null)
        {
            move.Load(spec);
        }
    }

    public override void CreateData(ObjectData o)
    {

        if(o.free == null)
        {
            o.free = new FreeData();
        }

        if (move != null)
        {
            move.CreateData(o);
        }
    }

}
