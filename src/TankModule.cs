/*
 * Takes its footprint and cost from ShipPlan's TANK entries and holds no ammo; each GameUpdate,
 * unless dead or building, it stretches a bar sprite to show the command module's stored energy.
 */
using UnityEngine;
using NBT.Tags;
using NBT.Exceptions;

/// <summary>
/// This module provides extra energy capacity. No gameplay effect otherwise.
/// </summary>
public class TankModule : Module {

    public const int storage = 500;
    public SpriteRenderer bar;

    public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.TANK);
    public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.TANK);

    public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY) {

        footprintWidth = WIDTH;
        footprintHeight = HEIGHT;
        MAX_AMMO = 0;
        BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.TANK];
        base.Init(shipPlan, anchorCellX, anchorCellY);
    }

    public override void GameUpdate() {
        base.GameUpdate();
		if (dead || isBuilding) return;

        CommandModule cm = commandModule;
        float barScale;
        // Tanks mode shows energyStore against the receiver's MAX_ENERGY; otherwise only energy
        // above that capacity against totalTankStorage, clamped at 0 but not 1. Example:
        // energyStore equal to MAX_ENERGY gives 0, MAX_ENERGY plus totalTankStorage gives 1.
        if (commandModule.tanksMode) {
            barScale = cm.energyStore / cm.packReceiverModule.MAX_ENERGY;
        }
        else {
            barScale = (cm.energyStore - cm.packReceiverModule.MAX_ENERGY) / cm.totalTankStorage;
            if (barScale < 0) {
                barScale = 0;
            }
        }
        bar.transform.localScale = new Vector3(.25f * barScale, 0.25f,1);
    }

    public override string GetDataName()
    {
        return ShipPlan.ModuleType.TANK.ToString();
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);
    }

    public override TagCompound WriteData()
    {
        TagCompound myTags = base.WriteData();
        return myTags;
    }
}
