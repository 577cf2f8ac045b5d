// Stand-in for UnityEngine.EventSystems.BaseEventData: the data passed to event handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        protected EventSystem m_EventSystem;
        bool m_Used;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public bool used
        {
            get { return m_Used; }
        }

        public void Use()
        {
            m_Used = true;
        }
    }
}
