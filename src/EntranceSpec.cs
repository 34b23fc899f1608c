/// <summary>
/// Entrance spec holding zone codes; CreateData adds an EntranceData only if none exists.
/// </summary>
public class EntranceSpec : AbstractObjectSpec
{
    public char enterZone;
    public char leaveZone;
    public string creates;

    public EntranceSpec() {}

    public override void CreateData(ObjectData o) {
        if(o.entrance == null) {
            o.entrance = new EntranceData();
        }
    }
}
