using System.Collections.Generic;

namespace WindowComponents
{
    /// <summary>
    /// The staff member's salary, current task, zone and skill levels. The advanced part, the grid
    /// of items and skill levels the member may work with, opens on the window's OpenOnAdvanced
    /// event (a right click on the staff row) and closes when the window is dismissed.
    /// </summary>
    public class Staff : Section
    {
        TaskFilterGrid filterGrid;
        ObjectWindow window;
        bool advanced;

        protected override string titleKey { get { return "staff"; } }

        public override void CreateUI()
        {
            base.CreateUI();
            Add(out filterGrid).CellSize(45, 45).Finish();
            filterGrid.gameObject.SetActive(false);
            // Sections are added straight under their object window.
            window = transform.parent.GetComponent<ObjectWindow>();
            if (window != null)
            {
                window.RegisterDo(this, Events.OpenOnAdvanced, ShowAdvanced);
            }
        }

        protected override bool Has(ObjectData o)
        {
            return o.staff != null;
        }

        protected override void Read(ObjectData o, List<string> values)
        {
            StaffData s = o.staff;
            Zone zone = s.GetZone();
            values.Add(Line("salary", Utility.GetMoneyString(s.salary, 1) + SS.Get("perDay")));
            values.Add(Line("zone", zone == null ? SS.Get("everywhere") : zone.name));
            values.Add(s.GetCurrentlyString());
            foreach (string skill in StaffDesign.SkillsInOrder)
            {
                if (s.skills.ContainsKey(skill)) values.Add(Line(skill, s.skills[skill]));
            }
        }

        public override void UpdateValues(ObjectData o)
        {
            base.UpdateValues(o);
            if (advanced && o.staff != null)
            {
                filterGrid.SetupForStaff(o);
            }
        }

        void ShowAdvanced()
        {
            advanced = true;
            filterGrid.gameObject.SetActive(true);
            filterGrid.rectTransform.SetAsLastSibling();
            ObjectData o = window.currentObject;
            if (o != null)
            {
                ModelThread.Do(() =>
                {
                    if (o.staff != null) filterGrid.SetupForStaff(o);
                });
            }
        }

        public override void PostDismiss()
        {
            advanced = false;
            filterGrid.gameObject.SetActive(false);
            base.PostDismiss();
        }
    }
}
