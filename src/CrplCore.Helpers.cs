/*
 * Private helpers that CRPL script commands use to find particles near a cell, convert between
 * cells and world pixels, copy nested lists, spawn pooled effects, reach scripts on other units,
 * and read or write ship and unit attributes. The particle queries first work out which coarse
 * large-grid cells cover the search box and skip any whose particle count is zero. They then scan
 * only the fine cells inside the remaining large cells, testing each one against a square or
 * circular range. Each attribute getter pushes one Data onto the shared script stack for every
 * attribute it handles, and pushes a fixed default when the UID finds nothing. The ship setter
 * writes straight to the ship and pushes nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class CrplCore
{
    /*
    * Private Methods
    */
    private List<CrplCore.Data> GetParticlesInRange(int cellX, int cellY, int range, int square, int enemy)
    {
        // The range is treated as a diameter, so it is halved with integer division before the
        // radius search. A range of 10 becomes radius 5, and 7 becomes 3.
        return GetParticlesInRadius(cellX, cellY, range / 2, square, enemy);
    }

    /// <summary>
    /// Returns one Data per matching particle, holding that particle's UID. The enemy parameter
    /// selects the set: 0 means non-enemy only, 1 enemy only, 2 both. Any other value matches
    /// neither branch, so the result is an empty list. A nonzero square selects a box test, and
    /// zero selects a circle test.
    /// </summary>
    private List<CrplCore.Data> GetParticlesInRadius(int cellX, int cellY, int range, int square, int enemy)
    {
        // A new list is built on every call and filled in place by GetParticlesFromLargeCell.
        List<CrplCore.Data> results = new List<CrplCore.Data>();

        // This maps the search box to large-grid columns. For example, if the large cell size were
        // 4, cellX 10 with radius 5 would give columns 5/4 = 1 through 15/4 = 3. Each bound is
        // clamped to the grid, so the index arithmetic below stays inside the large-grid arrays.
        int minGridX = (cellX - range) / GameSpace.LARGEGRID_CELLSIZE;
        if (minGridX < 0)
            minGridX = 0;
        int maxGridX = (cellX + range) / GameSpace.LARGEGRID_CELLSIZE;
        if (maxGridX >= GameSpace.LARGEGRID_WIDTH)
            maxGridX = GameSpace.LARGEGRID_WIDTH - 1;
        // Rows are computed the same way as columns. Integer division truncates toward zero, so a
        // slightly negative edge also lands on row 0 before the clamp.
        int minGridY = (cellY - range) / GameSpace.LARGEGRID_CELLSIZE;
        if (minGridY < 0)
            minGridY = 0;
        int maxGridY = (cellY + range) / GameSpace.LARGEGRID_CELLSIZE;
        if (maxGridY >= GameSpace.LARGEGRID_HEIGHT)
            maxGridY = GameSpace.LARGEGRID_HEIGHT - 1;

        // Row-major walk over the candidate large cells. The index x + y * LARGEGRID_WIDTH matches
        // the layout used by both large-grid count arrays.
        for (int y = minGridY; y <= maxGridY; ++y)
        {
            for (int x = minGridX; x <= maxGridX; ++x)
            {
                // The enemy count array is checked first when enemy particles are wanted. Its
                // count is only used to decide whether this large cell is worth scanning at all.
                if (enemy == 1 || enemy == 2) {
                    if (GameSpace.instance.particles.enemyParticleLargeGrid[x + (y * GameSpace.LARGEGRID_WIDTH)] > 0) {
                        // The fine scan filters by the full enemy argument, so with enemy 2 it
                        // collects friendly and enemy particles in one pass.
                        GetParticlesFromLargeCell(x, y, cellX, cellY, range, square != 0, enemy, results);
                        // The continue keeps the same large cell from being scanned a second time
                        // by the friendly check below. Without it, enemy 2 would add every
                        // particle in the cell twice.
                        continue;
                    }
                }
                // This check is reached for friendly-only queries, or for enemy 2 when the cell
                // holds no enemy particles.
                if (enemy == 0 || enemy == 2) {
                    if (GameSpace.instance.particles.particleLargeGrid[x + (y * GameSpace.LARGEGRID_WIDTH)] > 0) {
                        GetParticlesFromLargeCell(x, y, cellX, cellY, range, square != 0, enemy, results);                
                    }
                }


            }
        }
        // The list may be empty, but it is never null.
        return results;
    }

    /// <summary>
    /// Scans the fine cells of one large cell at (lx, ly) and appends the UIDs of particles within
    /// cellRange of (cellX, cellY) to the caller's list. It returns nothing itself.
    /// </summary>
    private void GetParticlesFromLargeCell(int lx, int ly, int cellX, int cellY, int cellRange, bool square, int enemy, List<CrplCore.Data> results)
    {

        // The fine-cell span of a large cell starts at lx times the cell size and covers
        // LARGEGRID_CELLSIZE cells. It is clipped to GRID_WIDTH because the last large column may
        // extend past the fine grid.
        int minGridX = lx * GameSpace.LARGEGRID_CELLSIZE;
        if (minGridX < 0)
            minGridX = 0;
        int maxGridX = minGridX + GameSpace.LARGEGRID_CELLSIZE - 1;
        if (maxGridX >= GameSpace.GRID_WIDTH)
            maxGridX = GameSpace.GRID_WIDTH - 1;
        // The row span is clipped to GRID_HEIGHT in the same way.
        int minGridY = ly * GameSpace.LARGEGRID_CELLSIZE;
        if (minGridY < 0)
            minGridY = 0;
        int maxGridY = minGridY + GameSpace.LARGEGRID_CELLSIZE - 1;
        if (maxGridY >= GameSpace.GRID_HEIGHT)
            maxGridY = GameSpace.GRID_HEIGHT - 1;

        // This is the fine grid of particle lists, indexed x + y * GRID_WIDTH. Empty cells may
        // hold null.
        List<ParticleBase>[] pGrid = GameSpace.instance.particles.particleGrid;

        for (int y = minGridY; y <= maxGridY; ++y)
        {
            for (int x = minGridX; x <= maxGridX; ++x)
            {
                // Offsets are measured from the query cell to this fine cell, in whole cells.
                int distX = x - cellX;
                int distY  = y - cellY;
                // The square test bounds each axis separately, while the circle test compares
                // squared distance to avoid a square root. With offsets 4 and 4 and range 5, the
                // square test passes, but the circle test fails because 32 is greater than 25.
                // With offsets 3 and 4, both pass because 25 is not greater than 25.
                if ((square && Mathf.Abs(distX) <= cellRange && Mathf.Abs(distY) <= cellRange)
                        || (!square && distX * distX + distY * distY <= cellRange * cellRange))
                {
                    List<ParticleBase> cell = pGrid[x + (y * GameSpace.GRID_WIDTH)];

                    // A null list marks a fine cell with no particles, so it is skipped rather
                    // than iterated.
                    if (cell != null)
                    {
                        foreach (ParticleBase p in cell)
                        {
                            // The per-particle side filter is applied here because a fine cell can
                            // mix friendly and enemy particles.
                            if (enemy == 2
                                || (enemy == 0 && !p.enemy)
                                || (enemy == 1 && p.enemy))
                            {
                                // Only the UID is stored, not the particle object, so scripts
                                // refer to particles by number.
                                results.Add(new CrplCore.Data(p.UID));
                            }
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Counting counterpart of GetParticlesInRadius, with the same bounds, enemy codes and square
    /// flag. It sums counts instead of building a UID list.
    /// </summary>
    private int GetParticleCountInRadius(int cellX, int cellY, int range, int square, int enemy)
    {
        int total = 0;
        // Large-grid bounds are derived and clamped exactly as in GetParticlesInRadius.
        int minGridX = (cellX - range) / GameSpace.LARGEGRID_CELLSIZE;
        if (minGridX < 0)
            minGridX = 0;
        int maxGridX = (cellX + range) / GameSpace.LARGEGRID_CELLSIZE;
        if (maxGridX >= GameSpace.LARGEGRID_WIDTH)
            maxGridX = GameSpace.LARGEGRID_WIDTH - 1;
        int minGridY = (cellY - range) / GameSpace.LARGEGRID_CELLSIZE;
        if (minGridY < 0)
            minGridY = 0;
        int maxGridY = (cellY + range) / GameSpace.LARGEGRID_CELLSIZE;
        if (maxGridY >= GameSpace.LARGEGRID_HEIGHT)
            maxGridY = GameSpace.LARGEGRID_HEIGHT - 1;

        // Same walk order as the list version.
        for (int y = minGridY; y <= maxGridY; ++y)
        {
            for (int x = minGridX; x <= maxGridX; ++x)
            {
                if (enemy == 1 || enemy == 2) {
                    if (GameSpace.instance.particles.enemyParticleLargeGrid[x + (y * GameSpace.LARGEGRID_WIDTH)] > 0) {
                        // As in the list version, the scan filters by the full enemy argument.
                        total += GetParticleCountFromLargeCell(x, y, cellX, cellY, range, square != 0, enemy);
                        // Skipping the friendly branch here stops enemy 2 from counting the same
                        // large cell twice.
                        continue;
                    }
                }
                if (enemy == 0 || enemy == 2) {
                    if (GameSpace.instance.particles.particleLargeGrid[x + (y * GameSpace.LARGEGRID_WIDTH)] > 0) {
                        total += GetParticleCountFromLargeCell(x, y, cellX, cellY, range, square != 0, enemy);
                    }
                }

            }
        }
        // Returns 0 when no large cell in range holds particles, or when enemy is not 0, 1 or 2.
        return total;
    }

    /// <summary>
    /// Same fine-cell scan and range test as GetParticlesFromLargeCell, but it returns the number
    /// of matching particles instead of their UIDs.
    /// </summary>
    private int GetParticleCountFromLargeCell(int lx, int ly, int cellX, int cellY, int cellRange, bool square, int enemy)
    {
        int total = 0;

        // The large cell's span is clipped to the fine grid edges, as in the list version.
        int minGridX = lx * GameSpace.LARGEGRID_CELLSIZE;
        if (minGridX < 0)
            minGridX = 0;
        int maxGridX = minGridX + GameSpace.LARGEGRID_CELLSIZE - 1;
        if (maxGridX >= GameSpace.GRID_WIDTH)
            maxGridX = GameSpace.GRID_WIDTH - 1;
        int minGridY = ly * GameSpace.LARGEGRID_CELLSIZE;
        if (minGridY < 0)
            minGridY = 0;
        int maxGridY = minGridY + GameSpace.LARGEGRID_CELLSIZE - 1;
        if (maxGridY >= GameSpace.GRID_HEIGHT)
            maxGridY = GameSpace.GRID_HEIGHT - 1;

        List<ParticleBase>[] pGrid = GameSpace.instance.particles.particleGrid;

        for (int y = minGridY; y <= maxGridY; ++y)
        {
            for (int x = minGridX; x <= maxGridX; ++x)
            {
                int distX = x - cellX;
                int distY = y - cellY;
                // Chebyshev box or Euclidean circle, selected by square. A boundary cell at
                // exactly cellRange is included in both.
                if ((square && Mathf.Abs(distX) <= cellRange && Mathf.Abs(distY) <= cellRange)
                        || (!square && distX * distX + distY * distY <= cellRange * cellRange))
                {
                    List<ParticleBase> cell = pGrid[x + (y * GameSpace.GRID_WIDTH)];

                    // Null cell lists contribute nothing to the count.
                    if (cell != null)
                    {
                        foreach (ParticleBase p in cell)
                        {
                            if (enemy == 2
                                || (enemy == 0 && !p.enemy)
                                || (enemy == 1 && p.enemy))
                            {
                                // One is added per particle that passes the side filter.
                                total += 1;
                            }
                        }
                    }

                }
            }
        }
        return total;
    }

    /// <summary>
    /// Returns the pixel position of a cell's center: the cell's left edge plus half a cell. For
    /// cell 3, that is 3 * GRID_SIZE + GRID_SIZEHALF.
    /// </summary>
    private float GetWorldCoord(int cellX)
    {
        return cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
    }

    /// <summary>
    /// Inverse of GetWorldCoord. The cast truncates toward zero, so any pixel inside a cell maps
    /// back to that cell. Values between minus one cell and 0 also give 0.
    /// </summary>
    private int GetCell(float pixelX)
    {
        return (int)(pixelX / GameSpace.GRID_SIZE);
    }

    /// <summary>
    /// Returns a new list structure, recursing into every element of list type so nested lists are
    /// rebuilt at each depth. Non-list elements are added as they are.
    /// </summary>
    private List<CrplCore.Data> DeepCopyList(List<CrplCore.Data> l)
    {
        List<CrplCore.Data> newList = new List<CrplCore.Data>();
        foreach (CrplCore.Data d in l)
        {
            if (d.GetType() == CrplCore.Data.TYPE.LIST)
            {
                // The nested list is copied before it is wrapped in a new Data, so the copy does
                // not share inner lists with the source.
                newList.Add(new CrplCore.Data(DeepCopyList(d.GetList())));
            } else {
                newList.Add(d);
            }
        }

        return newList;
    }

    /// <summary>
    /// The effect name is matched case-insensitively against four fixed names. An unknown name
    /// returns null without touching any pool.
    /// </summary>
    private SimpleTKFrameAnimator CreateEffect(string effectName, float px, float py)
    {
        string effect = effectName.ToUpper();

        if (effect == "JUMPIN")
        {
            // The pooled object is placed at the given pixel position with z 0. The as cast
            // returns null if the pool hands back an object of another type.
            return GameSpace.instance.TKwarpInObjectPool.GetObject(new Vector3(px, py, 0), false) as SimpleTKFrameAnimator;
        } else if (effect == "JUMPOUT") {
            return GameSpace.instance.TKwarpOutObjectPool.GetObject(new Vector3(px, py, 0), false) as SimpleTKFrameAnimator;
        } else if (effect == "PORTALOUT") {
            return GameSpace.instance.TKportalObjectPool.GetObject(new Vector3(px, py, 0), false) as SimpleTKFrameAnimator;
        } else if (effect == "PORTALIN") {
            return GameSpace.instance.TKportalInObjectPool.GetObject(new Vector3(px, py, 0), false) as SimpleTKFrameAnimator;
        } else 
        {
            return null;
        }
    }

    /// <summary>
    /// Returns true only when the UID finds a unit and that unit is a CommonUnit that the script
    /// was handed to. A missing unit and a unit of another type both return false.
    /// </summary>
    private bool AddScriptToUnit(int unitUID, string script)
    {
        // The UID may name a unit that no longer exists, so the result is checked for null before
        // use.
        UnitManager unit = UnitManager.GetUnitByUID(unitUID);
        if (unit != null)
        {
            if (unit is CommonUnit)
            {
                (unit as CommonUnit).AddCrplCore(script);
                return true;
            } else 
                return false;
        }
        return false;
    }

    /// <summary>
    /// Looks up the named script's core on the unit and sets a variable in it. It returns false
    /// when the unit is missing, is not a CommonUnit, or does not run that script.
    /// </summary>
    private bool SetScriptVar(int unitUID, string script, string varName, CrplCore.Data val)
    {
        UnitManager unit = UnitManager.GetUnitByUID(unitUID);
        
        if (unit != null)
        {
            if (unit is CommonUnit)
            {
                int stackPosition;
                // The stack position output is required by the lookup's signature.
                CrplCore core = unit.GetCrplCore(script, out stackPosition);

                if (core != null)
                {
                    // The variable is written into the other unit's core, not this one.
                    core.SetVar(varName, val);
                    return true;
                }
                return false;
            } 
            
            return false;
        }
        return false;        
    }

    /// <summary>
    /// Reads a variable from the named script on another unit. Every failure path returns a
    /// default-constructed Data instead of null, so the caller always has a value to push.
    /// </summary>
    private CrplCore.Data GetScriptVar(int unitUID, string script, string varName)
    {
        UnitManager unit = UnitManager.GetUnitByUID(unitUID);
        
        if (unit != null)
        {
            if (unit is CommonUnit)
            {
                int stackPosition;
                // Same lookup as SetScriptVar. The cast is safe here because the type check above
                // has already passed.
                CrplCore core = (unit as CommonUnit).GetCrplCore(script, out stackPosition);
                if (core != null)
                {
                    // The value comes straight from the other core's GetVar.
                    return core.GetVar(varName);
                }
                return new CrplCore.Data();
            } else 
                return new CrplCore.Data();
        }
        return new CrplCore.Data();        
    }

    /// <summary>
    /// Pushes one value for the requested ship attribute onto this core's stack. Modules that are
    /// not CommandModules are treated exactly like missing ones, so every branch falls back to its
    /// default.
    /// </summary>
    private void GetShipAttribute(int shipUID, int attrInt)
    {
        var ship = Module.GetModuleByUID(shipUID);
        // After this line, ship is either null or a CommandModule, which is why the casts below
        // only need the null check.
        if (ship == null || !(ship is CommandModule))
            ship = null;

        CONST_SHIP_ATTRIBUTES attr;
        try {
            // The script passes the attribute as an integer. If conversion fails, the method
            // returns and pushes nothing. A number that matches none of the branches below also
            // pushes nothing.
            attr = (CONST_SHIP_ATTRIBUTES)Enum.ToObject(typeof(CONST_SHIP_ATTRIBUTES), attrInt);
        } catch (Exception) {
            return;
        }

        if (attr == CONST_SHIP_ATTRIBUTES.ISDESTROYED)
        {
            if (ship == null)
            {
                // A missing ship reports as destroyed (1), so scripts polling a removed ship see
                // it as gone.
                stack.Push(new Data(1));
            } else {
                stack.Push(new Data(ship.dead ? 1 : 0));
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.ISENEMY)
        {
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(ship.enemy ? 1 : 0));
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.ROTATION)
        {
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // Unity stores the angle in degrees; multiplying by pi/180 gives radians, so 90
                // degrees pushes about 1.5708.
                stack.Push(new Data(ship.transform.eulerAngles.z * (Mathf.PI/180.0f)));
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.ROTATIONDEGREES)
        {
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(ship.transform.eulerAngles.z));
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.COORDX)
        {
            if (ship == null)
            {
                // Coordinate queries on a missing ship push -1 instead of 0, so the result cannot
                // be confused with a real coordinate at the grid origin.
                stack.Push(new Data(-1));
            } else 
            {
                // COORDX and COORDY report grid cells, while the PIXELCOORD attributes report
                // world transform positions.
                stack.Push(new Data(ship.cellX));
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.COORDY)
        {
            if (ship == null)
            {
                stack.Push(new Data(-1));
            } else 
            {
                stack.Push(new Data(ship.cellY));
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.PIXELCOORDX)
        {
            if (ship == null)
            {
                stack.Push(new Data(-1));
            } else 
            {
                stack.Push(new Data(ship.transform.position.x));
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.PIXELCOORDY)
        {
            if (ship == null)
            {
                stack.Push(new Data(-1));
            } else 
            {
                stack.Push(new Data(ship.transform.position.y));
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.HASAMP)
        {
            // c is non-null whenever ship is, because ship was set to null above unless it was a
            // CommandModule.
            CommandModule c = ship as CommandModule;
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(c.IsAmpGemInstalled() ? 1 : 0));    
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.HULLWIDTH)
        {
            CommandModule c = ship as CommandModule;
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // Hull width and height come from the ship plan. HULLSIZE below uses the plan's
                // total hull count.
                stack.Push(new Data(c.shipPlan.GetHullWidth()));    
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.HULLHEIGHT)
        {
            CommandModule c = ship as CommandModule;
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(c.shipPlan.GetHullHeight()));    
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.HULLSIZE)
        {
            CommandModule c = ship as CommandModule;
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(c.shipPlan.totalHullCount));    
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.HULLBUILT)
        {
            CommandModule c = ship as CommandModule;
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // The built amount is the scanned hull minus the hull still waiting to be built.
                // For example, 20 scanned with 5 remaining pushes 15.
                stack.Push(new Data(c.scannedHullCount - c.hullToBuildCount));    
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.CMCOST) {
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // CMCOST and CMBUILTAMT read fields declared on the module itself, so they need no
                // CommandModule cast.
                stack.Push(new Data(ship.BUILD_COST));    
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.CMBUILTAMT) {
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(ship.builtAmt));    
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.ISCONNECTEDTOENERGYMINE) {
            CommandModule c = ship as CommandModule;
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(c.IsConnectedToEnergyMine() ? 1 : 0));    
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.ENERGY) {
            CommandModule c = ship as CommandModule;
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // ENERGY reports the ship's current stored energy, and ENERGYCAP reports its
                // limit.
                stack.Push(new Data(c.energyStore));
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.ENERGYCAP) {
            CommandModule c = ship as CommandModule;
            if (ship == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(c.ENERGYCAP));
            }
        } else if (attr == CONST_SHIP_ATTRIBUTES.THRUSTMULTIPLIER) {
            CommandModule c = ship as CommandModule;
            if (ship == null)
            {
                // A missing ship reports a thrust multiplier of 1, the neutral value, not the 0
                // used by most other attributes.
                stack.Push(new Data(1));
            } else 
            {
                stack.Push(new Data(c.THRUST_MULTIPLIER));
            }
        }
    }

    /// <summary>
    /// Writes a script value into one ship attribute. A missing UID or a non-CommandModule returns
    /// at once with no effect and nothing pushed.
    /// </summary>
    private void SetShipAttribute(int shipUID, int attrInt, CrplCore.Data d)
    {
        var ship = Module.GetModuleByUID(shipUID);
        if (ship == null || !(ship is CommandModule))
            return;

        CONST_SHIP_ATTRIBUTES attr;
        try {
            // If conversion fails, the stack trace is logged and the method returns without
            // changing the ship.
            attr = (CONST_SHIP_ATTRIBUTES)Enum.ToObject(typeof(CONST_SHIP_ATTRIBUTES), attrInt);
        } catch (Exception e) {
            Debug.Log(e.StackTrace);
            return;
        }

        // Each recognised attribute reads the Data with the getter that matches its type. Integers
        // are used for flags, cells and cost, and floats for angles, pixels and amounts.
        if (attr == CONST_SHIP_ATTRIBUTES.ISENEMY)
        {
            // Any nonzero integer marks the ship as an enemy, and 0 clears it.
            ship.enemy = d.GetInt() != 0;
        } else if (attr == CONST_SHIP_ATTRIBUTES.ROTATION)
        {
            (ship as CommandModule).SetRotation(d.GetFloat());
        } else if (attr == CONST_SHIP_ATTRIBUTES.ROTATIONDEGREES)
        {
            (ship as CommandModule).SetRotationDegrees(d.GetFloat());
        } else if (attr == CONST_SHIP_ATTRIBUTES.COORDX)
        {
            (ship as CommandModule).SetPositionCellX(d.GetInt());
        } else if (attr == CONST_SHIP_ATTRIBUTES.COORDY)
        {
            (ship as CommandModule).SetPositionCellY(d.GetInt());
        } else if (attr == CONST_SHIP_ATTRIBUTES.PIXELCOORDX)
        {
            (ship as CommandModule).SetPosition(d.GetFloat(), (ship as CommandModule).transform.position.y);
        } else if (attr == CONST_SHIP_ATTRIBUTES.PIXELCOORDY)
        {
            (ship as CommandModule).SetPosition((ship as CommandModule).transform.position.x, d.GetFloat());
        } else if (attr == CONST_SHIP_ATTRIBUTES.HULLSIZE){
        } else if (attr == CONST_SHIP_ATTRIBUTES.HULLBUILT){
        } else if (attr == CONST_SHIP_ATTRIBUTES.CMCOST) {
            // The cost is read as an integer, while the built amount below is read as a float.
            ship.BUILD_COST = d.GetInt();
        } else if (attr == CONST_SHIP_ATTRIBUTES.CMBUILTAMT) {
            // The built amount is written directly, with no clamping against the cost.
            ship.builtAmt = d.GetFloat();
        } else if (attr == CONST_SHIP_ATTRIBUTES.ISCONNECTEDTOENERGYMINE) {
        } else if (attr == CONST_SHIP_ATTRIBUTES.ENERGY) {
            ((CommandModule)ship).energyStore = d.GetFloat();
        } else if (attr == CONST_SHIP_ATTRIBUTES.ENERGYCAP) {
            ((CommandModule)ship).ENERGYCAP = d.GetFloat();
        } else if (attr == CONST_SHIP_ATTRIBUTES.SETSHIPMODULESAMMO) {
            ((CommandModule)ship).SetAllModulesAmmo(d.GetFloat());
        } else if (attr == CONST_SHIP_ATTRIBUTES.THRUSTMULTIPLIER) {
            ((CommandModule)ship).THRUST_MULTIPLIER = d.GetFloat();
        }
    }

    /// <summary>
    /// Pushes one value for the requested attribute of any unit type, with no CommonUnit
    /// requirement. A missing unit gives 0 for flags and amounts, 1 for ISDESTROYED, and -1 for
    /// coordinates.
    /// </summary>
    private void GetAttribute(int unitUID, int attrInt)
    {
        // A null unit is not rejected here, because each branch supplies its own default.
        UnitManager unit = UnitManager.GetUnitByUID(unitUID);
        
        CONST_UNIT_ATTRIBUTES attr;
        try {
            // If conversion fails, nothing is pushed. An integer that no branch handles also
            // pushes nothing.
            attr = (CONST_UNIT_ATTRIBUTES)Enum.ToObject(typeof(CONST_UNIT_ATTRIBUTES), attrInt);
        } catch (Exception) {
            return;
        }

        if (attr == CONST_UNIT_ATTRIBUTES.LATHETARGETS)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // LATHETARGETS reports the unit's latheCanTarget flag.
                stack.Push(new Data(unit.latheCanTarget ? 1 : 0));
            }
        }
        else if (attr == CONST_UNIT_ATTRIBUTES.CREATEENERGYSOURCEWHENDESTROYED)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // Boolean unit flags are pushed as 1 or 0 so scripts can test them numerically.
                stack.Push(new Data(unit.createEnergySourceWhenDestroyed ? 1 : 0));
            }
        }
        else if (attr == CONST_UNIT_ATTRIBUTES.CREATEAMPGEMWHENDESTROYED)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(unit.createAmpGemWhenDestroyed ? 1 : 0));
            }
        }
        else if (attr == CONST_UNIT_ATTRIBUTES.ISENEMY)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(unit.enemy ? 1 : 0));
            }
        }
        else if (attr == CONST_UNIT_ATTRIBUTES.GROWSTRUC)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(unit.growStruc ? 1 : 0));
            }
        }
        else if (attr == CONST_UNIT_ATTRIBUTES.CREATEFOOTPRINT)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(unit.createFootprint ? 1 : 0));
            }
        }
        else if (attr == CONST_UNIT_ATTRIBUTES.MISSIONGOAL)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(unit.isGoal ? 1 : 0));
            }
        }
        else if (attr == CONST_UNIT_ATTRIBUTES.TAKEMAPSPACE)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // TAKEMAPSPACE is answered from the unit's createFootprint flag.
                stack.Push(new Data(unit.createFootprint ? 1 : 0));
            }
        }
        else if (attr == CONST_UNIT_ATTRIBUTES.ISBUILDING)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(unit.isBuilding ? 1 : 0));
            }
        } else if (attr == CONST_UNIT_ATTRIBUTES.ISDESTROYED)
        {
            if (unit == null)
            {
                // A missing unit reports as destroyed, matching the ship getter.
                stack.Push(new Data(1));
            } else 
            {
                stack.Push(new Data(unit.dead ? 1 : 0));
            }
        } else if (attr == CONST_UNIT_ATTRIBUTES.COORDX)
        {
            if (unit == null)
            {
                stack.Push(new Data(-1));
            } else 
            {
                // COORDX and COORDY return the unit's game-space cell position, while the
                // PIXELCOORD branches return coordX and coordY.
                stack.Push(new Data(unit.gameSpaceX));
            }
        } else if (attr == CONST_UNIT_ATTRIBUTES.COORDY)
        {
            if (unit == null)
            {
                stack.Push(new Data(-1));
            } else 
            {
                stack.Push(new Data(unit.gameSpaceY));
            }
        } else if (attr == CONST_UNIT_ATTRIBUTES.PIXELCOORDX)
        {
            if (unit == null)
            {
                stack.Push(new Data(-1));
            } else 
            {
                stack.Push(new Data(unit.coordX));
            }
        } else if (attr == CONST_UNIT_ATTRIBUTES.PIXELCOORDY)
        {
            if (unit == null)
            {
                stack.Push(new Data(-1));
            } else 
            {
                stack.Push(new Data(unit.coordY));
            }
        } else if (attr == CONST_UNIT_ATTRIBUTES.RECEIVESPACKETS)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // A unit counts as receiving packets when it has a packet receiver object.
                stack.Push(new Data((unit.packReceiver != null) ? 1 : 0));
            }
        } else if (attr == CONST_UNIT_ATTRIBUTES.HEALTH)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(unit.health));
            }

        } else if (attr == CONST_UNIT_ATTRIBUTES.MAXHEALTH)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(unit.maxHealth));
            }

        } else if (attr == CONST_UNIT_ATTRIBUTES.ENERGY)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(unit.energyStore));
            }

        } else if (attr == CONST_UNIT_ATTRIBUTES.MAXENERGY)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(unit.MAX_ENERGY));
            }

        } else if (attr == CONST_UNIT_ATTRIBUTES.HASHEALTHBAR)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // Bar presence is reported by whether the bar object exists, not by its
                // visibility.
                stack.Push(new Data((unit.healthBar != null) ? 1 : 0));
            }

        } else if (attr == CONST_UNIT_ATTRIBUTES.HASENERGYBAR)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data((unit.energyBar != null) ? 1 : 0));
            }

        } else if (attr == CONST_UNIT_ATTRIBUTES.ENERGYPACKDELAY)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // Units without a packet receiver report a delay of 0 instead of failing on a null
                // receiver.
                if (unit.packReceiver == null)
                {
                    stack.Push(new Data(0));
                } else {
                    stack.Push(new Data(unit.packReceiver.energyStorePackRequestRate));
                }
            }

        } else if (attr == CONST_UNIT_ATTRIBUTES.PARTICLESDAMAGE)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data((unit.particlesDamage) ? 1 : 0));
            }
        } else if (attr == CONST_UNIT_ATTRIBUTES.SHIPHULLDAMAGES)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // This value is inverted: units that ignore ship particle collisions report 0, and
                // all other units report 1.
                stack.Push(new Data((unit.ignoreShipParticleCollisions) ? 0 : 1));
            }
        } else if (attr == CONST_UNIT_ATTRIBUTES.MIREDAMAGES)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data((unit.mireDamage) ? 1 : 0));
            }
        } else if (attr == CONST_UNIT_ATTRIBUTES.MIREDAMAGEAMT)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                // MIREDAMAGEAMT and LATHEDAMAGEAMT push the unit's stored damage amounts as they
                // are.
                stack.Push(new Data(unit.MIRE_DAMAGE_AMT));
            }
        } else if (attr == CONST_UNIT_ATTRIBUTES.LATHEDAMAGEAMT)
        {
            if (unit == null)
            {
                stack.Push(new Data(0));
            } else 
            {
                stack.Push(new Data(unit.LATHE_DAMAGE_AMT));
            }
        }
    }
}
