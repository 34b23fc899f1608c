// Stand-in for UnityEngine.UI.Toggle and ToggleGroup (Unity UI package). isOn changes invoke
// onValueChanged; a Toggle switched on in an active ToggleGroup switches the group's others off, and
// a group without allowSwitchOff keeps one on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }

        public class ToggleEvent : UnityEvent<bool> { }

        private bool m_IsOn;
        private ToggleGroup m_Group;

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set { SetToggleGroup(value, true); }
        }

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        private void SetToggleGroup(ToggleGroup newGroup, bool sendCallback)
        {
            if (m_Group != null)
                m_Group.UnregisterToggle(this);
            m_Group = newGroup;
            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (m_IsOn)
                    newGroup.NotifyToggleOn(this, sendCallback);
            }
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
                return;
            m_IsOn = value;
            if (m_Group != null && m_Group.IsActive() && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            PlayEffect();
            if (sendCallback)
                onValueChanged.Invoke(m_IsOn);
        }

        private void PlayEffect()
        {
            if (graphic != null)
                graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, toggleTransition == ToggleTransition.None ? 0f : 0.1f, true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The false stops callbacks, so enabling a toggle that is on turns the others in its
            // group off without onValueChanged, whereas Unity sends those callbacks on enable.
            SetToggleGroup(m_Group, false);
            // Fades over 0.1 s unless toggleTransition is None, whereas Unity shows the state at
            // once on enable.
            PlayEffect();
        }

        protected override void OnDisable()
        {
            if (m_Group != null)
                m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        private void InternalToggle()
        {
            if (IsActive() && IsInteractable())
                isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff;

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
                m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        /// <summary>Switches every other registered toggle off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // The toggle passed in is not checked against the group here, whereas Unity throws an
            // ArgumentException for a toggle not in the group.
            foreach (Toggle t in m_Toggles.ToList())
            {
                if (t == toggle)
                    continue;
                if (sendCallback)
                    t.isOn = false;
                else
                    t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() { return m_Toggles.Any(t => t.isOn); }

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool oldAllowSwitchOff = allowSwitchOff;
            allowSwitchOff = true;
            foreach (Toggle t in m_Toggles.ToList())
            {
                if (sendCallback)
                    t.isOn = false;
                else
                    t.SetIsOnWithoutNotify(false);
            }
            allowSwitchOff = oldAllowSwitchOff;
        }
    }
}
