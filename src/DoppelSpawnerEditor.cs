/*
 * Shows the selected spawner unit's settings in input fields, dropdowns and a toggle, and writes
 * them back. Refresh copies the unit's values into the controls. Apply parses the controls into
 * the unit, caps some values, then calls Refresh so the fields show what was actually stored.
 * RefreshDynamics and ShipTypeChanged show the design button and image only when the ship type
 * option reads "CUSTOM". ChooseDesign hands a copy of the unit's design to the ship editor.
 */
using UnityEngine;
using UnityEngine.UI;            

public class DoppelSpawnerEditor : MonoBehaviour {
		public UnitCommonSettingsPanel unitCommonSettingsPanel;
    	public InputField initialDelay;
    	public InputField spawnDelay;
    	public InputField spawnOffsetX;
    	public InputField spawnOffsetY;
    	public Dropdown shipType;
    	public Dropdown shipBehavior;
    	public Toggle shipArmor;
    	public InputField intrinsicEnergy;
    	public InputField thrust;
    	public InputField maxVelocity;
    	public InputField rotateSpeed;
    	public InputField weaponRechargeTime;
    	public InputField weaponCount;
    	public Button chooseDesignButton;
    	public Image chooseDesignImage;

		void OnEnable() {
	    	Refresh();
		}

		// take the properties of the selected object and place them in the editor
		public void Refresh() {
			UnitManager unitManager = GameSpace.instance.gameControls.selectedUnit;
			if (unitManager is DoppelSpawner) {
				DoppelSpawner ds = unitManager as DoppelSpawner;
				initialDelay.text = ds.spawnInitialDelay.ToString();
				spawnDelay.text = ds.spawnDelay.ToString();
				spawnOffsetX.text = ds.spawnOffsetX.ToString();
				spawnOffsetY.text = ds.spawnOffsetY.ToString();
				// GetDropdownIndex returns -1 when no option text matches, so an unknown stored
				// type or behavior leaves the dropdown with -1 as its value.
				shipType.value  = GetDropdownIndex(shipType, ds.shipType); 
				shipBehavior.value  = GetDropdownIndex(shipBehavior, ds.behavior); 
				shipArmor.isOn = ds.hasArmor;
				intrinsicEnergy.text = ds.intrinsicEnergyProduction.ToString();
				thrust.text = ds.thrust.ToString();
				maxVelocity.text = ds.maxVelocity.ToString();
				rotateSpeed.text = ds.rotateSpeed.ToString();
				weaponRechargeTime.text = ds.weaponRechargeTime.ToString();
				weaponCount.text = ds.weaponCount.ToString();
				// Runs after the ship type dropdown has been set, so the design controls and icon
				// follow the loaded type rather than the earlier one.
				RefreshDynamics();
				ds.ShowPatrolCoordinates(true);
			} 
		}

		public void RefreshDynamics() {
			string v = GetDropdownVal(shipType,shipType.value);
			// This is an exact, case-sensitive match on the option text, while GetDropdownIndex
			// matches without regard to case.
			if (v=="CUSTOM") {
				chooseDesignButton.gameObject.SetActive(true);		
				chooseDesignImage.gameObject.SetActive(true);		
			} else {
				chooseDesignButton.gameObject.SetActive(false);				
				chooseDesignImage.gameObject.SetActive(false);		
			}
			SetCustomIcon();

		}

		public void SetCustomIcon() {
			UnitManager unitManager = GameSpace.instance.gameControls.selectedUnit;
			if (unitManager is DoppelSpawner) {
				DoppelSpawner ds = unitManager as DoppelSpawner;			
				BuildShipData bsd = ds.bsd;
				// When the unit has no design or no hull plan, the image keeps whatever sprite it
				// had before.
				if (bsd!=null) {							
					if (bsd.hullPlan!=null) { 
						int width;
						int height;
						Texture2D tex = BuildShipData.CreateTexture(bsd.hullPlan,out width,out height);
						// The rect covers the whole texture using the size reported by
						// CreateTexture, and the pivot is the sprite's centre.
						Sprite sprite = Sprite.Create(tex, new Rect(0, 0, (float)width,(float)height), new Vector2(0.5f,0.5f));
						chooseDesignImage.sprite = sprite;
					}
				}
			}
		}

