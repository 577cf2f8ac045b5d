/*
 * A small land unit holding a fixed energy store that it adds to GameSpace.landEnergyPodEnergy
 * each update while enabled and built. It is destroyed once the store drops below 1. Damage, or
 * covered land under it, never reduces health; both reset it to the building state with a broken
 * sprite, so it must rebuild before it counts again. It is listed in GameSpace.landEnergyPods
 * until DestroyUnit. UpdateView swaps between its two sprites only when the state changes.
 */
using System;
using UnityEngine;

public class LandEnergyPod : LandUnitManager
{
	private tk2dSprite sprite;
	
	[NonSerialized]
	public float ENERGY_AMT = 250;
	
	public static int UNIT_WIDTH = 3;
	public static int UNIT_HEIGHT = 3;
	
	/// <summary>
	/// -1 means no sprite chosen yet, 0 broken, 1 intact; -1 makes the first UpdateView always set
	/// one.
	/// </summary>
	int setView = -1;
	
	public override void Awake(){
		WIDTH = UNIT_WIDTH;
		HEIGHT = UNIT_HEIGHT;
		BUILD_COST = 10f;
		MAX_ENERGY = ENERGY_AMT;
		
		healthBarX = -6;
		healthBarY = -9f;
		healthBarWidth = 12;
		
		energyBarX = -6;
		energyBarY = -7f;
		energyBarWidth = 12;
	
		base.Awake();

		GameSpace.instance.landEnergyPods.Add (this);
		
		// The pod starts full, with the store equal to MAX_ENERGY.
		energyStore = ENERGY_AMT;
		sprite = GetComponent<tk2dSprite>();
		strucDamage = false;
	}
	
	public override void BuildComplete(){
		base.BuildComplete ();
	}
	
	public override void 	GameUpdate(){	
		base.GameUpdate();

		if (dead) {
			return;
		}

		UpdateView ();

		if (isBuilding) {
			return;
		}
	
		// Land covered under the pod sends it back to building from zero.
		if (CheckCoveredLand ()) {
			builtAmt = 0;
			isBuilding = true;
			UpdateView ();
			return;
		}

		if (isBuilding == false) {
			CheckCollisions ();
			CheckStrucCollisions (false);
		} 

		// Below 1 the pod is spent and removed; otherwise its whole store is added to the total.
		if (energyStore < 1f) {
			DestroyUnit(false);
		} else if (unitEnabled) {
			GameSpace.instance.landEnergyPodEnergy += energyStore;
		}

	}

	/// <summary>
	/// Any amount, even zero, restarts building from zero; base damage handling is not called and
	/// false is returned.
	/// </summary>
	public override bool Damage (float amt)
	{
		builtAmt = 0;
		isBuilding = true;
		UpdateView ();
		return false;
	}
	
	private void UpdateView (){
		if (isBuilding && setView != 0){
			sprite.SetSprite ("LandEnergyPodBroken");
			setView = 0;
		} else if (!isBuilding && setView != 1){
			sprite.SetSprite ("LandEnergyPod");
			setView = 1;
		}
	}
	
	public override void DestroyUnit(bool editMode = false){
		
		base.DestroyUnit(editMode);
		
		GameSpace.instance.landEnergyPods.Remove(this);
	
		
	}

	
	
	public override UnitManager CreateClonedUnit(int cellX, int cellY){
		UnitManager um = GameSpace.instance.gameControls.CreateLandEnergyPod(cellX, cellY);
		return um;
	}
	
	public override void CloneUnitSettings(UnitManager um){
		base.CloneUnitSettings (um);
		LandEnergyPod lep = um as LandEnergyPod;
	}
	
	
	public override string GetDataName() {
		return "LandEnergyPod";
	}

	/// <summary>
	/// The sprite is refreshed because loading may restore isBuilding without passing through
	/// GameUpdate.
	/// </summary>
	public override void ReadData(NBT.Tags.Tag tag){
		base.ReadData(tag);
		UpdateView();
	}
	
	public override NBT.Tags.TagCompound WriteData(){
		NBT.Tags.TagCompound tc = base.WriteData();
		return tc;
	}
}
