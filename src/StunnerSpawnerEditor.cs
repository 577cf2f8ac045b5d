/*
 * Shows and edits the wave count, initial delay and delay of the selected unit when it is a
 * StunnerSpawner. Apply runs the common settings panel first, parses the three fields as integers
 * and shows them again through Refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class StunnerSpawnerEditor : MonoBehaviour
{
    public UnitCommonSettingsPanel unitCommonSettingsPanel;
    public InputField waveCount;
    public InputField waveInitialDelay;
    public InputField waveDelay;

    void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
        if (unit is StunnerSpawner) {
            StunnerSpawner stunnerSpawner = unit as StunnerSpawner;
            waveCount.text = stunnerSpawner.stunnerWaveCount.ToString();
            waveInitialDelay.text = stunnerSpawner.stunnerWaveInitialDelay.ToString();
            waveDelay.text = stunnerSpawner.stunnerWaveDelay.ToString();
        }
    }

    public void Apply()
    {
        UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
        // Runs for any selected unit, even one that is not a StunnerSpawner.
        unitCommonSettingsPanel.Apply();
        if (unit is StunnerSpawner) {
            StunnerSpawner stunnerSpawner = unit as StunnerSpawner;
            // A field whose text does not parse is set to 0, and Refresh then shows that 0.
            int.TryParse(waveCount.text, out stunnerSpawner.stunnerWaveCount);
            int.TryParse(waveInitialDelay.text, out stunnerSpawner.stunnerWaveInitialDelay);
            int.TryParse(waveDelay.text, out stunnerSpawner.stunnerWaveDelay);
        }     
        Refresh();
    }
}
