// Stand-in for a drag and drop through Unity's input module: begin drag, drag, drop and end drag.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class PointerDrag
    {
        // A left-button drag from the object `from` to the object `to`, at Input.mousePosition. As in
        // Unity, the dragged object is the nearest from `from` upwards that handles a drag; it gets
        // begin drag and drag, the nearest drop handler from `to` upwards gets the drop (with
        // pointerDrag the dragged object), and the dragged object then gets end drag.
        public static void Send(GameObject from, GameObject to)
        {
            if (from == null || !from.activeInHierarchy || to == null || !to.activeInHierarchy)
                return;
            List<IDragHandler> drags = PointerClick.Handlers<IDragHandler>(from);
            if (drags.Count == 0)
                return;
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.button = PointerEventData.InputButton.Left;
            data.position = Input.mousePosition;
            data.pointerEnter = from;
            data.pointerDrag = ((Component)drags[0]).gameObject;
            foreach (IBeginDragHandler h in data.pointerDrag.GetComponents<IBeginDragHandler>())
                h.OnBeginDrag(data);
            data.pointerEnter = to;
            foreach (IDragHandler h in drags)
                h.OnDrag(data);
            foreach (IDropHandler h in PointerClick.Handlers<IDropHandler>(to))
                h.OnDrop(data);
            foreach (IEndDragHandler h in data.pointerDrag.GetComponents<IEndDragHandler>())
                h.OnEndDrag(data);
        }
    }
}
