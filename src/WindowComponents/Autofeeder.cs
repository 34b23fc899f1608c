using System.Collections.Generic;
using System.Linq;

namespace WindowComponents
{
    /// <summary>
    /// The food the feeder hands out and how much of it is left, with a dropdown to choose the
    /// food: nothing, or one of the food items the feeder may hold. A choice is set on the model
    /// thread.
    /// </summary>
    public class Autofeeder : Section
    {
        DropdownWrapper foodDropdown;
        ObjectData feeder;
        string optionIds;

        protected override string titleKey { get { return "autofeeder"; } }

        public override void CreateUI()
        {
            base.CreateUI();
            Add(out foodDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(30).SetOnSelected(SelectFood).Width(273f).Height(30f).Finish();
        }

        protected override bool Has(ObjectData o)
        {
            return o.autofeeder != null;
        }

        protected override void Read(ObjectData o, List<string> values)
        {
            values.Add(Line("food", o.autofeeder.foodType == null ? SS.Get("nothing") : SS.Get(o.autofeeder.foodType)));
            values.Add(Line("contents", o.autofeeder.contents));
        }

        public override void UpdateValues(ObjectData o)
        {
            base.UpdateValues(o);
            if (o.autofeeder != null)
            {
                var options = new List<DropdownData> { new DropdownData("nothing", SS.Get("nothing")) };
                foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
                {
                    if (spec.item != null && spec.HasTag("food") && o.autofeeder.CanHaveItem(spec.id))
                    {
                        options.Add(new DropdownData(spec.id, SS.Get(spec.id)));
                    }
                }
                string current = o.autofeeder.foodType ?? "nothing";
                RenderThread.Do(() => ShowChoice(o, options, current));
            }
        }

        /// <summary>
        /// The list is rebuilt only when the options change, so an open list keeps its entries.
        /// </summary>
        void ShowChoice(ObjectData o, List<DropdownData> options, string current)
        {
            feeder = o;
            string ids = string.Join(",", options.Select(d => d.id));
            if (ids != optionIds)
            {
                foodDropdown.SetOptions(options);
                optionIds = ids;
            }
            foodDropdown.SetCurrentDropdownData(options.Find(d => d.id == current) ?? options[0]);
        }

        void SelectFood(DropdownData data)
        {
            ObjectData cachedFeeder = feeder;
            ModelThread.Do(() => cachedFeeder.autofeeder.SetFoodType(data.id));
        }
    }
}
