/*
 * Mirrors the selected LandHarvester's levelsToHarvest flags for levels 2 to 5 onto four toggles,
 * and writes each toggle back when it changes. Refresh runs on enable. Every handler looks up the
 * selected unit again and does nothing when it is not a LandHarvester.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unit control panel for LandHarvester
/// Currently shows only the toggles for selecting which types of particle to collect
/// </summary>
public class LandHarvesterControlPanel : MonoBehaviour {
	public Toggle level2Toggle;
	public Toggle level3Toggle;
	public Toggle level4Toggle;
	public Toggle level5Toggle;
	
	
	private void OnEnable(){
		Refresh();
	}
	
	private void Refresh(){
		UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
		
		if(unit is LandHarvester){
			LandHarvester lh = unit as LandHarvester;
			// Only indexes 2 to 5 are used, so levelsToHarvest needs at least six entries.
			level2Toggle.isOn = lh.levelsToHarvest[2];
			level3Toggle.isOn = lh.levelsToHarvest[3];
			level4Toggle.isOn = lh.levelsToHarvest[4];
			level5Toggle.isOn = lh.levelsToHarvest[5];
		}
	}
	
	public void Level2Toggled(bool val){
		UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
		
		if(unit is LandHarvester){
			LandHarvester lh = unit as LandHarvester;
			// The toggle's isOn is stored instead of val; when Unity's onValueChanged calls this,
			// both hold the same state.
			lh.levelsToHarvest[2] = level2Toggle.isOn;
		}
	}
	
	public void Level3Toggled(bool val){
		UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
		
		if(unit is LandHarvester){
			LandHarvester lh = unit as LandHarvester;
			lh.levelsToHarvest[3] = level3Toggle.isOn;
		}
	}
	
	public void Level4Toggled(bool val){
		UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
		
		if(unit is LandHarvester){
			LandHarvester lh = unit as LandHarvester;
			lh.levelsToHarvest[4] = level4Toggle.isOn;
		}
	}
	
	public void Level5Toggled(bool val){
		UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
		
		if(unit is LandHarvester){
			LandHarvester lh = unit as LandHarvester;
			lh.levelsToHarvest[5] = level5Toggle.isOn;
		}
	}
}
