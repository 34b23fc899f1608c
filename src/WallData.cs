/// <summary>
/// Gives wall objects a component that refuses every pick-up with one fixed message key and reports
/// the spec's carving-tool flag once RegisterCallbacks has run; WallSpec adds the component only if
/// missing.
/// </summary>
public class WallData : ObjectDataChild
{
    public WallData()
    {
    }

	public override void RegisterCallbacks()
	{
        o.PickUpChecks     += PickUpCheck;
        spec                = o.GetSpec().wall;
	}

    private string PickUpCheck() {
        return "cannotPickUpWalls";
    }

    public bool IgnoresCarvingTools() {
        return spec.ignoresCarvingTools;
    }

    WallSpec spec;
}

public class WallSpec : AbstractObjectSpec
{
    public bool ignoresCarvingTools = false;

    public WallSpec() { }

	public override void Load(ObjectSpec spec)
	{
	}
	public override void CreateData(ObjectData o)
	{
        if(o.wall == null)
		    o.wall      = new WallData();
	}
}
