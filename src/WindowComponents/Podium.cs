using System.Collections.Generic;

namespace WindowComponents
{
    /// <summary>
    /// The kind of talk given at the podium.
    /// </summary>
    public class Podium : Section
    {
        protected override string titleKey { get { return "podium"; } }

        protected override bool Has(ObjectData o)
        {
            return o.podium != null;
        }

        protected override void Read(ObjectData o, List<string> values)
        {
            values.Add(Line("talk", o.podium.talkType.GetDisplayString(false)));
        }
    }
}
