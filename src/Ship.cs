/*
 * Finds the nearest particle of a given side around a position using the particle grids, and adds
 * helpers that test lists of particles. FindNearestEnemy scans the centre large cell, then square
 * rings trimmed to a circle. It opens only large cells whose counter for the requested side and
 * kind is above zero. For each opened cell GetParticleFromLarge picks the closest fine cell
 * holding a qualifying particle and records through ref whether it came from the normal or the
 * virtual grid. That cell is then searched for the particle nearest to the exact position, with
 * virtual particles ranked at half their squared distance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Ship : UnitManager 
{
    public const int R = 30;
    /// <summary>
    /// Radius in world units used by GetParticlesInRange; shipRadius2 is its square, 144, so
    /// comparisons need no square root.
    /// </summary>
    public const float shipRadius = 12;
    public const float shipRadius2 = shipRadius * shipRadius;
    public GameObject missilePrefab;
    private int recharge = 0;

    /// <summary>
    /// Overridden with an empty body, so Ship does not run base.GameUpdate.
    /// </summary>
    public override void GameUpdate()
    {
    }

    /// <summary>
    /// Appends to result each candidate whose position lies within shipRadius of the ship, boundary
    /// included; result is not cleared first, so several candidate lists can be gathered into one.
    /// </summary>
    void GetParticlesInRange(List<Particle> result, List<Particle> candidates)
    {
        int sz = candidates.Count;
        for (int i = 0; i < sz; i++)
        {
            Particle p = candidates[i];

            float px = p.position.x - transform.position.x;
            float py = p.position.y - transform.position.y;
            float dist = (px * px + py * py);
            if(dist <= shipRadius2)
            {
                result.Add(p);
            }
        }
    }

    /// <summary>
    /// True when some particle is on the requested side and, if untargeted is set, has no entries
    /// in its targeting set; an empty list gives false. This is stricter than the health-based test
    /// in GetParticleFromLarge.
    /// </summary>
    static bool ContainsEnemyParticles(List<ParticleBase> particles, bool lookForEnemy, bool untargeted)
    {
        if (particles.Count == 0)
        {
            return false;
        }

        // A single element is checked as a ParticleBase, while the loop below reads each element
        // as a Particle.
        if (particles.Count == 1)
        {
            ParticleBase p = particles[0];
            return p.enemy == lookForEnemy && (!untargeted || p.targeting.Count < 1);
        }

        foreach (Particle p in particles)
        {
            if (p.enemy == lookForEnemy)
            {
                if (!untargeted || p.targeting.Count < 1)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True for any non-empty list; side and targeting are not examined.
    /// </summary>
    static bool ContainsEnemyVirtualParticles(List<ParticleBase> particles)
    {
        if (particles.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Scans the fine cells of one large cell in the normal grid or, when virt is set, in the
    /// virtual grid. A fine cell qualifies when it is within range of the searcher's cell, ranks
    /// below minDist and holds a particle passing the filters. It then becomes the choice through
    /// chosenX, chosenY and minDist, and vp records its grid. There is no minimum range here.
    /// </summary>
    static bool GetParticleFromLarge(bool virt, int gameSpaceX, int gameSpaceY, int largeX, int largeY, bool lookForEnemy,
        int range, bool untargeted, ref int chosenX, ref int chosenY, ref int minDist, ref bool vp,
        bool terrainLOS, bool onlyEnemyShip)
    {
        List<ParticleBase>[] gridList;
        if (virt)
        {
            gridList = Particles.instance.virtualParticleGrid;
        }
        else
        {
            gridList = Particles.instance.particleGrid;
        }

        if (largeX < 0 || largeY < 0 || largeX >= GameSpace.LARGEGRID_WIDTH || largeY >= GameSpace.LARGEGRID_HEIGHT)
            Debug.Log("GetParticleFromLarge out of bounds: " + largeX + " " + largeY);

        // The land value at the searcher's cell is read once for all line-of-sight tests.
        int land = 0;
        if (terrainLOS)
            land = Land.instance.GetLand(gameSpaceX, gameSpaceY);

        bool ret = false;

        int gridW = GameSpace.GRID_WIDTH;
        int gridH = GameSpace.GRID_HEIGHT;
        int largeGridCell = GameSpace.LARGEGRID_CELLSIZE;
        int nLargeGrid = largeGridCell;

        int range2 = range * range;

        for (int y = 0; y < nLargeGrid; y++)
        {
            for (int x = 0; x < nLargeGrid; x++)
            {
                int vx = largeX * largeGridCell + x;
                int vy = largeY * largeGridCell + y;

                if (vx < 0 || vx >= gridW || vy < 0 || vy >= gridH)
                {
                    continue;
                }

                int dx = vx - gameSpaceX;
                int dy = vy - gameSpaceY;
                int sum = (dx * dx) + (dy * dy);
                // Virtual cells rank by half their squared distance: a virtual cell at 10 ranks as
                // 5 and beats a normal cell at 6, while a normal cell at 4 still beats it. Integer
                // division rounds down, so 9 ranks as 4.
                int n = virt ? sum / 2 : sum;
                // The range test uses the true squared distance, so halving the rank does not
                // extend the reach.
                if (n < minDist && sum <= range2)
                {
                    List<ParticleBase> list = gridList[vx + vy * gridW];
                    int sz = list.Count;
                    if (sz > 0)
                    {
                        foreach (ParticleBase p in list)
                        {
                            if (p.enemy == lookForEnemy && !p.dead)
                            {
                                // Skips particles whose targeting set has reached their health,
                                // except virtual particles whose holder is a UnitManager, which
                                // are never skipped for this.
                                if (untargeted
                                    && !(p as VirtualParticle != null && (p as VirtualParticle).holder as UnitManager != null)
                                    && p.targeting.Count >= p.health)
                                {
                                    continue;
                                }
                                if (terrainLOS && !Land.HasLandLOS(gameSpaceX, gameSpaceY, vx, vy, land))
                                {
                                    continue;
                                }
                                // With onlyEnemyShip set, only virtual particles whose
                                // commandModule exists and is on the requested side pass.
                                if (onlyEnemyShip && !(p as VirtualParticle != null && (p as VirtualParticle).commandModule != null && (p as VirtualParticle).commandModule.enemy == lookForEnemy))
                                {
                                    continue;
                                }

                                chosenX = vx;
                                chosenY = vy;
                                minDist = n;
                                ret = true;
                                // vp follows the latest choice, so a normal cell that later
                                // replaces a virtual one sets it back to false.
                                vp = virt;
                                break;
                            }
                        }
                    }
                }
            }
        }
        return ret;
    }
    /// <summary>
    /// Searches around the transform's current position.
    /// </summary>
    public static ParticleBase FindNearestEnemy(Transform transform, int R, bool lookForEnemy, bool untargeted, bool terrainLOS = false)
    {
        return FindNearestEnemy(transform.position, R, lookForEnemy, untargeted, terrainLOS);
    }

    /// <summary>
    /// Searches both normal and virtual particles, without the ship-only restriction.
    /// </summary>
    public static ParticleBase FindNearestEnemy(Vector3 pos, int R, bool lookForEnemy, bool untargeted, bool terrainLOS = false)
    {
        return FindNearestEnemy(pos, R, lookForEnemy, untargeted, terrainLOS, false, false, false);
    }

    /// <summary>
    /// Returns the particle nearest to pos that passes the filters, or null. R is a radius in fine
    /// cells, and excludeNormal and excludeVirtual leave out the matching grid. onlyEnemyShip
    /// admits only virtual particles whose command module is on the requested side.
    /// </summary>
    public static ParticleBase FindNearestEnemy(Vector3 pos, 
        int R, bool lookForEnemy, bool untargeted, bool terrainLOS,
        bool excludeNormal, bool excludeVirtual, bool onlyEnemyShip)
    {
        // Rings to scan: if LARGEGRID_CELLSIZE were 8, R = 30 would give ceil(3.75) = 4.
        int LARGE_ARRAY_R = Mathf.CeilToInt((float)R / (float)GameSpace.LARGEGRID_CELLSIZE);

        int chosenX = -1;
        int chosenY = -1;
        
        // Ranking value of the current choice, shared with GetParticleFromLarge through ref; a
        // later cell must rank strictly lower to replace it.
        int minDist = int.MaxValue;

        int R2 = LARGE_ARRAY_R * LARGE_ARRAY_R;
        // Set by GetParticleFromLarge to tell which grid the chosen fine cell belongs to.
        bool chosenIsVirtualPart = false;

        int largeWidth = GameSpace.LARGEGRID_WIDTH;
        int largeHeight = GameSpace.LARGEGRID_HEIGHT;

        int cellX = (int)(pos.x / GameSpace.GRID_SIZE);
        int cellY = (int)(pos.y / GameSpace.GRID_SIZE);

        int centerX = (int)(pos.x / GameSpace.LARGEGRID_SIZE);
        int centerY = (int)(pos.y / GameSpace.LARGEGRID_SIZE);

        // Four occupancy counters, normal and virtual, each split by side; only the two for the
        // requested side are read.
        int[] largeQArray = Particles.instance.particleLargeGrid;
        int[] largeEArray = Particles.instance.enemyParticleLargeGrid;
        int[] largeVQArray = Particles.instance.virtualParticleLargeGrid;
        int[] largeVEArray = Particles.instance.enemyVirtualParticleLargeGrid;

        chosenX = -1;
        chosenY = -1;
        int largeX2 = centerX;
        int largeY2 = centerY;
        if (largeX2 >= 0 && largeX2 < largeWidth
            && largeY2 >= 0 && largeY2 < largeHeight)
        {
            if (lookForEnemy)
            {
                // Within each large cell the normal grid is scanned before the virtual one, so
                // when the two rank equally the normal cell chosen first is kept.
                if (!excludeNormal && largeEArray[largeX2 + largeY2 * largeWidth] > 0)
                {
                    GetParticleFromLarge(false, cellX, cellY, largeX2, largeY2, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                }
                if (!excludeVirtual && largeVEArray[largeX2 + largeY2 * largeWidth] > 0)
                {
                    GetParticleFromLarge(true, cellX, cellY, largeX2, largeY2, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                }
            }
            else
            {
                if (!excludeNormal && largeQArray[largeX2 + largeY2 * largeWidth] > 0)
                {
                    GetParticleFromLarge(false, cellX, cellY, largeX2, largeY2, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                }
                if (!excludeVirtual && largeVQArray[largeX2 + largeY2 * largeWidth] > 0)
                {
                    GetParticleFromLarge(true, cellX, cellY, largeX2, largeY2, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                }
            }
        }

        // Rings 1 through LARGE_ARRAY_R are scanned.
        for (int i = 1; i <= LARGE_ARRAY_R; i++)
        {
            for (int x = centerX - i; x <= centerX + i; x++)
            {
                if (x < 0 || x >= largeWidth)
                {
                    continue;
                }

                int y = centerY - i;
                // Ring cells beyond radius LARGE_ARRAY_R in large cells are skipped; the bottom
                // row has the same offset as the top row, so this one test covers both.
                int sum = ((x - centerX) * (x - centerX)) + ((y - centerY) * (y - centerY));
                if (sum > R2)
                {
                    continue;
                }

                if (y >= 0 && y < largeHeight)
                {
                    if (lookForEnemy)
                    {
                        if (!excludeNormal && largeEArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(false, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                        if (!excludeVirtual && largeVEArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(true, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                    }
                    else
                    {
                        if (!excludeNormal && largeQArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(false, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                        if (!excludeVirtual && largeVQArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(true, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                    }
                }
                y = centerY + i;
                if (y >= 0 && y < largeHeight)
                {
                    if (lookForEnemy)
                    {
                        if (!excludeNormal && largeEArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(false, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                        if (!excludeVirtual && largeVEArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(true, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                    }
                    else
                    {
                        if (!excludeNormal && largeQArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(false, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                        if (!excludeVirtual && largeVQArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(true, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                    }
                }
            }

            // Side columns leave out the top and bottom rows, which the loop above already
            // scanned.
            for (int y = centerY - i + 1; y <= centerY + i - 1; y++)
            {
                if (y < 0 || y >= largeHeight)
                {
                    continue;
                }

                int x = centerX - i;
                int sum = ((x - centerX) * (x - centerX)) + ((y - centerY) * (y - centerY));
                if (sum > R2)
                {
                    continue;
                }

                if (x >= 0 && x < largeWidth)
                {
                    if (lookForEnemy)
                    {
                        if (!excludeNormal && largeEArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(false, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                        if (!excludeVirtual && largeVEArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(true, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                    }
                    else
                    {
                        if (!excludeNormal && largeQArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(false, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                        if (!excludeVirtual && largeVQArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(true, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                    }
                }
                x = centerX + i;
                if (x >= 0 && x < largeWidth)
                {
                    if (lookForEnemy)
                    {
                        if (!excludeNormal && largeEArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(false, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                        if (!excludeVirtual && largeVEArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(true, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                    }
                    else
                    {
                        if (!excludeNormal && largeQArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(false, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                        if (!excludeVirtual && largeVQArray[x + y * largeWidth] > 0)
                        {
                            GetParticleFromLarge(true, cellX, cellY, x, y, lookForEnemy, R, untargeted, ref chosenX, ref chosenY, ref minDist, ref chosenIsVirtualPart, terrainLOS, onlyEnemyShip);
                        }
                    }
                }
            }
        }


        if (chosenX > -1)
        {
            // The chosen cell is looked up in the grid it came from, so the fine index refers to
            // the right list.
            if (chosenIsVirtualPart)
            {
                // The final pick within the cell rechecks the filters, except the per-cell terrain
                // line of sight, using the exact world position.
                List<ParticleBase> list = Particles.instance.virtualParticleGrid[chosenX + (chosenY * GameSpace.GRID_WIDTH)];

                int sz = list.Count;
                // A lone entry has to be the particle that qualified the cell, so it is returned
                // without rechecking.
                if (sz == 1)
                    return list[0];
                VirtualParticle chosenp = null;
                float minD = float.MaxValue;
                for (int i = 0; i < sz; i++)
                {
                    // Entries are read as VirtualParticle; the recheck mirrors the grid filters,
                    // including the holder exception and onlyEnemyShip.
                    VirtualParticle p = list[i] as VirtualParticle;
                    if (p.enemy == lookForEnemy && !p.dead
                        && !(untargeted && p.holder as UnitManager == null && p.targeting.Count >= p.health)
                        && (!onlyEnemyShip || (p.commandModule != null && p.commandModule.enemy == lookForEnemy)))
                    {
                        float px = p.position.x - pos.x;
                        float py = p.position.y - pos.y;
                        // Squared world distance to pos itself, so the pick within the cell uses
                        // exact positions rather than cell centres.
                        float pD = (px * px + py * py);
                        if (pD < minD)
                        {
                            minD = pD;
                            chosenp = p;
                        }
                    }
                }
                return chosenp;
            }
            else
            {
                // The normal branch rechecks side, dead state and the health-based targeting
                // limit.
                List<ParticleBase> list = Particles.instance.particleGrid[chosenX + (chosenY * GameSpace.GRID_WIDTH)];

                int sz = list.Count;
                if (sz == 1)
                    return list[0];
                Particle chosenp = null;
                float minD = float.MaxValue;
                for (int i = 0; i < sz; i++)
                {
                    Particle p = list[i] as Particle;
                    if (p.enemy == lookForEnemy && !p.dead && !(untargeted && p.targeting.Count >= p.health))
                    {
                        float px = p.position.x - pos.x;
                        float py = p.position.y - pos.y;
                        float pD = (px * px + py * py);
                        if (pD < minD)
                        {
                            minD = pD;
                            chosenp = p;
                        }
                    }
                }
                return chosenp;
            }
        }
        return null;
    }
}
