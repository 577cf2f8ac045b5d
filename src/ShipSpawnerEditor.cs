/*
 * Mirrors the settings of the selected unit, when it is a ShipSpawner, into input fields, two
 * dropdowns and a toggle, and writes them back to the spawner. Refresh fills the controls. It then
 * calls RefreshDynamics, which shows the design button and image only for the CUSTOM ship type and
 * draws the hull plan icon. Apply runs the common settings panel first, parses each control into
 * the spawner and then calls Refresh. Every method re-reads the selected unit, so nothing about
 * the selection is cached.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShipSpawnerEditor : MonoBehaviour
{
    public UnitCommonSettingsPanel unitCommonSettingsPanel;
    public InputField initialDelay;
    public InputField spawnDelay;
    public InputField spawnOffsetX;
    public InputField spawnOffsetY;
    public Dropdown shipType;
    public Dropdown shipBehavior;
    public InputField shipInstrinsicEnergy;
    public InputField buildRate;
    public InputField healRate;
    public InputField weaponFireMultiple;
    public Toggle hasAttractionFields;
    public Button chooseDesignButton;
    public Image chooseDesignImage;
		

    void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        // Any other unit type leaves the controls showing their previous values.
        UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
        if (unit is ShipSpawner) {
            ShipSpawner shipSpawner = unit as ShipSpawner;
            initialDelay.text = shipSpawner.spawnInitialDelay.ToString();
            spawnDelay.text = shipSpawner.spawnDelay.ToString();
            spawnOffsetX.text = shipSpawner.spawnOffsetX.ToString();
            spawnOffsetY.text = shipSpawner.spawnOffsetY.ToString();
            shipInstrinsicEnergy.text = shipSpawner.intrinsicEnergyProduction.ToString();
            buildRate.text = shipSpawner.buildRate.ToString();
            healRate.text = shipSpawner.healRate.ToString();
            weaponFireMultiple.text = shipSpawner.weaponFireMultiple.ToString();
            hasAttractionFields.isOn = shipSpawner.hasAttractionFields;
            // Ship type and behavior are stored as option text, so they are mapped back to a
            // dropdown index here.
            shipType.value = GetDropdownIndex(shipType, shipSpawner.shipType);
            shipBehavior.value = GetDropdownIndex(shipBehavior, shipSpawner.behavior);
            RefreshDynamics();

            // Add the patrol points
            shipSpawner.ShowPatrolCoordinates(true);
        }
    }

    public void ChooseDesign()
    {
        UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
        if (unit is ShipSpawner) {
            ShipSpawner shipSpawner = unit as ShipSpawner;
            // bsd is used here without a null check, so this path needs the spawner to have build
            // data.
            BuildShipData buildShipData = shipSpawner.bsd;

            // Allow the Ship editor to edit this object
            GameSpace.instance.openingPanel.elop.AssignBuildShipData(buildShipData.GetCopy());
            GameSpace.instance.openingPanel.elop.AssignSelfBSC();
            GameSpace.instance.gameControls.openingPanel.ShowShipEditorForShipDesign(); 
        }
    }

    /* Make the ship design button and image visible only when ship type is CUSTOM */
    public void ShipTypeChanged(int index)
    {
        // Reads the dropdown's current value rather than the index argument, using the same exact,
        // case-sensitive CUSTOM test as RefreshDynamics.
        string shipTypeVal = GetDropdownVal(shipType, shipType.value);
        if (shipTypeVal == "CUSTOM") {
            chooseDesignButton.gameObject.SetActive(true);
            chooseDesignImage.gameObject.SetActive(true);
        }
        else {
            chooseDesignButton.gameObject.SetActive(false);
            chooseDesignImage.gameObject.SetActive(false);
        }
    }

    public void Apply()
    {
        UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
        // Common settings are applied for any selected unit, even one that is not a ShipSpawner.
        unitCommonSettingsPanel.Apply();
        if (unit is ShipSpawner) {
            ShipSpawner shipSpawner = unit as ShipSpawner;
            // TryParse writes 0 when the text does not parse, so an empty spawn delay is stored as
            // 0.
            int.TryParse(initialDelay.text, out shipSpawner.spawnInitialDelay);
            int.TryParse(spawnDelay.text, out shipSpawner.spawnDelay);
            int.TryParse(spawnOffsetX.text, out shipSpawner.spawnOffsetX);
            int.TryParse(spawnOffsetY.text, out shipSpawner.spawnOffsetY);
            // Floats parse under the current culture, which matches the ToString used in Refresh.
            float.TryParse(shipInstrinsicEnergy.text, out shipSpawner.intrinsicEnergyProduction);
            float.TryParse(buildRate.text, out shipSpawner.buildRate);
            float.TryParse(healRate.text, out shipSpawner.healRate);
            float.TryParse(weaponFireMultiple.text, out shipSpawner.weaponFireMultiple);
            shipSpawner.hasAttractionFields = hasAttractionFields.isOn;
            shipSpawner.shipType = GetDropdownVal(shipType, shipType.value);
            shipSpawner.behavior = GetDropdownVal(shipBehavior, shipBehavior.value);
        }
        // Re-reading the spawner makes the controls show the stored values, such as 0 where the
        // text failed to parse.
        Refresh();
    }

    public void RefreshDynamics()
    {
        string shipTypeVal = GetDropdownVal(shipType, shipType.value);
        if (shipTypeVal == "CUSTOM") {
            chooseDesignButton.gameObject.SetActive(true);
            chooseDesignImage.gameObject.SetActive(true);
        }
        else {
            chooseDesignButton.gameObject.SetActive(false);
            chooseDesignImage.gameObject.SetActive(false);
        }
        SetCustomIcon();
    }

    public void SetCustomIcon()
    {
        UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
        if (unit is ShipSpawner) {
            ShipSpawner shipSpawner = unit as ShipSpawner;
            BuildShipData buildShipData = shipSpawner.bsd;
            // Without build data or a hull plan, the image keeps its previous sprite.
            if (buildShipData != null && buildShipData.hullPlan != null) {
                int width, height;
                // The out width and height size the sprite rect to cover the whole texture, with a
                // centered pivot.
                Texture2D texture = BuildShipData.CreateTexture(buildShipData.hullPlan, out width, out height);
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(.5f, .5f));
                chooseDesignImage.sprite = sprite;
            }
        }
    }

    private int GetDropdownIndex(Dropdown dd, string val)
    {
        // Returns the first option matching val, ignoring case. With options Fighter and CUSTOM,
        // the value custom gives 1, and no match gives -1.
        int i = 0;
        foreach (Dropdown.OptionData option in dd.options) {
            if (option.text.Equals(val, System.StringComparison.CurrentCultureIgnoreCase)) {
                return i;
            }
            i++;
        }
        return -1;
    }

    private string GetDropdownVal(Dropdown dd, int index)
    {
        // An index outside the options list, such as -1, throws.
        return dd.options[index].text;
    }
}
