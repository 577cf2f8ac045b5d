/*
 * Runs a ship's cannon: on each game update it fades the muzzle light, counts down a recharge
 * timer and, when allowed, fires at most one shot. Targets are tried in a fixed priority (enemy
 * cannon shots, then particles or ships, then strucs, then covered land), and the command module's
 * cannonsMode decides which of these tiers are active. The first tier that finds a target sets the
 * recharge, spends ammo, turns the barrel, spawns the shot and returns. Recharge and light fade
 * are the only cannon state that ReadData and WriteData save and restore.
 */
using UnityEngine;
using NBT.Tags;

public class CannonModule : Module {
	public const int FIRE_RANGE = 40;
	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.CANNON);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.CANNON);
	
	/// <summary>
	/// Range used for every target search: 40 by default, or 49 when the command module reports an
	/// amp gem installed.
	/// </summary>
	public int ACTUAL_FIRE_RANGE
	{
		get
		{
			int iFireRange = FIRE_RANGE;
			
			if (commandModule.IsAmpGemInstalled ())
				iFireRange += 9;
			
			return iFireRange;
		}
	}	

	/// <summary>
	/// ON enables every targeting tier and OFF disables firing; each other mode enables only the
	/// tiers that list it in GameUpdate, and DEFENSE enables only the shot-interception tier.
	/// </summary>
	public enum FIRE_MODE
	{
		ON = 0,
		PARTICLES,
		STRUC,
		LAND,
		SHIPS,
		DEFENSE,
		OFF
	}

	public GameObject barrel;
	public Light pointLight;

	/// <summary>
	/// Updates left until the next shot is allowed; firing is possible only once this is at or
	/// below zero.
	/// </summary>
	int recharge = 0;
	int RECHARGE_TIME = 40;
	float AMMO_USE = .5f;
	/// <summary>
	/// Updates of light remaining; light range is MAX_LIGHT_RANGE scaled by lightFade /
	/// LIGHT_FADE_TIME.
	/// </summary>
	float lightFade;
	float LIGHT_FADE_TIME = 30;
	float MAX_LIGHT_RANGE = 20;

	public override bool isBuilding {
		get {
			return base.isBuilding;
		}
		// The barrel is hidden while the module is being built, so barrel must be assigned before
		// this setter runs.
		set {
			base.isBuilding = value;
			barrel.SetActive (!isBuilding);
		}
	}

	/// <summary>
	/// Returns true for every mode.
	/// </summary>
	public static bool IsFireModeLegal(FIRE_MODE fm) {
		//allow all fire modes for now
		return true;
	}


	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY) {

		footprintWidth = WIDTH;
		footprintHeight = HEIGHT;
		// The module's MAX_AMMO is set to exactly the 0.5 ammo one shot costs.
		MAX_AMMO = AMMO_USE;
		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.CANNON];
		// Width, height, ammo and cost are set before base.Init so that the base class sees the
		// cannon's values.
		base.Init (shipPlan, anchorCellX, anchorCellY);
	}
	
	
	public override void GameUpdate ()
	{
		base.GameUpdate ();
		// Everything below is skipped once the module is dead, including the light and recharge
		// updates.
		if (dead) {
			return;
		}

		// Keeps the light object's active state in step with the point-light setting.
		if (GameSettings.pointLights && !pointLight.gameObject.activeSelf) {
			pointLight.gameObject.SetActive(true);
		}
		else if (!GameSettings.pointLights && pointLight.gameObject.activeSelf) {
			pointLight.gameObject.SetActive(false);
		}

		if (pointLight.gameObject.activeSelf) {
			// Example: lightFade 15 gives range 20 * 15 / 30 = 10; the light is switched off when
			// the count reaches zero.
			pointLight.range = MAX_LIGHT_RANGE * lightFade / LIGHT_FADE_TIME;
			lightFade--;
			if (lightFade <= 0) {
				lightFade = 0;
				pointLight.gameObject.SetActive(false);
			}
		}


		if (recharge > 0)
			recharge--;
		
		// Firing needs all of: not building, recharge done, at least 0.5 ammo, not over land, mode
		// not OFF and the command module not stunned.
		if (!isBuilding && recharge <= 0 && ammo >= AMMO_USE && !overLand && commandModule.cannonsMode != FIRE_MODE.OFF && commandModule.stunnedCount == 0)
		{
			int iFireRange = ACTUAL_FIRE_RANGE;

			//DOPPEL SITUATION
			ParticleBase pb = null;
			if (commandModule.cannonsMode == FIRE_MODE.ON || commandModule.cannonsMode == FIRE_MODE.DEFENSE) {
				int maxEnemyCount = 5;
				int minSkyDist = 25;
				// Looks for the nearest CannonShot on the opposing side within range, so this tier
				// shoots down incoming cannon shots.
				Projectile nearestDoppelShot = Projectile.FindNearestProjectile (this.transform.position, iFireRange, maxEnemyCount, minSkyDist, !enemy, true, false, typeof(CannonShot));
				if (nearestDoppelShot != null)
				{
					// Recharge is 40 updates, or 28 with an amp gem, then divided by
					// WEAPON_FIRE_MULTIPLE and truncated; for example, a multiple of 2 turns 40
					// into 20. The same calculation repeats in each tier below.
					var modifiedTime = RECHARGE_TIME;
					if (commandModule.IsAmpGemInstalled ()) {
						modifiedTime = RECHARGE_TIME - 12;
					}
					recharge = modifiedTime;
					if (recharge != 1) {
						recharge = (int)(recharge / commandModule.WEAPON_FIRE_MULTIPLE);
					}
					ammo -= AMMO_USE;
					float projectileHitTime;
					// Aims ahead of the moving shot, passing a speed of 4 and using its
					// displacement since lastPosition as its velocity.
					Vector2 predictiveTarget = Util.PredictiveTarget (new Vector2 (this.transform.position.x, this.transform.position.y), new Vector2 (nearestDoppelShot.transform.position.x, nearestDoppelShot.transform.position.y), 4f, new Vector2 (nearestDoppelShot.transform.position.x - nearestDoppelShot.lastPosition.x, nearestDoppelShot.transform.position.y - nearestDoppelShot.lastPosition.y), out projectileHitTime);
					Vector2 targetDirection = predictiveTarget - new Vector2 (this.transform.position.x, this.transform.position.y);
					float projectileAngle = Mathf.Atan2 (targetDirection.y, targetDirection.x);
					barrel.transform.eulerAngles = new Vector3 (0, 0, projectileAngle * Mathf.Rad2Deg);

					//fire shot at enemy
					Vector3 shotPosition = new Vector3(this.transform.position.x + Mathf.Cos(projectileAngle) * 6, this.transform.position.y + Mathf.Sin(projectileAngle) * 6, this.transform.position.z);
					CannonShot cs = CannonShot.GetCannonShot(shotPosition, enemy);
					Vector2 vel = cs.Init (nearestDoppelShot);
					// Each shot is created with exactly one point of health.
					cs.maxHealth = 1;
					cs.health = 1;

					AudioController.Play ("CannonShot");
					// Returning here limits the cannon to one shot per update, which is what makes
					// the tiers a priority order.
					return;
				}
			}

			//PARTICLE SITUATION
			if (commandModule.cannonsMode == FIRE_MODE.ON || commandModule.cannonsMode == FIRE_MODE.PARTICLES || commandModule.cannonsMode == FIRE_MODE.SHIPS) {
				// SHIPS mode passes a different set of flags to FindNearestEnemy than ON and
				// PARTICLES do.
				if (commandModule.cannonsMode == FIRE_MODE.SHIPS) {
					pb = Ship.FindNearestEnemy (this.transform.position, iFireRange, !enemy, true, false, true, false, true);
				} else {
					pb = Ship.FindNearestEnemy (this.transform.position, iFireRange, !enemy, true, false, false, false, false);
				}
				if (pb != null) {
					var modifiedTime = RECHARGE_TIME;
					if (commandModule.IsAmpGemInstalled ()) {
						modifiedTime = RECHARGE_TIME - 12;
					}
					recharge = modifiedTime;
					if (recharge != 1) {
						recharge = (int)(recharge / commandModule.WEAPON_FIRE_MULTIPLE);
					}
					ammo -= AMMO_USE;

					float projectileHitTime;
					// Leads the target in the same way as the shot-interception tier, using the
					// particle's position and lastPosition.
					Vector2 predictiveTarget = Util.PredictiveTarget (new Vector2 (this.transform.position.x, this.transform.position.y), new Vector2 (pb.position.x, pb.position.y), 4f, new Vector2 (pb.position.x - pb.lastPosition.x, pb.position.y - pb.lastPosition.y), out projectileHitTime);
					Vector2 targetDirection = predictiveTarget - new Vector2 (this.transform.position.x, this.transform.position.y);

					float projectileAngle = Mathf.Atan2(targetDirection.y, targetDirection.x);
					barrel.transform.eulerAngles = new Vector3(0, 0, projectileAngle * Mathf.Rad2Deg);
					

					//fire shot at enemy
					Vector3 shotPosition = new Vector3(this.transform.position.x + Mathf.Cos(projectileAngle) * 6, this.transform.position.y + Mathf.Sin(projectileAngle) * 6, this.transform.position.z);
					CannonShot cs = CannonShot.GetCannonShot(shotPosition, enemy);
					Vector2 vel = cs.Init(pb);
					cs.maxHealth = 1;
					cs.health = 1;

					AudioController.Play("CannonShot");
					return;
				}
			}

			//STRUC SITUATION
			if (commandModule.cannonsMode == FIRE_MODE.ON || commandModule.cannonsMode == FIRE_MODE.STRUC) {
				int strucX;
				int strucY;
				// An enemy cannon searches the blue struc grid and a player cannon searches the
				// red one; the module's grid cell is its local position divided by GRID_SIZE and
				// truncated.
				if (enemy)
					GameSpace.instance.blueStruc.GetNearestStruc ((int)(this.transform.localPosition.x / GameSpace.GRID_SIZE), (int)(this.transform.localPosition.y / GameSpace.GRID_SIZE), iFireRange, true, out strucX, out strucY);
				else
					GameSpace.instance.redStruc.GetNearestStruc ((int)(this.transform.localPosition.x / GameSpace.GRID_SIZE), (int)(this.transform.localPosition.y / GameSpace.GRID_SIZE), iFireRange, true, out strucX, out strucY);
				// A strucX of -1 means no struc was found within range.
				if (strucX != -1) {
					var modifiedTime = RECHARGE_TIME;
					if (commandModule.IsAmpGemInstalled ()) {
						modifiedTime = RECHARGE_TIME - 12;
					}
					recharge = modifiedTime;
					if (recharge != 1) {
						recharge = (int)(recharge / commandModule.WEAPON_FIRE_MULTIPLE);
					}
					ammo -= AMMO_USE;
					// Aims at the centre of the target cell, cell * GRID_SIZE + GRID_SIZEHALF,
					// with no leading because strucs sit on the grid.
					Vector2 targetDirection = new Vector2((float)strucX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, (float)strucY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF) - new Vector2(this.transform.position.x, this.transform.position.y);
					float projectileAngle = Mathf.Atan2(targetDirection.y, targetDirection.x);
					barrel.transform.eulerAngles = new Vector3(0, 0, projectileAngle * Mathf.Rad2Deg);
					
					//fire shot at enemy
					Vector3 shotPosition = new Vector3(this.transform.position.x + Mathf.Cos(projectileAngle) * 6, this.transform.position.y + Mathf.Sin(projectileAngle) * 6, this.transform.position.z);
					GameObject g = (GameObject)GameObject.Instantiate(GameSpace.instance.landShotPrefab, shotPosition, Quaternion.identity);
					LandShot ls = g.GetComponent<LandShot>();
					ls.enemy = enemy;
					// The third argument is true for a struc target; the land tier below passes
					// false.
					Vector2 vel = ls.Init(strucX, strucY, true);
					ls.maxHealth = 1;
					ls.health = 1;
					
					AudioController.Play("LandShot");
					return;
				}
			}

			//LAND SITUATION - try to take out any covered land start with cannon fire
			bool shootBeforeScanningForCoverableLand = true;
			if (shootBeforeScanningForCoverableLand) {
				if (commandModule.cannonsMode == FIRE_MODE.ON || commandModule.cannonsMode == FIRE_MODE.LAND) {
					int coveredLandX;
					int coveredLandY;
					Land.instance.GetNearestCoveredLand (enemy, (int)(this.transform.localPosition.x / GameSpace.GRID_SIZE), (int)(this.transform.localPosition.y / GameSpace.GRID_SIZE), iFireRange, -1, out coveredLandX, out coveredLandY);
					// A coveredLandX of -1 means no covered land cell was found within range.
					if (coveredLandX != -1) {
						var modifiedTime = RECHARGE_TIME;
						if (commandModule.IsAmpGemInstalled ()) {
							modifiedTime = RECHARGE_TIME - 12;
						}
						recharge = modifiedTime;
						if (recharge != 1) {
							recharge = (int)(recharge / commandModule.WEAPON_FIRE_MULTIPLE);
						}
						ammo -= AMMO_USE;
						Vector2 targetDirection  = new Vector2 ((float)coveredLandX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, (float)coveredLandY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF) - new Vector2 (this.transform.position.x, this.transform.position.y);
						float projectileAngle = Mathf.Atan2 (targetDirection.y, targetDirection.x);
						barrel.transform.eulerAngles = new Vector3 (0, 0, projectileAngle * Mathf.Rad2Deg);

						//fire shot at enemy
						Vector3 shotPosition = new Vector3 (this.transform.position.x + Mathf.Cos (projectileAngle) * 6, this.transform.position.y + Mathf.Sin (projectileAngle) * 6, this.transform.position.z);
						GameObject g = (GameObject)GameObject.Instantiate (GameSpace.instance.landShotPrefab, shotPosition, Quaternion.identity);
						LandShot ls = g.GetComponent<LandShot> ();
						ls.enemy = enemy;
						Vector2 vel = ls.Init (coveredLandX, coveredLandY, false);
						ls.maxHealth = 1;
						ls.health = 1;

						AudioController.Play ("LandShot");
						return;
					}
				}
			}
		}
	}


	//NBT
	public override string GetDataName() {
		return ShipPlan.ModuleType.CANNON.ToString();
	}

	public override void ReadData(Tag tag) {
		base.ReadData (tag);
		// Reads back the "R" and "L" keys written by WriteData, with the same types: int for
		// recharge and float for light fade.
		recharge = (int)tag["R"];
		lightFade = (float)tag["L"];
	}


	public override TagCompound WriteData() {
		TagCompound tag = base.WriteData ();
		tag.Add ("R", new TagInt (recharge));
		tag.Add ("L", new TagFloat (lightFade));
		return tag;
	}
}
