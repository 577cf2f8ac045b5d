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
            go = Top(go);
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

        // As Unity's raycast takes the topmost graphic at the pointer: nothing is laid out here, so
        // only a cover is known to lie over go, a graphic stretched over the whole of its parent and
        // drawn after go or one of go's parents (a later active sibling). The cover takes the click.
        static GameObject Top(GameObject go)
        {
            GameObject top = go;
            for (Transform t = go.transform; t.parent != null; t = t.parent)
                for (int i = t.GetSiblingIndex() + 1; i < t.parent.childCount; i++)
                {
                    RectTransform c = t.parent.GetChild(i) as RectTransform;
                    if (c != null && c.gameObject.activeSelf && c.anchorMin == Vector2.zero && c.anchorMax == Vector2.one && c.GetComponent<UI.Graphic>() != null)
                        top = c.gameObject;
                }
            return top;
        }

        // The enabled handlers of T on the nearest object from go upwards that has one.
        internal static List<T> Handlers<T>(GameObject go) where T : class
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
