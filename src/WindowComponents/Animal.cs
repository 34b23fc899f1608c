using System.Collections.Generic;
using UnityEngine;

namespace WindowComponents
{
    /// <summary>
    /// The animal's health, growth, food and water needs, and its worst problem if it has one.
    /// </summary>
    public class Animal : Section
    {
        protected override string titleKey { get { return "animal"; } }

        /// <summary>
        /// Under the values, a button opens the list of all the aquarium's animals.
        /// </summary>
        public override void CreateUI()
        {
            base.CreateUI();
            WindowManager windows = Backbone.instance.gameUI.windowManager;
            Add<FlatTextButton>().Text(SS.Get("animalWindowTitle")).OnClick(() => windows.OpenWindow(windows.animalWindow)).Height(30f).Finish();
        }

        protected override bool Has(ObjectData o)
        {
            return o.animal != null;
        }

        protected override void Read(ObjectData o, List<string> values)
        {
            AnimalData a = o.animal;
            values.Add(Line("health", Mathf.RoundToInt(a.GetPercentageHealth() * 100f) + "%"));
            values.Add(Line("growth", a.IsFullyGrown() ? SS.Get("fullyGrown") : SS.Get("stageX", a.stageNumber + 1)));
            values.Add(Line("food", a.GetFoodType() == null ? SS.Get("nothing") : SS.Get(a.GetFoodType())));
            values.Add(Line("fed", SS.Get(a.fed ? "yes" : "no")));
            values.Add(Line("waterQuality", a.GetRequiredWaterQuality()));
            values.Add(Line("bioload", a.GetBioload()));
            string problem = a.GetWorstProblem();
            if (!string.IsNullOrEmpty(problem)) values.Add(problem);
        }
    }
}
