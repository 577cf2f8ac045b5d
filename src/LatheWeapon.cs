/*
 * Drives a turret beam that, on each call from its owner, spends a passed-in ammo budget on at
 * most one target and hands back what is left. Fire stores the budget and mode in fields,
 * FindTargets walks a fixed priority chain of FireAt methods, and the first one that finds an
 * affordable target subtracts its cost from the ammo field, which Fire then returns. A successful
 * shot enables and positions the beam object and aims the barrel. Update reads the beam's enabled
 * flag to start or stop a looping sound. Awake must create the beam before Start can copy the
 * renderer's sorting onto it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NBT.Tags;




public class LatheWeapon : MonoBehaviour {

	/// <summary>
	/// ON passes every mode test in FindTargets, and each middle value passes one group of them.
	/// OFF passes none, so with OFF only the multiFireMode flags can enable firing.
	/// </summary>
	public enum FIRE_MODE {
		ON,
		EMITTERS,
		MINES,
		STRUCTURES,
		OTHER,
		OFF
	};


	/// <summary>
	/// Base firing radius in grid cells, before FIRE_DIST_MOD is added.
	/// </summary>
	public const int FIRE_RANGE = 20;
	
	
	
	
	/// <summary>
	/// The beam's enabled flag doubles as "hit something on the last shot" and is read by NotFire,
	/// HandleSound and FindTargets.
	/// </summary>
	private LatheLineManager latheLine;
	public GameObject barrel;

	// Inactive?
	private bool dead;

	/// <summary>
	/// Side of this turret. It decides which units count as hostile, which struc map is built or
	/// damaged, and which sign of covered land blocks a target.
	/// </summary>
	[NonSerialized]
	public bool enemy;

	/// <summary>
	/// Divisor that turns a target's BUILD_COST into the amount spent per shot. For example, a
	/// BUILD_COST of 300 gives 2 per shot.
	/// </summary>
	[NonSerialized]
	public float BUILD_TIME = 150f;
	/// <summary>
	/// Divisor for pickups and gems: each shot moves MAX_ENERGY/500. For example, MAX_ENERGY 100
	/// gives 0.2 per shot.
	/// </summary>
	[NonSerialized]
	public float PICKUP_TIME = 500f;
	/// <summary>
	/// Fixed build energy, and ammo cost, per shot on a land unit, whatever that unit's cost is.
	/// </summary>
	[NonSerialized]
	public float BUILD_RATE = 1f/15f;
	/// <summary>
	/// Used both as the build amount on own strucs and as the damage to opposing strucs, and also
	/// as the ammo charged for either.
	/// </summary>
	[NonSerialized]
	public float STRUC_BUILD_RATE = 1f/30f;
	/// <summary>
	/// Ammo charged per terraform shot. The amount of terraforming done is computed separately in
	/// FireAtTerraform.
	/// </summary>
	[NonSerialized]
	public float TERRAFORM_COST_RATE = 1f/30f;
	
	/// <summary>
	/// Added to FIRE_RANGE. For example, 5 gives a 25-cell radius.
	/// </summary>
	[NonSerialized]
	public int FIRE_DIST_MOD = 0;
	private int _FIRE_DIST_CELL = FIRE_RANGE;
	/// <summary>
	/// Radius in cells, used directly by the grid scans for land units, terraform cells and strucs.
	/// </summary>
	public int FIRE_DIST_CELL { get { return FIRE_RANGE + FIRE_DIST_MOD; } }

	/// <summary>
	/// Radius in world units. Callers square it and compare it with squared distances, so no square
	/// root is taken.
	/// </summary>
	private float FIRE_DIST { get { return FIRE_DIST_CELL*GameSpace.GRID_SIZE; } }

	/// <summary>
	/// The cast truncates toward zero, which matches floor only for non-negative positions.
	/// </summary>
	public int cellX { get { return (int)(transform.position.x/GameSpace.GRID_SIZE); } }
	public int cellY { get { return (int)(transform.position.y/GameSpace.GRID_SIZE); } }
	
	/// <summary>
	/// Working copy of the caller's budget during one Fire call. Each successful FireAt method
	/// lowers it, and Fire returns the rest.
	/// </summary>
	private float ammo;

	/// <summary>
	/// Flat ammo cost for damaging units and Ticon targets, independent of how much damage is
	/// dealt.
	/// </summary>
	private float AMMO_USE_RATE = 0.05f;
	
	/// <summary>
	/// Beam start width, which oscillates between 2 and 4 through UpdateLatheLineStartWidth.
	/// </summary>
	private float latheLineStartWidth = 2;
	private float latheLineWidthDelta = 1;


	
	private FIRE_MODE fireMode;
	/// <summary>
	/// Indices 1 to 4 add the EMITTERS, MINES, STRUCTURES and OTHER groups on top of fireMode.
	/// FindTargets reads only these four indices.
	/// </summary>
	[NonSerialized]
	public bool[] multiFireMode = new bool[6];

	/// <summary>
	/// The looping beam sound. It is kept non-null only while it is playing, so HandleSound starts
	/// it once rather than every frame.
	/// </summary>
	private AudioObject beamSound;
		
	/// <summary>
	/// The beam starts disabled and stays hidden until a FireAt method hits something. The small
	/// negative z offset places it just in front of its parent plane.
	/// </summary>
	public void Awake() {
		latheLine = (Instantiate(GameSpace.instance.latheLinePrefab) as GameObject).GetComponent<LatheLineManager>();
		latheLine.enabled = false;
		latheLine.transform.localPosition = new Vector3(0, 0, -0.01f);
	}

	/// <summary>
	/// Copies this object's sorting layer and order onto the beam so they draw together. This step
	/// is skipped when there is no Renderer.
	/// </summary>
	public void Start() {

		var renderer = GetComponent<Renderer>();
		if(renderer != null) {

			latheLine.SetSort(renderer.sortingLayerName, renderer.sortingOrder);
			
		}
	}
	
	/// <summary>
	/// Firing is driven by the owner calling Fire or NotFire. Update only keeps the sound in step
	/// with the beam.
	/// </summary>
	public void Update() {

		HandleSound();
	}
	
	/// <summary>
	/// The ammo is passed in and the remainder returned rather than held between calls. For
	/// example, passing 1.0 and building a land unit returns about 0.933, with fired set to true.
	/// </summary>
	public float Fire(float ammo, FIRE_MODE fireMode, out bool fired) {
		this.ammo = ammo;
		this.fireMode = fireMode;
		fired = FindTargets();
		return this.ammo;
	}
	
	/// <summary>
	/// Hides the beam without spending ammo. The sound then stops on the next Update through
	/// HandleSound.
	/// </summary>
	public void NotFire() {
		if(latheLine.enabled) latheLine.enabled = false;
	}

	/// <summary>
	/// Plays the sound only while the game is unpaused, the beam is visible and the weapon is not
	/// dead. If Play returns null, the next frame tries again. In every other state any playing
	/// sound is stopped and the reference cleared, so the sound can restart later.
	/// </summary>
	void HandleSound() {

		if(!GameSpace.instance.paused && latheLine.enabled && !dead) {

			if(beamSound == null) {
				
				beamSound = AudioController.Play("Lathe");
				if(beamSound != null)
					beamSound.pitch = 0.3f;
			}
		}
		else {
			
			if(beamSound != null) {
				
				beamSound.Stop();
				beamSound = null;
			}
		}
	}

	/// <summary>
	/// Setting dead stops HandleSound from restarting the sound after teardown.
	/// </summary>
	public void DestroyWeapon() {
		
		latheLine.DestroyLatheLine();

		
		if(beamSound != null) {
			
			beamSound.Stop();
			beamSound = null;
		}

		
		dead = true;
	}
	
	/// <summary>
	/// Each step runs only if no earlier step fired, so one call hits at most one target. The order
	/// is: hostile units, Ticon, energy sources, land energy sources, land units, then the
	/// player-only structure and pickup steps, terraform, and finally strucs. Returns whether
	/// anything was hit.
	/// </summary>
	private bool FindTargets() {
		
		bool fired = false;
		
		
		// fired is still false here, so this first test reduces to the mode check.
		if(!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.EMITTERS || multiFireMode[1]))
			fired = FireAtUnit();
		
		// MINES enables three steps in turn: Ticon, energy sources and land energy sources.
		if(!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.MINES || multiFireMode[2]))
			fired = FireAtTicon();
		
		if(!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.MINES || multiFireMode[2]))
			fired = FireAtEnergySource();
		
		if(!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.MINES || multiFireMode[2]))
			fired = FireAtLandEnergySource();
		
		if(!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.STRUCTURES || multiFireMode[3]))
			fired = FireAtLandUnit();
		
		// Steps guarded by !enemy are skipped for an enemy-side turret, so only the player side
		// tends gems, factories, totems, phasic mines and pickups.
		if(!enemy && (!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.STRUCTURES || multiFireMode[3])))
			fired = FireAtGems();
		
		if(!enemy && (!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.STRUCTURES || multiFireMode[3])))
			fired = FireAtAmpGemFactory();
		
		if(!enemy && (!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.STRUCTURES || multiFireMode[3])))
			fired = FireAtTotem();
		
		if(!enemy && (!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.STRUCTURES || multiFireMode[3])))
			fired = FireAtPhasicMine();

		if(!enemy && (!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.STRUCTURES || multiFireMode[3])))
			fired = FireAtShipOmniInfoPickup();

		if(!enemy && (!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.STRUCTURES || multiFireMode[3])))
			fired = FireAtModulePickup();
		
		if(!enemy && (!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.STRUCTURES || multiFireMode[3])))
			fired = FireAtPickup();
		
		if(!enemy && (!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.OTHER || multiFireMode[4]))) {
			// Terraforming also needs at least one level of the terraform upgrade.
			if(UpgradeManager.instance.GetLevel(UpgradeManager.UPGRADES.TERRAFORM_SPEED) > 0)
				fired = FireAtTerraform();
		}
		
		// Opposing strucs are attacked before own strucs are built, and both share the OTHER gate.
		if(!fired && (fireMode == FIRE_MODE.ON || fireMode == FIRE_MODE.OTHER || multiFireMode[4])) {
			fired = FireAtEnemyStruc();
			if(!fired)
				fired = FireAtStruc();
		}
		
		
		// No target this call hides the beam, which also stops the sound on the next Update.
		if(!fired) {
			if(latheLine.enabled)
				latheLine.enabled = false; 
		}
		else {
			
			// Points the barrel along the beam. Atan2(dy, dx) gives the angle from the +x axis.
			// For example, an end point straight above gives dx 0 and dy 5, which is 90 degrees.
			float endX = latheLine.endPosition.x-latheLine.startPosition.x;
			float endY = latheLine.endPosition.y-latheLine.startPosition.y;
			
			float alpha = Mathf.Atan2(endY, endX);
			
			if(barrel != null) {
				barrel.transform.eulerAngles = new Vector3(0, 0, Mathf.Rad2Deg*alpha);
			}
		}
		
		return fired;
	}

	/// <summary>
	/// Picks the nearest pickup in range that is not on covered land. Because the comparison is
	/// strict, ties keep the earlier pickup in the collection. If the nearest one costs more than
	/// the remaining ammo, nothing fires and farther pickups are not tried.
	/// </summary>
	bool FireAtPickup() {
		
		bool fired = false;
		
		float closestDist = float.MaxValue;
		Pickup closestPickup = null;
		
		float FIRE_DIST2 = FIRE_DIST*FIRE_DIST;
		foreach(Pickup pickup in GameSpace.instance.pickups) {
			
			float delX = transform.position.x-pickup.transform.position.x;
			float delY = transform.position.y-pickup.transform.position.y;
			
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2 && dist2 < closestDist && !pickup.CheckCoveredLand()) {
				closestDist = dist2;
				closestPickup = pickup;
			}
			
		}
		
		if(closestPickup != null) {
			
			float moveAmt = closestPickup.MAX_ENERGY/PICKUP_TIME;
			
			if(moveAmt <= ammo) {
				
				fired = true;
				latheLine.enabled = true;
				// Arguments are start, end, start width, end width and the beam depth just in
				// front of the turret.
				latheLine.SetPositions(transform.position, closestPickup.transform.position, latheLineStartWidth, 2, transform.position.z-0.01f);
				UpdateLatheLineStartWidth();
				
				closestPickup.ApplyEnergy(moveAmt);
				
				ammo -= moveAmt;
				
			}
		}
		
		return fired;
	}
		
	/// <summary>
	/// The three pickup collections share one closestDist, so the nearest across all of them wins.
	/// The winner is held as a UnitManager and type-tested afterwards to reach its own ApplyEnergy.
	/// </summary>
	bool FireAtShipOmniInfoPickup() {
		
		bool fired = false;
		
		float closestDist = float.MaxValue;
		UnitManager closestPickup = null;
		
		float FIRE_DIST2 = FIRE_DIST*FIRE_DIST;
		foreach(ShipPickup pickup in GameSpace.instance.shipPickups) {
			
			float delX = transform.position.x-pickup.transform.position.x;
			float delY = transform.position.y-pickup.transform.position.y;
			
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2 && dist2 < closestDist && !pickup.CheckCoveredLand()) {
				closestDist = dist2;
				closestPickup = pickup;
			}
			
		}
		
		foreach(OmniPickup pickup in GameSpace.instance.omniPickups) {
			
			float delX = transform.position.x-pickup.transform.position.x;
			float delY = transform.position.y-pickup.transform.position.y;
			
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2 && dist2 < closestDist && !pickup.CheckCoveredLand()) {
				closestDist = dist2;
				closestPickup = pickup;
			}
			
		}
		
		foreach(InfoPickup pickup in GameSpace.instance.infoPickups) {
			
			float delX = transform.position.x-pickup.transform.position.x;
			float delY = transform.position.y-pickup.transform.position.y;
			
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2 && dist2 < closestDist && !pickup.CheckCoveredLand()) {
				closestDist = dist2;
				closestPickup = pickup;
			}
			
		}
		
		if(closestPickup != null) {
			
			float moveAmt = closestPickup.MAX_ENERGY/PICKUP_TIME;
			
			if(moveAmt <= ammo) {
				
				fired = true;
				latheLine.enabled = true;
				latheLine.SetPositions(transform.position, closestPickup.transform.position, latheLineStartWidth, 2, transform.position.z-0.01f);
				UpdateLatheLineStartWidth();

				if(closestPickup is ShipPickup) {
					(closestPickup as ShipPickup).ApplyEnergy(moveAmt);
				}
				if(closestPickup is OmniPickup) {
					(closestPickup as OmniPickup).ApplyEnergy(moveAmt);
				}
				if(closestPickup is InfoPickup) {
					(closestPickup as InfoPickup).ApplyEnergy(moveAmt);
				}
				
				ammo -= moveAmt;
				
			}
		}
		
		return fired;
	}
	
	bool FireAtModulePickup() {
		
		bool fired = false;
		
		float closestDist = float.MaxValue;
		ModulePickup closestPickup = null;
		
		float FIRE_DIST2 = FIRE_DIST*FIRE_DIST;
		foreach(ModulePickup pickup in GameSpace.instance.modulePickups) {
			
			float delX = transform.position.x-pickup.transform.position.x;
			float delY = transform.position.y-pickup.transform.position.y;
			
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2 && dist2 < closestDist && !pickup.CheckCoveredLand()) {
				closestDist = dist2;
				closestPickup = pickup;
			}
			
		}
		
		if(closestPickup != null) {
			
			float moveAmt = closestPickup.MAX_ENERGY/PICKUP_TIME;
			
			if(moveAmt <= ammo) {
				
				fired = true;
				latheLine.enabled = true;
				latheLine.SetPositions(transform.position, closestPickup.transform.position, latheLineStartWidth, 2, transform.position.z-0.01f);
				UpdateLatheLineStartWidth();
				
				closestPickup.ApplyEnergy(moveAmt);
				
				ammo -= moveAmt;
				
			}
		}
		
		return fired;
	}
	
	
	/// <summary>
	/// Only gems on this turret's side are considered. Amp gems are ranked by squared distance plus
	/// 10000 times their missing energy fraction, so emptier gems win unless the gap in squared
	/// distance exceeds that. For example, dist2 400 at half full scores 5400.
	/// </summary>
	bool FireAtGems() {
		bool fired = false;
		
		float closestDist = float.MaxValue;
		UnitManager closestPickup = null;
		
		float FIRE_DIST2 = FIRE_DIST*FIRE_DIST;
		foreach(AmpGem amp in GameSpace.instance.ampGemsCollection) {
			if(amp.enemy != enemy) continue;
			
			float delX = transform.position.x-amp.transform.position.x;
			float delY = transform.position.y-amp.transform.position.y;
			
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2) {

				float prop = 10000-((amp.energyStore/amp.MAX_ENERGY)*10000);
				float distDis = dist2+prop;

				if(distDis < closestDist) {
					closestDist = dist2+prop;
					closestPickup = amp;
				}
			}
			
		}
		
		// Tech gems are considered only when no amp gem is in range. They use plain nearest
		// distance, so closestDist is reset.
		if(closestPickup == null) {
			
			closestDist = float.MaxValue;
			
			foreach(TechGem tech in GameSpace.instance.techGemsCollection) {
				if(tech.enemy != enemy) continue;
				
				float delX = transform.position.x-tech.transform.position.x;
				float delY = transform.position.y-tech.transform.position.y;
				
				float dist2 = delX*delX+delY*delY;
				
				if(dist2 <= FIRE_DIST2 && dist2 < closestDist) {
					closestDist = dist2;
					closestPickup = tech;
				}
			}
		}
			
		if(closestPickup != null) {
			
			float moveAmt = closestPickup.MAX_ENERGY/PICKUP_TIME;
			
			if(moveAmt <= ammo) {
				
				fired = true;
				latheLine.enabled = true;
				latheLine.SetPositions(transform.position, closestPickup.transform.position, latheLineStartWidth, 2, transform.position.z-0.01f);
				UpdateLatheLineStartWidth();
				
				// Only AmpGem or TechGem can be stored here, so the else branch casts to TechGem.
				if(closestPickup is AmpGem) 
					(closestPickup as AmpGem).ApplyEnergy(moveAmt);
				else
					(closestPickup as TechGem).ApplyEnergy(moveAmt);
				
				ammo -= moveAmt;
				
			}
		}
		
		return fired;
	}
	
	/// <summary>
	/// Skips full mines and mines of the other side. A candidate must also sit on allowed covered
	/// land and pass CheckCollisions, which is run without the occupied-map check.
	/// </summary>
	bool FireAtPhasicMine() {
		
		bool fired = false;
		
		float closestDist = float.MaxValue;
		PhasicMine closestPickup = null;
		
		float FIRE_DIST2 = FIRE_DIST*FIRE_DIST;
		foreach(PhasicMine pm in GameSpace.instance.phasicMines) {
			if(pm.energyStore >= pm.MAX_ENERGY) continue;
			
			float delX = transform.position.x-pm.transform.position.x;
			float delY = transform.position.y-pm.transform.position.y;
			
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2) {
				
				int x = pm.gameSpaceX;
				int y = pm.gameSpaceY;
				int covered = Land.instance.GetCovered(x, y);
				// Check if phasic mine is... covered...
				if(enemy == pm.enemy) {
					// The enemy side accepts covered values of zero or above and the player side
					// zero or below, mirroring the blocking rule in CheckCollisions.
					if(enemy  && covered >= 0 ||
					   !enemy && covered <= 0) {
						
						// Check for enemy bodies!
						if(!CheckCollisions(x, y, pm.WIDTH, pm.HEIGHT, false) && !pm.CheckCoveredLand() && dist2 < closestDist) {
							closestDist = dist2;
							closestPickup = pm;
						}
					}
				}
			}
			
		}
		
		if(closestPickup != null) {
			
			float moveAmt = closestPickup.MAX_ENERGY/PICKUP_TIME;
			
			if(moveAmt <= ammo) {
				
				fired = true;
				latheLine.enabled = true;
				latheLine.SetPositions(transform.position, closestPickup.transform.position, latheLineStartWidth, 2, transform.position.z-0.01f);
				UpdateLatheLineStartWidth();
				
				closestPickup.ApplyEnergy(moveAmt);
				
				ammo -= moveAmt;
				
			}
		}
		
		return fired;
	}
	
	/// <summary>
	/// Scans a square of cells around the turret, trimmed to a circle by squared cell distance. It
	/// keeps same-side land units that are still building and that latheCanBuild allows, and feeds
	/// the best one BUILD_RATE.
	/// </summary>
	bool FireAtLandUnit() {
		
		bool fired = false;
		
		float closestDist = float.MaxValue;
		LandUnitManager closestPickup = null;
	
		// Needs at least 0.15 ammo even though a shot costs BUILD_RATE.
		if(ammo >= BUILD_RATE && ammo >= 0.15f) {
			int baseX = cellX;
			int baseY = cellY;
			
			int FIRE_DIST_Cell = FIRE_DIST_CELL;
			int FIRE_DIST2_Cell = FIRE_DIST_Cell*FIRE_DIST_Cell;
			
			for(int cY = -FIRE_DIST_Cell; cY <= FIRE_DIST_Cell; cY++)
			for(int cX = -FIRE_DIST_Cell; cX <= FIRE_DIST_Cell; cX++) {
				int gameSpaceX = baseX+cX;
				int gameSpaceY = baseY+cY;
				
				// Cells beyond the grid edges are skipped before the row-major index x +
				// y*GRID_WIDTH is formed.
				if(gameSpaceX < 0 || gameSpaceY < 0 || 
				   gameSpaceX >= GameSpace.GRID_WIDTH || 
				   gameSpaceY >= GameSpace.GRID_HEIGHT) continue;
				int dist2 = cX*cX+cY*cY;
				
				if(dist2 <= FIRE_DIST2_Cell) {
					LandUnitManager lum = Land.instance.landUnits[gameSpaceX+gameSpaceY*GameSpace.GRID_WIDTH];
					int covered = Land.instance.GetCovered(gameSpaceX, gameSpaceY);
					
					if(lum != null && enemy == lum.enemy && lum.isBuilding && lum.latheCanBuild) {
						
						if(enemy  && covered >= 0 ||
						   !enemy && covered <= 0) {
							
							// Check for enemy bodies!
							if(!CheckCollisions(lum.gameSpaceX, lum.gameSpaceY, lum.WIDTH, lum.HEIGHT, true) && !lum.CheckCoveredLand()) {
								
								float distDis;
								
								// Energy pods are ranked by how little they are built. For
								// example, dist2 25 at 30 percent built scores 7025, so less-built
								// pods come first.
								if(lum is LandEnergyPod) {
									float prop = 10000-((lum.builtAmt/lum.BUILD_COST)*10000);
									distDis = dist2+prop;
								}
								else
									distDis = dist2;
								
								if(distDis < closestDist) {
									closestDist = distDis;
									closestPickup = lum;
								}
							}
						}
					}
				}
			}
			
			if(closestPickup != null) {
				closestPickup.ApplyBuildEnergy(BUILD_RATE);
				
				ammo -= BUILD_RATE;
				
				fired = true;
				latheLine.enabled = true;
				latheLine.SetPositions(transform.position, closestPickup.transform.position, latheLineStartWidth, 2, transform.position.z-0.01f);
				UpdateLatheLineStartWidth();
			}
		}
		
		return fired;
	}
	
	/// <summary>
	/// Targets hostile units from latheTargets, plus energy sources whose mine belongs to the other
	/// side and has a phalanx gun. Both lists share closestDist. Affordability is tested against
	/// the target's LATHE_DAMAGE_AMT, but the ammo charged is the flat AMMO_USE_RATE.
	/// </summary>
	bool FireAtUnit() {
		bool fired = false;
		
		float closestDist = float.MaxValue;
		UnitManager closestTarget = null;
		
		// First check enemy units
		float FIRE_DIST2 = FIRE_DIST*FIRE_DIST;
		foreach(UnitManager unit in GameSpace.instance.latheTargets) {
			if(unit.enemy == enemy) continue;
			
			float delX = transform.position.x-unit.transform.position.x;
			float delY = transform.position.y-unit.transform.position.y;
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2 && dist2 < closestDist) {
				closestDist = dist2;
				closestTarget = unit;
			}
		}
		
		// Check enemy eminers
		foreach(EnergySource es in GameSpace.instance.energySources) {
			// Skips sources holding a finished mine of this turret's side.
			if(es.energyMine != null && !es.energyMine.isBuilding && es.energyMine.enemy == enemy) continue;
			
			float delX = transform.position.x-es.transform.position.x;
			float delY = transform.position.y-es.transform.position.y;
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2 && es.energyMine != null && es.energyMine.enemy != enemy && es.energyMine.phalanxGun != null && dist2 < closestDist) {
				closestDist = dist2;
				closestTarget = es;
			}
		}
		
		
		if(closestTarget != null) {
			float dmgAmt = closestTarget.LATHE_DAMAGE_AMT;
			
			if(dmgAmt <= ammo) {
				fired = true;
				latheLine.enabled = true;
				latheLine.SetPositions(transform.position, closestTarget.transform.position, latheLineStartWidth, 2, transform.position.z-0.01f);
				UpdateLatheLineStartWidth();

				// An energy source passes damage to its mine, scaled by the mine's
				// BUILD_COST/BUILD_TIME instead of LATHE_DAMAGE_AMT.
				if(closestTarget is EnergySource) {
					EnergySource en = closestTarget as EnergySource;
					float amt = (en.energyMine.BUILD_COST)/BUILD_TIME;
					en.energyMine.Damage(amt);
				}
				else
					closestTarget.Damage(dmgAmt);
				
				ammo -= AMMO_USE_RATE;
			}
		}	
		
		return fired;
	}
	
	/// <summary>
	/// Considers opposing Ticon guns and particle bursts only when the beam can flip or destroy
	/// them. Both lists share closestDist, and a hit costs AMMO_USE_RATE.
	/// </summary>
	bool FireAtTicon() {
		bool fired = false;
		
		float closestDist = float.MaxValue;
		UnitManager closestTarget = null;
		
		float FIRE_DIST2 = FIRE_DIST*FIRE_DIST;
		
		foreach(UnitManager ut in GameSpace.instance.ticonGuns) {
			if(ut.enemy == enemy) continue;
			
			if(!(ut as TiconGun).latheFlips && !(ut as TiconGun).latheDestroys) continue;
			
			float delX = transform.position.x-ut.transform.position.x;
			float delY = transform.position.y-ut.transform.position.y;
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2 && dist2 < closestDist) {
				closestDist = dist2;
				closestTarget = ut;
			}
		}
		
		foreach(UnitManager ut in GameSpace.instance.ticonParticleBursts) {
			if(ut.enemy == enemy) continue;
			
			if(!(ut as TiconParticleBurst).latheFlips && !(ut as TiconParticleBurst).latheDestroys) continue;
			
			float delX = transform.position.x-ut.transform.position.x;
			float delY = transform.position.y-ut.transform.position.y;
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2 && dist2 < closestDist) {
				closestDist = dist2;
				closestTarget = ut;
			}
		}
		
		
		if(closestTarget != null) {
			float dmgAmt = closestTarget.LATHE_DAMAGE_AMT;
			
			if(dmgAmt <= ammo) {
				fired = true;
				latheLine.enabled = true;
				latheLine.SetPositions(transform.position, closestTarget.transform.position, latheLineStartWidth, 2, transform.position.z-0.01f);
				UpdateLatheLineStartWidth();
				
				closestTarget.Damage(dmgAmt);
				
				ammo -= AMMO_USE_RATE;
			}
		}	
		
		return fired;
	}
	
	/// <summary>
	/// Player-only. Takes the first factory in collection order, not the nearest, that is still
	/// building, in range, clear over a 5 by 5 footprint including the occupied map, and
	/// affordable. An unaffordable factory is passed over so a cheaper one can still be fed.
	/// </summary>
	bool FireAtAmpGemFactory() {
		if(enemy) return false;
		
		bool fired = false;
		
		float FIRE_DIST2 = FIRE_DIST*FIRE_DIST;
		foreach(AmpGemFactory amp in GameSpace.instance.ampGemFactories) {
			if(!amp.isBuilding) continue;
			
			float delX = transform.position.x-amp.transform.position.x;
			float delY = transform.position.y-amp.transform.position.y;
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2) {
				if(!CheckCollisions(amp.gameSpaceX, amp.gameSpaceY, 5, 5, true)) {
					float moveAmt = amp.BUILD_COST/BUILD_TIME;

					if(ammo < moveAmt)
						continue;
					
					fired = true;
					latheLine.enabled = true;
					latheLine.SetPositions(transform.position, amp.transform.position, latheLineStartWidth, 2, transform.position.z-0.01f);
					UpdateLatheLineStartWidth();
					
					amp.ApplyBuildEnergy(moveAmt);
					
					ammo -= moveAmt;
					break;
				}
			}
		}
		
		return fired;
	}
	
	/// <summary>
	/// Same selection as the factory step: first qualifying totem in collection order, with one
	/// feed per call.
	/// </summary>
	bool FireAtTotem() {
		bool fired = false;
		
		float FIRE_DIST2 = FIRE_DIST*FIRE_DIST;
		foreach(Totem totem in GameSpace.instance.totems) {
			if(!totem.isBuilding) continue;
			
			float delX = transform.position.x-totem.transform.position.x;
			float delY = transform.position.y-totem.transform.position.y;
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2) {
				if(!CheckCollisions(totem.gameSpaceX, totem.gameSpaceY, 5, 5, true)) {
					float moveAmt = totem.BUILD_COST/BUILD_TIME;
					
					if(ammo < moveAmt)
						continue;
					
					fired = true;
					latheLine.enabled = true;
					latheLine.SetPositions(transform.position, totem.transform.position, latheLineStartWidth, 2, transform.position.z-0.01f);
					UpdateLatheLineStartWidth();
					
					totem.ApplyBuildEnergy(moveAmt);
					
					ammo -= moveAmt;
					break;
				}
			}
		}
		
		return fired;
	}
	
	/// <summary>
	/// Scores sources by squared distance plus a weight of up to 1000000. Hostile mines are
	/// weighted by their health fraction, so weaker ones come first. Own mines still building are
	/// weighted by their unbuilt fraction. Empty sources get the full 1000000. An empty or own
	/// source is dropped when its 5 by 5 area is blocked, with land units counted.
	/// </summary>
	bool FireAtEnergySource() {
		bool fired = false;
		
		float FIRE_DIST2 = FIRE_DIST*FIRE_DIST;
		
		EnergySource closestTarget = null;
		float closestDist = float.MaxValue;
		
		foreach(EnergySource en in GameSpace.instance.energySources) {
			if(en.energyMine != null && !en.energyMine.isBuilding && en.energyMine.enemy == enemy) continue;
			
			float delX = transform.position.x-en.transform.position.x;
			float delY = transform.position.y-en.transform.position.y;
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2) {
				if((en.energyMine == null || en.energyMine.enemy == enemy) && CheckCollisions(en.gameSpaceX, en.gameSpaceY, 5, 5, true, true)) {
					continue;
				}
				else {
					float prop = 1000000;
					if(en.energyMine != null) {
						if(en.energyMine.enemy != enemy)
							prop = en.energyMine.health/en.energyMine.maxHealth*1000000;
						else if(en.energyMine.isBuilding)
							prop = 1000000-((en.energyMine.builtAmt/en.energyMine.BUILD_COST)*1000000);
					}
					float dist = dist2+prop;
					
					if(dist < closestDist) {
						closestDist = dist;
						closestTarget = en;
					}
				}
			}
		}
		

		if(closestTarget != null && ammo > 0.0001f) {
			
			// The mine is created before the affordability check, so it exists even when this call
			// then does not fire.
			if(closestTarget.energyMine == null) {
				closestTarget.BuildEnergyMine(enemy);
			}
			
			float moveAmt = closestTarget.energyMine.BUILD_COST/BUILD_TIME;
			
			if(ammo >= moveAmt) {
				fired = true;
				latheLine.enabled = true;
				latheLine.SetPositions(transform.position, closestTarget.transform.position, latheLineStartWidth, 2, transform.position.z-0.01f);
				UpdateLatheLineStartWidth();
				
				// The same per-shot amount either damages a hostile mine or builds an own one.
				if(closestTarget.energyMine.enemy != enemy)
					closestTarget.energyMine.Damage(moveAmt);
				else
					closestTarget.energyMine.ApplyBuildEnergy(moveAmt);
				
				ammo -= moveAmt;
			}
		}
		
		return fired;
	}
	
	/// <summary>
	/// Skips sources whose mine is finished. Takes the first source in collection order that has a
	/// clear 7 by 7 area including the occupied map. If the source has no mine, one is spawned from
	/// the prefab and linked both ways before cost is checked.
	/// </summary>
	bool FireAtLandEnergySource() {
	
		bool fired = false;
		
		float FIRE_DIST2 = FIRE_DIST*FIRE_DIST;
		
		foreach(LandEnergySource lenS in GameSpace.instance.landEnergySources) {
			if(lenS.landEnergyMine != null && !lenS.landEnergyMine.isBuilding) continue;
			
			float delX = transform.position.x-lenS.transform.position.x;
			float delY = transform.position.y-lenS.transform.position.y;
			float dist2 = delX*delX+delY*delY;
			
			if(dist2 <= FIRE_DIST2) {
				if(!CheckCollisions(lenS.gameSpaceX, lenS.gameSpaceY, 7, 7, true)) {
					
					if(lenS.landEnergyMine == null) {
						GameObject obj = GameObject.Instantiate(GameSpace.instance.landEnergyMinePrefab) as GameObject;
						obj.name = "LandEnergyMine";
						obj.transform.position = new Vector3(lenS.transform.position.x, lenS.transform.position.y, lenS.transform.position.z);
						LandEnergyMine lem = obj.GetComponent<LandEnergyMine>();
						lem.landEnergySource = lenS;
						lenS.landEnergyMine = lem;
					}
					
					float moveAmt = lenS.landEnergyMine.BUILD_COST/BUILD_TIME;
					
					if(ammo < moveAmt)
						continue;
					
					fired = true;
					latheLine.enabled = true;
					latheLine.SetPositions(transform.position, lenS.transform.position, latheLineStartWidth, 2, transform.position.z-0.01f);
					UpdateLatheLineStartWidth();
					
					lenS.landEnergyMine.ApplyBuildEnergy(moveAmt);
					
					ammo -= moveAmt;
					break;
				}
			}
		}
		
		return fired;
	}
	
	
	/// <summary>
	/// Player-only, and it needs TERRAFORM_COST_RATE ammo. GetNearestTerraform reports -1 in x when
	/// nothing is within FIRE_DIST_CELL. The beam ends at the cell's centre.
	/// </summary>
	bool FireAtTerraform() {

		if(ammo < TERRAFORM_COST_RATE) return false;
		// Doesn't Fire at enemy terraformer
		if(enemy) return false;

		int x, y;
		GameSpace.instance.land.GetNearestTerraform((int)(transform.position.x/GameSpace.GRID_SIZE), (int)(transform.position.y/GameSpace.GRID_SIZE), FIRE_DIST_CELL, out x, out y);

		if(x != -1) {
			latheLine.enabled = true;
			latheLine.SetPositions(new Vector3(transform.position.x, transform.position.y, 0), new Vector3(x*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF, y*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF, 0), latheLineStartWidth, 2, transform.position.z-0.01f);
			UpdateLatheLineStartWidth();

			// Terraform amount is 5 + round(20 × efficiency). For example, efficiency 0.5 gives
			// 15.
			GameSpace.instance.land.BuildTerraform(x, y, 5+Mathf.RoundToInt(20f*(UpgradeManager.instance.GetEfficiency(UpgradeManager.UPGRADES.TERRAFORM_SPEED))));
			ammo -= TERRAFORM_COST_RATE;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Builds the nearest struc in this side's own map: red for the enemy side, blue for the
	/// player. The lookup gets false, while FireAtEnemyStruc passes true.
	/// </summary>
	bool FireAtStruc() {
		
		if(ammo < STRUC_BUILD_RATE) return false;
		
		int x, y;
		if(enemy)
			GameSpace.instance.redStruc.GetNearestStruc((int)(transform.position.x/GameSpace.GRID_SIZE), (int)(transform.position.y/GameSpace.GRID_SIZE), FIRE_DIST_CELL, false, out x, out y);
		else
			GameSpace.instance.blueStruc.GetNearestStruc((int)(transform.position.x/GameSpace.GRID_SIZE), (int)(transform.position.y/GameSpace.GRID_SIZE), FIRE_DIST_CELL, false, out x, out y);
		
		if(x != -1) {
			latheLine.enabled = true;
			latheLine.SetPositions(new Vector3(transform.position.x, transform.position.y, 0), new Vector3(x*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF, y*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF, 0), latheLineStartWidth, 2, transform.position.z-0.01f);
			UpdateLatheLineStartWidth();

			if(enemy)
				GameSpace.instance.redStruc.BuildStruc(x, y, STRUC_BUILD_RATE);
			else
				GameSpace.instance.blueStruc.BuildStruc(x, y, STRUC_BUILD_RATE);
			
			ammo -= STRUC_BUILD_RATE;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Damages the nearest struc in the opposing map by STRUC_BUILD_RATE and charges the same
	/// amount of ammo.
	/// </summary>
	bool FireAtEnemyStruc() {
		
		if(ammo < STRUC_BUILD_RATE) return false;
		
		int x, y;
		if(enemy)
			GameSpace.instance.blueStruc.GetNearestStruc((int)(transform.position.x/GameSpace.GRID_SIZE), (int)(transform.position.y/GameSpace.GRID_SIZE), FIRE_DIST_CELL, true, out x, out y);
		else
			GameSpace.instance.redStruc.GetNearestStruc((int)(transform.position.x/GameSpace.GRID_SIZE), (int)(transform.position.y/GameSpace.GRID_SIZE), FIRE_DIST_CELL, true, out x, out y);
		
		if(x != -1) {
			latheLine.enabled = true;
			latheLine.SetPositions(new Vector3(transform.position.x, transform.position.y, 0), new Vector3(x*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF, y*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF, 0), latheLineStartWidth, 2, transform.position.z-0.01f);
			UpdateLatheLineStartWidth();

			if(enemy)
				GameSpace.instance.blueStruc.DamageStruc(x, y, STRUC_BUILD_RATE);
			else
				GameSpace.instance.redStruc.DamageStruc(x, y, STRUC_BUILD_RATE);
			
			ammo -= STRUC_BUILD_RATE;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns true at the first blocked cell of a footprint centred on the given cell. Integer
	/// halving gives -2..2 for width 5, and also for width 4, so even sizes cover one extra cell.
	/// Cells beyond the grid edges are not checked.
	/// </summary>
	bool CheckCollisions(int gameSpaceX, int gameSpaceY, int WIDTH, int HEIGHT, bool checkOccupiedMap, bool checkLandUnits=false) {
		
		
		int gameSpaceBaseX = gameSpaceX;
		int gameSpaceBaseY = gameSpaceY;
		
		List<ParticleBase>[] particleGrid = Particles.instance.particleGrid;
		List<ParticleBase>[] virtualGrid = Particles.instance.virtualParticleGrid;
		List<Particle> particlesToIgnore = new List<Particle>();
		
		// Get particles in area
		for(int y = -HEIGHT/2; y <= HEIGHT/2; y++) {
			for(int x = -WIDTH/2; x <= WIDTH/2; x++) {
				if(gameSpaceBaseX+x < 0 || gameSpaceBaseY+y < 0 || gameSpaceBaseX+x >= GameSpace.GRID_WIDTH || gameSpaceBaseY+y >= GameSpace.GRID_HEIGHT) continue;
				
				// Check strucs
				int struc;
				if(enemy)
					struc = GameSpace.instance.blueStruc.GetStruc(gameSpaceBaseX+x, gameSpaceBaseY+y);
				else
					struc = GameSpace.instance.redStruc.GetStruc(gameSpaceBaseX+x, gameSpaceBaseY+y);
				
				// An opposing struc value above 1000 in any cell blocks.
				if(struc > 1000) return true;
				
				// Check covered land
				int hiddenLand = Land.instance.GetCovered(gameSpaceBaseX+x, gameSpaceBaseY+y);
				
				// The enemy side is blocked by negative covered values and the player side by
				// positive ones. Zero blocks neither side.
				if((enemy && hiddenLand < 0) || (!enemy && hiddenLand > 0)) return true;
				
				// Check land units
				if(checkLandUnits && Land.instance.landUnits[gameSpaceBaseX+x+(gameSpaceBaseY+y)*GameSpace.GRID_WIDTH] != null) return true;
				
				// Check occupied map
				if(checkOccupiedMap) {
					HashSet<object> set = GameSpace.instance.occupiedMap[gameSpaceBaseX+x+(gameSpaceBaseY+y)*GameSpace.GRID_WIDTH];
					if(set != null && set.Count > 0) return true;
				}
				
				// Check particles
				List<ParticleBase> list = particleGrid[gameSpaceBaseX+x+(gameSpaceBaseY+y)*GameSpace.GRID_WIDTH];
				
				if(list.Count > 0) {
					
					// Have to make a copy of list because new particles may be added to it
					// and that would mess up the iteration
					Particle[] listCopy = new Particle[list.Count];
					list.CopyTo(listCopy);
					
					foreach(Particle part in listCopy) {
						
						// Ignore block particles
						if(part.interactionType == Particle.InteractionType.NORMAL && part.enemy != enemy) {
							
							return true;
						}
					}
				}
				
				// Check virtual particles
				list = virtualGrid[gameSpaceBaseX+x+(gameSpaceBaseY+y)*GameSpace.GRID_WIDTH];
				
				if(list.Count > 0) {
					// Any virtual particle of the other side blocks, whatever its type.
					foreach(VirtualParticle part in list) {
						// Ignore block particles
						if(part.enemy != enemy) {
							return true;
						}
					}
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Called once per shot, so the beam pulses. Starting at 2 with delta 1, the width runs 3, then
	/// 4 and the delta flips, then 3, then 2 and the delta flips back, then 3.
	/// </summary>
	void UpdateLatheLineStartWidth() {
		latheLineStartWidth += latheLineWidthDelta;
		
		if(latheLineStartWidth >= 4)
			latheLineWidthDelta = -latheLineWidthDelta;
		else if(latheLineStartWidth <= 2)
			latheLineWidthDelta = -latheLineWidthDelta;
	}

	/// <summary>
	/// Reads nothing, so all fields keep their defaults after loading.
	/// </summary>
	public void ReadData(Tag tag) {
	}
	
	/// <summary>
	/// Writes an empty compound, so none of this weapon's state is saved.
	/// </summary>
	public TagCompound WriteData() {
		TagCompound tag = new TagCompound();
		
		return tag;
	}
}