    	/// <summary>
    	/// Linear scan in option order, comparing ordinal text without regard to case; with
    	/// duplicate option texts the first match wins, e.g. options "A","b","B" and val "B" give
    	/// 1.
    	/// </summary>
    	int GetDropdownIndex(Dropdown dd, string val) {
			int x = 0;
			foreach(Dropdown.OptionData od in dd.options) {
				if (od.text.Equals(val,System.StringComparison.OrdinalIgnoreCase)) {				
					return x;						
				}			
				x++;
			}
			return -1;
		}

		/// <summary>
		/// The index must lie within the options list; callers pass the dropdown's own current
		/// value.
		/// </summary>
		string GetDropdownVal(Dropdown dd, int index) {
			string data = dd.options[index].text;
			return data;
		}

		public void ChooseDesign() {
			UnitManager unitManager = GameSpace.instance.gameControls.selectedUnit;
			if (unitManager is DoppelSpawner) {
				DoppelSpawner ds = unitManager as DoppelSpawner;			
				BuildShipData bsd = ds.bsd;

				// The ship editor receives the object returned by GetCopy rather than the
				// spawner's own design object, then is pointed at itself and opened.
				GameSpace.instance.openingPanel.elop.AssignBuildShipData(bsd.GetCopy());
         	GameSpace.instance.openingPanel.elop.AssignSelfBSC();
         	GameSpace.instance.gameControls.openingPanel.ShowShipEditorForShipDesign();
			}
		}

		/// <summary>
		/// The index argument is not used; the current dropdown value is read instead. Unlike
		/// RefreshDynamics, this does not update the design icon.
		/// </summary>
		public void ShipTypeChanged(int index ) {
			string v = GetDropdownVal(shipType,shipType.value);
			if (v=="CUSTOM") {
					chooseDesignButton.gameObject.SetActive(true);
					chooseDesignImage.gameObject.SetActive(true);		
				} else {
					chooseDesignButton.gameObject.SetActive(false);
					chooseDesignImage.gameObject.SetActive(false);		
				}

		}

		// take values in the editor and apply them to the selected object
		public void Apply() {
			UnitManager unitManager = GameSpace.instance.gameControls.selectedUnit;
    	// Common settings are applied first, even when the selected unit is not a spawner.
    	unitCommonSettingsPanel.Apply();
			if (unitManager is DoppelSpawner) {
				DoppelSpawner ds = unitManager as DoppelSpawner;
				// TryParse writes straight into the unit's fields, and on failure the out value is
				// 0, so clearing a field or typing "abc" stores 0.
				int.TryParse(initialDelay.text,out ds.spawnInitialDelay);
				int.TryParse(spawnDelay.text,out ds.spawnDelay);

				int.TryParse(spawnOffsetX.text,out ds.spawnOffsetX);
				int.TryParse(spawnOffsetY.text,out ds.spawnOffsetY);

				ds.shipType = GetDropdownVal(shipType,shipType.value);	
				
				ds.behavior = GetDropdownVal(shipBehavior,shipBehavior.value); 

				ds.hasArmor = shipArmor.isOn;
				float.TryParse(intrinsicEnergy.text,out ds.intrinsicEnergyProduction);
				float.TryParse(thrust.text,out ds.thrust);
				float.TryParse(maxVelocity.text,out ds.maxVelocity);	
				// Only an upper cap is applied: 2.0 becomes 1.5, while negative values pass
				// through unchanged.
				if (ds.maxVelocity>1.5f) {
					ds.maxVelocity = 1.5f;
				}
				float.TryParse(rotateSpeed.text,out ds.rotateSpeed);	
				if (ds.rotateSpeed>1.0f) {
					ds.rotateSpeed = 1.0f;
				}
				int.TryParse(weaponRechargeTime.text,out ds.weaponRechargeTime);
				int.TryParse(weaponCount.text,out ds.weaponCount);
				// At most 4 weapons are kept; typing 6 stores 4.
				if (ds.weaponCount>4) {
					ds.weaponCount = 4;
				}
			}
			// Re-reading the unit replaces the typed text with the stored values, so capped or
			// zeroed entries become visible.
			Refresh();
		}

	}
