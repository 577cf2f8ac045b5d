// Stand-in for UnityEngine.EventSystems.RaycastResult: an object hit by an event-system raycast.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }
    }
}
