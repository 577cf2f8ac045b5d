// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's event system; no raycasters, so nothing is hit.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;

        // What IsPointerOverGameObject answers; the start or a test sets it (nothing is drawn to hit).
        public bool pointerOverGameObject;

        public static EventSystem current
        {
            get { return s_Current; }
            set { s_Current = value; }
        }

        void OnEnable()
        {
            s_Current = this;
        }

        void OnDisable()
        {
            if ((object)s_Current == this)
                s_Current = null;
        }

        public bool IsPointerOverGameObject()
        {
            return pointerOverGameObject;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }
    }
}
