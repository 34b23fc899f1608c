using System.Collections.Generic;
using UnityEngine;

namespace WindowComponents
{
    /// <summary>
    /// The tank's volume, stocking against capacity, and its water quality, lighting, heating and
    /// chilling against what the hosted animals need.
    /// </summary>
    public class Tank : Section
    {
        protected override string titleKey { get { return "tank"; } }

        PrestigeChanceList chances;

        /// <summary>
        /// Under the values, the chance that a guest enjoys each kind of animal and decoration in
        /// the tank.
        /// </summary>
        public override void CreateUI()
        {
            base.CreateUI();
            Add(out chances).Finish();
        }

        protected override bool Has(ObjectData o)
        {
            return o.tank != null;
        }

        protected override void Read(ObjectData o, List<string> values)
        {
            SystemNode node = o.model.systemManager.GetNode(o);
            int animals = 0;
            foreach (ObjectData hosted in o.hosting.GetObjectsHostedOnMe())
            {
                if (hosted.animal != null) animals++;
            }
            values.Add(Line("volume", o.tank.GetVolume()));
            values.Add(Line("capacity", "{0} / {1}".Insert(node.biosize.ToString("0"), node.volume.ToString("0"))));
            values.Add(Line("animalsHeading", animals));
            values.Add(Line("waterQuality", "{0} / {1}".Insert(Mathf.RoundToInt(node.systemPool.currentWaterQuality), o.tank.HighestWQReq())));
            values.Add(Line("lighting", "{0} / {1}".Insert(o.tank.GetLighting(), o.tank.HighestLightingReq())));
            values.Add(Line("heating", o.tank.GetHeatingXofY()));
            values.Add(Line("chilling", o.tank.GetChillingXofY()));
            chances.SetTankObject(o);
        }
    }
}
