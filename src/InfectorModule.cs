/*
 * Defines a module whose footprint comes from the INFECTOR plan entry, with build cost R and an
 * ammo capacity of 1, both set before base.Init. GameUpdate only runs the base update, returning
 * early when dead. The data methods add nothing beyond the base fields and name the module
 * INFECTOR.
 */
using UnityEngine;
using NBT.Tags;

public class InfectorModule : Module {
	public const int R = 10;
	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.INFECTOR);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.INFECTOR);
    private const float AMMO_USE = 1f;
	
	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY) {
		this.footprintWidth = WIDTH;
		this.footprintHeight = HEIGHT;
		MAX_AMMO = 1f;
		BUILD_COST = R;
		
		base.Init(shipPlan, anchorCellX, anchorCellY);
	}
	
	public override void GameUpdate() {
		base.GameUpdate();
		
		if (dead) {
			return;
		}
		
	}
	
	public override void DestroyModule(bool editMode = false) {
		base.DestroyModule(editMode);
	}
	
    public override string GetDataName()
    {
		return ShipPlan.ModuleType.INFECTOR.ToString();
	}
	
	public override void ReadData(Tag tag) {		
		base.ReadData(tag);
	}
	
	public override TagCompound WriteData() {
		TagCompound compound = base.WriteData();
		
		return compound;
	}
}
