/*
 * Shows and edits the lathe, fire-at and mire flags of all selected LandOmnis at once, and starts
 * their transmutation. Refresh folds the flags of the selected Omnis into the toggles, and each
 * toggle handler writes its value to all of them. Transmutation runs straight from the button, or
 * through a confirmation panel that proceeds only when upgrade 12 has a level and an efficiency of
 * at least 1.0.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel that shows the settings for the selected Land Omnis
/// </summary>
public class LandOmniControlPanel : MonoBehaviour {
	public Toggle latheEmitters;
	public Toggle latheEnergySources;
	public Toggle latheStructures;
	public Toggle latheOther;
	public Toggle fireAtParticles;
	public Toggle fireAtMire;
	public Toggle fireAtStruc;
	public Toggle mireEnabled;
	public GameObject transmuteButton;
	public GameObject confirmationPanel;  //For warnings such as "This Omni is lonely"
	int lastTransmutePercent = -1;

	
	/// <summary>
	/// Refreshing on enable makes the toggles match whichever Omnis are selected when the panel
	/// opens.
	/// </summary>
	void OnEnable() {
		Refresh();
	}
	
	/// <summary>
	/// Hiding the confirmation panel on disable keeps a pending warning from showing again when the
	/// panel next opens.
	/// </summary>
	void OnDisable() {
		confirmationPanel.SetActive(false);
	}
	
	/// <summary>
	/// Flags are combined with OR, so a toggle shows on if any selected Omni has that flag set.
	/// With two Omnis where only one fires at mire, fireAtMire shows on, and switching it off then
	/// clears the flag on both.
	/// </summary>
	public void Refresh() {
		bool latheEmittersBool = false;
		bool latheEnergySourcesBool = false;
		bool latheStructuresBool = false;
		bool latheOtherBool = false;
		bool fireAtParticlesBool = false;
		bool fireAtMireBool = false;
		bool fireAtStrucBool = false;
		bool mireEnabledBool = false;

		bool isBuildingBool = false;
		
		// A null or empty selection leaves every flag false, so all toggles show off.
		if(GameSpace.instance.gameControls.selectedLandUnits != null && GameSpace.instance.gameControls.selectedLandUnits.Count > 0){
			foreach(LandUnitManager u in GameSpace.instance.gameControls.selectedLandUnits){
				// Units in the list whose selected field is false are ignored, here and in every
				// handler below.
				if(u.selected){
					if(u is LandOmni){
						if((u as LandOmni).ctrl_latheEmitters) { latheEmittersBool = true; }
						if((u as LandOmni).ctrl_latheEnergySources) { latheEnergySourcesBool = true; }
						if((u as LandOmni).ctrl_latheStructures) { latheStructuresBool = true; }
						if((u as LandOmni).ctrl_latheOther) { latheOtherBool = true; }
						if((u as LandOmni).ctrl_fireAtParticles) { fireAtParticlesBool = true; }
						if((u as LandOmni).ctrl_fireAtMire) { fireAtMireBool = true; }
						if((u as LandOmni).ctrl_fireAtStruc) { fireAtStrucBool = true; }
						if((u as LandOmni).ctrl_mireEnabled) { mireEnabledBool = true; }
						if(u.isBuilding){ isBuildingBool = true; }
					}
				}
			}
		}
		
		latheEmitters.isOn = latheEmittersBool;
		latheEnergySources.isOn = latheEnergySourcesBool;
		latheStructures.isOn = latheStructuresBool;
		latheOther.isOn = latheOtherBool;
		fireAtParticles.isOn = (fireAtParticlesBool);
		fireAtMire.isOn = fireAtMireBool;
		fireAtStruc.isOn = fireAtStrucBool;
		mireEnabled.isOn = mireEnabledBool;
		
		// The three fire-at toggles are hidden unless upgrade 4 has a level above 0; their isOn
		// values are still set above.
		bool active = UpgradeManager.instance.GetLevel(4) > 0;
		fireAtParticles.gameObject.SetActive(active);
		fireAtMire.gameObject.SetActive(active);
		fireAtStruc.gameObject.SetActive(active);
	}
	
	/// <summary>
	/// Each handler writes val to every selected Omni, so a mixed selection becomes uniform after
	/// one click.
	/// </summary>
	public void LatheEmittersToggled(bool val) {
		if(GameSpace.instance.gameControls.selectedLandUnits != null && GameSpace.instance.gameControls.selectedLandUnits.Count > 0){
			foreach(LandUnitManager u in GameSpace.instance.gameControls.selectedLandUnits){
				if(u.selected){
					if(u is LandOmni){
						(u as LandOmni).ctrl_latheEmitters = val;
					}
				}
			}
		}
	}
	
	public void LatheEnergySourcesToggled(bool val) {
		if(GameSpace.instance.gameControls.selectedLandUnits != null && GameSpace.instance.gameControls.selectedLandUnits.Count > 0){
			foreach(LandUnitManager u in GameSpace.instance.gameControls.selectedLandUnits){
				if(u.selected){
					if(u is LandOmni){
						(u as LandOmni).ctrl_latheEnergySources = val;
					}
				}
			}
		}
	}
	
	public void LatheStructuresToggled(bool val) {
		if(GameSpace.instance.gameControls.selectedLandUnits != null && GameSpace.instance.gameControls.selectedLandUnits.Count > 0){
			foreach(LandUnitManager u in GameSpace.instance.gameControls.selectedLandUnits){
				if(u.selected){
					if(u is LandOmni){
						(u as LandOmni).ctrl_latheStructures = val;
					}
				}
			}
		}
	}
	
	public void LatheOtherToggled(bool val) {
		if(GameSpace.instance.gameControls.selectedLandUnits != null && GameSpace.instance.gameControls.selectedLandUnits.Count > 0){
			foreach(LandUnitManager u in GameSpace.instance.gameControls.selectedLandUnits){
				if(u.selected){
					if(u is LandOmni){
						(u as LandOmni).ctrl_latheOther = val;
					}
				}
			}
		}
	}
	
	public void FireAtParticlesToggled(bool val) {
		if(GameSpace.instance.gameControls.selectedLandUnits != null && GameSpace.instance.gameControls.selectedLandUnits.Count > 0){
			foreach(LandUnitManager u in GameSpace.instance.gameControls.selectedLandUnits){
				if(u.selected){
					if(u is LandOmni){
						(u as LandOmni).ctrl_fireAtParticles = val;
					}
				}
			}
		}
	}
	
	public void FireAtMireToggled(bool val) {
		if(GameSpace.instance.gameControls.selectedLandUnits != null && GameSpace.instance.gameControls.selectedLandUnits.Count > 0){
			foreach(LandUnitManager u in GameSpace.instance.gameControls.selectedLandUnits){
				if(u.selected){
					if(u is LandOmni){
						(u as LandOmni).ctrl_fireAtMire = val;
					}
				}
			}
		}
	}
	
	public void FireAtStrucToggled(bool val) {
		if(GameSpace.instance.gameControls.selectedLandUnits != null && GameSpace.instance.gameControls.selectedLandUnits.Count > 0){
			foreach(LandUnitManager u in GameSpace.instance.gameControls.selectedLandUnits){
				if(u.selected){
					if(u is LandOmni){
						(u as LandOmni).ctrl_fireAtStruc = val;
					}
				}
			}
		}
	}
	
	public void MireEnabledToggled(bool val) {
		if(GameSpace.instance.gameControls.selectedLandUnits != null && GameSpace.instance.gameControls.selectedLandUnits.Count > 0){
			foreach(LandUnitManager u in GameSpace.instance.gameControls.selectedLandUnits){
				if(u.selected){
					if(u is LandOmni){
						(u as LandOmni).ctrl_mireEnabled = val;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The button transmutes right away; the confirmation panel is answered through
	/// OnProceedClicked and OnCancelClicked.
	/// </summary>
	public void OnTransmuteClicked() {
		Transmute();
	}
	
	public void OnProceedClicked() {
		// If upgrade 12 has no level or its efficiency is below 1.0, nothing happens and the
		// confirmation panel stays open.
		if(UpgradeManager.instance.GetLevel(12) > 0 && UpgradeManager.instance.GetEfficiency(12) >= 1.0f){
			confirmationPanel.SetActive(false);
			Transmute();
		}
	}
	
	public void OnCancelClicked() {
		confirmationPanel.SetActive(false);
	}
	
	private void Transmute() {
		if(GameSpace.instance.gameControls.selectedLandUnits != null && GameSpace.instance.gameControls.selectedLandUnits.Count > 0){

			// Iterating a copy keeps the loop valid even if SetTransmute changes
			// selectedLandUnits; foreach casts each element to LandUnitManager.
			UnitManager[] units = GameSpace.instance.gameControls.selectedLandUnits.ToArray();
			foreach(LandUnitManager u in units){
				if(u.selected){
					if(u is LandOmni){
						// Omnis that are still building are skipped.
						if(!u.isBuilding){
							(u as LandOmni).SetTransmute();
						}
					}
				}
			}
		}
	}
}
