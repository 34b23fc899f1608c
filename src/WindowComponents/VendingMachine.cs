using System.Collections.Generic;

namespace WindowComponents
{
    /// <summary>
    /// The machine's item cost, profit per item and per day, and its sales today and yesterday.
    /// </summary>
    public class VendingMachine : Section
    {
        protected override string titleKey { get { return "vendingMachine"; } }

        protected override bool Has(ObjectData o)
        {
            return o.vendingMachine != null;
        }

        protected override void Read(ObjectData o, List<string> values)
        {
            values.Add(o.vendingMachine.GetCostString());
            values.Add(o.vendingMachine.GetProfitString());
            values.Add(o.vendingMachine.GetProfitPerDayString());
            values.Add(Line("salesToday", o.vendingMachine.todaySales));
            values.Add(Line("salesYesterday", o.vendingMachine.yesterdaySales));
        }
    }
}
