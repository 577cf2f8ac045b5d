/*
 * Shows the selected MireSpawner's rate in a field. Apply first applies the shared unit settings
 * panel, then stores the parsed rate and refreshes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is used for editing the Mire Spawner's settings.
/// </summary>
public class MireSpawnerEditor : MonoBehaviour {
	public UnitCommonSettingsPanel unitCommonSettingsPanel;
	public InputField rate;
	
	private void OnEnable() {
		Refresh();
	}
	
	public void Refresh() {
		UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
		
		if(unit is MireSpawner) {
			MireSpawner mireSpawner = unit as MireSpawner;
			rate.text = mireSpawner.rate.ToString();
		}
	}
	
	public void Apply() {
		UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
		
		unitCommonSettingsPanel.Apply();
		
		if(unit is MireSpawner) {
			MireSpawner mireSpawner = unit as MireSpawner;
			
			float float_rate;
			
			// Unparsable text leaves float_rate at 0, so the rate is set to 0.
			float.TryParse(rate.text, out float_rate);
			
			mireSpawner.rate = float_rate;
		}
		
		Refresh();
	}
}
