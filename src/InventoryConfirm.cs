/*
 * Confirm dialog for loadout changes. Apply commits through the loadout panel, then either hands
 * it the pending build container or closes the panel. Cancel keeps the panel open and re-expands
 * its hull container.
 */
using System;
using UnityEngine;

public class InventoryConfirm : MonoBehaviour {
	public EditLoadoutPanel elop;
	[System.NonSerialized]
	public BuildShipContainer buildShipContainer;

	public void Show(bool val){
		this.gameObject.SetActive(val);
	}

	public void ApplyClicked(){
		elop.ApplyButtonClicked();
		if(buildShipContainer != null){
			elop.buildShipContainer = buildShipContainer;
		} else {
			elop.gameObject.SetActive(false);
		}
		Show(false);
		// The container is cleared on both paths, so a later Apply without a new container closes
		// the panel.
		buildShipContainer = null;
	}
	public void CancelClicked(){
		Show(false);
		buildShipContainer = null;
		elop.ExpandHullContainer();
	}

}
