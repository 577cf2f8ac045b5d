// Stand-in for UnityEngine.EventSystems.BaseEventData: the data passed to event handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        protected EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }
    }
}
