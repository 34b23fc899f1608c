/// <summary>
/// Base of every component spec of an ObjectSpec. Load registers the spec-level handlers, PostLoad
/// runs once every component of the spec has loaded, and CreateData gives an object the matching
/// data child when it has none (a child loaded from a save is kept).
/// </summary>
public abstract class AbstractObjectSpec
{
    /// <summary>
    /// Shadow levels of FBXSpec.shadowDetailLevel: a model keeps its shadows while
    /// 2 - the global shadow setting (-2..2) is not above its level, so a higher level keeps shadows
    /// at lower settings. Zero means unset.
    /// </summary>
    public static class ShadowDetailLevel
    {
        public const int MidRes = 2;
    }

    /// <summary>
    /// Components with nothing to register at spec level keep this default.
    /// </summary>
    public virtual void Load(ObjectSpec spec)
    {
    }

    public abstract void CreateData(ObjectData o);

    /// <summary>
    /// Runs after every component of the spec has loaded (and after a multisize spec got its final
    /// id), for values derived from other components.
    /// </summary>
    public virtual void PostLoad(ObjectSpec spec)
    {
    }

    /// <summary>
    /// Adds this component's search words through spec.AddSearchTag; most components add none.
    /// </summary>
    public virtual void UpdateSearchTags(ObjectSpec spec)
    {
    }
}

/// <summary>
/// Anything that Store keys by id when it loads a data file.
/// </summary>
public interface ISpec
{
    string GetId();
}
