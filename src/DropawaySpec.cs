/// <summary>
/// Dropaway settings; CreateData attaches an empty DropawayData to an object only when it lacks
/// one.
/// </summary>
public class DropawaySpec : AbstractObjectSpec
{
    public bool debug = false;
    public bool manual = false;
    public bool disappear = false;
    public float scaleTo = .4f;

    public override void CreateData(ObjectData o) {
        if(o.dropaway == null) {
            o.dropaway = new DropawayData();
        }
    }
}
