/*
 * Adapts a UnitManager to the pack receiver interface, taking ownership, side, position and death
 * from the unit. While the unit is building, requests and delivered packs go toward BUILD_COST;
 * afterwards they fill energyStore up to MAX_ENERGY.
 */
using UnityEngine;

public class UnitPackReceiver : PackReceiver {

	[System.NonSerialized]
	public UnitManager unit;
	[System.NonSerialized]
	public int energyStorePackRequestRate;

	public UnitPackReceiver(UnitManager unit) {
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

	/// <summary>
	/// Requests count packs already assigned: with MAX_ENERGY 10, store 8 and 2 assigned, the sum
	/// of 10 exceeds 9.999 and no request is made. The build branch waits PACK_REQUEST_RATE, the
	/// store branch energyStorePackRequestRate, and only the store branch returns true.
	/// </summary>
	public override bool RequestPack() {
		if(!base.RequestPack()) {
			return false;
		}

		if(unit.isBuilding) {
			if(unit.builtAmt + assignedPacks < unit.BUILD_COST) {
				packRequestSize++;
				packRequestTime = GameSpace.instance.updateCount;
				packRequestDelay = PACK_REQUEST_RATE;
			}
		} else {
			if(unit.energyStore + assignedPacks <= unit.MAX_ENERGY - 0.001f) {
				packRequestSize++;
				packRequestTime = GameSpace.instance.updateCount;
				packRequestDelay = energyStorePackRequestRate;
				return true;
			}
		}
		return false;
	}

	public override int GetUID() {
		return unit.UID;
	}

	/// <summary>
	/// While store plus assigned packs is at least one below MAX_ENERGY, demand is the unit's
	/// remaining gap, e.g. max 10, store 6, 1 assigned gives 3. Otherwise it is the running demand
	/// total over QUEUE_SIZE, times 30.
	/// </summary>
	public override float GetEnergyDemand() {
		if(unit.energyStore + assignedPacks <= MAX_ENERGY - 1) {
			return unit.MAX_ENERGY - (unit.energyStore + assignedPacks);
		}
		return runningEnergyDemandTotal / QUEUE_SIZE * 30;
	}

	/// <summary>
	/// Each pack adds one unit. Reaching BUILD_COST clamps builtAmt, ends building and calls
	/// BuildComplete once, since later packs take the energy branch.
	/// </summary>
	public override void ApplyPack(Pack p) {
		if(unit.isBuilding) {
			unit.builtAmt++;
			if(unit.builtAmt >= unit.BUILD_COST) {
				unit.builtAmt = unit.BUILD_COST;
				if(unit.isBuilding) {
					unit.isBuilding = false;
				}
				unit.BuildComplete();
			}
		} else {
			unit.energyStore++;
			if(unit.energyStore > unit.MAX_ENERGY) {
				unit.energyStore = unit.MAX_ENERGY;
			} 
			// Counts as filled once the store is past the request cutoff, matching the request cutoff.
			if(unit.energyStore > unit.MAX_ENERGY - 0.001f) {
				unit.EnergyFilled();
			}
		}
	}

	public override Vector3 GetPosition() {
		return unit.transform.position;
	}

	public override bool IsDead() {
		return unit.dead;
	}
}
