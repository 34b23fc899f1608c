/// <summary>
/// Makes a bin attract guests that carry an item to bin; a guest that views it is set viewing for
/// the spec's binTime and has its hosted item removed.
/// </summary>
public class BinData : ObjectDataChild
{   private BinSpec spec;

    public BinData()
    {
    }

    public override void RegisterCallbacks()
    {   o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
        o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
        this.spec = o.GetSpec().bin;
    }

    private bool IsAttractedByMe(ObjectData viewingObject)
    {   return viewingObject.HasSpec("guest") && viewingObject.guest.HasItemToBin();
    }

    private void AttractionViewedBy(ObjectData viewingObject)
    {   viewingObject.guest.SetViewing(spec.binTime);
        viewingObject.guest.RemoveHostedItem(true);
    }
}
