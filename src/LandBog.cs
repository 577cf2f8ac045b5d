/*
 * A land unit that spends stored energy to infect the land at its own cell through
 * Land.InfectLand, then waits a recharge count of game updates. It only fires while enabled, built
 * and landed. It requests energy packs every update through its UnitPackReceiver. It is listed in
 * GameSpace.landBogs from Awake until DestroyUnit. A glow object is shown whenever it is not
 * landed.
 */
using UnityEngine;

public class LandBog : LandUnitManager
{
	public GameObject glow;
	/// <summary>
	/// Game updates left before the next infection; zero or less means ready.
	/// </summary>
	int recharge; 
	int RECHARGE_TIME = 4;
	/// <summary>
	/// Energy taken per successful infection; firing needs at least this much in energyStore.
	/// </summary>
	float AMMO_USE = 0.35f;

	public static int UNIT_WIDTH = 5;
	public static int UNIT_HEIGHT = 5;
			
	public override void Awake(){
		WIDTH = UNIT_WIDTH;
		HEIGHT = UNIT_HEIGHT;
		BUILD_COST = 80f;
		MAX_ENERGY = 100f;
		
		healthBarX = -6;
		healthBarY = -9f;
		healthBarWidth = 12;
		
		energyBarX = -6;
		energyBarY = -7f;
		energyBarWidth = 12;
	
		base.Awake();

		packReceiver = new UnitPackReceiver (this);

		GameSpace.instance.landBogs.Add(this);
	}

	/// <summary>
	/// SetActive is called only when the glow's state must change.
	/// </summary>
	void UpdateGlow(){
		if (currentLandUnitState == LAND_UNIT_STATE.LANDED){
			if (glow.activeSelf == true){
				glow.SetActive(false);
			}
		} else {
			if (glow.activeSelf == false){
				glow.SetActive(true);
			}
		}
	}

	public override void GameUpdate(){
		base.GameUpdate();
		
		if (dead) {
			return;
		}

		if (packReceiver != null) {
			packReceiver.RequestPack();
		}

		if (isBuilding) {
			return;
		}

		// Energy and recharge are charged only when InfectLand returns true, so a failed attempt
		// retries next update. With RECHARGE_TIME 4: fire sets 4, the decrement below makes it 3,
		// and three more updates reach 0, so it fires every fourth update.
		if (unitEnabled && !isBuilding && recharge <= 0 && energyStore >= AMMO_USE && currentLandUnitState == LAND_UNIT_STATE.LANDED) {
			int initCovered = Land.instance.GetCovered (gameSpaceX, gameSpaceY);
			bool infectDone = Land.instance.InfectLand (gameSpaceX, gameSpaceY, enemy, -1);
			if (infectDone) {
				energyStore -= AMMO_USE;
				recharge = RECHARGE_TIME;
			}
		}

		if (recharge > 0){
			recharge--;
		}

		UpdateGlow ();

	}

	public override void DestroyUnit(bool editMode = false){
		
		GameSpace.instance.landBogs.Remove(this);
		
		base.DestroyUnit(editMode);
		
	}





	public override string GetDataName() {
		return "LandBog";
	}

	/// <summary>
	/// The glow is refreshed because loading restores the land state without going through
	/// GameUpdate.
	/// </summary>
	public override void ReadData(NBT.Tags.Tag tag){
		base.ReadData(tag);
		UpdateGlow ();
	}
	
	public override NBT.Tags.TagCompound WriteData(){
		NBT.Tags.TagCompound tc = base.WriteData();
		return tc;
	}

}
