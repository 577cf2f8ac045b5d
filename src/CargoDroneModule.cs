/*
 * Runs a module that owns one cargo drone: the drone is spawned when the build completes and
 * destroyed together with the module. While the drone is docked, the module requests energy for it
 * and routes incoming energy into the drone's store instead of the module's own. The drone
 * reference is saved as a unit UID and resolved again on load.
 */
using UnityEngine;
using NBT.Tags;

public class CargoDroneModule : Module {
	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.CARGODRONE);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.CARGODRONE);
	
	CargoDrone cargoDrone;


	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY) {
		
		footprintWidth = WIDTH;
		footprintHeight = HEIGHT;
		// This module holds no ammo of its own.
		MAX_AMMO = 0;
		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.CARGODRONE];
		base.Init (shipPlan, anchorCellX, anchorCellY);
	}
	
	
	public override void GameUpdate ()
	{
		base.GameUpdate ();
	}
	
	
	public override float GetEnergyNeeded() {
		// While the module is being built, the energy request falls through to the base class.
		if (isBuilding) {
			//ends up only really supplying enough power for the entire ship
			return base.GetEnergyNeeded();
		}
		CommandModule cm = commandModule;
		// The value is true when the pack receiver has more than 2 units of free capacity,
		// counting assigned packs, and energy is requested only when it is false.
		bool storageFull = cm.packReceiverModule.MAX_ENERGY - (cm.energyStore + cm.packReceiverModule.assignedPacks) > 2;
		if (cargoDrone != null && cargoDrone.currentState == CargoDrone.STATE.DOCKED && !cm.hullBuilding && !cm.moduleBuilding && !storageFull && cm.IsConnectedToEnergyMine()) {
			float energyToFillDrone = cargoDrone.MAX_ENERGY - cargoDrone.energyStore;
			// Requests at most 1 unit per call; for example, a drone with 10 max and 9.4 stored
			// asks for 0.6.
			return (energyToFillDrone > 1) ? 1 : energyToFillDrone;
		}
		return 0;
	}
	
	public override void ApplyAmmoEnergy(float amt) {
		// Unlike GetEnergyNeeded, this check ignores building state and storage; energy goes to a
		// docked, mine-connected drone and is capped at its MAX_ENERGY, and any other case falls
		// to the base handling.
		if (cargoDrone != null && cargoDrone.currentState == CargoDrone.STATE.DOCKED && commandModule.IsConnectedToEnergyMine()) {
			cargoDrone.energyStore += amt;
			if (cargoDrone.energyStore > cargoDrone.MAX_ENERGY)
				cargoDrone.energyStore = cargoDrone.MAX_ENERGY;
		}
		else {
			base.ApplyAmmoEnergy(amt);
		}
	}
	
	public override void BuildComplete() {
		base.BuildComplete ();
		// The drone spawns at the module's position and rotation and takes the module's side.
		GameObject g = (GameObject)GameObject.Instantiate (GameSpace.instance.cargoDronePrefab);
		cargoDrone = g.GetComponent<CargoDrone> ();
		cargoDrone.ownerModule = this;
		cargoDrone.enemy = enemy;
		cargoDrone.transform.position = this.transform.position;
		cargoDrone.transform.rotation = this.transform.rotation;
	}
	
	public override void DestroyModule(bool editMode = false) {
		// The drone is destroyed before the module, and the reference is cleared so it is not used
		// again.
		if (cargoDrone != null) {
			cargoDrone.DestroyUnit(false);
			cargoDrone = null;
		}
		base.DestroyModule (editMode);
	}
	
	
	//NBT
	public override string GetDataName() {
		return ShipPlan.ModuleType.CARGODRONE.ToString();
	}
	
	public override void ReadData(Tag tag) {
		base.ReadData (tag);
		// "C" is present only when WriteData had a drone; if it is absent, the reference stays as
		// it was.
		if (((TagCompound)tag).Contains ("C")) {
			cargoDrone = (CargoDrone)GameSpace.instance.GetUnitByUID ((int)tag["C"]);
		}
	}
	
	
	public override TagCompound WriteData() {
		TagCompound tag = base.WriteData ();
		if (cargoDrone != null)
			tag.Add ("C", new TagInt(cargoDrone.UID));  //store UID
		return tag;
	}
}
