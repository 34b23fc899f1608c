/// <summary>
/// Attaches a new StaffData to object data unless one exists; Load reads nothing.
/// </summary>
public class StaffSpec : AbstractObjectSpec
{
    public override void Load (ObjectSpec spec)
    {
    }

    public override void CreateData (ObjectData o)
    {
        if (o.staff == null)
        {
            o.staff = new StaffData ();
        }
    }
}
