/*
 * Eel movement spec; CreateData adds EelMovementData under the object's contained data.
 */
using UnityEngine;

public class EelMovementSpec : AbstractObjectSpec
{
    public SerializableVector3 caveOffset;

    public EelMovementSpec() {
    }

    public override void Load(ObjectSpec spec) {
    }

    public override void CreateData(ObjectData o) {
        // Requires o.contained to exist already; any existing movement data is kept.
        if(o.contained.eelMovement == null) {
            o.contained.eelMovement = new EelMovementData();
        }
    }
}
