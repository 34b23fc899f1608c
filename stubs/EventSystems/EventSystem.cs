// Stand-in for UnityEngine.EventSystems.EventSystem, BaseInputModule, PointerInputModule,
// StandaloneInputModule and BaseRaycaster (Unity UI package). There is no raycasting or pointer
// processing here: a test or harness delivers pointer events with ExecuteEvents.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        private GameObject m_CurrentSelected;

        public bool alreadySelecting { get; private set; }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        protected override void OnEnable()
        {
            if (current == null)
                current = this;
        }

        /// <summary>
        /// Disabling the current system leaves current null in this stub even if another
        /// EventSystem is enabled, whereas Unity makes the next enabled one current.
        /// </summary>
        protected override void OnDisable()
        {
            if (current == this)
                current = null;
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting || selected == m_CurrentSelected)
                return;
            alreadySelecting = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            alreadySelecting = false;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }
    }

    public abstract class BaseInputModule : UIBehaviour { }

    public abstract class PointerInputModule : BaseInputModule { }

    public class StandaloneInputModule : PointerInputModule { }

    public abstract class BaseRaycaster : UIBehaviour { }
}
