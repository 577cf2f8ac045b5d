/*
 * Keeps the per-cell state of a grid map: land level, red or blue mire cover, terraform progress,
 * the objects aiming at each cell, and coarse per-block counts that let the nearest-cell searches
 * skip empty blocks. Edits go through SetLand, SetCovered and SetTerraformData, which keep the
 * block counts and running totals in step and redraw the cell on one of 16 LandSubmesh tiles.
 * Setting dirty makes the next Update flood-fill the land into islands, rebuild each island's red
 * and blue edge sets, and rebuild structure islands. InfectLand spreads cover either on the hit
 * cell or at the nearest island edge. ReadData, WriteData and SetLandData load or save the grids
 * and then redraw everything; Awake must run first because it allocates every array and sets the
 * static instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using NBT.Tags;

public class Land : MonoBehaviour
{
    /// <summary>
    /// BuildTerraform compares a cell's accumulated terraform value against this; once the value
    /// reaches it, the cell's land is removed through SetLand(x, y, 0).
    /// </summary>
    public const int  TERRAFORM_BUILD_MAX = 900;
    
    /// <summary>
    /// Set in Awake; HasLandLOS and GetNearestTerraformLarge read the grids through this reference
    /// rather than through an instance passed in.
    /// </summary>
    public static Land instance;
    [NonSerialized]
    public int[] landData;       //number for size and type of land mass.  0 = no land
    [NonSerialized]
    public int[] landCoveredData;  //0 = none, negative value = covered by blue mire, positive value = covered by red mire
    [NonSerialized]
    public int[] landCoveredRedLargeData; //large tiles for holding counts for red land
    [NonSerialized]
    public int[] landCoveredBlueLargeData; //large tiles for holding counts for blue land
    [NonSerialized]
    public bool[] metallicTerrain; //0 = land does not cover, 1= land covers
    [NonSerialized]
    public int[] terraformData;
    [NonSerialized]
    public int[] terraformLargeData;
    [NonSerialized]
    public int[] terraformBuildData;
    /// <summary>
    /// Each set is created on first use by AddTargetToLand, so a null entry means no targeters.
    /// </summary>
    [NonSerialized]
    public HashSet<object>[] targetingLand; //objects that are targeting each cell

    [NonSerialized]
    int[] landIslandNumbers; //each cell either has zero, or has it's island number in this grid
    /// <summary>
    /// Rebuilt from scratch in FindIslands. Entry n-1 belongs to island number n.
    /// </summary>
    [NonSerialized]
    List<IslandData> islands = new List<IslandData>();

    /// <summary>
    /// A cell holding a LANDED unit is excluded by GetRemnantLand; a cell holding any unit at all
    /// is excluded by GetNearestTerraformLarge.
    /// </summary>
    [NonSerialized]
    public LandUnitManager[] landUnits;
    /// <summary>
    /// Only the size of each set is used here: SetSubmeshQuadNEW passes it to the submesh as the
    /// number of packs pathing through the cell.
    /// </summary>
    [NonSerialized]
    public HashSet<LandUnitManager>[] packPaths;
    /// <summary>
    /// Cells reserved through AddRemnantTarget. GetRemnantLand will not hand out a reserved cell
    /// until RemoveRemnantTarget frees it.
    /// </summary>
    private HashSet<int> remnantCurrentLocations = new HashSet<int>();

    //stats:
    [NonSerialized]
    public int landTotal;
    /// <summary>
    /// The blue and red cover counts and energy totals are adjusted one cell at a time in
    /// SetCovered and recomputed in full by FindIslands. Energy is the sum of land levels under the
    /// cover.
    /// </summary>
    [NonSerialized]
    public int blueCoverTotal;
    [NonSerialized]
    public int redCoverTotal;
    [NonSerialized]
    public int landEnergyTotal;
    [NonSerialized]
    public int blueEnergyTotal;
    [NonSerialized]
    public int redEnergyTotal;
    /// <summary>
    /// Sum of (level - 1) over every cell above level 1. SetLand adjusts it per cell, while
    /// SetLandData and ReadData add the share of every cell they load.
    /// </summary>
    [NonSerialized]
    public int totalAvailableRemnant;
    //


    LandSubmesh[] submeshes; //this has to stay synchronized with the list of children's scripts.
    /// <summary>
    /// Starts true, so the first Update builds the islands.
    /// </summary>
    [NonSerialized]
    public bool dirty = true; //should recalc islands.

    bool isWindows;

    /// <summary>
    /// Allocates every per-cell and per-block array from the GameSpace dimensions and looks up the
    /// 16 submesh children, so other components must not touch these grids before this runs.
    /// </summary>
    void Awake()
    {
        instance = this;
        isWindows = Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsWebPlayer;
        if (isWindows)
        {
            // On Windows players and the editor the land object is nudged by a small fixed offset.
            transform.position = new Vector3(0.3f, -0.2f, 0);
        }
        landData = new int[GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT];
        landCoveredData = new int[GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT];
        landCoveredRedLargeData = new int[GameSpace.LARGEGRID_WIDTH * GameSpace.LARGEGRID_HEIGHT];
        landCoveredBlueLargeData = new int[GameSpace.LARGEGRID_WIDTH * GameSpace.LARGEGRID_HEIGHT];

        targetingLand = new HashSet<object>[GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT];
        landUnits = new LandUnitManager[GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT];

        packPaths = new HashSet<LandUnitManager>[GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT];
        metallicTerrain = new bool[6];
        terraformData = new int[GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT];
        terraformLargeData = new int[GameSpace.LARGEGRID_WIDTH * GameSpace.LARGEGRID_HEIGHT];
        terraformBuildData = new int[GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT];
        //Initialize the submesh references.
        submeshes = new LandSubmesh[16];
        for (int ii = 0; ii < submeshes.Length; ii++)
        {
            // Looks up children named LandSubmesh0 to LandSubmesh15. If one of them is missing,
            // FindChild returns null and the GetComponent call throws.
            submeshes[ii] = transform.FindChild("LandSubmesh" + ii).GetComponent<LandSubmesh>();
        }

    }

    void Start()
    {
        // The red structure visibility toggle starts on in edit mode and off otherwise.
        if (!GameSpace.editMode)
        {
            GameSpace.instance.gameControls.redBuildStrucVisibleToggle.isOn = false;
        }
        else
        {
            GameSpace.instance.gameControls.redBuildStrucVisibleToggle.isOn = true;
        }
    }

    /// <summary>
    /// Off-grid cells are ignored. Only a switch between zero and positive does anything, so
    /// marking a cell that is already marked, or clearing one that is already clear, leaves the
    /// block count untouched and it counts each marked cell once.
    /// </summary>
    public void SetTerraformData(int cellX, int cellY, int val)
    {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
            return;
        int cell = cellX + cellY * GameSpace.GRID_WIDTH;
        // A positive value is refused on a cell with no land, so a terraform order can't stand on
        // a cell that terraforming has already removed.
        if (val > 0)
        {
            int tmpLand = landData[cell];
            if (tmpLand <= 0)
            {
                //land was destroyed by terraforming last turn, so cancel command.
                return;
            }
        }

        // The block that holds the cell is found by integer division; with a block size of 8, cell
        // (10, 20) counts into block (1, 2).
        int lcx = cellX / GameSpace.LARGEGRID_CELLSIZE;
        int lcy = cellY / GameSpace.LARGEGRID_CELLSIZE;
        int oldTerra = terraformData[cell];
        if ((val == 0 && oldTerra > 0) || (val > 0 && oldTerra == 0))
        {
            terraformData[cell] = val;
            int tVal = terraformLargeData[lcx + lcy * GameSpace.LARGEGRID_WIDTH];
            // The decrement is guarded by tVal > 0, so the block count can't go negative.
            if (val == 0 && tVal > 0)
                tVal--;
            else if (val > 0)
                tVal++;
            terraformLargeData[lcx + lcy * GameSpace.LARGEGRID_WIDTH] = tVal;
            // The changed marker is redrawn with the neighbours' normals, and dirty asks for an
            // island rebuild on the next Update.
            UpdateLandQuad(cellX, cellY);
            dirty = true;
        }
    }

    /// <summary>
    /// The cell is not range-checked, so callers must pass on-grid coordinates. Progress only grows
    /// on a marked cell: a zero value stays zero and is written back as zero. For example, 850 + 60
    /// = 910 reaches the 900 limit, so the land is removed; SetLand then clears the marker and the
    /// block count.
    /// </summary>
    public void BuildTerraform(int cellX, int cellY, int buildAmt)
    {
        int build = terraformData[cellX + cellY * GameSpace.GRID_WIDTH];
        if (build > 0)
            build += buildAmt;
        if (build >= TERRAFORM_BUILD_MAX)
        {
            SetLand(cellX, cellY, 0);
        }
        else
        {
            terraformData[cellX + cellY * GameSpace.GRID_WIDTH] = build;
        }
    }

    /// <summary>
    /// Off-grid cells are ignored. Adding the same object twice has no further effect because
    /// targets are kept in a set.
    /// </summary>
    public void AddTargetToLand(object obj, int cellX, int cellY)
    {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
            return;
        int cell = cellX + cellY * GameSpace.GRID_WIDTH;
        HashSet<object> targets = targetingLand[cell];
        if (targets == null)
        {
            targets = new HashSet<object>();
            targetingLand[cell] = targets;
        }
        targets.Add(obj);
    }

    /// <summary>
    /// Off-grid cells and cells that have never had a target are ignored.
    /// </summary>
    public void RemoveTargetFromLand(object obj, int cellX, int cellY)
    {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
            return;
        int cell = cellX + cellY * GameSpace.GRID_WIDTH;
        HashSet<object> targets = targetingLand[cell];
        if (targets != null)
        {
            targets.Remove(obj);
        }
    }

    /// <summary>
    /// Off-grid cells and cells that have never had a target both return 0.
    /// </summary>
    public int GetTargetLandCount(int cellX, int cellY)
    {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
            return 0;
        int cell = cellX + cellY * GameSpace.GRID_WIDTH;
        HashSet<object> targets = targetingLand[cell];
        if (targets == null)
        {
            return 0;
        }
        return targets.Count;
    }



    /// <summary>
    /// Scans a (2R+1)-square around the start, but keeps only cells strictly within R of the base.
    /// It prefers the highest level, and breaks ties by the smaller squared distance from the
    /// start. Example with start = base = (50,50) and R = 3: (53,50) is dropped because 9 is not
    /// below 9, and between level-3 cells at (52,50) and (50,51) the nearer (50,51) wins. Returns
    /// (-1,-1) when nothing qualifies.
    /// </summary>
    public void GetRemnantLand(bool enemy, int startX, int startY, int baseX, int baseY, int R, bool[] levelsToHarvest, out int X, out int Y)
    {
        int R2 = R * R;
        int closestD2 = int.MaxValue;
        int startXB = int.MaxValue;
        int startYB = int.MaxValue;
        int maxHeight = int.MinValue;
        for (int YY = -R; YY <= R; YY++)
        {
            for (int XX = -R; XX <= R; XX++)
            {
                int d2 = (XX * XX + YY * YY);
                int tx = startX + XX;
                int ty = startY + YY;

                int basedX = tx - baseX;
                int basedY = ty - baseY;
                int d2b = (basedX * basedX + basedY * basedY);
                if (d2b < R2)
                {
                    if (tx < 0 || ty < 0 || tx >= GameSpace.GRID_WIDTH || ty >= GameSpace.GRID_HEIGHT)
                        continue;
                    int cell = tx + ty * GameSpace.GRID_WIDTH;
                    int height = landData[cell];
                    // maxHeight starts at int.MinValue, so the first in-range cell passes this
                    // test even at level 0. levelsToHarvest therefore needs an entry for every
                    // level present on the grid.
                    if (height > maxHeight || (d2 < closestD2 && height == maxHeight))
                    {
                        if (levelsToHarvest[height])
                        {
                            int cv = landCoveredData[tx + ty * GameSpace.GRID_WIDTH];
                            LandUnitManager luman = landUnits[tx + ty * GameSpace.GRID_WIDTH];
                            if (luman != null && luman.currentLandUnitState == LandUnitManager.LAND_UNIT_STATE.LANDED)
                                continue;
                            else
                            {
                                // An enemy harvester may take uncovered or red cells; the other
                                // side may take uncovered or blue cells. Reserved cells are
                                // skipped.
                                if ((enemy && cv >= 0) || (!enemy && cv <= 0))
                                {
                                    if (!remnantCurrentLocations.Contains(cell))
                                    {
                                        closestD2 = d2;
                                        maxHeight = height;
                                        startXB = tx;
                                        startYB = ty;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        if (startXB != int.MaxValue)
        {
            X = startXB;
            Y = startYB;
        }
        else
        {
            X = -1;
            Y = -1;
        }
    }

    /// <summary>
    /// Reserves a cell against GetRemnantLand. Repeated adds count once, so a single remove frees
    /// the cell.
    /// </summary>
    public void AddRemnantTarget(int cell)
    {
        remnantCurrentLocations.Add(cell);
    }

    public void RemoveRemnantTarget(int cell)
    {
        remnantCurrentLocations.Remove(cell);
    }

    /// <summary>
    /// The enemy side looks for blue cells (cover &lt; 0) using the blue block counts, and the
    /// other side looks for red cells. A cell wins if it lies within R of the start, beats the best
    /// squared distance shared through closestD2 by every block in the search, and has no
    /// targeters. Blocks with a zero count are rejected before any cell is read.
    /// </summary>
    private void GetNearestCoveredLandLarge(int lcx, int lcy, bool enemy, int startX, int startY, int R, int baseLand,
        ref int closestD2, ref int X, ref int Y)
    {
        int tVal = 0;
        if (enemy)
            tVal = landCoveredBlueLargeData[lcx + lcy * GameSpace.LARGEGRID_WIDTH];
        else
            tVal = landCoveredRedLargeData[lcx + lcy * GameSpace.LARGEGRID_WIDTH];
        if (tVal == 0) //nothing we can go to in here
            return;

        int R2 = R * R;
        int sz = GameSpace.LARGEGRID_CELLSIZE;
        for (int YY = 0; YY < sz; YY++)
        {
            for (int XX = 0; XX < sz; XX++)
            {
                int tx = lcx * GameSpace.LARGEGRID_CELLSIZE + XX;
                int ty = lcy* GameSpace.LARGEGRID_CELLSIZE + YY;
                if (tx < 0 || tx >= GameSpace.GRID_WIDTH || ty < 0 || ty >= GameSpace.GRID_HEIGHT)
                    continue;

                int bXX = tx - startX;
                int bYY = ty - startY;
                int d2 = (bXX * bXX + bYY * bYY);
                if (d2 <= R2 && d2 < closestD2)
                {
                    int cv = landCoveredData[tx + ty * GameSpace.GRID_WIDTH];
                    if ((enemy && cv < 0) || (!enemy && cv > 0))
                    {
                        if (GetTargetLandCount(tx, ty) == 0)
                        {
                            closestD2 = d2;
                            X = tx;
                            Y = ty;
                        }
                    }
                }
            }
        }

    }
    /// <summary>
    /// R is converted to blocks with a ceiling, then a square of blocks around the start's block is
    /// scanned. For example, R = 10 with a block size of 8 gives 2, so 5x5 blocks are scanned.
    /// Because closestD2 is shared, the result is the nearest cell overall, and on equal distance
    /// the first one found wins. Returns (-1,-1) if nothing matches.
    /// </summary>
    public void GetNearestCoveredLand(bool enemy, int startX, int startY, int R, int baseLand, out int X, out int Y)
    {

        int R2 = R * R;
        int closestD2 = int.MaxValue;
        int startXB = int.MaxValue;
        int startYB = int.MaxValue;

        int Rlarge = (int)Mathf.CeilToInt((float)R / GameSpace.LARGEGRID_CELLSIZE);
        int lcx = (int)startX / GameSpace.LARGEGRID_CELLSIZE;
        int lcy = (int)startY / GameSpace.LARGEGRID_CELLSIZE;
        for (int YY = -Rlarge; YY <= Rlarge; YY++)
        {
            for (int XX = -Rlarge; XX <= Rlarge; XX++)
            {
                int ttx = lcx + XX;
                int tty = lcy + YY;
                if (ttx < 0 || tty < 0 || ttx >= GameSpace.LARGEGRID_WIDTH || tty >= GameSpace.LARGEGRID_HEIGHT)
                    continue;
                GetNearestCoveredLandLarge(ttx, tty, enemy, startX, startY, R, baseLand, ref closestD2, ref startXB, ref startYB);
            }
        }
        if (startXB != int.MaxValue)
        {
            X = startXB;
            Y = startYB;
        }
        else
        {
            X = -1;
            Y = -1;
        }
    }

    /// <summary>
    /// A marked cell qualifies only if it lies within R, beats the shared best distance, has a zero
    /// GameSpace unit footprint count and has no land unit.
    /// </summary>
    private void GetNearestTerraformLarge(int lcx, int lcy, int startX, int startY, int R,
       ref int closestD2, ref int X, ref int Y)
    {
        int tVal = 0;
        tVal = terraformLargeData[lcx + lcy * GameSpace.LARGEGRID_WIDTH];
        if (tVal == 0) //nothing we can go to in here
            return;

        int R2 = R * R;
        int sz = GameSpace.LARGEGRID_CELLSIZE;
        for (int YY = 0; YY < sz; YY++)
        {
            for (int XX = 0; XX < sz; XX++)
            {
                int tx = lcx * GameSpace.LARGEGRID_CELLSIZE + XX;
                int ty = lcy * GameSpace.LARGEGRID_CELLSIZE + YY;
                if (tx < 0 || tx >= GameSpace.GRID_WIDTH || ty < 0 || ty >= GameSpace.GRID_HEIGHT)
                    continue;

                int bXX = tx - startX;
                int bYY = ty - startY;
                int d2 = (bXX * bXX + bYY * bYY);
                if (d2 <= R2 && d2 < closestD2)
                {
                    int cv = terraformData[tx + ty * GameSpace.GRID_WIDTH];
                    if (cv > 0)
                    {

                        if (GameSpace.instance.unitFootprintCounts[tx + ty * GameSpace.GRID_WIDTH] == 0)
                        {
                            LandUnitManager luman = instance.landUnits[tx + ty * GameSpace.GRID_WIDTH];
                            if (luman == null)
                            {
                                closestD2 = d2;
                                X = tx;
                                Y = ty;
                            }
                        }
                    }
                }
            }
        }

    }
    /// <summary>
    /// Uses the same block scan as GetNearestCoveredLand, but over terraformLargeData, and returns
    /// the nearest marked cell that is free of units, or (-1,-1).
    /// </summary>
    public void GetNearestTerraform(int startX, int startY, int R, out int X, out int Y)
    {
        int R2 = R * R;
        int closestD2 = int.MaxValue;
        int startXB = int.MaxValue;
        int startYB = int.MaxValue;

        int Rlarge = (int)Mathf.CeilToInt((float)R / GameSpace.LARGEGRID_CELLSIZE);
        int lcx = (int)startX / GameSpace.LARGEGRID_CELLSIZE;
        int lcy = (int)startY / GameSpace.LARGEGRID_CELLSIZE;
        for (int YY = -Rlarge; YY <= Rlarge; YY++)
        {
            for (int XX = -Rlarge; XX <= Rlarge; XX++)
            {
                int ttx = lcx + XX;
                int tty = lcy + YY;
                if (ttx < 0 || tty < 0 || ttx >= GameSpace.LARGEGRID_WIDTH || tty >= GameSpace.LARGEGRID_HEIGHT)
                    continue;
                GetNearestTerraformLarge(ttx, tty, startX, startY, R, ref closestD2, ref startXB, ref startYB);
            }
        }
        if (startXB != int.MaxValue)
        {
            X = startXB;
            Y = startYB;
        }
        else
        {
            X = -1;
            Y = -1;
        }
    }

    //Test to see if [baseLand] is in LOS from one point to another.
    public static bool HasLandLOS(int x0, int y0, int x1, int y1, int baseLand)
    {
        // Walks a Bresenham line from (x0,y0) to (x1,y1). The start cell is never tested, but
        // every cell after it is, including the end. Any cell whose level is above baseLand blocks
        // the line, and either endpoint off the grid also returns false. Trace from (0,0) to
        // (4,2): e starts at 2 and the cells tested are (1,1), (2,1), (3,2), (4,2). When both
        // points are the same, no step runs and the result is true.
        if (x0 < 0 || x0 >= GameSpace.GRID_WIDTH || x1 < 0 || x1 >= GameSpace.GRID_WIDTH || y0 < 0 || y0 >= GameSpace.GRID_HEIGHT || y1 < 0 || y1 >= GameSpace.GRID_HEIGHT)
            return false;
        int CX = x0;
        int CY = y0;
        int dx, dy, e, i, si_x, si_y;
        dx = x1 - x0;
        dy = y1 - y0;
        si_x = (dx > 0) ? 1 : -1;
        si_y = (dy > 0) ? 1 : -1;
        dx = (dx < 0) ? -dx : dx;
        dy = (dy < 0) ? -dy : dy;
        if (dx > dy)
        {
            e = dx / 2;
            for (i = 1; i <= dx; i++)
            {
                CX += si_x;
                e += dy;
                if (e >= dx)
                {
                    e -= dx;
                    CY += si_y;
                }
                if (instance.landData[CX + CY * GameSpace.GRID_WIDTH] > baseLand)
                    return false;
            }
        }
        else
        {
            e = dy / 2;
            for (i = 1; i <= dy; i++)
            {
                CY += si_y;
                e += dx;
                if (e >= dy)
                {
                    e -= dy;
                    CX += si_x;
                }
                if (instance.landData[CX + CY * GameSpace.GRID_WIDTH] > baseLand)
                    return false;
            }
        }
        return true;
    }


    /// <summary>
    /// Runs InfectLand once per whole point of the particle's health, and always at least once.
    /// Health 3.7 gives 3 attempts and 0.5 gives 1. Returns how many of the attempts changed a
    /// cell.
    /// </summary>
    public int ParticleHitLand(Particle p, int cellX, int cellY, int landHeight)
    {
        int amt = (int)p.health;
        if (amt < 1)
            amt = 1;
        int totalConverted = 0;
        for (int ii = 0; ii < amt; ii++)
        {
            if (InfectLand(cellX, cellY, p.enemy, landHeight))
                totalConverted++;
        }
        return totalConverted;
    }

    /// <summary>
    /// Passing -1 reads the level from the grid; a level supplied by the caller must lie within 0
    /// to 5 because it indexes metallicTerrain. A cell with no land, or on a metallic level, is
    /// never infected. An enemy paints red (+1) and the other side paints blue (-1).
    /// </summary>
    public bool InfectLand(int cellX, int cellY, bool enemy, int landHeight = -1)
    {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
            return false;
        int cell = cellX + cellY * GameSpace.GRID_WIDTH;
        if (landHeight == -1)
        {
            landHeight = landData[cellX + cellY * GameSpace.GRID_WIDTH];
        }

        if (landHeight == 0)
        {
            return false;
        }

        int cv = landCoveredData[cell];
        bool metallic = metallicTerrain[landHeight];
        if (metallic)
        {
            return false;
        }

        //unmetallic
        if (!metallic && cv == 0)
        {
            if (enemy)
                SetCovered(cellX, cellY, 1);
            else
                SetCovered(cellX, cellY, -1);
            return true;
        }
        else if (!metallic)
        {
            if (enemy && cv < 0)
            {
                SetCovered(cellX, cellY, 0);
                return true;
            }
            else if (!enemy && cv > 0)
            {
                SetCovered(cellX, cellY, 0);
                return true;
            }
        }

        // This point is reached only when the cell already carries the attacker's colour, so the
        // infection moves to the nearest edge of the same island instead. Island 0 gives index -1,
        // which returns false.
        int islandNumber = landIslandNumbers[cellX + cellY * GameSpace.GRID_WIDTH];
        if (islandNumber - 1 < 0 || islandNumber - 1 >= islands.Count)
            return false;
        IslandData id = islands[islandNumber - 1];

        // The enemy side spreads through edgesRed and the other side through edgesBlue. The chosen
        // edge cell then takes a single step: uncovered becomes the attacker's colour, the
        // opposing colour is cleared, and its own colour is written again unchanged.
        int edgeCell = GetNearestEdge(id, cellX, cellY, enemy, landHeight);
        int eX = edgeCell % GameSpace.GRID_WIDTH;
        int eY = edgeCell / GameSpace.GRID_WIDTH;
        if (edgeCell != -1)
        {
            int ncv = landCoveredData[edgeCell];
            if (ncv == 0)
            {
                if (enemy)
                {
                    SetCovered(eX, eY, 1);
                }
                else
                {
                    SetCovered(eX, eY, -1);
                }

            }
            else if (ncv < 0) //it's blue
            {
                if (enemy)
                {
                    SetCovered(eX, eY, 0);
                }
                else
                {
                    SetCovered(eX, eY, -1);
                }

            }
            else  ///ncv > 0 -> it's red
            {
                if (enemy)
                {
                    SetCovered(eX, eY, 1);
                }
                else
                {
                    SetCovered(eX, eY, 0);
                }

            }
        }
        else  //couldn't infect.
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Scores each candidate as (10 × the amount it rises above the source level)² plus its squared
    /// distance, and the lowest score wins. Example from level 2 at (10,10): a level-4 cell at
    /// (11,10) scores 400 + 1 = 401, while a level-1 cell at (15,10) scores 0 + 25 = 25 and is
    /// chosen. An empty set returns -1. On equal scores the winner depends on the set's enumeration
    /// order.
    /// </summary>
    int GetNearestEdge(IslandData id, int cellX, int cellY, bool red, int landHeight)
    {
        int bestCell = -1;
        int largestD2 = int.MaxValue;
        HashSet<int> cands;
        if (red)
            cands = id.edgesRed;
        else
            cands = id.edgesBlue;
        foreach (int cand in cands)
        {
            int height = landData[cand];
            int heightDiff = height - landHeight;
            if (heightDiff < 0)
                heightDiff = 0;
            int cX = cand % GameSpace.GRID_WIDTH;
            int cY = cand / GameSpace.GRID_WIDTH;
            int vX = cX - cellX;
            int vY = cY - cellY;
            int d2 = heightDiff * 10 * (heightDiff * 10) + vX * vX + vY * vY;
            if (d2 < largestD2)
            {
                largestD2 = d2;
                bestCell = cand;
            }
        }
        return bestCell;
    }
    /// <summary>
    /// Off-grid coordinates read as 0, the same as a cell with no land.
    /// </summary>
    public int GetLand(int cellX, int cellY)
    {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
            return 0;
        return landData[cellX + cellY * GameSpace.GRID_WIDTH];
    }

    /// <summary>
    /// Levels outside 0 to 5 and off-grid cells are ignored. totalAvailableRemnant drops by the old
    /// cell's share and gains the new one: going from 4 to 2 gives -3 + 1, a net -2. Any nonzero
    /// level clears the red and blue structures on the cell, while level 0 leaves them in place.
    /// </summary>
    public void SetLand(int cellX, int cellY, int t)
    {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
            return;
        if (t < 0 || t > 5)
            return;
        int oldLand = landData[cellX + cellY * GameSpace.GRID_WIDTH];
        if (oldLand > 1)
        {
            totalAvailableRemnant -= (oldLand - 1);
        }
        if (t > 1)
        {
            totalAvailableRemnant += (t - 1);
        }

        if (t != 0)
        {
            GameSpace.instance.redStruc.SetStruc(cellX, cellY, 0, true);
            GameSpace.instance.blueStruc.SetStruc(cellX, cellY, 0, true);
        }
        landData[cellX + cellY * GameSpace.GRID_WIDTH] = t;

        // Removing land also clears any terraform marker on the cell, so the block count drops
        // with it.
        if (t == 0)
        {
            //clear the terraform
            SetTerraformData(cellX, cellY, 0);
        }

        // Cover is cleared without updating edges here; the edges are rebuilt when the dirty flag
        // triggers FindIslands.
        SetCovered(cellX, cellY, 0, false);
        UpdateLandQuad(cellX, cellY);
        dirty = true;
    }

    //0 = none,
    //any negative value = covered by blue mire,
    //any positive value = covered by red mire
    public void SetCovered(int cellX, int cellY, int v, bool updateEdges=true)
    {
        // The block counts and totals move only when the value actually changes, and a cell's
        // energy is its current level. Example: a level-3 cell going from -1 to 1 gives blue
        // energy -3, blue cover -1 and blue block -1, then red energy +3, red cover +1 and red
        // block +1. The write and the redraw happen even when nothing changed.
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
            return;

        int lcx = cellX / GameSpace.LARGEGRID_CELLSIZE;
        int lcy = cellY / GameSpace.LARGEGRID_CELLSIZE;
        int oldV = landCoveredData[cellX + cellY * GameSpace.GRID_WIDTH];
        if (oldV != v)
        {
            int tVR = landCoveredRedLargeData[lcx + lcy * GameSpace.LARGEGRID_WIDTH];
            int tVB = landCoveredBlueLargeData[lcx + lcy * GameSpace.LARGEGRID_WIDTH];
            int tLand = landData[cellX + cellY * GameSpace.GRID_WIDTH];
            if (oldV < 0)
            {
                blueEnergyTotal -= tLand;
                blueCoverTotal--;
                tVB--;
            }
            else if (oldV > 0)
            {
                redEnergyTotal -= tLand;
                redCoverTotal--;
                tVR--;
            }

            if (v < 0)
            {
                blueEnergyTotal += tLand;
                blueCoverTotal++;
                tVB++;
            }
            else if (v > 0)
            {
                redEnergyTotal += tLand;
                redCoverTotal++;
                tVR++;
            }
            landCoveredRedLargeData[lcx + lcy * GameSpace.LARGEGRID_WIDTH] = tVR;
            landCoveredBlueLargeData[lcx + lcy * GameSpace.LARGEGRID_WIDTH] = tVB;
        }
        landCoveredData[cellX + cellY * GameSpace.GRID_WIDTH] = v;
        UpdateLandQuad(cellX, cellY, false);
        // A cover change can make the cell or any of its four orthogonal neighbours start or stop
        // being an edge, so all five are re-evaluated.
        if (updateEdges)
        {
            UpdateEdgeStatus(cellX, cellY);
            UpdateEdgeStatus(cellX - 1, cellY);
            UpdateEdgeStatus(cellX + 1, cellY);
            UpdateEdgeStatus(cellX, cellY - 1);
            UpdateEdgeStatus(cellX, cellY + 1);
        }
    }

    public int GetCovered(int cellX, int cellY)
    {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
            return 0;
        return landCoveredData[cellX + cellY * GameSpace.GRID_WIDTH];
    }


    

    /// <summary>
    /// Cells not on an island are skipped. Otherwise the cell is taken out of both edge sets and
    /// added back according to its neighbours. A non-metallic cell is a red edge if any orthogonal
    /// neighbour is red and the cell itself is not red, and it is a blue edge in the same way.
    /// Neighbours are judged by their cover value alone.
    /// </summary>
    void UpdateEdgeStatus(int cellX, int cellY)
    {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
            return;
        int cell = cellX + cellY * GameSpace.GRID_WIDTH;
        int islandNumber = landIslandNumbers[cell];
        if (islandNumber == 0)
            return;
        IslandData id = islands[islandNumber - 1];
        id.edgesBlue.Remove(cell);
        id.edgesRed.Remove(cell);
        int thisCoverValue = landCoveredData[cell];
        int thisLandValue = landData[cell];
        int otherCover;
        // The neighbour's index is computed before the bounds test, but it is only read inside the
        // guard, so an off-row or negative index is never used.
        int otherCell = (cellX - 1) + cellY * GameSpace.GRID_WIDTH;
        if (cellX > 0)
        {
            otherCover = landCoveredData[otherCell];
            // Metallic cells never go into either set, so GetNearestEdge can't pick one.
            if (!metallicTerrain[thisLandValue])
            {
                if (thisCoverValue == 0)
                {
                    if (otherCover > 0)
                    {
                        id.edgesRed.Add(cell);
                    }
                    else if (otherCover < 0)
                    {
                        id.edgesBlue.Add(cell);
                    }
                }
                else if (thisCoverValue > 0)
                {
                    if (otherCover < 0)
                    {
                        id.edgesBlue.Add(cell);
                    }
                }
                else if (thisCoverValue < 0)
                {
                    if (otherCover > 0)
                    {
                        id.edgesRed.Add(cell);
                    }
                }
            }
        }
        otherCell = (cellX + 1) + cellY * GameSpace.GRID_WIDTH;
        if (cellX < GameSpace.GRID_WIDTH - 1)
        {
            otherCover = landCoveredData[otherCell];
            if (!metallicTerrain[thisLandValue])
            {
                if (thisCoverValue == 0)
                {
                    if (otherCover > 0)
                    {
                        id.edgesRed.Add(cell);
                    }
                    else if (otherCover < 0)
                    {
                        id.edgesBlue.Add(cell);
                    }
                }
                else if (thisCoverValue > 0)
                {
                    if (otherCover < 0)
                    {
                        id.edgesBlue.Add(cell);
                    }
                }
                else if (thisCoverValue < 0)
                {
                    if (otherCover > 0)
                    {
                        id.edgesRed.Add(cell);
                    }
                }
            }
        }
        otherCell = cellX + (cellY - 1) * GameSpace.GRID_WIDTH;
        if (cellY > 0)
        {
            otherCover = landCoveredData[otherCell];
            if (!metallicTerrain[thisLandValue])
            {
                if (thisCoverValue == 0)
                {
                    if (otherCover > 0)
                    {
                        id.edgesRed.Add(cell);
                    }
                    else if (otherCover < 0)
                    {
                        id.edgesBlue.Add(cell);
                    }

                }
                else if (thisCoverValue > 0)
                {
                    if (otherCover < 0)
                    {
                        id.edgesBlue.Add(cell);
                    }
                }
                else if (thisCoverValue < 0)
                {
                    if (otherCover > 0)
                    {
                        id.edgesRed.Add(cell);
                    }

                }
            }
        }
        otherCell = cellX + (cellY + 1) * GameSpace.GRID_WIDTH;
        if (cellY < GameSpace.GRID_HEIGHT - 1)
        {
            otherCover = landCoveredData[otherCell];
            if (!metallicTerrain[thisLandValue])
            {
                if (thisCoverValue == 0)
                {
                    if (otherCover > 0)
                    {
                        id.edgesRed.Add(cell);
                    }
                    else if (otherCover < 0)
                    {
                        id.edgesBlue.Add(cell);
                    }
                }
                else if (thisCoverValue > 0)
                {
                    if (otherCover < 0)
                    {
                        id.edgesBlue.Add(cell);
                    }
                }
                else if (thisCoverValue < 0)
                {
                    if (otherCover > 0)
                    {
                        id.edgesRed.Add(cell);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Redraws the cell's quad. With updateNormals set, it also refreshes the normal textures of
    /// the 3x3 block around the cell, clipped to the grid.
    /// </summary>
    public void UpdateLandQuad(int cellX, int cellY, bool updateNormals = true)
    {
        SetSubmeshQuadNEW(cellX, cellY);
        if (updateNormals)
        {
            for (int YY = cellY - 1; YY <= cellY + 1; YY++)
            {
                for (int XX = cellX - 1; XX <= cellX + 1; XX++)
                {
                    if (XX < 0 || YY < 0 || XX >= GameSpace.GRID_WIDTH || YY >= GameSpace.GRID_HEIGHT)
                        continue;
                    UpdateSubmeshNormalTextures(XX, YY);
                }
            }
        }
    }
    
    /// <summary>
    /// Runs SetLand(x, y, 0) on every cell, which clears cover and terraform and redraws each cell.
    /// Because level 0 skips SetStruc, structures are left as they are.
    /// </summary>
    public void ClearLand()
    {
        for (int yy = 0; yy < GameSpace.GRID_HEIGHT; yy++)
        {
            for (int xx = 0; xx < GameSpace.GRID_WIDTH; xx++)
            {
                SetLand(xx, yy, 0);
            }
        }
    }

    /// <summary>
    /// The grid is split into a 4x4 array of 126-cell tiles. Cell (300,130) falls in tile (2,1),
    /// index 6, at local position (48,4). The cell is not range-checked, and a null submesh is
    /// skipped.
    /// </summary>
    public void SetSubmeshQuadNEW(int cellX, int cellY)
    {
        int level = landData[cellX + cellY * GameSpace.GRID_WIDTH];
        int cv = landCoveredData[cellX + cellY * GameSpace.GRID_WIDTH];
        int rs = GameSpace.instance.redStruc.strucData[cellX + cellY * GameSpace.GRID_WIDTH];
        int bs = GameSpace.instance.blueStruc.strucData[cellX + cellY * GameSpace.GRID_WIDTH];
        int terraData = terraformData[cellX + cellY * GameSpace.GRID_WIDTH];
        HashSet<LandUnitManager> paths = packPaths[cellX + cellY * GameSpace.GRID_WIDTH];
        int packsPathingThru = paths == null ? 0 : paths.Count;
        int P = 126;
        int tsx = cellX / P;
        int tsy = cellY / P;
        int trueIndex = tsx + tsy * 4;
        LandSubmesh sm = submeshes[trueIndex];
        if (sm != null)
        {
            sm.SetQuadNEW(cellX - tsx * P, cellY - tsy * P, level, cv, rs, bs, terraData, packsPathingThru);
        }
    }
    /// <summary>
    /// Uses the same tile mapping as SetSubmeshQuadNEW, but with no null check on the submesh.
    /// </summary>
    public void UpdateSubmeshNormalTextures(int cellX, int cellY)
    {
        int P = 126;
        int tsx = cellX / P;
        int tsy = cellY / P;
        int trueIndex = tsx + tsy * 4;
        submeshes[trueIndex].UpdateNormalTexture(cellX - tsx * P, cellY - tsy * P);
    }
    /// <summary>
    /// Rebuilds all 16 meshes. SetLandData and ReadData call this after their bulk quad updates.
    /// </summary>
    public void UpdateSubmeshes()
    {
        for (int ii = 0; ii < 16; ii++)
        {
            submeshes[ii].UpdateMesh();
        }
    }

    /// <summary>
    /// Rewrites every quad from the current data when GameSpace exists. Normals and meshes are not
    /// rebuilt here.
    /// </summary>
    public void Refresh()
    {
        if (GameSpace.instance != null)
        {
            for (int xx = 0; xx < landData.Length; xx++)
            {
                int cX = xx % GameSpace.GRID_WIDTH;
                int cY = xx / GameSpace.GRID_WIDTH;
                SetSubmeshQuadNEW(cX, cY);
            }
        }
    }
    public void GameUpdate()
    {

    }
    /// <summary>
    /// However many edits set dirty within a frame, the islands are rebuilt only once, followed by
    /// the structure islands of both sides. Until then the island data used by InfectLand and
    /// CreateEmergents reflects the previous rebuild.
    /// </summary>
    public void Update()
    {
        if (dirty)
        {
            FindIslands();
            GameSpace.instance.redStruc.FindStrucIslands();
            GameSpace.instance.blueStruc.FindStrucIslands();
            dirty = false;
        }
    }


    /// <summary>
    /// Returns early when both spawn rates are zero or both caps are zero. Otherwise it works out
    /// the spawn and heading cells from the goal and command-module centroids, then rolls one
    /// random number per island to decide whether an emergent appears on a random cell of that
    /// island.
    /// </summary>
    public void CreateEmergents()
    {
        if (GameSpace.instance.redEmergentRate == 0 && GameSpace.instance.blueEmergentRate == 0)
            return;
        if (GameSpace.instance.maxRedEmergents == 0 && GameSpace.instance.maxBlueEmergents == 0)
            return;
        int targCellRed;
        int targCellBlue;
        int targCell;
        // Without goal enemies every target is the centre of the map. With goals but no counted
        // command modules, every target is the goal centroid.
        if (GameSpace.instance.goalEnemies.Count > 0)
        {
            //find the center of our goal facilities
            float gX = 0;
            float gY = 0;
            foreach (UnitManager um in GameSpace.instance.goalEnemies)
            {
                gX += um.gameSpaceX;
                gY += um.gameSpaceY;
            }
            gX /= GameSpace.instance.goalEnemies.Count;
            gY /= GameSpace.instance.goalEnemies.Count;

            //find center of blue command modules (includes building ones)
            float cX = 0;
            float cY = 0;
            int cnt = 0;
            // A module counts toward the centroid if it is finished or has any build progress.
            if (GameSpace.instance.commandModules.Count > 0)
            {
                foreach (CommandModule cm in GameSpace.instance.commandModules)
                {
                    if (cm.builtAmt > 0 || !cm.isBuilding)
                    {
                        cX += cm.cellX;
                        cY += cm.cellY;
                        cnt++;
                    }
                }
            }
            if (cnt > 0)
            {
                cX /= cnt;
                cY /= cnt;

                // Because bX = gX / tX, tX × bX returns gX, so the blue spawn cell is the goal
                // centroid and the red spawn cell is the module centroid. Example: with g =
                // (100,40) and c = (20,60), tX = 120 and 120 × 0.833 gives 100.
                float tX = gX + cX;//total
                float tY = gY + cY;
                float bX = gX / tX; //value blue closeness to a base
                float bY = gY / tY;
                float rX = cX / tX;// value blue closeness to blue health / capture
                float rY = cY / tY;

                targCellBlue = (int)(tX * bX) + (int)(tY * bY) * GameSpace.GRID_WIDTH; //where blue will spawn red emergents
                targCellRed = (int)(tX * rX) + (int)(tY * rY) * GameSpace.GRID_WIDTH; //where red will spawn blue emergents

                // rPer is the red emergent fill ratio minus half the blue fill ratio, floored at
                // 0.
                float rPer = GameSpace.instance.maxRedEmergents == 0 ? 1 : (GameSpace.instance.redEmergents.Count / GameSpace.instance.maxRedEmergents);
                float bPer = GameSpace.instance.maxBlueEmergents == 0 ? 1 : (GameSpace.instance.blueEmergents.Count / GameSpace.instance.maxBlueEmergents) * 0.5f;
                rPer -= bPer;
                if (rPer < 0)
                    rPer = 0;

                // rPer interpolates the heading between the midpoint of the two centroids and the
                // module centroid. With g = (100,40) and c = (20,60), rPer = 0 gives (60,50) and
                // rPer = 1 gives (20,60).
                float targetPchX = 0.5f + (rX - 0.5f) * rPer;
                float targetPchY = 0.5f + (rY - 0.5f) * rPer;
                targCell = (int)(tX * targetPchX) + (int)(tY * targetPchY) * GameSpace.GRID_WIDTH; //where the emergents will head.

            }
            else
            {
                targCell = (int)gX + (int)gY * GameSpace.GRID_WIDTH;
                targCellBlue = targCell;
                targCellRed = targCell;
            }
        }
        else
        {
            targCell = GameSpace.GRID_WIDTH / 2 + (GameSpace.GRID_HEIGHT / 2) * GameSpace.GRID_WIDTH;
            targCellBlue = targCell;
            targCellRed = targCell;
        }

        GameSpace.instance.redEmergentTargetCell = targCell;
        GameSpace.instance.redEmergentSpawnTargetCell = targCellBlue;
        GameSpace.instance.blueEmergentTargetCell = targCell;
        GameSpace.instance.blueEmergentSpawnTargetCell = targCellRed;

        // This reduces to 25000 / rate. A rate of 50 gives 500, so an island of 100 cells has a
        // red chance of 0.2 per call. A zero rate divides to infinity, and the chance becomes 0.
        float invRedEmergentRate = 250000f / GameSpace.instance.redEmergentRate * 0.1f;
        float invBlueEmergentRate = 250000f / GameSpace.instance.blueEmergentRate * 0.1f;
        if (islands != null)
        {
            // The blue chance is also scaled by the level times the efficiency of upgrade 7, so at
            // level 0 no blue emergents spawn.
            float bLevelEff = GameSpace.instance.upgradeManager.GetLevel(7) * GameSpace.instance.upgradeManager.GetEfficiency(7);
            foreach (IslandData islandData in islands)
            {
                float redChance = (float)islandData.islandSize / invRedEmergentRate;
                float blueChance = (float)islandData.islandSize / invBlueEmergentRate * bLevelEff;

                // A single roll is shared by both colours. The picked cell is either blue or red,
                // though, so at most one emergent spawns per island per call.
                float rand = GameSpace.instance.RandFloat();
                if (rand <= redChance || rand <= blueChance)
                {
                    // islandCells always holds at least the flood fill's start cell, so the modulo
                    // has something to pick from. The spawn position is the centre of the chosen
                    // cell.
                    int randCell = GameSpace.instance.Rand() % islandData.islandCells.Count;
                    int land = islandData.islandCells[randCell];
                    int lX = land % GameSpace.GRID_WIDTH;
                    int lY = land / GameSpace.GRID_WIDTH;
                    int covered = landCoveredData[land];
                    if (rand <= blueChance && covered < 0)
                    {
                        if (GameSpace.instance.blueEmergents.Count < GameSpace.instance.maxBlueEmergents)
                        {
                            Emergent emergent = Emergent.GetEmergent(
                                new Vector3(lX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF,
                                    lY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, 0), false, true);
                            emergent.ChooseDirection();
                            GameSpace.instance.TKemergentSpawnObjectPool.GetObject(emergent.transform.position, false);
                        }
                    }

                    if (rand <= redChance && covered > 0)
                    {
                        if (GameSpace.instance.redEmergents.Count < GameSpace.instance.maxRedEmergents)
                        {
                            Emergent emergent = Emergent.GetEmergent(
                                new Vector3(lX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF,
                                    lY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, 0), true, true);
                            emergent.ChooseDirection();
                            GameSpace.instance.TKemergentSpawnObjectPool.GetObject(emergent.transform.position, false);                       
                        }
                    }
                }
            }
        }
    }



    /// <summary>
    /// Rebuilds the island numbers, island list and all land and cover totals from scratch. Islands
    /// are numbered from 1 in row-major order of their first cell, and each land cell not yet
    /// numbered starts a new flood fill.
    /// </summary>
    void FindIslands()
    {
        landIslandNumbers = new int[GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT];
        islands = new List<IslandData>();
        int islandNumber = 1;
        landTotal = 0;
        blueCoverTotal = 0;
        redCoverTotal = 0;
        landEnergyTotal = 0;
        blueEnergyTotal = 0;
        redEnergyTotal = 0;
        for (int ii = 0; ii < GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT; ii++)
        {
            if (landData[ii] != 0)
            {
                if (landIslandNumbers[ii] == 0)
                {
                    IslandData id = new IslandData(islandNumber);
                    islands.Add(id);
                    FloodFillFindIsland(ii, id);
                    islandNumber++;
                }
            }

        }
    }

    /// <summary>
    /// Breadth-first fill over orthogonally connected cells with nonzero land. Cells are marked
    /// visited when enqueued, so each one is processed once. Processing a cell records its island
    /// number, size, cell list and totals, and adds it to the edge sets by the same rule
    /// UpdateEdgeStatus uses, with neighbours counted only if they are land. The fill stops after
    /// maxG cells. A fresh visited array the size of the grid is allocated for every island.
    /// </summary>
    public void FloodFillFindIsland(int startCell, IslandData id)
    {
        Queue<int> queue = new Queue<int>();
        int cell, cX, cY, border, land, B, uf;
        int total = 0;
        int maxG = 9999999;
        bool[] visited = new bool[landData.Length];
        cX = startCell % GameSpace.GRID_WIDTH;
        cY = startCell / GameSpace.GRID_WIDTH;

        if (cX < 0 || cY < 0 || cX >= GameSpace.GRID_WIDTH || cY >= GameSpace.GRID_HEIGHT)
            return;
        if (landData[cX + cY * GameSpace.GRID_WIDTH] == 0)
            return;

        visited[startCell] = true;
        queue.Enqueue(startCell);

        do
        {
            cell = queue.Dequeue();
            total++;
            cX = cell % GameSpace.GRID_WIDTH;
            cY = cell / GameSpace.GRID_WIDTH;
            landIslandNumbers[cell] = id.islandNumber;
            id.islandSize++;
            id.islandCells.Add(cell);
            landTotal++;
            land = landData[cell];
            landEnergyTotal += land;
            uf = landCoveredData[cell];
            if (uf < 0)
            {
                blueCoverTotal++;
                blueEnergyTotal += land;
            }
            else if (uf > 0)
            {
                redCoverTotal++;
                redEnergyTotal += land;
            }


            //FINDING EDGES
            //check left

            border = (cX - 1) + cY * GameSpace.GRID_WIDTH;
            // The cX > 0 test keeps the left neighbour from wrapping onto the previous row; the
            // other three directions guard their own edges the same way.
            if (cX > 0 && landData[border] != 0)
            {
                B = landCoveredData[border];
                if (!metallicTerrain[land])
                {
                    if (uf == 0)
                    {
                        if (B > 0)
                        {
                            id.edgesRed.Add(cell);
                        }
                        else if (B < 0)
                        {
                            id.edgesBlue.Add(cell);
                        }
                    }
                    else if (uf > 0)
                    {
                        if (B < 0)
                        {
                            id.edgesBlue.Add(cell);
                        }
                    }
                    else if (uf < 0)
                    {
                        if (B > 0)
                        {
                            id.edgesRed.Add(cell);
                        }
                    }
                }

                if (!visited[border])
                {
                    visited[border] = true;
                    queue.Enqueue(border);
                }
            }

            ////check right
            border = (cX + 1) + cY * GameSpace.GRID_WIDTH;
            if (cX < GameSpace.GRID_WIDTH - 1 && landData[border] != 0)
            {
                B = landCoveredData[border];
                if (!metallicTerrain[land])
                {
                    if (uf == 0)
                    {
                        if (B > 0)
                        {
                            id.edgesRed.Add(cell);
                        }
                        else if (B < 0)
                        {
                            id.edgesBlue.Add(cell);
                        }
                    }
                    else if (uf > 0)
                    {
                        if (B < 0)
                        {
                            id.edgesBlue.Add(cell);
                        }
                    }
                    else if (uf < 0)
                    {
                        if (B > 0)
                        {
                            id.edgesRed.Add(cell);
                        }
                    }
                }
                if (!visited[border])
                {
                    visited[border] = true;
                    queue.Enqueue(border);
                }
            }


            ////check up
            border = cX + (cY - 1) * GameSpace.GRID_WIDTH;
            if (cY > 0 && landData[border] != 0)
            {
                B = landCoveredData[border];
                if (!metallicTerrain[land])
                {
                    if (uf == 0)
                    {
                        if (B > 0)
                        {
                            id.edgesRed.Add(cell);
                        }
                        else if (B < 0)
                        {
                            id.edgesBlue.Add(cell);
                        }
                    }
                    else if (uf > 0)
                    {
                        if (B < 0)
                        {
                            id.edgesBlue.Add(cell);
                        }
                    }
                    else if (uf < 0)
                    {
                        if (B > 0)
                        {
                            id.edgesRed.Add(cell);
                        }
                    }
                }
                if (!visited[border])
                {
                    visited[border] = true;
                    queue.Enqueue(border);
                }
            }

            ////check down
            border = cX + (cY + 1) * GameSpace.GRID_WIDTH;
            if (cY < GameSpace.GRID_HEIGHT - 1 && landData[border] != 0)
            {
                B = landCoveredData[border];
                if (!metallicTerrain[land])
                {
                    if (uf == 0)
                    {
                        if (B > 0)
                        {
                            id.edgesRed.Add(cell);
                        }
                        else if (B < 0)
                        {
                            id.edgesBlue.Add(cell);
                        }
                    }
                    else if (uf > 0)
                    {
                        if (B < 0)
                        {
                            id.edgesBlue.Add(cell);
                        }
                    }
                    else if (uf < 0)
                    {
                        if (B > 0)
                        {
                            id.edgesRed.Add(cell);
                        }
                    }
                }
                if (!visited[border])
                {
                    visited[border] = true;
                    queue.Enqueue(border);
                }
            }
        }
        while (queue.Count > 0 && total < maxG);

    }

    /// <summary>
    /// Copies the given levels into the existing array, so the source must not be longer than the
    /// grid. This bypasses SetLand: cover, terraform, structures and block counts are untouched,
    /// while totalAvailableRemnant gains the share of every loaded cell. All quads are redrawn
    /// before any normals so that neighbouring levels are already in place. Islands are then
    /// rebuilt at once rather than on the next Update, and the meshes are rebuilt last.
    /// </summary>
    public void SetLandData(int[] landData )
    {
        landData.CopyTo( this.landData, 0);
        for (int ii = 0; ii < landData.Length; ii++)
        {
            int landVal = landData[ii];
            if (landVal > 1)
            {
                totalAvailableRemnant += (landVal - 1);
            }
        }
        for (int index = 0; index < landData.Length; index++)
        {
            int cX = index % GameSpace.GRID_WIDTH;
            int cY = index / GameSpace.GRID_WIDTH;
            SetSubmeshQuadNEW(cX, cY);
        }

        for (int index = 0; index < landData.Length; index++)
        {
            int cX = index % GameSpace.GRID_WIDTH;
            int cY = index / GameSpace.GRID_WIDTH;
            UpdateSubmeshNormalTextures(cX, cY);
        }

        FindIslands();

        UpdateSubmeshes();
    }
    /// <summary>
    /// Zeroes all cover and both cover block arrays directly, without SetCovered. FindIslands then
    /// recomputes the cover totals and clears every edge set. The quads and normals are redrawn,
    /// but UpdateMesh is not called here.
    /// </summary>
    public void ClearMire()
    {
        for (int index = 0; index < landCoveredData.Length; index++)
        {
            landCoveredData[index] = 0;
        }
        for (int index = 0; index < landCoveredRedLargeData.Length; index++)
        {
            landCoveredRedLargeData[index] = 0;
        }
        for (int index = 0; index < landCoveredBlueLargeData.Length; index++)
        {
            landCoveredBlueLargeData[index] = 0;
        }
        for (int index = 0; index < landData.Length; index++)
        {
            int cX = index % GameSpace.GRID_WIDTH;
            int cY = index / GameSpace.GRID_WIDTH;
            SetSubmeshQuadNEW(cX, cY);
        }

        for (int index = 0; index < landData.Length; index++)
        {
            int cX = index % GameSpace.GRID_WIDTH;
            int cY = index / GameSpace.GRID_WIDTH;
            UpdateSubmeshNormalTextures(cX, cY);
        }
        FindIslands();
    }

    /// <summary>
    /// Does nothing without a "Land" compound. "L" is required; "MT", "LCD" and "TD" are optional,
    /// and a missing one leaves the current array in place. An "MT" byte array longer than six
    /// entries would overrun metallicTerrain. Block counts and the remnant total are added onto
    /// their current values, so the block arrays need to start at zero.
    /// </summary>
    public void ReadData(Tag baseTag)
    {
        if (!((TagCompound)baseTag).Contains("Land"))
            return;
        TagCompound t = (TagCompound)((TagCompound)baseTag)["Land"];
        if (t.Contains("MT"))
        {
            byte[] temp = (byte[])t["MT"];
            for (int ii = 0; ii < temp.Length; ii++)
            {
                metallicTerrain[ii] = temp[ii] != 0;
            }
        }
        landData = (int[])t["L"];
        if (t.Contains("LCD"))
            landCoveredData = (int[])t["LCD"];
        if (t.Contains("TD"))
            terraformData = (int[])t["TD"];

        for (int index = 0; index < landCoveredData.Length; index++)
        {
            int cX = index % GameSpace.GRID_WIDTH;
            int cY = index / GameSpace.GRID_WIDTH;
            // cX is always below GRID_WIDTH because it comes from a modulo. The test really
            // matters when a saved array is longer than the grid, since it skips rows past
            // GRID_HEIGHT.
            if (cX < GameSpace.GRID_WIDTH && cY < GameSpace.GRID_HEIGHT && cX >= 0 && cY >= 0)
            {
                int lcX = cX / GameSpace.LARGEGRID_CELLSIZE;
                int lcY = cY / GameSpace.LARGEGRID_CELLSIZE;
                int cv = landCoveredData[index];
                if (cv > 0)
                {
                    landCoveredRedLargeData[lcX + lcY * GameSpace.LARGEGRID_WIDTH]++;
                }
                else if (cv < 0)
                {
                    landCoveredBlueLargeData[lcX + lcY * GameSpace.LARGEGRID_WIDTH]++;
                }
            }
        }
        for (int index = 0; index < landData.Length; index++)
        {
            int cX = index % GameSpace.GRID_WIDTH;
            int cY = index / GameSpace.GRID_WIDTH;
            if (cX < GameSpace.GRID_WIDTH && cY < GameSpace.GRID_HEIGHT && cX >= 0 && cY >= 0)
            {
                int lcX = cX / GameSpace.LARGEGRID_CELLSIZE;
                int lcY = cY / GameSpace.LARGEGRID_CELLSIZE;
                int landVal = landData[index];
                if (landVal > 1)
                {
                    totalAvailableRemnant += (landVal - 1);
                }
                if (terraformData[index] > 0)
                {
                    terraformLargeData[lcX + lcY * GameSpace.LARGEGRID_WIDTH]++;
                }
            }
        }

        // All quads are redrawn before any normals, then islands and meshes are rebuilt
        // immediately, just as in SetLandData.
        for (int index = 0; index < landData.Length; index++)
        {
            int cX = index % GameSpace.GRID_WIDTH;
            int cY = index / GameSpace.GRID_WIDTH;
            if (cX < GameSpace.GRID_WIDTH && cY < GameSpace.GRID_HEIGHT && cX >= 0 && cY >= 0)
            {
                SetSubmeshQuadNEW(cX, cY);
            }
        }

        for (int index = 0; index < landData.Length; index++)
        {
            int cX = index % GameSpace.GRID_WIDTH;
            int cY = index / GameSpace.GRID_WIDTH;
            if (cX < GameSpace.GRID_WIDTH && cY < GameSpace.GRID_HEIGHT && cX >= 0 && cY >= 0)
            {
                UpdateSubmeshNormalTextures(cX, cY);
            }
        }

        FindIslands();

        UpdateSubmeshes();
    }

    /// <summary>
    /// Saves the metallic flags as 0/1 bytes along with the level, cover and terraform grids. The
    /// block counts and totals are not stored, because ReadData rebuilds them.
    /// </summary>
    public void WriteData(TagCompound baseTag)
    {
        TagCompound t = new TagCompound();
        byte[] temp = new byte[metallicTerrain.Length];
        for (int ii = 0; ii < temp.Length; ii++)
        {
            temp[ii] = metallicTerrain[ii] == true ? (byte)1 : (byte)0;
        }
        t.Add("MT", new TagByteArray(temp));
        t.Add("L", new TagIntArray(landData));
        t.Add("LCD", new TagIntArray(landCoveredData));
        t.Add("TD", new TagIntArray(terraformData));

        baseTag.Add("Land", t);
    }


    /// <summary>
    /// One connected land mass produced by the flood fill. It holds the cells of the island and the
    /// edges that each colour can spread into.
    /// </summary>
    public class IslandData
    {
        /// <summary>
        /// 1-based, matching the values stored in landIslandNumbers.
        /// </summary>
        public int islandNumber;

        /// <summary>
        /// Grows in step with islandCells during the flood fill, and CreateEmergents scales the
        /// spawn chance by it.
        /// </summary>
        public int islandSize = 0;
        /// <summary>
        /// Cell indices in flood-fill order; CreateEmergents picks from this list at random.
        /// </summary>
        public List<int> islandCells = new List<int>();
        /// <summary>
        /// Non-metallic cells that are not red and touch a red neighbour; the enemy side's
        /// infections spread into these.
        /// </summary>
        public HashSet<int> edgesRed = new HashSet<int>();
        /// <summary>
        /// Non-metallic cells that are not blue and touch a blue neighbour; the other side's
        /// infections spread into these.
        /// </summary>
        public HashSet<int> edgesBlue = new HashSet<int>();

        public IslandData(int islandNumber)
        {
            this.islandNumber = islandNumber;
        }

        public string ToString()
        {
            return "Island: " + islandNumber + " size[" + islandSize + "]";
        }
    }
}
