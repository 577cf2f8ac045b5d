/*
 * Drives the emitter controls for a selected gravity well. OnEnable registers this panel with the
 * input manager and puts the emitter's controller into editing mode; OnDisable undoes both. Update
 * keeps the control object's visibility in step with the controller. Mouse positions from the
 * input manager set the controller's preview line and target line, and ApplyDirection also
 * unregisters the panel and cancels the current action.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmitterControlPanel : MonoBehaviour {

    public GameObject emitterControlGO;
    public ControlButton emitterControl;  

    GravityWell emitter;

    public void OnEnable() {
      
        UnitManager unitManager = GameSpace.instance.gameControls.selectedUnit;
        if (unitManager is GravityWell) {
            emitter = unitManager as GravityWell;
            GameSpace.instance.inputManager.emitterControlPanel = this;
            emitter.emitterController.editing = true;
        }
        Refresh();
    }

    public void OnDisable() {
        // GameSpace.instance is checked because it can be gone when the panel is disabled during
        // teardown.
        if (GameSpace.instance != null) {
            GameSpace.instance.inputManager.emitterControlPanel = null;
            if (emitter != null && emitter.emitterController != null)
                emitter.emitterController.editing = false;
        }

    }

    void Update () {
        if (emitter != null) {
            bool vis = emitter.emitterController.visible;
            // Toggles the object only when its active state differs from the controller's visible
            // flag.
            if ((!emitterControlGO.gameObject.activeSelf && vis)
                || (emitterControlGO.gameObject.activeSelf && !vis)) {
                emitterControlGO.gameObject.SetActive(vis);
            }
            
        }
    }


    public void Refresh() {
        if (emitter != null) {
            emitterControlGO.gameObject.SetActive(emitter.emitterController.visible);
            // The control holds the fire mode as its integer enum value; ControlChanged casts it
            // back.
            emitterControl.value = (int) emitter.emitterController.fireMode;
            
        } else
        {
            emitterControl.gameObject.SetActive(false);
        }
    }


    public void ControlChanged() {
        if (emitter!=null) {
            emitter.emitterController.fireMode = (EmitterController.FIRE_MODE)emitterControl.value;
            
        }
    }
    public void SetMouseLocation(Vector3 mouseLoc) {
        if (emitter != null) {
            emitter.emitterController.newLinePosition = mouseLoc;
        }
    }

    public void ApplyDirection(Vector3 mouseLoc) { 
        // Unregistering here stops further mouse positions from reaching this panel after the
        // target is set.
        GameSpace.instance.inputManager.emitterControlPanel = null;
        UnitManager unitManager = GameSpace.instance.gameControls.selectedUnit;
        if (emitter != null) {
            emitter.emitterController.targetLinePosition = mouseLoc;
        }

      GameSpace.instance.gameControls.Cancel(false);

    }
}
