using System.Collections.Generic;

namespace WindowComponents
{
    /// <summary>
    /// The food the feeder hands out and how much of it is left.
    /// </summary>
    public class Autofeeder : Section
    {
        protected override string titleKey { get { return "autofeeder"; } }

        protected override bool Has(ObjectData o)
        {
            return o.autofeeder != null;
        }

        protected override void Read(ObjectData o, List<string> values)
        {
            values.Add(Line("food", o.autofeeder.foodType == null ? SS.Get("nothing") : SS.Get(o.autofeeder.foodType)));
            values.Add(Line("contents", o.autofeeder.contents));
        }
    }
}
