/*
 * Lets a UI image be dragged by creating a temporary icon with the same sprite on the nearest
 * parent canvas, moving it with the pointer and destroying it when the drag ends. Dragging starts
 * only while the build panel's drag-drop toggle is on. When the toggle is off, no icon is made,
 * and the null checks in OnDrag and OnEndDrag make them do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Image))]
public class DragMe : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {
    private GameObject m_DraggingIcon;
    private RectTransform m_DraggingPlane;
    public bool dragOnSurfaces = true;

	
	    public void OnBeginDrag(PointerEventData eventData) {
        if (!GameSpace.instance.buildPanel.dragDropToggle.isOn) {
            return;
        }

        var canvas = FindInParents<Canvas>(gameObject);
        if (canvas == null)
            return;
        m_DraggingIcon = new GameObject("icon");
        m_DraggingIcon.transform.SetParent(canvas.transform, false);
        // Last sibling is drawn on top of the other children of the canvas.
        m_DraggingIcon.transform.SetAsLastSibling();

        var image = m_DraggingIcon.AddComponent<Image>();
        var group = m_DraggingIcon.AddComponent<CanvasGroup>();
        // The icon must not catch raycasts; otherwise it would sit under the pointer and hide the
        // real drop target from the event system.
        group.blocksRaycasts = false;

        image.sprite = GetComponent<Image>().sprite;
        image.SetNativeSize();

        // With dragOnSurfaces the plane starts as this object and is later replaced by whatever
        // element the pointer is over; otherwise the canvas plane is used for the whole drag.
        if (dragOnSurfaces)
            m_DraggingPlane = transform as RectTransform;
        else
            m_DraggingPlane = canvas.transform as RectTransform;

        SetDraggedPosition(eventData);


    }

    public void OnDrag(PointerEventData data) {
		if (m_DraggingIcon != null)
				SetDraggedPosition(data);
				
				
    }

    private void SetDraggedPosition(PointerEventData data)
    {
        // The icon takes on the rotation of the surface under the pointer, so it lies flat on
        // tilted UI elements.
        if (dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
            m_DraggingPlane = data.pointerEnter.transform as RectTransform;

        var rt = m_DraggingIcon.GetComponent<RectTransform>();
        Vector3 globalMousePos;
        // If the screen point cannot be projected onto the plane, the icon stays at its last
        // position.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, data.position, data.pressEventCamera, out globalMousePos))
        {
            rt.position = globalMousePos;
            rt.rotation = m_DraggingPlane.rotation;
        }
    } 

    public void OnEndDrag(PointerEventData eventData) {
        if (m_DraggingIcon != null)
            Destroy(m_DraggingIcon);
	}

    /// <summary>
    /// Checks the object itself first, then each ancestor upward; returns null when none of them
    /// has a component of type T.
    /// </summary>
    static public T FindInParents<T>(GameObject go) where T : Component {
        if (go == null) return null;

        var comp = go.GetComponent<T>();

        if (comp != null) return comp;

        Transform t = go.transform.parent;
        while (t != null && comp == null) {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }
}
