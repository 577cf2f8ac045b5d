using System;
using UnityEngine;
using NBT.Tags;

/// <summary>
/// The player's upgrades: a level per upgrade (indexed by the top-level UpgradeType), bought with
/// phasic. A newly bought level comes on line over RAMP_TICKS game ticks: efficiency climbs from 0
/// to 1 and the upgrade is fully working at 1. GameSpace makes the one instance; levels and ramp
/// ends are saved with the mission.
/// </summary>
public class UpgradeManager {

	public static UpgradeManager instance;

	// Names that older code uses for single upgrades.
	public static class TYPE {
		public const int EMITTER = (int)global::UpgradeType.EMITTER_CONTROL;
	}
	public static class UpgradeType {
		public const int BUILD = (int)global::UpgradeType.MOVE_BUILD;
	}
	public static class UPGRADE_TYPES {
		public const int MOVEMENT_COMPONENTS = (int)global::UpgradeType.MOVE_BUILD;
	}
	public static class UPGRADES {
		public const int TERRAFORM_SPEED = (int)global::UpgradeType.TERRAFORM;
	}
	public static class UpgradeEffect {
		public const int Damage_StunGun = (int)global::UpgradeType.MINE_DISCHARGERS;
	}
	public enum upgrades {
		cannons = (int)global::UpgradeType.OMNI_CANNONS,
		powInd = (int)global::UpgradeType.OMNI_BATTERIES
	}

	public const int COUNT = (int)global::UpgradeType.LAST;
	/// <summary>
	/// Game ticks a bought level takes to reach full efficiency (30 seconds).
	/// </summary>
	public const int RAMP_TICKS = 900;

	/// <summary>
	/// Highest level of each upgrade, in UpgradeType order.
	/// </summary>
	static readonly int[] maxLevels = { 5, 5, 5, 3, 1, 5, 3, 3, 1, 3, 5, 1, 1 };
	/// <summary>
	/// Phasic cost of each level, in UpgradeType order.
	/// </summary>
	static readonly int[] costs = { 1, 1, 1, 2, 2, 1, 2, 2, 3, 2, 1, 3, 5 };
	/// <summary>
	/// The upgrade that must have a level before this one can be bought, or -1.
	/// </summary>
	static readonly int[] dependencies = {
		-1,
		(int)global::UpgradeType.MINE_PRODUCTION,
		-1,
		(int)global::UpgradeType.ENERGY_RANGE,
		-1,
		(int)global::UpgradeType.ENERGY_RANGE,
		(int)global::UpgradeType.MINE_CANNONS,
		-1,
		-1,
		(int)global::UpgradeType.OMNI_CANNONS,
		-1,
		-1,
		(int)global::UpgradeType.TERRAFORM
	};
	/// <summary>
	/// The GameSpace.techAvailable entry that unlocks each upgrade.
	/// </summary>
	static readonly int[] techs = {
		(int)TechType.MINE_PRODUCTION_INCREASE,
		(int)TechType.LAND_PRODUCTION_INCREASE,
		(int)TechType.ENERGY_RANGE_INCREASE,
		(int)TechType.MINE_CANNONS,
		(int)TechType.OMNI_CANNONS,
		(int)TechType.DEFENSIVE_STRUC,
		(int)TechType.MINE_DISCHARGERS,
		(int)TechType.BENIGN_EMERGENT,
		(int)TechType.EMITTER_CONTROL,
		(int)TechType.OMNI_BATTERIES,
		(int)TechType.MOVE_BUILD_UPGRADE,
		(int)TechType.ROCK_BURNER,
		(int)TechType.ROCK_BURNER
	};

	int[] levels = new int[COUNT];
	/// <summary>
	/// The game tick at which each upgrade's last bought level is fully working.
	/// </summary>
	int[] readyAt = new int[COUNT];

	public UpgradeManager() {
		instance = this;
	}

	public int GetLevel(int type) {
		if (type < 0 || type >= COUNT) {
			return 0;
		}
		return levels[type];
	}

	/// <summary>
	/// 0 without a level; otherwise how far the last bought level has come on line, 0..1.
	/// </summary>
	public float GetEfficiency(int type) {
		if (type < 0 || type >= COUNT || levels[type] == 0) {
			return 0;
		}
		int remaining = readyAt[type] - GameSpace.instance.updateCount;
		return Mathf.Clamp01(1f - (float)remaining / (float)RAMP_TICKS);
	}

	public int GetMaxLevel(int type) {
		return maxLevels[type];
	}

	public int GetCost(int type) {
		return costs[type];
	}

	public int GetDependency(int type) {
		if (type < 0 || type >= COUNT) {
			return -1;
		}
		return dependencies[type];
	}

	/// <summary>
	/// True when the upgrade's tech is available, it is below its top level, what it depends on has
	/// a level and the player has the phasic for it.
	/// </summary>
	public bool CanPurchase(int type) {
		if (type < 0 || type >= COUNT) {
			return false;
		}
		bool[] techAvailable = GameSpace.instance.techAvailable;
		int tech = techs[type];
		if (tech >= 0 && tech < techAvailable.Length && !techAvailable[tech]) {
			return false;
		}
		if (levels[type] >= maxLevels[type]) {
			return false;
		}
		int dep = dependencies[type];
		if (dep >= 0 && levels[dep] == 0) {
			return false;
		}
		return GameSpace.instance.phasic >= costs[type];
	}

	public bool Purchase(int type) {
		if (!CanPurchase(type)) {
			return false;
		}
		GameSpace.instance.phasic -= costs[type];
		levels[type]++;
		readyAt[type] = GameSpace.instance.updateCount + RAMP_TICKS;
		return true;
	}

	/// <summary>
	/// Gives back one level and its phasic. Dependents are returned by the caller.
	/// </summary>
	public void ReturnPurchase(int type) {
		if (type < 0 || type >= COUNT || levels[type] == 0) {
			return;
		}
		levels[type]--;
		GameSpace.instance.phasic += costs[type];
	}

	public void WriteData(TagCompound baseTag) {
		baseTag.Add("UpgradeLevels", new TagIntArray((int[])levels.Clone()));
		baseTag.Add("UpgradeReadyAt", new TagIntArray((int[])readyAt.Clone()));
	}

	public void ReadData(TagCompound baseTag) {
		levels = new int[COUNT];
		readyAt = new int[COUNT];
		if (baseTag.Contains("UpgradeLevels")) {
			int[] saved = (int[])baseTag["UpgradeLevels"];
			for (int i = 0; i < saved.Length && i < COUNT; i++) {
				levels[i] = Mathf.Clamp(saved[i], 0, maxLevels[i]);
			}
		}
		if (baseTag.Contains("UpgradeReadyAt")) {
			int[] saved = (int[])baseTag["UpgradeReadyAt"];
			for (int i = 0; i < saved.Length && i < COUNT; i++) {
				readyAt[i] = saved[i];
			}
		}
	}
}
