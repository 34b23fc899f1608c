using System.Collections.Generic;

namespace WindowComponents
{
    /// <summary>
    /// How many tanks the pump is connected to out of its limit.
    /// </summary>
    public class Pump : Section
    {
        protected override string titleKey { get { return "pump"; } }

        protected override bool Has(ObjectData o)
        {
            return o.pump != null;
        }

        protected override void Read(ObjectData o, List<string> values)
        {
            values.Add(Line("connectedTanks", "{0} / {1}".Insert(o.pump.connectedToUID.Count, o.GetSpec().pump.tankLimit)));
        }
    }
}
