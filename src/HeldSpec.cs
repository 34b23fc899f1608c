/*
 * Gives an object's contained data a held record, creating one only when none exists.
 */
using UnityEngine;
public class HeldSpec : AbstractObjectSpec
{
    public Vector3 offset;

    public HeldSpec() { }
    public override void CreateData(ObjectData o)
    {
        // Existing held data is kept, so repeated calls leave it untouched.
        if(o.contained.held == null) {
            o.contained.held = new HeldData();
        }
    }
}
