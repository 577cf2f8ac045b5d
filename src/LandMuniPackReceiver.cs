/*
 * Connects a LandMuni unit to the pack-receiver protocol by reporting its owner, UID, position and
 * death state. It requests energy packs only while the unit is not building, has room, and is not
 * landed with a primary mine. Each delivered pack adds one energy, capped at MAX_ENERGY.
 */
using UnityEngine;
using System;

public class LandMuniPackReceiver : PackReceiver {
	
	[NonSerialized]
	public LandMuni unit;

	[NonSerialized]
	public int packRequestRate;

	public LandMuniPackReceiver(LandMuni unit) : base() {
		this.unit = unit;
	}
	
	public override object GetOwner() {
		return unit;
	}
	
	public override bool OwnerIsUnitManager() {
		return true;
	}
	
	public override bool IsEnemy() {
		return unit.enemy;
	}

	public override bool RequestPack() {
		if(!base.RequestPack()) {
			return false;
		}
		// assignedPacks counts packs already in flight. With a store of 28, 2 assigned and
		// MAX_ENERGY 30, the total of 30 exceeds 29.001, so no request is made.
		if(!unit.isBuilding && unit.energyStore + assignedPacks <= unit.MAX_ENERGY-0.999f) {
			if(unit.currentLandUnitState != LandMuni.LAND_UNIT_STATE.LANDED || unit.primaryLandEnergyMine == null) {
				packRequestSize++;
				packRequestTime = GameSpace.instance.updateCount;
				// Reloading the delay from packRequestRate makes the base RequestPack refuse that
				// many calls before another request.
				packRequestDelay = packRequestRate;
				return true;
			}
		}
		return false;
	}

	public override int GetUID() {
		return unit.UID;
	}

	public override float GetEnergyDemand() {
		// Below the cap, returns the room left after counting in-flight packs. Otherwise returns
		// runningEnergyDemandTotal averaged over QUEUE_SIZE and scaled by 30.
		if(unit.energyStore + assignedPacks <= MAX_ENERGY-1) {
			return unit.MAX_ENERGY - (unit.energyStore + assignedPacks);
		}
		return runningEnergyDemandTotal/QUEUE_SIZE * 30.0f;
	}

	public override void ApplyPack(Pack p) {
		unit.energyStore ++;
		if(unit.energyStore > unit.MAX_ENERGY) {
			unit.energyStore = unit.MAX_ENERGY;
		}
		// The 0.999 tolerance lets EnergyFilled fire once the store is within a fraction of the
		// cap.
		if(unit.energyStore >= unit.MAX_ENERGY - 0.999f) {
			unit.EnergyFilled();
		}
	}
	
	public override Vector3 GetPosition() {
		return unit.transform.position;
	}
	
	public override bool IsDead() {
		return unit.dead;
	}
}
