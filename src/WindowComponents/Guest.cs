using System.Collections.Generic;

namespace WindowComponents
{
    /// <summary>
    /// The guest's needs, each low while its moodlet is below zero (as the need bubbles show them),
    /// and the item the guest holds.
    /// </summary>
    public class Guest : Section
    {
        protected override string titleKey { get { return "guest"; } }

        protected override bool Has(ObjectData o)
        {
            return o.guest != null;
        }

        protected override void Read(ObjectData o, List<string> values)
        {
            foreach (var pair in o.guest.moodlets.CloneDictionary())
            {
                if (pair.Key == GuestData.Moodlet.fun) continue;
                values.Add(Line(GuestData.nameByMoodlet[pair.Key], SS.Get(pair.Value < 0 ? "low" : "fine")));
            }
            if (o.guest.currentItem != null) values.Add(Line("holding", SS.Get(o.guest.currentItem)));
        }
    }
}
