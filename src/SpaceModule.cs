/*
 * Each GameUpdate fires at most one beam, and only while ammo covers AMMO_USE, the module is not
 * over land, the command module's mode is not OFF and it is not stunned. It first asks
 * Projectile.FindNearestProjectile for a target; a Missile is slowed and a Fighter drained, and
 * any other result falls through to a grid search. FindNearestEnemy scans cells in square rings
 * around the module, preferring particles over plasma, and FireBeam slows particles in the chosen
 * cell and wears down opposing plasma or repairs this side's. The beam line shows only on frames
 * that fire.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NBT.Tags;
using NBT.Exceptions;

/// <summary>
/// This module shoots a beam at nearby missiles and fighters, or otherwise at enemy particles and plasma.
/// </summary>
public class SpaceModule : Module
{
	/// <summary>
	/// Init spawns a separate instance of this prefab, which DestroyModule removes.
	/// </summary>
	public GameObject spaceBeamLinePrefab;
    private SpaceBeamLineManager spaceBeamLine;

    public const int FIRE_RANGE = 30;
    private const float AMMO_USE = 0.1f;
    /// <summary>
    /// Per-hit effects: a missile gets this value as ImposeMaxSpeedPenalty's argument, a fighter
    /// gets the next one as DrainEnergy's argument.
    /// </summary>
    private float MISSILE_SPEED_PENALTY_RATE = 0.03f;
    private float FIGHTER_DRAIN_ENERGY_RATE = 0.3f;

    public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.SPACE);
    public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.SPACE);

    /// <summary>
    /// Passed as R to both target searches: 30, or 40 with an amp gem on the command module.
    /// </summary>
    public int ACTUAL_FIRE_RANGE
    {
        get
        {
            int a = FIRE_RANGE;
            if (commandModule.IsAmpGemInstalled())
            {
                a += 10;
            }
            return a;
        }
    }

    /// <summary>
    /// ON lets the cell search consider particles and plasma, PARTICLES and PLASMA limit it to one,
    /// OFF stops firing; missiles and fighters are targeted in every mode but OFF.
    /// </summary>
    public enum FIRE_MODE {
        ON,
		PLASMA,
		PARTICLES,
        OFF,
    }

    public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY) {

        footprintWidth = WIDTH;
        footprintHeight = HEIGHT;
        // MAX_AMMO is set to AMMO_USE, the cost of one shot, so a full store pays for exactly one
        // beam.
        MAX_AMMO = AMMO_USE;
        BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.SPACE];

        base.Init(shipPlan, anchorCellX, anchorCellY);

        spaceBeamLine = ((GameObject)GameObject.Instantiate(spaceBeamLinePrefab)).GetComponent<SpaceBeamLineManager>();
        // Starts hidden; GameUpdate enables it only on frames that fire.
        spaceBeamLine.enabled = false;
    }

    public override void GameUpdate() {
        base.GameUpdate();

        if (dead) return;

        if (ammo >= AMMO_USE && !overLand && commandModule.particleBeamsMode != FIRE_MODE.OFF && commandModule.stunnedCount == 0) {
			int R = ACTUAL_FIRE_RANGE;
			Projectile nearestP = null;
			nearestP = Projectile.FindNearestProjectile(transform.position, R, 0, 0, !enemy, false, false, null, true);
			if(nearestP != null && !nearestP.dead)
			{
				if(nearestP is Missile || nearestP is Fighter)
				{
					spaceBeamLine.enabled = true;
					// Unity's integer Random.Range(-2, 2) excludes its upper bound, so each axis
					// of the beam end shifts by -2 to 1.
					Vector3 laserEnd = new Vector3(nearestP.transform.position.x + UnityEngine.Random.Range(-2,2), nearestP.transform.position.y + UnityEngine.Random.Range(-2, 2), 0);
					spaceBeamLine.SetPositions(transform.position, laserEnd, 1);
					GameSpace.instance.TKshortTrailObjectPool.GetObject(laserEnd + new Vector3(0, 0, -0.01f), false);
					ammo -= AMMO_USE;
					
					if(nearestP is Missile)
					{
						(nearestP as Missile).ImposeMaxSpeedPenalty(MISSILE_SPEED_PENALTY_RATE);
					}
					else if(nearestP is Fighter)
					{
						(nearestP as Fighter).DrainEnergy(FIGHTER_DRAIN_ENERGY_RATE);
					}
				}
				else
				{
					// Other projectile kinds are ignored and the module falls back to the cell
					// search in the same update.
					nearestP = null;
				}
			}
			else
			{
				nearestP = null;
			}
			if(nearestP == null)
			{
				int chosenX, chosenY;
				FindNearestEnemy(transform, R, out chosenX, out chosenY);
				if (chosenX != -1) {
					FireBeam(chosenX, chosenY);
					spaceBeamLine.enabled = true;
					// Aims at the center of the chosen grid cell, jittered the same way as the
					// projectile shot.
					Vector3 laserEnd = new Vector3(chosenX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF + UnityEngine.Random.Range(-2,2), chosenY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF + UnityEngine.Random.Range(-2, 2), 0);
					spaceBeamLine.SetPositions(transform.position, laserEnd, 1);
					GameSpace.instance.TKshortTrailObjectPool.GetObject(laserEnd + new Vector3(0, 0, -0.01f), false);
					ammo -= AMMO_USE;
				}
				else {
					spaceBeamLine.enabled = false;
				}
			}
		}
		else {
			spaceBeamLine.enabled = false;
		}
    }

    /// <summary>
    /// Applies one shot to a cell. With enemyDebufferSteps fixed at 0, particles there get a slow
    /// time of 5, opposing plasma gains 120 decay, and this side's plasma loses FIRE_RANGE (30)
    /// decay.
    /// </summary>
    void FireBeam(int cellX, int cellY) {
        //slow down all particles.
        List<ParticleBase> particles = GameSpace.instance.particles.particleGrid[cellX + cellY * GameSpace.GRID_WIDTH];
        int enemyDebufferSteps = 0;
        if (particles != null && particles.Count > 0)
        {
            short slowTime = (short)(5 + 5 * enemyDebufferSteps);
            foreach (Particle p in particles) {
                p.SlowDown(slowTime);
            }
        }

        int terrain = GameSpace.instance.plasma.GetTerrain(cellX, cellY);
        if (terrain != 0) {
            // Terrain up to 10 opposes a module with enemy set and values above 10 oppose the
            // other side; the enemy module checks BLUE_DECAY_MAX, the other RED_DECAY_MAX.
            if ((terrain <= 10 && enemy) || (terrain > 10 && !enemy)) {
                int decay = GameSpace.instance.plasma.GetTerrainDecay(cellX, cellY);
                decay += 120 + enemyDebufferSteps * 10;
                if (enemy){
                    // Past the side's maximum the cell is cleared, decay and terrain both set to
                    // 0. Example: decay 0 becomes 120 and is kept unless 120 already exceeds the
                    // maximum.
                    if(decay > Plasma.instance.BLUE_DECAY_MAX){
                        GameSpace.instance.plasma.SetTerrainDecay(cellX, cellY, 0);
                        GameSpace.instance.plasma.SetTerrain(cellX, cellY, 0);
                    }
                    else{
                        GameSpace.instance.plasma.SetTerrainDecay(cellX, cellY, decay);
					}
                }
                else{
                    if(decay > Plasma.instance.RED_DECAY_MAX){
                        GameSpace.instance.plasma.SetTerrainDecay(cellX, cellY, 0);
                        GameSpace.instance.plasma.SetTerrain(cellX, cellY, 0);
                    }
                    else{
                        GameSpace.instance.plasma.SetTerrainDecay(cellX, cellY, decay);
					}
                }
            }
            else { 
                //repair own side
                int decay = GameSpace.instance.plasma.GetTerrainDecay(cellX, cellY);
                if (decay > 0) {
                    // Repair is clamped at 0: 50 becomes 20, while 20 would become -10 and is
                    // stored as 0.
                    decay -= FIRE_RANGE + enemyDebufferSteps * 10;
                    if (decay < 0) {
                        decay = 0;
                    }
                    GameSpace.instance.plasma.SetTerrainDecay(cellX, cellY, decay);
                }
            }
        }
    }

    /// <summary>
    /// Same side rule as FireBeam: true for opposing plasma, or for this side's plasma with decay
    /// above 0, which FireBeam would repair. Reads the raw arrays row-major by GRID_WIDTH.
    /// </summary>
    bool HasPlasmaToShoot(int x, int y) {
        int terrain = GameSpace.instance.plasma.terrainData[x + y * GameSpace.GRID_WIDTH];
        if (terrain != 0)
        {
            if ((terrain <= 10 && enemy) || (terrain > 10 && !enemy))
            {
                return true;
            }
            else
            {
                int decay = GameSpace.instance.plasma.terrainDecayData[x + y * GameSpace.GRID_WIDTH];
                if (decay > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Leaves (-1, -1) when nothing qualifies. Walks square rings 1 to R-1 around the module's
    /// cell, skipping that cell, and keeps cells with squared distance d within R squared. Plasma
    /// scores d + 10000 and particles score d; with R at most 40 here, d never exceeds 1600, so any
    /// particle cell in range beats any plasma cell. Ties keep the first cell found.
    /// </summary>
    void FindNearestEnemy(Transform transform, int R, out int chosenX, out int chosenY) {
        int x, lx, ux, ly, uy;
        int minDist = int.MaxValue;

        int lR = R * R; // R_squared
        int gridWidth = GameSpace.GRID_WIDTH;
        int gridHeight = GameSpace.GRID_HEIGHT;
        List<ParticleBase>[] pg = Particles.instance.particleGrid;
        // The module's cell comes from its local position, truncated toward zero.
        int cellX = (int)(transform.localPosition.x / GameSpace.GRID_SIZE);
        int cellY = (int)(transform.localPosition.y / GameSpace.GRID_SIZE);
        int[] terrainDecayData = GameSpace.instance.plasma.terrainDecayData;
        chosenX = -1;
        chosenY = -1;
        bool checkParticles = commandModule.particleBeamsMode == FIRE_MODE.ON || commandModule.particleBeamsMode == FIRE_MODE.PARTICLES;
		bool checkPlasma = commandModule.particleBeamsMode == FIRE_MODE.ON || commandModule.particleBeamsMode == FIRE_MODE.PLASMA;
		// Every ring is scanned, not just up to the first hit, since an outer ring can hold closer
		// cells: ring 3's corner has d = 18, the middle of ring 4's edge d = 16.
		for (x = 1; x < R; x++) {
            lx = cellX - x;
            for (; lx <= cellX + x; lx++) {
                if (lx >= 0 && lx < gridWidth) {
                    // Rows at cellY - x and cellY + x, corners included; the two mirrored cells
                    // are equidistant, so one d serves both.
                    ly = cellY - x;
                    int d = (lx - cellX) * (lx - cellX) + (ly - cellY) * (ly - cellY);
					if (d <= lR) {
						if (ly >= 0 && ly < gridHeight) {
							// Plasma is checked before particles, so particles can replace a
							// plasma choice. Example from cell (10,10): plasma at (11,10) sets
							// minDist 10001, then particles at (12,11) with d = 5 take over.
							if (checkPlasma && d + 10000 < minDist && HasPlasmaToShoot(lx, ly)) {
                                minDist = d + 10000;
                                chosenX = lx;
                                chosenY = ly;
                            }
                            if (checkParticles && d < minDist && ContainsEnemyParticles(pg[lx + ly * gridWidth], !enemy, false)) {
                                minDist = d;
                                chosenX = lx;
                                chosenY = ly;
                            }
                        }
                        ly = cellY + x;
                        if (ly >= 0 && ly < gridHeight) {
                            if (checkPlasma && d + 10000 < minDist && HasPlasmaToShoot(lx, ly)) {
                                minDist = d + 10000;
                                chosenX = lx;
                                chosenY = ly;
                            }
                            if (checkParticles && d < minDist && ContainsEnemyParticles(pg[lx + ly * gridWidth], !enemy, false)) {
                                minDist = d;
                                chosenX = lx;
                                chosenY = ly;
                            }
                        }
                    }
                }
            }
            // Left and right columns without the corners the rows already covered; again one d
            // serves both mirrored cells.
            ly = cellY - x + 1;
            for (; ly <= cellY + x - 1; ly++) {
                if (ly >= 0 && ly < gridHeight) {
                    lx = cellX - x;
                    int d = (lx - cellX) * (lx - cellX) + (ly - cellY) * (ly - cellY);
					if (d <= lR) {
						if (lx >= 0 && lx < gridWidth) {
							if (checkPlasma && d + 10000 < minDist && HasPlasmaToShoot(lx, ly)) {
                                minDist = d + 10000;
                                chosenX = lx;
                                chosenY = ly;
                            }
                            if (checkParticles && d < minDist && ContainsEnemyParticles(pg[lx + ly * gridWidth], !enemy, false)) {
                                minDist = d;
                                chosenX = lx;
                                chosenY = ly;
                            }
                        }
                        lx = cellX + x;
                        if (lx >= 0 && lx < gridWidth) {
                            if (checkPlasma && d + 10000 < minDist && HasPlasmaToShoot(lx, ly)) {
                                minDist = d + 10000;
                                chosenX = lx;
                                chosenY = ly;
                            }
                            if (checkParticles && d < minDist && ContainsEnemyParticles(pg[lx + ly * gridWidth], !enemy, false)) {
                                minDist = d;
                                chosenX = lx;
                                chosenY = ly;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expects a non-null list and looks for a particle on the requested side that is not slowed
    /// and passes IsMoving(AMMO_USE). Every call in this class passes untargeted as false, so the
    /// targeting test is skipped. A single-entry list is tested without the loop.
    /// </summary>
    static bool ContainsEnemyParticles(List<ParticleBase> particles, bool lookForEnemy, bool untargeted) {
        int length = particles.Count;
        if (length == 0) return false;
        if (length == 1) {
			Particle p = particles[0] as Particle;
			return p.enemy == lookForEnemy && (!untargeted || p.targeting.Count < 1) && p.slowedCount == 0 && p.IsMoving(AMMO_USE);
		} 
        foreach (Particle p in particles) {
            if (p.enemy == lookForEnemy) {
                if(!untargeted || particles[0].targeting.Count < 1) {
                    if (p.slowedCount == 0) {
                        if (p.IsMoving(AMMO_USE))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The beam line was instantiated as its own object, not a child, so it is destroyed explicitly
    /// before the base teardown.
    /// </summary>
    public override void DestroyModule(bool editMode = false) {
        Destroy(spaceBeamLine.gameObject);
        base.DestroyModule(editMode);
    }

    public override string GetDataName()
    {
        return ShipPlan.ModuleType.SPACE.ToString();
    }

    /// <summary>
    /// Adds no fields: reading and writing defer entirely to Module.
    /// </summary>
    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);
    }

    public override TagCompound WriteData()
    {
        TagCompound myTags = base.WriteData();
        return myTags;
    }
}
