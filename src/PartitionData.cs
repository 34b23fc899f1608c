/// <summary>
/// Marks a partition: a low wall that the partition tool stretches between tiles. Its footprint and
/// heights come from its map, so the data holds nothing and listens to nothing.
/// </summary>
public class PartitionData : ObjectDataChild
{
    public PartitionData()
    {
    }

    /// <inheritdoc/>
    public override void RegisterCallbacks()
    {
    }
}

public class PartitionSpec : AbstractObjectSpec
{
    public PartitionSpec()
    {
    }

    public override void CreateData(ObjectData o)
    {
        if (o.partition == null)
        {
            o.partition = new PartitionData();
        }
    }
}
