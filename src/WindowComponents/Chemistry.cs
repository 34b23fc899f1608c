using System.Collections.Generic;

namespace WindowComponents
{
    /// <summary>
    /// The equipment's filtering, heating and chilling output, with breakdown losses already
    /// applied; outputs of zero are left out. A broken-down state is shown last.
    /// </summary>
    public class Chemistry : Section
    {
        protected override string titleKey { get { return "equipment"; } }

        protected override bool Has(ObjectData o)
        {
            return o.chemistry != null;
        }

        protected override void Read(ObjectData o, List<string> values)
        {
            AddNonZero(values, "mechanical", o.chemistry.GetMechanical());
            AddNonZero(values, "skimming", o.chemistry.GetSkimming());
            AddNonZero(values, "nitrateReacting", o.chemistry.GetNitrateReacting());
            AddNonZero(values, "uvSterilising", o.chemistry.GetUVSterilising());
            AddNonZero(values, "heating", o.chemistry.GetHeating());
            AddNonZero(values, "chilling", o.chemistry.GetChilling());
            string state = o.chemistry.GetState();
            if (state != string.Empty) values.Add(state);
        }

        static void AddNonZero(List<string> values, string key, int value)
        {
            if (value != 0) values.Add(Line(key, value));
        }
    }
}
