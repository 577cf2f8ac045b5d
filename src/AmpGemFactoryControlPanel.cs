/*
 * Binds a toggle to the selected unit's unitEnabled flag, reading it on enable and writing it when
 * toggled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AmpGemFactoryControlPanel : MonoBehaviour 
{
	public Toggle unitEnabled;

    void OnEnable()
    {
        Refresh();
    }

	public void Refresh()
	{
		// Neither method checks for null, so a unit must be selected whenever this panel is used.
		UnitManager unit = GameSpace.instance.gameControls.selectedUnit;

        unitEnabled.isOn = unit.unitEnabled;
    }

    public void UnitEnabledToggled(bool val)
    {
		UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
        unit.unitEnabled = val;
    }

}
