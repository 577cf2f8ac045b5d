/*
 * Configures a reactor ship module with its shared footprint, its build cost and no ammo capacity.
 * Updates and saving pass straight through to the base Module.
 */
using UnityEngine;

public class ReactorModule : Module
{
	[System.NonSerialized]
	public float PRODUCTION_RATE = 0.05f;

	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.REACTOR);

	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.REACTOR);

	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY)
	{
		this.footprintWidth = ReactorModule.WIDTH;
		this.footprintHeight = ReactorModule.HEIGHT;
		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.REACTOR];
		MAX_AMMO = 0;

		base.Init(shipPlan, anchorCellX, anchorCellY);
	}

	public override void GameUpdate()
	{
		base.GameUpdate();
	}

	public override string GetDataName()
	{
		return ShipPlan.ModuleType.REACTOR.ToString();
	}

	public override void ReadData(NBT.Tags.Tag tag)
	{
		base.ReadData(tag);
	}

	public override NBT.Tags.TagCompound WriteData()
	{
		// Adds no keys of its own, so the saved form is the base module's.
		NBT.Tags.TagCompound tag = base.WriteData();
		return tag;
	}
}
