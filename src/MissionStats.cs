using UnityEngine;
using System.IO.Compression;
using NBT.Tags;

public class MissionStats {
	/// <summary>
	/// While true, every *Destroyed method ignores its call.
	/// </summary>
	public bool complete = false;
	public bool completeVictory = false;

	//player stats
	public int missionTime = 0;  //in game cycles
	/// <summary>
	/// Red counters are raised when the destroyed unit's enemy flag is true, and blue counters when
	/// it is false.
	/// </summary>
	public int redParticlesDestroyed = 0;
	public int redEmergentsDestroyed = 0;
	public int redStunnersDestroyed = 0;
	public int redEnemiesDestroyed = 0;
	public int redDoppelsDestroyed = 0;
	public int redShipsDestroyed = 0;
	public int blueParticlesDestroyed = 0;
	public int blueEmergentsDestroyed = 0;
	public int blueStunnersDestroyed = 0;
	public int blueEnemiesDestroyed = 0;
	public int blueDoppelsDestroyed = 0;
	public int blueShipsDestroyed = 0;

	/// <summary>
	/// Set only by ReadData, to the counts as loaded.
	/// </summary>
	public int redParticlesDestroyedI = 0;
	public int redEmergentsDestroyedI = 0;
	public int redStunnersDestroyedI = 0;
	public int redEnemiesDestroyedI = 0;
	public int redDoppelsDestroyedI = 0;
	public int redShipsDestroyedI = 0;
	public int blueParticlesDestroyedI = 0;
	public int blueEmergentsDestroyedI = 0;
	public int blueStunnersDestroyedI = 0;
	public int blueEnemiesDestroyedI = 0;
	public int blueDoppelsDestroyedI = 0;
	public int blueShipsDestroyedI = 0;
	

	public void ParticleDestroyed(bool enemy) {
		if (complete) {
			return;
		}
		if (enemy) {
			redParticlesDestroyed++;
		} else {
			blueParticlesDestroyed++;
		}
	}

	public void EmergentDestroyed(bool enemy) {
		if (complete) {
			return;
		}
		if (enemy) {
			redEmergentsDestroyed++;
		} else {
			blueEmergentsDestroyed++;
		}
	}

	public void StunnerDestroyed(bool enemy) {
		if (complete) {
			return;
		}
		if (enemy) {
			redStunnersDestroyed++;
		} else {
			blueStunnersDestroyed++;
		}
	}

	public void EnemyDestroyed(bool enemy) {
		if (complete) {
			return;
		}
		if (enemy) {
			redEnemiesDestroyed++;
		} else {
			blueEnemiesDestroyed++;
		}
	}

	public void DoppelDestroyed(bool enemy) {
		if (complete) {
			return;
		}
		if (enemy) {
			redDoppelsDestroyed++;
		} else {
			blueDoppelsDestroyed++;
		}
	}

	public void ShipDestroyed(bool enemy) {
		if (complete) {
			return;
		}
		if (enemy) {
			redShipsDestroyed++;
		} else {
			blueShipsDestroyed++;
		}
	}

	public void ReadData (Tag tag) {
		// Flags are stored as bytes, and any nonzero value reads as true.
		complete = ((byte)tag["c"]) != 0;
		// The keys "cv", "rm", "rt", "bm" and "bt" are optional, so a compound without them still
		// loads and those fields keep their current values; the other keys are read
		// unconditionally.
		if (((TagCompound)tag).Contains("cv")) {
			completeVictory = ((byte)tag["cv"]) != 0;
		}
		missionTime = (int)tag["t"];
		redParticlesDestroyed = (int)tag["rp"];
		redEnemiesDestroyed = (int)tag["re"];
		redDoppelsDestroyed = (int)tag["rd"];
		redShipsDestroyed = (int)tag["rs"];
		if (((TagCompound)tag).Contains("rm")) {
			redEmergentsDestroyed = (int)tag["rm"];
		}
		if (((TagCompound)tag).Contains("rt")) {
			redStunnersDestroyed = (int)tag["rt"];
		}
		blueParticlesDestroyed = (int)tag["bp"];
		blueEnemiesDestroyed = (int)tag["be"];
		blueDoppelsDestroyed = (int)tag["bd"];
		blueShipsDestroyed = (int)tag["bs"];
		if (((TagCompound)tag).Contains("bm")) {
			blueEmergentsDestroyed = (int)tag["bm"];
		}
		if (((TagCompound)tag).Contains("bt")) {
			blueStunnersDestroyed = (int)tag["bt"];
		}
		redParticlesDestroyedI = redParticlesDestroyed;
		redEmergentsDestroyedI = redEmergentsDestroyed;
		redStunnersDestroyedI = redStunnersDestroyed;
		redEnemiesDestroyedI = redEnemiesDestroyed;
		redDoppelsDestroyedI = redDoppelsDestroyed;
		redShipsDestroyedI = redShipsDestroyed;
		blueParticlesDestroyedI = blueParticlesDestroyed;
		blueEmergentsDestroyedI = blueEmergentsDestroyed;
		blueStunnersDestroyedI = blueStunnersDestroyed;
		blueEnemiesDestroyedI = blueEnemiesDestroyed;
		blueDoppelsDestroyedI = blueDoppelsDestroyed;
		blueShipsDestroyedI = blueShipsDestroyed;
	}


	public TagCompound WriteData() {
		return new TagCompound {
			{"c" , new TagByte((byte)(complete ? 1 : 0))},
			{"cv" , new TagByte((byte)(completeVictory ? 1 : 0))},
			{"t" , new TagInt(missionTime)},
			{"rp" , new TagInt(redParticlesDestroyed)},
			{"rm" , new TagInt(redEmergentsDestroyed)},
			{"rt" , new TagInt(redStunnersDestroyed)},
			{"re" , new TagInt(redEnemiesDestroyed)},
			{"rd" , new TagInt(redDoppelsDestroyed)},
			{"rs" , new TagInt(redShipsDestroyed)},
			{"bp" , new TagInt(blueParticlesDestroyed)},
			{"bm" , new TagInt(blueEmergentsDestroyed)},
			{"bt" , new TagInt(blueStunnersDestroyed)},
			{"be" , new TagInt(blueEnemiesDestroyed)},
			{"bd" , new TagInt(blueDoppelsDestroyed)},
			{"bs" , new TagInt(blueShipsDestroyed)}};
	}
}
