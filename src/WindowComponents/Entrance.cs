using System.Collections.Generic;

namespace WindowComponents
{
    /// <summary>
    /// Whether the aquarium is open and how many guests are inside.
    /// </summary>
    public class Entrance : Section
    {
        protected override string titleKey { get { return "entrance"; } }

        protected override bool Has(ObjectData o)
        {
            return o.entrance != null;
        }

        protected override void Read(ObjectData o, List<string> values)
        {
            values.Add(Line("aquarium", SS.Get(o.entrance.open ? "open" : "closed")));
            values.Add(Line("guests", o.model.GetObjectsByHasSpec("guest").Count));
        }
    }
}
