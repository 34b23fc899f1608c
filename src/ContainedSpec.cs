public class ContainedSpec : AbstractObjectSpec
{
	public AdvancedSpotMovementSpec advancedSpotMovement;

	public EelMovementSpec eelMovement;

	public HeldSpec held;

	public int shoalSize;

	public bool alwaysUpdatePosition;

	public override void Load(ObjectSpec spec)
	{
		// Zero means no shoal was specified, so a single instance is assumed.
		if (shoalSize == 0)
		{
			shoalSize = 1;
		}
		// Items always update their position, even when off screen.
		if (spec.item != null)
		{
			alwaysUpdatePosition = true;
		}
		AbstractObjectSpec[] array = new AbstractObjectSpec[3] { held, advancedSpotMovement, eelMovement };
		foreach (AbstractObjectSpec abstractObjectSpec in array)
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
		AbstractObjectSpec[] array = new AbstractObjectSpec[3] { held, advancedSpotMovement, eelMovement };
		foreach (AbstractObjectSpec abstractObjectSpec in array)
		{
			if (abstractObjectSpec != null)
			{
				abstractObjectSpec.CreateData(o);
			}
		}
	}
}
