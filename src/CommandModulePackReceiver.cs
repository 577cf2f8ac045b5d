/*
 * Adapts a CommandModule to the PackReceiver interface: packs first fund its construction, then
 * fill its energy store. Requests and demand count packs already assigned, so packs in flight are
 * not requested twice.
 */
using UnityEngine;

public class CommandModulePackReceiver : PackReceiver {
	[System.NonSerialized]public CommandModule commandModule;

	public CommandModulePackReceiver(CommandModule cc) {
		commandModule = cc;
	}

	override public object GetOwner() {
		return commandModule;
	}

	override public bool IsEnemy() {
		return commandModule.enemy;
	}

	override public bool OwnerIsUnitManager() {
		return false;
	}

	override public bool RequestPack() {
		if(!base.RequestPack()) {
			return false;
		}
		//request packs for building
		if(commandModule.isBuilding && commandModule.builtAmt + assignedPacks < commandModule.BUILD_COST) {
			packRequestSize++;
			packRequestTime = GameSpace.instance.updateCount;
			packRequestDelay = PACK_REQUEST_RATE;
			return true;
		}

		//request packs for energy storage
		if(!commandModule.isBuilding && commandModule.energyStore + assignedPacks <= MAX_ENERGY - 0.999f) {
			packRequestSize++;
			packRequestTime = GameSpace.instance.updateCount;
			packRequestDelay = 0;
			return true;
		}

		return false;
	}

	override public int GetUID() {
		return commandModule.UID;
	}

	override public float GetEnergyDemand() {
		if(commandModule.isBuilding && commandModule.builtAmt + assignedPacks < commandModule.BUILD_COST) {
			return (30f / PACK_REQUEST_RATE);
		}
		return commandModule.energyNeeded;
	}

	public override void ApplyPack(Pack p) {
		// Packs arriving after death are dropped.
		if(commandModule.dead) {
			return;
		}
		if(commandModule.isBuilding) {
			commandModule.builtAmt++;
			// Progress is clamped to BUILD_COST and building mode ends before BuildComplete runs.
			if(commandModule.builtAmt >= commandModule.BUILD_COST) {
				commandModule.builtAmt = commandModule.BUILD_COST;
				if(commandModule.isBuilding) {
					commandModule.isBuilding = false;
				}
				commandModule.BuildComplete();
			}
		}
		else {
			commandModule.energyStore++;
		}
	}

	override public Vector3 GetPosition() {
		return commandModule.transform.position;
	}

	override public bool IsDead() {
		return commandModule.dead;
	}
}
