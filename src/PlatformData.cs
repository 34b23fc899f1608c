/// <summary>
/// Marks a platform: a raised floor built by the platform tool, costed extra (CostData). Its walk
/// height comes from its map, so the data holds nothing and listens to nothing.
/// </summary>
public class PlatformData : ObjectDataChild
{
    public PlatformData()
    {
    }

    /// <inheritdoc/>
    public override void RegisterCallbacks()
    {
    }
}

public class PlatformSpec : AbstractObjectSpec
{
    public PlatformSpec()
    {
    }

    public override void CreateData(ObjectData o)
    {
        if (o.platform == null)
        {
            o.platform = new PlatformData();
        }
    }
}
