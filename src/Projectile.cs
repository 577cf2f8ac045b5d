/*
 * Keeps each projectile registered in a spatial index and searches that index for the nearest
 * eligible projectile. UpdateGrid runs after the base update each tick and once from Init. It
 * moves the projectile between the per-cell lists of projectileGrid and adjusts the per-side
 * counters of the coarser large grid, and DestroyProjectile undoes both. FindNearestProjectile
 * uses those counters to skip empty large cells and lets GetProjectileFromLarge pick the closest
 * fine cell holding a qualifying projectile. It then picks the closest projectile inside that
 * cell. The targeting set is saved as unit UIDs and rebuilt in the late load pass.
 */
using NBT.Tags;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : UnitManager
{
    /// <summary>
    /// Searches skip this projectile while this field refers to a projectile that is not dead; Init
    /// clears it.
    /// </summary>
    [NonSerialized]
    public Projectile projectileTarget;

    /// <summary>
    /// Index into projectileGrid of the list that currently holds this projectile, or -9999 when it
    /// is in none; UpdateGrid and DestroyProjectile use it to remove the projectile from the right
    /// list.
    /// </summary>
    protected int lastGridCell = -9999;
    /// <summary>
    /// Index of the large-grid counter, in the array for this projectile's side, that was last
    /// incremented for it, or -9999 when no counter includes it.
    /// </summary>
    protected int lastLargeGridCell = -9999;

    /// <summary>
    /// Set whose size the searches compare with health when untargeted is requested: once it holds
    /// at least health entries the projectile is skipped. WriteData saves its members by UID and
    /// reads each of them as a UnitManager.
    /// </summary>
    [NonSerialized]
    public HashSet<object> targeting = new HashSet<object>();
    
    public override void GameUpdate()
    {
        base.GameUpdate();
        // UpdateGrid runs after base.GameUpdate, so the grids reflect the position as it stands
        // once the base update has finished.
        UpdateGrid();
    }

    protected virtual void Init()
    {
        // With lastPosition equal to the current position the movement segment is empty, so
        // searches that use maxLineRange skip this projectile until it has moved.
        lastPosition = transform.position;
        
        // Both markers are reset without removing anything, so UpdateGrid treats the projectile as
        // unregistered and only adds it; Init therefore expects the projectile not to be held by
        // any grid cell yet.
        lastGridCell = -9999;
        lastLargeGridCell = -9999;
        UpdateGrid();

        projectileTarget = null;
    }

    /// <summary>
    /// Moves the projectile's entries when its fine or large cell index changes and does nothing
    /// while dead. A position outside a grid leaves the projectile out of that grid, marked -9999,
    /// until it comes back inside.
    /// </summary>
    protected void UpdateGrid()
    {
        if (dead)
        {
            return;
        }
        
        // The int cast truncates toward zero, so a coordinate such as -0.5 * GRID_SIZE still gives
        // cell 0; larger negatives give negative cells, which the bounds checks below reject.
        int cellX = (int)(transform.position.x / GameSpace.GRID_SIZE);
        int cellY = (int)(transform.position.y / GameSpace.GRID_SIZE);

        int largeX = (int)(transform.position.x / GameSpace.LARGEGRID_SIZE);
        int largeY = (int)(transform.position.y / GameSpace.LARGEGRID_SIZE);

        // Row-major indices: if GRID_WIDTH were 100, cell (3, 2) would be 3 + 2 * 100 = 203. They
        // are compared with the markers before any bounds check, so for positions off the grid
        // they only serve to detect a change.
        int cell = cellX + (cellY * GameSpace.GRID_WIDTH);
        int largeCell = largeX + (largeY * GameSpace.LARGEGRID_WIDTH);
        if (cell != lastGridCell)
        {
            if (lastGridCell != -9999)
            {
                // Removing from the old list before adding to the new one keeps the projectile in
                // at most one fine-cell list.
                GameSpace.instance.projectileGrid[lastGridCell].Remove(this);
            }

            if (cellX >= 0 && cellX < GameSpace.GRID_WIDTH && cellY >= 0 && cellY < GameSpace.GRID_HEIGHT)
            {
                GameSpace.instance.projectileGrid[cell].Add(this);
                lastGridCell = cell;
            }
            else
            {
                lastGridCell = -9999;
            }
        }

        if (largeCell != lastLargeGridCell)
        {
            if (lastLargeGridCell != -9999)
            {
                // The side flag picks which counter array to decrement, so enemy has to match the
                // side that was incremented when the projectile was registered.
                if (enemy)
                {
                    int oldEGridCount = GameSpace.instance.enemyProjectileLargeGrid[lastLargeGridCell];
                    oldEGridCount--;
                    // A counter that would fall below zero is held at zero and the event is
                    // logged.
                    if (oldEGridCount < 0)
                    {
                        oldEGridCount = 0;
                        Debug.Log("Negative enemyProjectileLargeGrid[" + lastLargeGridCell + "] =" + oldEGridCount);
                    }
                    GameSpace.instance.enemyProjectileLargeGrid[lastLargeGridCell] = oldEGridCount;
                }
                else
                {
                    int oldGridCount = GameSpace.instance.projectileLargeGrid[lastLargeGridCell];
                    oldGridCount--;
                    if (oldGridCount < 0)
                    {
                        oldGridCount = 0;
                        Debug.Log("Negative projectileLargeGrid[" + lastLargeGridCell + "] =" + oldGridCount);
                    }
                    GameSpace.instance.projectileLargeGrid[lastLargeGridCell] = oldGridCount;
                }
            }

            // Only an in-range large cell is counted; otherwise the marker becomes -9999 so
            // nothing is decremented for it later.
            if (largeX >= 0 && largeX < GameSpace.LARGEGRID_WIDTH
                && largeY >= 0 && largeY < GameSpace.LARGEGRID_HEIGHT)
            {
                if (enemy)
                {
                    GameSpace.instance.enemyProjectileLargeGrid[largeCell]++;
                }
                else
                {
                    GameSpace.instance.projectileLargeGrid[largeCell]++;
                }

                lastLargeGridCell = largeCell;
            }
            else
            {
                lastLargeGridCell = -9999;
            }
        }
    }

    /// <summary>
    /// Removes the projectile from its fine-cell list, decrements its side's large-grid counter and
    /// empties targeting. Resetting lastLargeGridCell to -9999 keeps a second call from
    /// decrementing the counter again.
    /// </summary>
    public virtual void DestroyProjectile()
    {
        if (lastGridCell != -9999)
        {
            GameSpace.instance.projectileGrid[lastGridCell].Remove(this);
        }
        if (lastLargeGridCell != -9999)
        {
            if (enemy)
            {
                int oldEGridCount = GameSpace.instance.enemyProjectileLargeGrid[lastLargeGridCell];
                oldEGridCount--;
                if (oldEGridCount < 0)
                {
                    oldEGridCount = 0;
                    Debug.Log("Negative enemyProjectileLargeGrid[" + lastLargeGridCell + "] =" + oldEGridCount);
                }
                GameSpace.instance.enemyProjectileLargeGrid[lastLargeGridCell] = oldEGridCount;
            }
            else
            {
                int oldGridCount = GameSpace.instance.projectileLargeGrid[lastLargeGridCell];
                oldGridCount--;
                if (oldGridCount < 0)
                {
                    oldGridCount = 0;
                    Debug.Log("Negative projectileLargeGrid[" + lastLargeGridCell + "] =" + oldGridCount);
                }
                GameSpace.instance.projectileLargeGrid[lastLargeGridCell] = oldGridCount;
            }
            lastLargeGridCell = -9999;
        }
        targeting.Clear();
    }

    /// <summary>
    /// Returns the projectile nearest to pos that passes the filters, or null. R and minR are radii
    /// in fine cells, and maxLineRange is a distance in fine cells from the searcher's cell centre
    /// to the projectile's movement segment; zero or less turns that test off. lookForEnemy is the
    /// side to match and ptype, when given, the exact runtime type. particleBeamMode admits only
    /// Missiles not at their maximum speed penalty and Fighters with stored energy.
    /// </summary>
    public static Projectile FindNearestProjectile(Vector3 pos,
        int R, int minR, int maxLineRange, bool lookForEnemy, bool untargeted,
        bool terrainLOS, Type ptype, bool particleBeamMode = false)
    {
        // Number of large-cell rings to scan: if LARGEGRID_CELLSIZE were 8, R = 30 would give
        // ceil(3.75) = 4.
        int LARGE_ARRAY_R = Mathf.CeilToInt((float)R / GameSpace.LARGEGRID_CELLSIZE);

        int chosenX = -1;
        int chosenY = -1;

        // Squared fine-cell distance of the best cell so far, shared with GetProjectileFromLarge
        // through ref; a cell must be strictly closer to replace the current choice, so ties keep
        // the earliest cell scanned.
        int minDist = int.MaxValue;

        // Squared ring radius in large cells, used to drop ring cells outside the circle: for
        // radius 4, offset (4, 0) gives 16 and is kept, while (4, 1) gives 17 and is skipped.
        int R2 = LARGE_ARRAY_R * LARGE_ARRAY_R;
        // Multiplied by GRID_SIZE to turn fine cells into world units, because it is compared with
        // distances between world positions.
        int maxLineRange2 = maxLineRange * GameSpace.GRID_SIZE;

        int largeWidth = GameSpace.LARGEGRID_WIDTH;
        int largeHeight = GameSpace.LARGEGRID_HEIGHT;

        int cellX = (int)(pos.x / GameSpace.GRID_SIZE);
        int cellY = (int)(pos.y / GameSpace.GRID_SIZE);

        int centerX = (int)(pos.x / GameSpace.LARGEGRID_SIZE);
        int centerY = (int)(pos.y / GameSpace.LARGEGRID_SIZE);

        // Per-side occupancy counters; a large cell whose counter for the requested side is zero
        // is never opened.
        int[] largeQArray = GameSpace.instance.projectileLargeGrid;
        int[] largeEArray = GameSpace.instance.enemyProjectileLargeGrid;

        chosenX = -1;
        chosenY = -1;
        int largeX2 = centerX;
        int largeY2 = centerY;
        // The centre large cell is scanned first; if pos lies outside the grid it is skipped, but
        // the rings around it are still visited.
        if (largeX2 >= 0 && largeX2 < largeWidth
            && largeY2 >= 0 && largeY2 < largeHeight)
        {
            if (lookForEnemy)
            {
                if (largeEArray[largeX2 + largeY2 * largeWidth] > 0)
                {
                    GetProjectileFromLarge(cellX, cellY, largeX2, largeY2, lookForEnemy, R, minR, maxLineRange2, untargeted, ref chosenX, ref chosenY, ref minDist, terrainLOS, ptype, particleBeamMode);
                }
            }
            else
            {
                if (largeQArray[largeX2 + largeY2 * largeWidth] > 0)
                {
                    GetProjectileFromLarge(cellX, cellY, largeX2, largeY2, lookForEnemy, R, minR, maxLineRange2, untargeted, ref chosenX, ref chosenY, ref minDist, terrainLOS, ptype, particleBeamMode);
                }
            }
        }

        // The loop runs i <= LARGE_ARRAY_R, so ring LARGE_ARRAY_R itself is scanned too. Ring i
        // covers the top and bottom rows in full, then the side columns without their corners.
        for (int i = 1; i <= LARGE_ARRAY_R; i++)
        {
            for (int x = centerX - i; x <= centerX + i; x++)
            {
                if (x < 0 || x >= largeWidth)
                {
                    continue;
                }

                // The circle test uses large-cell offsets and runs before the row bounds check;
                // the bottom row computed next has the same offset, so one test serves both rows.
                int y = centerY - i;
                int sum = ((x - centerX) * (x - centerX)) + ((y - centerY) * (y - centerY));
                if (sum > R2)
                {
                    continue;
                }

                if (y >= 0 && y < largeHeight)
                {
                    if (lookForEnemy)
                    {
                        if (largeEArray[x + y * largeWidth] > 0)
                        {
                            GetProjectileFromLarge(cellX, cellY, x, y, lookForEnemy, R, minR, maxLineRange2, untargeted, ref chosenX, ref chosenY, ref minDist, terrainLOS, ptype, particleBeamMode);
                        }
                    }
                    else
                    {
                        if (largeQArray[x + y * largeWidth] > 0)
                        {
                            GetProjectileFromLarge(cellX, cellY, x, y, lookForEnemy, R, minR, maxLineRange2, untargeted, ref chosenX, ref chosenY, ref minDist, terrainLOS, ptype, particleBeamMode);
                        }
                    }
                }
                y = centerY + i;
                if (y >= 0 && y < largeHeight)
                {
                    if (lookForEnemy)
                    {
                        if (largeEArray[x + y * largeWidth] > 0)
                        {
                            GetProjectileFromLarge(cellX, cellY, x, y, lookForEnemy, R, minR, maxLineRange2, untargeted, ref chosenX, ref chosenY, ref minDist, terrainLOS, ptype, particleBeamMode);
                        }
                    }
                    else
                    {
                        if (largeQArray[x + y * largeWidth] > 0)
                        {
                            GetProjectileFromLarge(cellX, cellY, x, y, lookForEnemy, R, minR, maxLineRange2, untargeted, ref chosenX, ref chosenY, ref minDist, terrainLOS, ptype, particleBeamMode);
                        }
                    }
                }
            }

            // As for the rows above, the left column's circle test also covers the right column,
            // which has the same offset.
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
                        if (largeEArray[x + y * largeWidth] > 0)
                        {
                            GetProjectileFromLarge(cellX, cellY, x, y, lookForEnemy, R, minR, maxLineRange2, untargeted, ref chosenX, ref chosenY, ref minDist, terrainLOS, ptype, particleBeamMode);
                        }
                    }
                    else
                    {
                        if (largeQArray[x + y * largeWidth] > 0)
                        {
                            GetProjectileFromLarge(cellX, cellY, x, y, lookForEnemy, R, minR, maxLineRange2, untargeted, ref chosenX, ref chosenY, ref minDist, terrainLOS, ptype, particleBeamMode);
                        }
                    }
                }
                x = centerX + i;
                if (x >= 0 && x < largeWidth)
                {
                    if (lookForEnemy)
                    {
                        if (largeEArray[x + y * largeWidth] > 0)
                        {
                            GetProjectileFromLarge(cellX, cellY, x, y, lookForEnemy, R, minR, maxLineRange2, untargeted, ref chosenX, ref chosenY, ref minDist, terrainLOS, ptype, particleBeamMode);
                        }
                    }
                    else
                    {
                        if (largeQArray[x + y * largeWidth] > 0)
                        {
                            GetProjectileFromLarge(cellX, cellY, x, y, lookForEnemy, R, minR, maxLineRange2, untargeted, ref chosenX, ref chosenY, ref minDist, terrainLOS, ptype, particleBeamMode);
                        }
                    }
                }
            }
        }


        // The fine cell was chosen from a projectile that passed every filter. The pick below
        // rechecks those filters, except the per-cell terrain line of sight.
        if (chosenX > -1)
        {
            // chosenX and chosenY are fine-cell coordinates set by GetProjectileFromLarge.
            List<Projectile> list = GameSpace.instance.projectileGrid[chosenX + (chosenY * GameSpace.GRID_WIDTH)];

            int sz = list.Count;
            // A lone entry is returned at once, since it has to be the projectile that qualified
            // the cell.
            if (sz == 1)
                return list[0];
            Projectile chosenp = null;
            float minD = float.MaxValue;
            for (int i = 0; i < sz; i++)
            {
                Projectile p = list[i];
                if (p.enemy == lookForEnemy && !p.dead
                    && !(untargeted && p.targeting.Count >= p.health)
                    && (ptype == null || ptype.Equals(p.GetType()))
                    && (p.projectileTarget == null || p.projectileTarget.dead)
                    && (!particleBeamMode || (p is Missile && !((Missile)p).AtMaxSpeedPenalty()) || (p is Fighter && ((Fighter)p).energyStore > 0f)))
                {
                    Vector2 ppos = new Vector2(p.transform.position.x, p.transform.position.y);
                    Vector2 plast = new Vector2(p.lastPosition.x, p.lastPosition.y);
                    // Same segment test as in GetProjectileFromLarge: a projectile that has not
                    // moved has no segment and is skipped, as is one whose segment passes farther
                    // than maxLineRange2 world units from the searcher's cell centre.
                    if (maxLineRange2 > 0 && (plast == ppos || MyMath.DistanceFromPointToLine(new Vector2((cellX * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF, (cellY * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF), ppos, plast) > maxLineRange2))
                    {
                        continue;
                    }
                    float px = p.transform.position.x - pos.x;
                    float py = p.transform.position.y - pos.y;
                    // Squared world distance to pos itself rather than to a cell centre, so the
                    // choice within the cell uses exact positions.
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
        return null;
    }


    /// <summary>
    /// Scans the LARGEGRID_CELLSIZE by LARGEGRID_CELLSIZE fine cells of one large cell. A fine cell
    /// is considered only if its squared distance from the searcher's cell is below minDist and
    /// lies from minRange² to range². The first projectile in it passing every filter makes it the
    /// new choice through chosenX, chosenY and minDist. Scanning goes on, so a closer cell in the
    /// same large cell can still replace it.
    /// </summary>
    static bool GetProjectileFromLarge(int gameSpaceX, int gameSpaceY, int largeX, int largeY,
        bool lookForEnemy, int range, int minRange, float maxLineRange, bool untargeted,
        ref int chosenX, ref int chosenY, ref int minDist, bool terrainLOS, Type ptype, bool particleBeamMode)
    {
        List<Projectile>[] gridList = GameSpace.instance.projectileGrid;

        // Out-of-range large coordinates are only logged; the fine-cell bounds check below keeps
        // the indexing inside the grid.
        if (largeX < 0 || largeY < 0 || largeX >= GameSpace.LARGEGRID_WIDTH || largeY >= GameSpace.LARGEGRID_HEIGHT)
            Debug.Log("GetProjectileFromLarge out of bounds: " + largeX + " " + largeY);

        int land = 0;
        // The land value at the searcher's cell is read once and passed to every line-of-sight
        // test.
        if (terrainLOS)
            land = Land.instance.GetLand(gameSpaceX, gameSpaceY);

        bool ret = false;

        int gridW = GameSpace.GRID_WIDTH;
        int gridH = GameSpace.GRID_HEIGHT;
        int largeGridCell = GameSpace.LARGEGRID_CELLSIZE;
        int nLargeGrid = largeGridCell;

        int range2 = range * range;
        int minRange2 = minRange * minRange;

        for (int y = 0; y < nLargeGrid; y++)
        {
            for (int x = 0; x < nLargeGrid; x++)
            {
                // Fine-cell coordinates: with cell size 8, large cell (2, 1) covers fine x 16 to
                // 23 and fine y 8 to 15.
                int vx = largeX * largeGridCell + x;
                int vy = largeY * largeGridCell + y;

                if (vx < 0 || vx >= gridW || vy < 0 || vy >= gridH)
                {
                    continue;
                }

                int dx = vx - gameSpaceX;
                int dy = vy - gameSpaceY;
                int sum = (dx * dx) + (dy * dy);
                int n = sum;
                // Example: searcher at (10, 10), range 5, minRange 2. Cell (13, 14) gives 9 + 16 =
                // 25, which lies within 4 to 25, so it is examined if minDist is above 25.
                if (n < minDist && sum <= range2 && sum >= minRange2)
                {
                    List<Projectile> list = gridList[vx + vy * gridW];
                    int sz = list.Count;
                    if (sz > 0)
                    {
                        foreach (Projectile p in list)
                        {
                            if (p.enemy == lookForEnemy && !p.dead)
                            {
                                // Skips a projectile once its targeting set holds at least as many
                                // entries as its health.
                                if (untargeted && p.targeting.Count >= p.health)
                                {
                                    continue;
                                }
                                // Type.Equals compares exact runtime types, so a subclass of ptype
                                // does not match.
                                if (ptype != null && !ptype.Equals(p.GetType()))
                                {
                                    continue;
                                }
                                if (p.projectileTarget != null && !p.projectileTarget.dead)
                                {
                                    continue;
                                }

                                if (particleBeamMode)
                                {
                                    Missile mm = p as Missile;
                                    Fighter ff = p as Fighter;
                                    bool valid = false;
                                    if (mm != null && (mm.AtMaxSpeedPenalty() == false))
                                    {
                                        valid = true;
                                    }
                                    else if (ff != null && (ff.energyStore > 0f))
                                    {
                                        valid = true;
                                    }
                                    if (!valid)
                                    {
                                        continue;
                                    }
                                }

                                // Line of sight is tested to the fine cell, not to the
                                // projectile's exact position.
                                if (terrainLOS && !Land.HasLandLOS(gameSpaceX, gameSpaceY, vx, vy, land))
                                {
                                    continue;
                                }

                                Vector2 pos = new Vector2(p.transform.position.x, p.transform.position.y);
                                Vector2 last = new Vector2(p.lastPosition.x, p.lastPosition.y);
                                if (maxLineRange > 0f && last == pos)
                                {
                                    continue;
                                }
                                // When maxLineRange is zero or less, dist is set to maxLineRange
                                // itself, so the test below always passes.
                                float dist = maxLineRange <= 0f ? maxLineRange : MyMath.DistanceFromPointToLine
                                    (new Vector2((gameSpaceX * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF, (gameSpaceY * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF), pos, last);

                                if (dist <= maxLineRange)
                                {
                                    chosenX = vx;
                                    chosenY = vy;
                                    minDist = n;
                                    ret = true;
                                    // Only the inner loop over projectiles is left: the cell is
                                    // what gets chosen here, and the final pick happens in
                                    // FindNearestProjectile.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// The tag is kept so ReadDataLate can turn the saved UIDs back into units.
    /// </summary>
    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);
        lateData = tag;
    }

    /// <summary>
    /// Adds each unit whose UID in the pTa list is found; a UID with no matching unit is dropped,
    /// and a save without the key leaves targeting unchanged.
    /// </summary>
    public override void ReadDataLate()
    {
        base.ReadDataLate();

        // IDs must be global (unit manager)
        if (((TagCompound)lateData).Contains("pTa"))
        {
            TagList t = (TagList)lateData["pTa"];
            foreach (Tag tt in t)
            {
                UnitManager um = GameSpace.instance.GetUnitByUID((int)tt);
                if (um != null)
                    targeting.Add(um);
            }
        }
    }

    /// <summary>
    /// Writes the UID of each member of targeting under pTa, the key ReadDataLate reads back; the
    /// list is written even when the set is empty.
    /// </summary>
    public override TagCompound WriteData()
    {
        TagCompound base_tag = base.WriteData();

        TagList t = new TagList(TagType.TAG_BYTE);
        foreach (UnitManager um in targeting)
        {
            Tag tag = new TagInt(um.UID);
            t.Add(tag);
        }
        base_tag.Add("pTa", t);
        return base_tag;
    }
}
