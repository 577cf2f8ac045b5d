/*
 * A ship module with a fixed build cost of 100 and no ammo, whose destruction also destroys its
 * command module unless that module is already dead or being destroyed.
 */
using UnityEngine;
using NBT.Tags;

public class HeadquartersModule : Module
{
	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.HEADQUARTERS);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.HEADQUARTERS);
	
	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY)
	{
		footprintWidth = WIDTH;
		footprintHeight = HEIGHT;
		
		BUILD_COST = 100;
		
		MAX_AMMO = 0;
		
		base.Init(shipPlan, anchorCellX, anchorCellY);
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
	}
	
	public override string GetDataName()
	{
		return ShipPlan.ModuleType.HEADQUARTERS.ToString();
	}
	
	public override void DestroyModule(bool editMode=false)
	{
		// A second call on an already dead module returns at once.
		if (dead) return;
		
		base.DestroyModule(editMode);
		
		// Skipped when the command module is already dead or mid-destruction, so it is not
		// destroyed twice from here.
		if (commandModule != null && !commandModule.dead && !commandModule.destroying)
		{
			commandModule.DestroyModule(editMode);
		}
	}
	
	public override void ReadData(Tag tag)
	{
		base.ReadData(tag);
	}
	
	public override TagCompound WriteData()
	{
		TagCompound tag = base.WriteData();
		return tag;
	}
}
