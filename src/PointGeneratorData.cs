using UnityEngine;

/// <summary>
/// Makes points from what an object (a tank) hosts. Each hosted object with animal stats adds its
/// basic points scaled by its global point modifier (its health). Ecology and science are paid
/// every new day as point bubbles and reported as the estimated income; prestige comes from guests,
/// who are drawn to the object, view it and think about what they saw.
/// </summary>
public class PointGeneratorData : ObjectDataChild
{
    private PointGeneratorSpec spec;

    public PointGeneratorData()
    {
    }

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.AddedToGameWorld, UpdateEstimate);
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMe, HostedChanged);
        o.RegisterDo<ObjectData>(this, Events.ObjectDetachedFromMe, HostedChanged);
        o.RegisterDo(this, Events.NewDay, NewDay);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo(this, Events.Remove, RemovedFromGameWorld);
        o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
        o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
        spec = o.GetSpec().pointGenerator;
    }

    /// <summary>
    /// The points of everything hosted now, all kinds (prestige included).
    /// </summary>
    public PointValueSet GetPointSums()
    {
        var sums = new PointValueSet();
        if (o.hosting != null)
        {
            foreach (var child in o.hosting.GetObjectsHostedOnMe())
            {
                AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
                if (stats != null)
                {
                    stats.AddAdjustedPoints(sums, child);
                }
            }
        }
        return sums;
    }

    /// <summary>
    /// The sums if the object were added: its own points at its current modifier (an object not in
    /// a tank counts as fully healthy). How it would change the others' requirements is not foreseen.
    /// </summary>
    public PointValueSet GetPointSumsWithAddition(ObjectData addition)
    {
        var sums = GetPointSums();
        AnimalStats stats = addition.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats != null)
        {
            stats.AddAdjustedPoints(sums, addition);
        }
        return sums;
    }

    /// <summary>
    /// The sums if a new object of the spec were added, at its first stage's basic points.
    /// </summary>
    public PointValueSet GetPointSumsWithAddition(ObjectSpec addition)
    {
        var sums = GetPointSums();
        AnimalStats stats = addition.Get<AnimalStats>(EventsSpec.GetAnimalStats);
        if (stats != null && stats.GetBasicPoints() != null)
        {
            sums.AddWithFactor(stats.GetBasicPoints(), 1f);
        }
        return sums;
    }

    /// <summary>
    /// Ecology and science of the current sums; prestige is left to the guests.
    /// </summary>
    private PointValueSet GetIncome()
    {
        var sums = GetPointSums();
        var income = new PointValueSet();
        income[PointType.Ecology] = sums[PointType.Ecology];
        income[PointType.Science] = sums[PointType.Science];
        income.RoundDown();
        return income;
    }

    private void PostLoad()
    {
        if (o.inGameWorld)
        {
            UpdateEstimate();
        }
    }

    private void HostedChanged(ObjectData child)
    {
        if (o.inGameWorld)
        {
            UpdateEstimate();
        }
    }

    private void UpdateEstimate()
    {
        o.model.playerData.resources.UpdateEstimatedPointIncome(o, GetIncome());
    }

    /// <summary>
    /// Pays the day's income as bubbles rising from the object, then refreshes the estimate (health
    /// and growth may have changed overnight).
    /// </summary>
    private void NewDay()
    {
        if (!o.inGameWorld)
        {
            return;
        }
        PointValueSet income = GetIncome();
        if (income[PointType.Ecology] + income[PointType.Science] >= 1)
        {
            o.model.playerData.resources.ChangePointsAt(income, o.Get<Vector3>(Events.GetPosition));
        }
        UpdateEstimate();
    }

    private void RemovedFromGameWorld()
    {
        o.model.playerData.resources.RemovePointGenerator(o);
    }

    private bool IsAttractedByMe(ObjectData viewingObject)
    {
        return o.inGameWorld && viewingObject.HasSpec("guest");
    }

    /// <summary>
    /// The guest stops to look for spec.viewTime ticks and fills in the prestige it thought of,
    /// which rises from the guest as bubbles.
    /// </summary>
    private void AttractionViewedBy(ObjectData viewingObject)
    {
        if (viewingObject.guest == null)
        {
            return;
        }
        viewingObject.guest.SetViewing(spec.viewTime);
        var points = new PointValueSet();
        viewingObject.Do<ObjectData, PointValueSet>(Events.ViewedPointGenerator, o, points);
        int total = Mathf.RoundToInt(points[PointType.Prestige] + points[PointType.NegPrestige]);
        if (total > 0)
        {
            o.model.playerData.resources.ChangePointsAt(points, viewingObject.Get<Vector3>(Events.GetPosition), 0, 20 * total);
        }
    }
}

/// <summary>
/// Marks an object (a tank) as making points from what it hosts; viewTime is how many ticks a
/// guest stops to look at it.
/// </summary>
public class PointGeneratorSpec : AbstractObjectSpec
{
    public int viewTime = 60;

    public PointGeneratorSpec()
    {
    }

    public override void CreateData(ObjectData o)
    {
        if (o.pointGenerator == null)
        {
            o.pointGenerator = new PointGeneratorData();
        }
    }
}
