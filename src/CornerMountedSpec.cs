/*
 * Registers corner-mounted behaviour with an ObjectSpec: it clears duplicates from the visual
 * object and scales cost by the host tank's volume.
 */
using UnityEngine;

public class CornerMountedSpec : AbstractObjectSpec
{
    public string[] meshNames;

    public CornerMountedSpec() : base()
    {
    }

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
        spec.RegisterGet<ObjectData, float>(this, EventsSpec.GetCostMultiplierByHost, GetCostMultiplierByHost);
    }

    public override void CreateData(ObjectData o)
    {
        if (o.cornerMounted == null)
        {
            o.cornerMounted = new CornerMountedData();
        }
    }

    private void EditVisualObject(VisualObject vo)
    {
        vo.ClearDuplicates();
    }

    private float GetCostMultiplierByHost(ObjectData hostObject)
    {
        // With no host or no tank, the cost stays unscaled at 1.
        if (hostObject == null || hostObject.tank == null)
        {
            return 1.0f;
        }

        float hostVolume = hostObject.tank.GetVolume();
        // Divides by 8, so a host tank of volume 16 doubles the cost.
        return hostVolume / 8.0f;
    }
}
