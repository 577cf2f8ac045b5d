using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The part of the editor's unit panels that every unit has: side, mission goals, lathe
/// targeting, footprint, visibility, health and energy, and what the unit leaves when destroyed.
/// It shows the selected unit's values when enabled, and Apply writes them back.
/// </summary>
public class UnitCommonSettingsPanel : MonoBehaviour
{
    public Toggle enemyToggle;
    public Toggle isGoalToggle;
    public Toggle isPlayerGoalToggle;
    public Toggle latheCanTargetToggle;
    public Toggle createFootprintToggle;
    public Toggle visibleToggle;
    public Toggle destroyOnZeroHealthToggle;
    public InputField maxHealthInput;
    public InputField healthInput;
    public InputField maxEnergyInput;
    public InputField energyInput;
    public Toggle createEnergySourceToggle;
    public InputField createEnergySourceRangeInput;
    public InputField createEnergySourceRateInput;
    public Toggle createAmpGemToggle;
    public Toggle createTechGemToggle;

    void OnEnable()
    {
        // The editor panel is first shown in GameSpace.Awake, before GameSpace.instance is set.
        if (GameSpace.instance != null)
            Refresh();
    }

    public void Refresh()
    {
        UnitManager um = GameSpace.instance.gameControls.selectedUnit;
        if (um == null)
        {
            return;
        }
        enemyToggle.isOn = um.enemy;
        isGoalToggle.isOn = um.isGoal;
        isPlayerGoalToggle.isOn = um.isPlayerGoal;
        latheCanTargetToggle.isOn = um.latheCanTarget;
        createFootprintToggle.isOn = um.createFootprint;
        visibleToggle.isOn = um.visible;
        destroyOnZeroHealthToggle.isOn = um.destroyOnZeroHealth;
        maxHealthInput.text = um.maxHealth.ToString();
        healthInput.text = um.health.ToString();
        maxEnergyInput.text = um.MAX_ENERGY.ToString();
        energyInput.text = um.energyStore.ToString();
        createEnergySourceToggle.isOn = um.createEnergySourceWhenDestroyed;
        createEnergySourceRangeInput.text = um.createEnergySourceRange.ToString();
        createEnergySourceRateInput.text = um.createEnergySourceRate.ToString();
        createAmpGemToggle.isOn = um.createAmpGemWhenDestroyed;
        createTechGemToggle.isOn = um.createTechGemWhenDestroyed;
    }

    /// <summary>
    /// Numbers that do not parse leave the unit's value as it was.
    /// </summary>
    public void Apply()
    {
        UnitManager um = GameSpace.instance.gameControls.selectedUnit;
        if (um == null)
        {
            return;
        }
        // enemy is set before isGoal, so the goal lists see the new side.
        um.enemy = enemyToggle.isOn;
        um.isGoal = isGoalToggle.isOn;
        um.isPlayerGoal = isPlayerGoalToggle.isOn;
        um.latheCanTarget = latheCanTargetToggle.isOn;
        um.createFootprint = createFootprintToggle.isOn;
        um.visible = visibleToggle.isOn;
        um.destroyOnZeroHealth = destroyOnZeroHealthToggle.isOn;
        float f;
        int i;
        if (float.TryParse(maxHealthInput.text, out f)) um.maxHealth = f;
        if (float.TryParse(healthInput.text, out f)) um.health = Mathf.Min(f, um.maxHealth);
        if (float.TryParse(maxEnergyInput.text, out f)) um.MAX_ENERGY = f;
        if (float.TryParse(energyInput.text, out f)) um.energyStore = Mathf.Min(f, um.MAX_ENERGY);
        um.createEnergySourceWhenDestroyed = createEnergySourceToggle.isOn;
        if (int.TryParse(createEnergySourceRangeInput.text, out i)) um.createEnergySourceRange = i;
        if (float.TryParse(createEnergySourceRateInput.text, out f)) um.createEnergySourceRate = f;
        um.createAmpGemWhenDestroyed = createAmpGemToggle.isOn;
        um.createTechGemWhenDestroyed = createTechGemToggle.isOn;
        Refresh();
    }
}
