/*
 * Edits range and energy rate of the selected unit when it is a LandEnergySource. Refresh copies
 * the values into the fields, and Apply parses them back, then refreshes so the fields show what
 * was stored.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The panel that lets the user change the land energy source's range and pickup rate values
/// </summary>
public class LandEnergySourceEditor : MonoBehaviour {
	public InputField rangeInput;
	public InputField rateInput;


	public void OnEnable(){
		Refresh();
	}

	public void Apply(){
		if(GameSpace.instance.gameControls.selectedUnit != null && GameSpace.instance.gameControls.selectedUnit is LandEnergySource){
			LandEnergySource u = GameSpace.instance.gameControls.selectedUnit as LandEnergySource;

			int range = 40;
			float rate = 2.0f;

			// TryParse writes 0 on failure, so the defaults are set again: an empty range field
			// stores 40, and unreadable rate text stores 2.0.
			if(!int.TryParse(rangeInput.text, out range)) range = 40;
			if(!float.TryParse(rateInput.text, out rate)) rate = 2.0f;

			u.range = range;
			u.energyRate = rate;

			// A linked mine, if there is one, is told to update its range after the new value is
			// stored.
			if(u.landEnergyMine != null){
				u.landEnergyMine.UpdateRange(0);
			}

			Refresh();
		}
	}
	
	public void Refresh(){
		if(GameSpace.instance.gameControls.selectedUnit != null && GameSpace.instance.gameControls.selectedUnit is LandEnergySource){
			LandEnergySource u = GameSpace.instance.gameControls.selectedUnit as LandEnergySource;
			
			rangeInput.text = u.range.ToString();
			rateInput.text = u.energyRate.ToString();
		}
	}
}
