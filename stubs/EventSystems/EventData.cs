// Stand-in for the event data classes of UnityEngine.EventSystems (Unity UI package):
// AbstractEventData, BaseEventData, PointerEventData.

namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        protected bool m_Used;

        public virtual void Reset() { m_Used = false; }
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    /// <summary>A pointer (mouse) event: a test or harness fills in what a real input module would.</summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button;
        public Vector2 position;
        public Vector2 delta;
        public Vector2 scrollDelta;
        public int clickCount;
    }
}
