// Stand-in for a pointer click through Unity's ExecuteEvents: down, up and click sent to the object the pointer is on.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class PointerClick
    {
        // Left-button click at Input.mousePosition on go. As in Unity, each event goes to the
        // nearest object from go upwards that has an enabled component handling it.
        public static void Send(GameObject go)
        {
            if (go == null || !go.activeInHierarchy)
                return;
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.button = PointerEventData.InputButton.Left;
            data.position = Input.mousePosition;
            data.pointerEnter = go;
            foreach (IPointerDownHandler h in Handlers<IPointerDownHandler>(go))
                h.OnPointerDown(data);
            foreach (IPointerUpHandler h in Handlers<IPointerUpHandler>(go))
                h.OnPointerUp(data);
            foreach (IPointerClickHandler h in Handlers<IPointerClickHandler>(go))
                h.OnPointerClick(data);
        }

        static List<T> Handlers<T>(GameObject go) where T : class
        {
            List<T> list = new List<T>();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                foreach (Component c in t.gameObject.GetComponents<Component>())
                {
                    T h = c as T;
                    if (h == null)
                        continue;
                    Behaviour b = c as Behaviour;
                    if (b != null && !b.isActiveAndEnabled)
                        continue;
                    list.Add(h);
                }
                if (list.Count > 0)
                    break;
            }
            return list;
        }
    }
}
