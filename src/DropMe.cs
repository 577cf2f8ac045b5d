/*
 * On a drop, and only while the build panel's drag-drop toggle is on, asks the build panel to move
 * the dragged object's build button into this object's inventory slot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DropMe : MonoBehaviour, IDropHandler {
    public void OnDrop(PointerEventData data) {
        if (!GameSpace.instance.buildPanel.dragDropToggle.isOn) {
            return;
        }

        var myObj = data.pointerDrag;
        if (myObj != null) {
            InventoryBuildSlot ibs = this.GetComponent<InventoryBuildSlot>();
            GameSpace.instance.buildPanel.MoveBuildButton(myObj.GetComponent<BuildShipButton>(), ibs);
        }
    }
}
