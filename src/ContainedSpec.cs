/// <summary>
/// Spec for contained objects. Load turns a shoalSize of 0 into 1, so every object has at least one
/// instance, forces alwaysUpdatePosition for item objects, and forwards Load to whichever sub-specs
/// are present. CreateData likewise creates ContainedData and the data for each present sub-spec.
/// </summary>
public class ContainedSpec : AbstractObjectSpec
{
	public AdvancedSpotMovementSpec advancedSpotMovement;

	public EelMovementSpec eelMovement;

	public HeldSpec held;

	public int shoalSize;

	public bool alwaysUpdatePosition;

	public override void Load(ObjectSpec spec)
	{
		if (shoalSize == 0)
		{
			shoalSize = 1;
		}
		if (spec.item != null)
		{
			alwaysUpdatePosition = true;
		}
		foreach (AbstractObjectSpec abstractObjectSpec in new AbstractObjectSpec[] { held, advancedSpotMovement, eelMovement })
		{
			if (abstractObjectSpec != null)
			{
				abstractObjectSpec.Load(spec);
			}
		}
	}

	public override void CreateData(ObjectData o)
	{
		if (o.contained == null)
		{
			o.contained = new ContainedData();
		}
		foreach (AbstractObjectSpec abstractObjectSpec in new AbstractObjectSpec[] { held, advancedSpotMovement, eelMovement })
		{
			if (abstractObjectSpec != null)
			{
				abstractObjectSpec.CreateData(o);
			}
		}
	}
}
