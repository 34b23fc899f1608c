/// <summary>
/// Attaches a new DestroyerData to an object unless one is already present.
/// </summary>
public class DestroyerSpec : AbstractObjectSpec
{
    public char destroyZone;
    public string destroys;

    public override void CreateData(ObjectData o)
    {
        if (o.destroyer == null)
        {
            o.destroyer = new DestroyerData();
        }
    }
}
