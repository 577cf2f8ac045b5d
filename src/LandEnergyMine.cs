/*
 * A mine that must sit on an unpaired LandEnergySource at the same grid cell; Start pairs the two
 * and destroys the mine if none is found. Once built, each GameUpdate adds its production to
 * GameSpace's energy totals. It also resizes its PackSource range and range disk from upgrade 2,
 * keeps a PhalanxGun while upgrade 3 is above zero and grows a struc circle from upgrade 5.
 * Production scales with upgrade 0 plus a time bonus. Loading stores the tag in ReadData and
 * restores pairing, gun and range in ReadDataLate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LandEnergyMine : LandUnitManager
{
	public GameObject ampGem;
	[NonSerialized]
	public LandEnergySource landEnergySource;
	public GameObject rangeIndicator;
	private PhalanxGun phalanxGun;

	/// <summary>
	/// updateCount when building finished or upgrade 0 last rose; the time bonus counts updates
	/// from here.
	/// </summary>
	int builtUpdateCount;
	int lastUpgradeLevel;
	[NonSerialized]
	float TIME_BONUS_RATE = 1f / 3600f;
	float MAX_TIME_BONUS = 3f;
	
	public static int UNIT_WIDTH = 7;
	public static int UNIT_HEIGHT = 7;
	
	public override void Awake(){
		WIDTH = UNIT_WIDTH;
		HEIGHT = UNIT_HEIGHT;
		BUILD_COST = 20f;
		MAX_ENERGY = 0f;
		
		base.Awake();

		packSource = new PackSource(this); 

		GameSpace.instance.landEnergyMines.Add(this);
	}

	public override void RefreshAmpGemDisplay(){
		base.RefreshAmpGemDisplay();
		ampGem.SetActive(ampGems > 0);
	}

	/// <summary>
	/// Takes the first live, unpaired source at exactly this gameSpaceX/Y and links both ways;
	/// leaves landEnergySource null if none matches.
	/// </summary>
	void AttachToLandEnergySource(){
		foreach (LandEnergySource lm in GameSpace.instance.landEnergySources) {
			if (lm.dead == false && lm.landEnergyMine == null && lm.gameSpaceX == this.gameSpaceX && lm.gameSpaceY == this.gameSpaceY) {
				landEnergySource = lm;
				lm.landEnergyMine = this;
				break;
			}
		}
	}

	public override void Start(){
		base.Start();
		AttachToLandEnergySource ();

		// With no source to sit on, the mine removes itself.
		if (landEnergySource == null) {
			Debug.Log("Destroy LandEnergyMine in start");
			DestroyUnit(false);
		} else {
			if (isBuilding == false){
				rangeIndicator.SetActive(true);
			}
		}
	}

	public override void Update(){
		base.Update ();
		if (packSource != null){
			packSource.HookupGhosts();
		}

	}

	public override void BuildComplete(){
		base.BuildComplete ();
		rangeIndicator.SetActive(true);
		builtUpdateCount = updateCount;
	}

	/// <summary>
	/// Per-update energy: zero while stunned or with no headquarters ship, and enemy mines ignore
	/// upgrade 0. Example: level 2, 5400 updates since builtUpdateCount gives bonus 1.5 (under the
	/// cap of 2), multiplier 3.5; energyRate 30 gives base 1, so 3.5 times energyProductionBonus,
	/// plus about 0.067 with any amp gem.
	/// </summary>
	public float GetEnergyProduction(){

		if (stunnedCount > 0 || GameSpace.instance.headquartersShips.Count == 0){
			return 0;
		}

		int eminatorLevel = GameSpace.instance.upgradeManager.GetLevel (0);

		if (enemy){
			eminatorLevel = 0;
		}

		float timeMultiplier = 1;
		if (eminatorLevel >= 1){
			// A level rise restarts the time bonus from zero; lastUpgradeLevel only ever
			// increases.
			if (eminatorLevel > lastUpgradeLevel){
				lastUpgradeLevel = eminatorLevel;
				builtUpdateCount = updateCount;
			}
			float minBonus = (updateCount - builtUpdateCount) * TIME_BONUS_RATE;
			if (minBonus > eminatorLevel){
				minBonus = eminatorLevel;
			}
			timeMultiplier = eminatorLevel + minBonus;
		}
	
		// energyRate is divided by 30 here and GameUpdate multiplies by 30 again when adding to
		// the production totals.
		float normalProduction = (landEnergySource.energyRate / 30f);

		float gemProduction = (ampGems > 0 ? 0.06666666f : 0f);

		float newProduction  = normalProduction * GameSpace.instance.energyProductionBonus * timeMultiplier + gemProduction;
	
		return newProduction;

	}

	public override void GameUpdate(){

		base.GameUpdate();
	
		if (dead) {
			return;
		}

		// An unfinished mine neither produces nor grows struc.
		if (isBuilding) {
			growStruc = false;
			return;
		}

		float energyProduction = GetEnergyProduction();
		GameSpace.instance.energy += energyProduction;
		GameSpace.instance.energyProduction += energyProduction * 30;
		GameSpace.instance.mineEnergyProduction += energyProduction * 30;

	
		if (packSource != null) {
			UpdateRange(UpgradeManager.instance.GetLevel(2));
			packSource.HookUp();
		}

		int hardenCrystLevel = GameSpace.instance.upgradeManager.GetLevel (3);

		if (enemy){
			hardenCrystLevel = 0;
		}

		// The gun is created once while upgrade 3 is above zero and destroyed when the level falls
		// to zero.
		if (hardenCrystLevel > 0) {
			if (phalanxGun == null) {
				phalanxGun =  GameObject.Instantiate(GameSpace.instance.phalanxGunPrefab).GetComponent<PhalanxGun>();
				phalanxGun.transform.position = transform.position + new Vector3(0, 0, -0.1f);
				phalanxGun.owner = this;

			}
		} else {
			if (phalanxGun != null){
				phalanxGun.DestroyUnit(false);
			}
		}

		// The gun follows the mine each update, offset by -0.1 on z.
		if (phalanxGun != null){
			phalanxGun.transform.position = transform.position + new Vector3(0, 0, -0.1f);
		}

		int radiationShieldLevel = GameSpace.instance.upgradeManager.GetLevel (5);
		if (enemy){
			radiationShieldLevel = 0;
		}
		// Circle radius is 8 at level 1 and 12 at any higher level.
		if (radiationShieldLevel > 0) {
			GameSpace.instance.gameControls.CreateCircleOfStrucs(gameSpaceX, gameSpaceY, radiationShieldLevel == 1 ? 8 : 12 , enemy, 2 , false);
		}
		growStruc = (radiationShieldLevel > 0);



	}

	/// <summary>
	/// CONNECT_DISTANCE is GRID_SIZE times (source range + 20 per level), e.g. range 10 at level 1
	/// gives 30 cells; zero while stunned or with no headquarters ship. The disk is redrawn only
	/// when the distance changes.
	/// </summary>
	public void UpdateRange(int count){
		float oldDistance = packSource.CONNECT_DISTANCE;
		if (stunnedCount > 0 || GameSpace.instance.headquartersShips.Count == 0){
			packSource.CONNECT_DISTANCE = 0;
		} else {
			packSource.CONNECT_DISTANCE = GameSpace.GRID_SIZE * (landEnergySource.range + 20 * count);
		}
		if (oldDistance != packSource.CONNECT_DISTANCE){
			Disk disk = rangeIndicator.GetComponent<Disk>();
			disk.size = packSource.CONNECT_DISTANCE;
			disk.RenderDisk();
		}

	}
	
	public void ShowPaths(){
		packSource.ShowPaths();
	}
	
	public void DispatchLandPack(LandUnitManager lum){
	}

	/// <summary>
	/// The source is unlinked only if it still points at this mine; pack source and gun go down
	/// before the base teardown.
	/// </summary>
	public override void DestroyUnit(bool editMode = false){

		GameSpace.instance.landEnergyMines.Remove(this);

		if (landEnergySource != null && landEnergySource.landEnergyMine == this) {
			landEnergySource.landEnergyMine = null;
		}
	
		if (packSource != null) {
			packSource.DestroyModule();
		}

		if (phalanxGun != null){
			phalanxGun.DestroyUnit(false);
		}
		
		base.DestroyUnit(editMode);

	}


	public override string GetDataName() {
		return "LandEnergyMine";
	}

	/// <summary>
	/// Missing keys leave the fields unchanged; the tag is kept in lateData for the pairing and gun
	/// lookup in ReadDataLate.
	/// </summary>
	public override void ReadData(NBT.Tags.Tag tag){
		base.ReadData(tag);
		if (((NBT.Tags.TagCompound)tag).Contains("buc")) {
			builtUpdateCount = tag["buc"];
		}
		if (((NBT.Tags.TagCompound)tag).Contains("lul")){
			lastUpgradeLevel = tag["lul"];
		}
		lateData = tag;
	}

	/// <summary>
	/// Re-pairs with the source, resolves the gun by UID, recomputes range, hooks up packs only
	/// when built, then drops lateData.
	/// </summary>
	public override void ReadDataLate(){
		base.ReadDataLate();
		AttachToLandEnergySource ();
		if (((NBT.Tags.TagCompound)lateData).Contains("pG")){
			phalanxGun = (PhalanxGun)UnitManager.GetUnitByUID(lateData["pG"]);
		}
		UpdateRange(UpgradeManager.instance.GetLevel(2));
		if (packSource != null && isBuilding == false){
			packSource.HookUp();
		}
		RefreshAmpGemDisplay();
		lateData = null;
	}
	
	/// <summary>
	/// pG is written only when a gun exists; buc and lul are always written.
	/// </summary>
	public override NBT.Tags.TagCompound WriteData(){
		NBT.Tags.TagCompound tc = base.WriteData();
		if (phalanxGun != null) {
			tc["pG"] = new NBT.Tags.TagInt(phalanxGun.UID);
		}
		tc.Add("buc", new NBT.Tags.TagInt(builtUpdateCount));
		tc.Add("lul", new NBT.Tags.TagInt(lastUpgradeLevel));
		return tc;
	}

}
