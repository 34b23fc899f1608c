using System.Collections.Generic;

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
        List<DropdownData> options;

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
                string current = o.autofeeder.foodType ?? "nothing";
                RenderThread.Do(() => ShowChoice(o, current));
            }
        }

        /// <summary>
        /// The options hang on the feeder's spec alone, so the list is built once for each feeder
        /// shown, and an open list keeps its entries.
        /// </summary>
        void ShowChoice(ObjectData o, string current)
        {
            if (o != feeder)
            {
                feeder = o;
                options = new List<DropdownData> { new DropdownData("nothing", SS.Get("nothing")) };
                foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
                {
                    if (spec.item != null && spec.HasTag("food") && o.autofeeder.CanHaveItem(spec.id))
                    {
                        options.Add(new DropdownData(spec.id, SS.Get(spec.id)));
                    }
                }
                foodDropdown.SetOptions(options);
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
