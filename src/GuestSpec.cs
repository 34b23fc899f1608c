/*
 * Gives an object guest behaviour, creating its GuestData only if it has none.
 */
using Newtonsoft.Json;

public class GuestSpec : AbstractObjectSpec
{
	public override void CreateData(ObjectData o)
	{
		if(o.guest == null)
			o.guest = new GuestData();
	}
}
