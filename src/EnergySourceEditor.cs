/*
 * Edits the selected EnergySource through a form. Refresh copies its range, energy rate and
 * enemy-mine flag into the inputs, and Apply parses the inputs back and writes them. The add and
 * remove handlers build a mine or destroy the existing one. Each method does nothing unless the
 * selection is an EnergySource.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergySourceEditor : MonoBehaviour 
{
	public InputField rangeInput, rateInput;
	public Toggle growEnemyMine;

	public void OnEnable()
	{
		Refresh();
	}

	public void Apply()
	{
		// The second test uses Unity's object-to-bool conversion, which is false when the
		// selection is not an EnergySource.
		if (GameSpace.instance.gameControls.selectedUnit != null &&
			GameSpace.instance.gameControls.selectedUnit as EnergySource)
		{
			EnergySource es = GameSpace.instance.gameControls.selectedUnit as EnergySource;
			int range = 40;
			float rate = 3f;

			// TryParse writes zero on failure, so the defaults 40 and 3 are set again for bad input.
			if (!int.TryParse(rangeInput.text, out range)) range = 40;
			if (!float.TryParse(rateInput.text, out rate)) rate = 3f;

			es.range = range;
			es.energyRate = rate;
			es.growEnemyEnergyMine = growEnemyMine.isOn;

			if (es.energyMine != null)
			{
				es.energyMine.UpdateRange(0f);
			}

			Refresh();
		}
	}

	public void Refresh()
	{
		if (GameSpace.instance.gameControls.selectedUnit != null &&
		    GameSpace.instance.gameControls.selectedUnit as EnergySource)
		{
			EnergySource es = GameSpace.instance.gameControls.selectedUnit as EnergySource;
			rangeInput.text = es.range.ToString();
			rateInput.text = es.energyRate.ToString();
			growEnemyMine.isOn = es.growEnemyEnergyMine;
		}
	}

	public void OnAddEnergyMine(bool enemy)
	{
		if (GameSpace.instance.gameControls.selectedUnit != null &&
			GameSpace.instance.gameControls.selectedUnit as EnergySource)
		{
			EnergySource es = GameSpace.instance.gameControls.selectedUnit as EnergySource;

			if (es.energyMine == null)
			{
				es.BuildEnergyMine(enemy);
				// The new mine receives 999999 build energy at once, right after it is built.
				es.energyMine.ApplyBuildEnergy(999999);
			}
		}
	}

	public void OnRemoveEnergyMine()
	{
		if (GameSpace.instance.gameControls.selectedUnit != null &&
			GameSpace.instance.gameControls.selectedUnit as EnergySource)
		{
			EnergySource es = GameSpace.instance.gameControls.selectedUnit as EnergySource;

			if (es.energyMine != null)
			{
				es.energyMine.DestroyUnit(true);
			}
		}
	}
}
