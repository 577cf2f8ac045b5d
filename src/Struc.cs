/*
 * Holds one side's structure grid, one int per cell: 0 is empty, 1 to 1000 is placed but unbuilt,
 * and adding 1000 marks the cell built. Value 2/1002 gets armor health, and 1010 to 1017 give
 * directions through GetForce. BuildStruc, Grow and DamageStruc move cells between unbuilt and
 * built through SetStruc, which keeps health, per-block counts, the land mesh and island edge
 * flags in step. When BuildStruc or Grow completes a cell that the opposing Struc holds built,
 * they demote the opponent's cell instead. FindStrucIslands groups connected cells into islands
 * whose edges Grow expands from, and the load methods call it after replacing the grid.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Struc : MonoBehaviour {

	/// <summary>
	/// Full health of an armored cell (value 2 or 1002) and of every other cell. BuildStruc needs
	/// this much progress to finish a cell, and DamageStruc must remove this much to undo it.
	/// </summary>
	private const float ARMOR_HEALTH = 3f;
	private const float NORMAL_HEALTH = 1f;
	
	public const float ARMOR_COST = 3f;
	public const int ARMOR_TIME = 3; // In turns

	/// <summary>
	/// Indexed cellX + cellY*GRID_WIDTH, like every other per-cell array here.
	/// </summary>
	[NonSerialized]
	public int[] strucData = null;
	/// <summary>
	/// For an unbuilt cell this is build progress from 0 up to full health; for a built cell it is
	/// the health remaining.
	/// </summary>
	[NonSerialized]
	public float[] strucHealthData = null;
	/// <summary>
	/// One set per cell, created on the first AddTargetToStruc; null means no object has ever
	/// claimed the cell.
	/// </summary>
	[NonSerialized]
	public HashSet<object>[] targetingStruc;

	/// <summary>
	/// Count of nonzero cells, built or unbuilt, in each LARGEGRID_CELLSIZE square block, indexed
	/// lcx + lcy*LARGEGRID_WIDTH.
	/// </summary>
	[NonSerialized]
	public int[] strucBuiltLargeData = null;

	/// <summary>
	/// Island number per cell, 1-based with 0 for none. It is rebuilt only by FindStrucIslands and
	/// is null until that first runs.
	/// </summary>
	[NonSerialized]
	private int[] strucIslandNumbers = null;
	/// <summary>
	/// Island n is stored at index n-1.
	/// </summary>
	[NonSerialized]
	private List<IslandData> strucIslands = new List<IslandData>();

	/// <summary>
	/// Selects this side's save key and which of GameSpace's two Struc instances counts as the
	/// opponent.
	/// </summary>
	public bool red;

    private void Awake()
	{
		// Allocates every per-cell array except strucIslandNumbers, which waits for
		// FindStrucIslands.
		strucData = new int[GameSpace.GRID_WIDTH*GameSpace.GRID_HEIGHT];
		strucBuiltLargeData = new int[GameSpace.LARGEGRID_WIDTH*GameSpace.LARGEGRID_HEIGHT];
		targetingStruc = new HashSet<object>[GameSpace.GRID_WIDTH*GameSpace.GRID_HEIGHT];
		strucHealthData = new float[GameSpace.GRID_WIDTH*GameSpace.GRID_HEIGHT];
	}

    private void Start()
	{
		
	}

	public void AddTargetToStruc(object obj, int cellX, int cellY)
	{
		// Out-of-range cells are ignored, and the HashSet ignores an object already added.
		if(cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
		{
			return;
		}
		int cidPos = cellX + cellY*GameSpace.GRID_WIDTH;
		HashSet<object> data = targetingStruc[cidPos];
		if(data == null)
		{
			data = new HashSet<object>();
			targetingStruc[cidPos] = data;
		}
		data.Add(obj);
	}
	public void RemoveTargetFromStruc(object obj, int cellX, int cellY)
	{
		if(cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
		{
			return;
		}
		int cidPos = cellX + cellY*GameSpace.GRID_WIDTH;
		HashSet<object> data = targetingStruc[cidPos];
		if(data != null)
		{
			data.Remove(obj);
		}
	}
	public int GetTargetStrucCount(int cellX, int cellY)
	{
		if(cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
		{
			// Both out-of-range cells and cells whose set was never created count as 0.
			return 0;
		}
		int cidPos = cellX + cellY*GameSpace.GRID_WIDTH;
		HashSet<object> data = targetingStruc[cidPos];
		if(data == null)
		{
			return 0;
		}
		return data.Count;
	}

	public void GetNearestStruc(int startX, int startY, int R, bool built, out int X, out int Y)
	{
		// Finds the closest cell within squared distance R*R that matches the filter and that no
		// object targets. With built set, a cell matches if it is built; otherwise it matches if
		// it is unbuilt and nonzero. X and Y are -1 when no cell matches.
		int closestD2 = R*R;
		// X1 is passed as GetNearestStrucLarge's closestD2 and carries the best squared distance
		// from block to block. Starting at int.MaxValue lets the first matching cell win, while
		// the R*R check inside that method still limits the range.
		int X1 = int.MaxValue;
		int X2 = int.MaxValue;
		int Y2 = int.MaxValue;

		// R is divided as a float so the ceiling rounds up. For example, with R=10 and a cell
		// size of 4, searchLR is 3. Blocks at the far edge are reached because the loop runs
		// from -searchLR to +searchLR inclusive.
		int searchLR = Mathf.CeilToInt((float)R/GameSpace.LARGEGRID_CELLSIZE);
		// Integer division maps the start cell to its block; with block size 4, cell 9 lies in
		// block 2.
		int startLX = startX/GameSpace.LARGEGRID_CELLSIZE;
		int startLY = startY/GameSpace.LARGEGRID_CELLSIZE;

		// Only a strictly smaller distance replaces the best, so among ties the first cell scanned
		// wins.
		for(int hi = -searchLR; hi <= searchLR; hi++)
		{
			for(int wi = -searchLR; wi <= searchLR; wi++)
			{
				// Convert SearchList to Large Cell List
				int lcx = startLX+wi;
				int lcy = startLY+hi;
				if(lcx < 0 || lcy < 0 || lcx >= GameSpace.LARGEGRID_WIDTH || lcy >= GameSpace.LARGEGRID_HEIGHT)
				{
					continue;
				}
				GetNearestStrucLarge(lcx, lcy, startX, startY, R, built, ref X1, ref X2, ref Y2);
				
			}
		}
		
		
		// X2 is only written when a cell matches, so int.MaxValue means nothing was found.
		if(X2 != int.MaxValue)
		{
			X = X2;
			Y = Y2;
		}
		else
		{
			X = -1;
			Y = -1;
		}
	}
	// Search a single Large Cell block
	private void GetNearestStrucLarge(int lcx, int lcy, int startX, int startY, int R, bool built, ref int closestD2, ref int X, ref int Y)
	{
		// The per-block count lets a block with no nonzero cell be skipped without reading any of
		// its cells.
		int largeCurrentVal = strucBuiltLargeData[lcx + lcy*GameSpace.LARGEGRID_WIDTH];
		
		// If large cell is empty, ignore it
		if(largeCurrentVal == 0)
		{
			return;
		}
		
		int RSq = R*R;
		int searchX = GameSpace.LARGEGRID_CELLSIZE;
		int searchY = GameSpace.LARGEGRID_CELLSIZE;
		for(int j = 0; j < searchY; j++)
		{
			for(int i = 0; i < searchX; i++)
			{
				
				// spot is a point on the Land
				int spotX = lcx*GameSpace.LARGEGRID_CELLSIZE + i;
				int spotY = lcy*GameSpace.LARGEGRID_CELLSIZE + j;
				// Blocks along the far border can reach past the grid, so those spots are skipped.
				if(spotX < 0 || spotY < 0|| spotX >= GameSpace.GRID_WIDTH || spotY >= GameSpace.GRID_HEIGHT)
				{
					continue;
				}
				
				int dx = spotX-startX;
				int dy = spotY-startY;
				// Distances stay squared integers, so no square root is needed.
				int d2 = dx*dx + dy*dy;
				
				// Optimization, don't even bother to check anything if its just too far away to matter
				if(d2 > RSq)
				{
					continue;
				}
				if(d2 >= closestD2)
				{
					continue;
				}
				
				int currentVal = strucData[spotX + spotY*GameSpace.GRID_WIDTH];
				
				// For example, 1002 matches only when built is true and 2 only when it is false;
				// empty cells never match.
				if( ( built && currentVal > 1000 ) || ( !built && currentVal <= 1000 && currentVal > 0 ) )
				{
					// Make sure that no one is already targeting this
					if(GetTargetStrucCount(spotX, spotY) == 0)
					{
						// If this is the closest point we have found, mark this
						closestD2 = d2;
						X = spotX;
						Y = spotY;
					}
				}
				
				
				
				
				
			}
		}
	}

	public void BuildStruc(int cellX, int cellY, float amt)
	{
		// Only unbuilt cells gain progress; empty, built and out-of-range cells are left alone.
		// With normal health 1 and amt 0.4, progress goes 0.4, 0.8, then 1.2, which is capped to 1
		// and completes the cell.
		int currentVal = GetStruc(cellX, cellY);
		if(currentVal > 0 && currentVal <= 1000)
		{
			int cidPos = cellX + cellY*GameSpace.GRID_WIDTH;
			float MAX_HEALTH;
			if(currentVal == 2)
			{
				MAX_HEALTH = ARMOR_HEALTH;
			}
			else
			{
				MAX_HEALTH = NORMAL_HEALTH;
			}
			
			
			float HP = strucHealthData[cidPos];
			HP += amt;
			
			if(HP > MAX_HEALTH)
			{
				HP = MAX_HEALTH;
			}
			
			strucHealthData[cidPos] = HP;
			
			// If the opponent holds this cell built, only its cell is demoted and this one stays
			// unbuilt at full progress. The next call, still capped at full, then builds it once
			// the opponent no longer holds the cell built.
			if(HP >= MAX_HEALTH)
			{
				int enemyStruc;
				if(red)
				{
					enemyStruc = GameSpace.instance.blueStruc.strucData[cidPos];
				}
				else
				{
					enemyStruc = GameSpace.instance.redStruc.strucData[cidPos];
				}
				if(enemyStruc > 1000)
				{
					if(red)
					{
						GameSpace.instance.blueStruc.SetStruc(cellX, cellY, enemyStruc-1000);
					}
					else
					{
						GameSpace.instance.redStruc.SetStruc(cellX, cellY, enemyStruc-1000);
					}
				}
				else
				{
					SetStruc(cellX, cellY, currentVal+1000);
				}
			}
		}
	}
	
	public int GetStruc(int cellX, int cellY)
	{
		// Out-of-range cells read as 0, so callers treat them as empty.
		if(cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
		{
			return 0;
		}
		
		return strucData[cellX + cellY*GameSpace.GRID_WIDTH];
	}

	public void SetStruc(int cellX, int cellY, int v, bool updateEdges = true)
	{
		// Keeps the block count, health, land mesh and island edge flags consistent with the new
		// value. Out-of-range writes are ignored.
		if(cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
		{
			return;
		}
		
		// You cant store any struc on destroyed land.
		int landCurrentVal = Land.instance.GetLand(cellX, cellY);
		if(landCurrentVal != 0)
		{
			return;
		}
		
		int largeCX = cellX/GameSpace.LARGEGRID_CELLSIZE;
		int largeCY = cellY/GameSpace.LARGEGRID_CELLSIZE;
		
		int strucCurrentVal = strucData[cellX + cellY*GameSpace.GRID_WIDTH];
		// The block count only moves when the value actually changes. It drops by one when a
		// nonzero value is replaced and rises by one when a nonzero value is written, so 5 to 1005
		// leaves it unchanged and 5 to 0 lowers it.
		if(strucCurrentVal != v)
		{
			int largeStrucCurrentVal = strucBuiltLargeData[largeCX + largeCY*GameSpace.LARGEGRID_WIDTH];
			
			if(strucCurrentVal > 0)
			{
				largeStrucCurrentVal--;
			}
			if(v > 0)
			{
				largeStrucCurrentVal++;
			}
			
			strucBuiltLargeData[largeCX + largeCY*GameSpace.LARGEGRID_WIDTH] = largeStrucCurrentVal;
		}
		strucData[cellX + cellY*GameSpace.GRID_WIDTH] = v;
		// Every write resets health: unbuilt values, 0 included, get 0 progress, 1002 gets armor
		// health, and any other built value gets normal health.
		if(v <= 1000)
		{
			strucHealthData[cellX + cellY*GameSpace.GRID_WIDTH] = 0;
		}
		else if(v == 1002)
		{
			strucHealthData[cellX + cellY*GameSpace.GRID_WIDTH] = ARMOR_HEALTH;
		}
		else
		{
			strucHealthData[cellX + cellY*GameSpace.GRID_WIDTH] = NORMAL_HEALTH;
		}
		

		Land.instance.UpdateLandQuad(cellX, cellY, true);
		
		// Check if struc edges (minimum spanning tree) need to be re-calculated
		if(strucCurrentVal == 0 && v != 0 || strucCurrentVal != 0 && v == 0)
		{
			Land.instance.dirty = true;
		}
		
		
		// This is a massive bottleneck. 
		if(updateEdges)
		{
			// The cell and its four neighbours are rechecked because this change can give or take
			// edge status from any of them. This reads strucIslandNumbers, so FindStrucIslands
			// must have run first, and island membership itself is not changed here.
			UpdateEdgeStatus(cellX, cellY);
			UpdateEdgeStatus(cellX-1, cellY);
			UpdateEdgeStatus(cellX+1, cellY);
			UpdateEdgeStatus(cellX, cellY-1);
			UpdateEdgeStatus(cellX, cellY+1);
		}
	}

	public float DamageStruc(int cellX, int cellY, float amt)
	{
		// Only built cells take damage, and the return is the health actually absorbed, min(HP,
		// amt). For example, an armored cell at 3 hit for 5 returns 3 and drops from 1002 to 2,
		// whose health SetStruc resets to 0.
		int currentVal = GetStruc(cellX, cellY);
		if(currentVal > 1000)
		{
			float HP = strucHealthData[cellX + cellY*GameSpace.GRID_WIDTH];
			
			float hpUsed = HP < amt ? HP : amt;
			
			HP -= amt;
			if(HP <= 0)
			{
				SetStruc(cellX, cellY, currentVal-1000);
			}
			else
			{
				strucHealthData[cellX + cellY*GameSpace.GRID_WIDTH] = HP;
			}
			return hpUsed;
		}
		return 0f;
	}
	
	public Vector3 GetForce(int cellX, int cellY)
	{
		float force = 1f;
		int currentVal = GetStruc(cellX, cellY);
		
		// Built values 1010 to 1017 give eight unit vectors 45 degrees apart, counterclockwise
		// from +x; 0.707 is about 1/sqrt(2). Every other value, including out-of-range cells,
		// gives zero.
		if(currentVal < 1010)
		{
			return Vector3.zero;
		}
		
		switch(currentVal)
		{
			case 1010:
				return new Vector3(1*force,0,0);
			case 1011:
				return new Vector3(0.707f*force,0.707f*force,0);
			case 1012:
				return new Vector3(0,1*force,0);
			case 1013:
				return new Vector3(-0.707f*force,0.707f*force,0);
			case 1014:
				return new Vector3(-1*force,0,0);
			case 1015:
				return new Vector3(-0.707f*force,-0.707f*force,0);
			case 1016:
				return new Vector3(0,-1*force,0);
			case 1017:
				return new Vector3(0.707f*force,-0.707f*force,0);
		}
		
		return Vector3.zero;
	}

	////////////////////////////////////////////
	public class IslandData
	{
		/// <summary>
		/// islandSide takes the struc value of the island's first cell. edges holds the indices of
		/// unbuilt cells in the island that touch a built neighbour.
		/// </summary>
		public int islandNumber = 0;
		/// <summary>
		/// Counts every cell the flood fill dequeues, including the empty border cells it labels.
		/// </summary>
		public int islandSize = 0;
		public int islandSide = 0;
		public HashSet<int> edges = new HashSet<int>();
		
		public IslandData(int islandNumber, int side)
		{
			this.islandNumber = islandNumber;
			this.islandSide = side;
		}
		
		public string ToString()
		{
			return "Island: " + islandNumber + " size[" + islandSize + "] edges[" + edges.Count + "]";
		}
	}
	
	///////Struc Island Code//////////
	private void UpdateEdgeStatus(int cellX, int cellY)
	{
		// Recomputes whether one cell is an edge of its island. The cell is first dropped from the
		// edge set, then re-added if it is unbuilt and any of its four neighbours is built. Cells
		// with island number 0 are skipped, so cells placed since the last FindStrucIslands are
		// not tracked.
		if((cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT))
		{
			return;
		}
		
		int newCellX;
		int newCellY;
		int cellPos = cellX+cellY*GameSpace.GRID_WIDTH;
		
		int islandIndex = strucIslandNumbers[cellPos];
		
		if(islandIndex == 0)
		{
			return;
		}
		
		IslandData islandData = strucIslands[islandIndex-1];
		
		islandData.edges.Remove(cellPos);
		
		int currentVal = strucData[cellPos];
		

		newCellX = cellX-1;
		newCellY = cellY;
		if(cellX > 0 && currentVal != 0)
		{
			int newCellPos = newCellX + newCellY*GameSpace.GRID_WIDTH;
			int newCurrentVal = strucData[newCellPos];
			if(currentVal > 0 && currentVal <= 1000 && newCurrentVal > 1000)
			{
				islandData.edges.Add(cellPos);
			}
		}
		
		newCellX = cellX+1;
		newCellY = cellY;
		if(cellX < GameSpace.GRID_WIDTH-1 && currentVal != 0)
		{
			int newCellPos = newCellX + newCellY*GameSpace.GRID_WIDTH;
			int newCurrentVal = strucData[newCellPos];
			if(currentVal > 0 && currentVal <= 1000 && newCurrentVal > 1000)
			{
				islandData.edges.Add(cellPos);
			}
		}
		newCellX = cellX;
		newCellY = cellY-1;
		if(cellY > 0 && currentVal != 0)
		{
			int newCellPos = newCellX + newCellY*GameSpace.GRID_WIDTH;
			int newCurrentVal = strucData[newCellPos];
			if(currentVal > 0 && currentVal <= 1000 && newCurrentVal > 1000)
			{
				islandData.edges.Add(cellPos);
			}
		}
		newCellX = cellX;
		newCellY = cellY+1;
		if(cellY < GameSpace.GRID_HEIGHT-1 && currentVal != 0)
		{
			int newCellPos = newCellX + newCellY*GameSpace.GRID_WIDTH;
			int newCurrentVal = strucData[newCellPos];
			if(currentVal > 0 && currentVal <= 1000 && newCurrentVal > 1000)
			{
				islandData.edges.Add(cellPos);
			}
		}
	
		
		
		
	}
	
	
	public int Grow(int cellX, int cellY)
	{
		// cellX and cellY must be inside the grid, as they index strucData directly. An unbuilt
		// cell is simply built; otherwise the nearest edge of the cell's island is converted. The
		// return is the value that cell now holds or would hold, 1002 whenever armor is involved
		// on either side. It is 0 when there is no island, no edge, or an edge that is no longer
		// unbuilt.
		int cellIndex = cellX + cellY*GameSpace.GRID_WIDTH;
		int currentVal = strucData[cellIndex];
		if(currentVal > 0 && currentVal <= 1000)
		{
			SetStruc(cellX, cellY, currentVal+1000);
			return currentVal+1000;
		}
		
		// Built and empty cells reach this point. Empty cells bordering an island carry its number
		// from the flood fill, so they can grow it too.
		int cellIsland = strucIslandNumbers[cellIndex];
		if(cellIsland < 1)
		{
			return 0;
		}
		IslandData id = strucIslands[cellIsland-1];
		int bestEdge = GetNearestEdge(id, cellX, cellY);
		int bestCellX = bestEdge%GameSpace.GRID_WIDTH;
		int bestCellY = bestEdge/GameSpace.GRID_WIDTH;
		
		
		if(bestEdge != -1)
		{
			int newVal = strucData[bestEdge];
			if(newVal > 0 && newVal <= 1000)
			{
				int enemyStruc;
				if(red)
				{
					enemyStruc = GameSpace.instance.blueStruc.strucData[bestEdge];
				}
				else
				{
					enemyStruc = GameSpace.instance.redStruc.strucData[bestEdge];
				}
				// When the opponent holds that edge built, only the opponent's cell is demoted and
				// this side's cell stays unbuilt.
				if(enemyStruc > 1000)
				{
					if(red)
					{
						GameSpace.instance.blueStruc.SetStruc(bestCellX, bestCellY, enemyStruc-1000);
					}
					else
					{
						GameSpace.instance.redStruc.SetStruc(bestCellX, bestCellY, enemyStruc-1000);
					}
					if(newVal == 2 || enemyStruc == 1002)
					{
						// Armor was already destroyed or was the armor
						// Don't deduct HP
						return 1002;
					}
					else
					{
						return newVal+1000;
					}
				}
				else
				{
					SetStruc(bestCellX, bestCellY, newVal+1000);
					return newVal+1000;
				}
			}
			else
			{
				// An edge entry whose value is no longer unbuilt is logged and yields 0.
				Debug.Log("Grow Error. CurrentVal=" + newVal);
				return 0;
			}
		}
		else
		{
			return 0;
		}
	}
	
	private int GetNearestEdge(IslandData id, int cellX, int cellY)
	{
		// A linear scan by squared distance. It returns -1 for an island with no edges, and among
		// equal distances keeps the first one the HashSet enumerates.
		int bestCell = -1;
		int bestDist = int.MaxValue;
		
		HashSet<int> edges = id.edges;
		foreach(int edge in edges)
		{
			int edgeX = edge%GameSpace.GRID_WIDTH;
			int edgeY = edge/GameSpace.GRID_WIDTH;
			
			int dx = edgeX-cellX;
			int dy = edgeY-cellY;
			
			int d2 = dx*dx + dy*dy;
			
			if(d2 < bestDist)
			{
				bestDist = d2;
				bestCell = edge;
			}
		}
		
		return bestCell;
	}
	
	
	
	public void FindStrucIslands()
	{
		// Discards all island data and relabels from scratch. Each nonzero cell not yet labeled
		// starts a new island, numbered from 1 in index order.
		strucIslandNumbers = new int[GameSpace.GRID_WIDTH*GameSpace.GRID_HEIGHT];
		strucIslands = new List<IslandData>();
		
		int islandNum = 1;
		for(int i = 0; i < GameSpace.GRID_WIDTH*GameSpace.GRID_HEIGHT; i++)
		{
			if(strucData[i] != 0 && strucIslandNumbers[i] == 0)
			{
				IslandData id = new IslandData(islandNum, strucData[i]);
				strucIslands.Add(id);
				FloodFillFindStrucIsland(i, id);
				islandNum++;

			}
		}
	}
	public void FloodFillFindStrucIsland(int startCell, IslandData id)
	{
		// A breadth-first fill over four-way neighbours from a nonzero start cell. Each dequeued
		// cell is labeled with the island number and checked as a possible edge.
		Queue<int> queue = new Queue<int>();
		
		int newPos;
		int newCellX, newCellY;
		int cellX, cellY;
		
		// b counts dequeued cells; the loop ends after max of them even if cells remain queued.
		int b = 0;
		int max = 9999999;
		
		// visited is new for each island, so an empty border cell labeled by one island can be
		// relabeled by a later one.
		bool[] visited = new bool[strucData.Length];
		
		cellX = startCell%GameSpace.GRID_WIDTH;
		cellY = startCell/GameSpace.GRID_WIDTH;
		
		if(cellX >= 0 && cellY >= 0 && cellX < GameSpace.GRID_WIDTH && cellY < GameSpace.GRID_HEIGHT)
		{
			int strucCurrentVal = strucData[cellX + cellY*GameSpace.GRID_WIDTH];
			if(strucCurrentVal != 0)
			{
				visited[startCell] = true;
				queue.Enqueue(startCell);
			}
			else
			{
				// This shouldn't happen
				return;
			}
		}
		else
		{
			return;
		}
		
		do
		{
			newPos = queue.Dequeue();
			b++;
			cellX = newPos%GameSpace.GRID_WIDTH;
			cellY = newPos/GameSpace.GRID_WIDTH;
			
			strucIslandNumbers[newPos] = id.islandNumber;
			id.islandSize++;
			
			// Neighbours are queued whatever their own value, but only nonzero cells look further.
			// The island therefore gains a one-cell ring of empty cells that are labeled and
			// counted without spreading.
			int currentVal = strucData[newPos];
			

			// Add if not visitedMap
			// Visit -1,0
			newCellX = cellX-1;
			newCellY = cellY;
			newPos = newCellX + newCellY*GameSpace.GRID_WIDTH;
			if(cellX > 0 && currentVal != 0)
			{
				int newCurrentVal = strucData[newPos];
				// The current cell is an edge when it is unbuilt and this neighbour is built; the
				// HashSet keeps it only once if several neighbours qualify.
				if(currentVal > 0 && currentVal <= 1000 && newCurrentVal > 1000)
				{
					id.edges.Add(cellX + cellY*GameSpace.GRID_WIDTH);
				}
				
				if(!visited[newPos])
				{
					visited[newPos] = true;
					queue.Enqueue(newPos);
				}
			}
			// Visit +1,0
			newCellX = cellX+1;
			newCellY = cellY;
			newPos = newCellX + newCellY*GameSpace.GRID_WIDTH;
			if(cellX < GameSpace.GRID_WIDTH-1 && currentVal != 0)
			{
				
				int newCurrentVal = strucData[newPos];
				if(currentVal > 0 && currentVal <= 1000 && newCurrentVal > 1000)
				{
					id.edges.Add(cellX + cellY*GameSpace.GRID_WIDTH);
				}
				
				if(!visited[newPos])
				{
					visited[newPos] = true;
					queue.Enqueue(newPos);
				}
			}
			// Visit 0,-1
			newCellX = cellX;
			newCellY = cellY-1;
			newPos = newCellX + newCellY*GameSpace.GRID_WIDTH;
			if(cellY > 0 && currentVal != 0)
			{
				int newCurrentVal = strucData[newPos];
				if(currentVal > 0 && currentVal <= 1000 && newCurrentVal > 1000)
				{
					id.edges.Add(cellX + cellY*GameSpace.GRID_WIDTH);
				}
				
				if(!visited[newPos])
				{
					visited[newPos] = true;
					queue.Enqueue(newPos);
				}
			}
			// Visit 0,+1
			newCellX = cellX;
			newCellY = cellY+1;
			newPos = newCellX + newCellY*GameSpace.GRID_WIDTH;
			if(cellY < GameSpace.GRID_HEIGHT-1 && currentVal != 0)
			{
				int newCurrentVal = strucData[newPos];
				if(currentVal > 0 && currentVal <= 1000 && newCurrentVal > 1000)
				{
					id.edges.Add(cellX + cellY*GameSpace.GRID_WIDTH);
				}
				
				if(!visited[newPos])
				{
					visited[newPos] = true;
					queue.Enqueue(newPos);
				}
			}
		}
		while(queue.Count > 0 && b < max);
	}
	
	
	#region serialization
	public void ClearBuiltStruc()
	{
		// Every value of 1000 or more loses 1000, so 1005 becomes 5, and all health and progress
		// return to 0.
		for(int i = 0; i < strucHealthData.Length; i++)
		{
			strucHealthData[i] = 0;
			int currentVal = strucData[i];
			if(currentVal >= 1000)
			{
				currentVal -= 1000;
				strucData[i] = currentVal;
			}
		}
		// This is safe from batching, since all we are checking is landData that wont change
		for(int i = 0; i < strucData.Length; i++)
		{
			int cellX = i%GameSpace.GRID_WIDTH;
			int cellY = i/GameSpace.GRID_WIDTH;
			Land.instance.SetSubmeshQuadNEW(cellX, cellY);
		}
		for(int i = 0; i < strucData.Length; i++)
		{
			int cellX = i%GameSpace.GRID_WIDTH;
			int cellY = i/GameSpace.GRID_WIDTH;
			Land.instance.UpdateSubmeshNormalTextures(cellX, cellY);
		}
		
		// Islands are relabeled after the values change, since edges depend on which cells are
		// built.
		FindStrucIslands();
		Land.instance.UpdateSubmeshes();
	}
	
	public void SetStrucData(int[] strucData, bool built)
	{
		// The values are copied into the existing array, which must be at least as long.
		strucData.CopyTo(this.strucData, 0);
		strucHealthData = new float[strucData.Length];
		// With built set, every cell's health becomes 1, including empty cells.
		if(built)
		{
			for(int i = 0; i < strucHealthData.Length; i++)
			{
				strucHealthData[i] = 1f;
			}
		}
		 
		for(int i = 0; i < strucData.Length; i++)
		{
			int cellX = i%GameSpace.GRID_WIDTH;
			int cellY = i/GameSpace.GRID_WIDTH;
			int largeCX = cellX/GameSpace.LARGEGRID_CELLSIZE;
			int largeCY = cellY/GameSpace.LARGEGRID_CELLSIZE;
			
			int strucCurrentVal = strucData[i];
			// Block counts are only incremented, never cleared, so they are expected to be zero
			// beforehand.
			if(strucCurrentVal > 0)
			{
				strucBuiltLargeData[largeCX + largeCY*GameSpace.LARGEGRID_WIDTH] ++;
			}
		}
		// This is safe from batching, since all we are checking is landData that wont change
		for(int i = 0; i < strucData.Length; i++)
		{
			int cellX = i%GameSpace.GRID_WIDTH;
			int cellY = i/GameSpace.GRID_WIDTH;
			Land.instance.SetSubmeshQuadNEW(cellX, cellY);
		}
		for(int i = 0; i < strucData.Length; i++)
		{
			int cellX = i%GameSpace.GRID_WIDTH;
			int cellY = i/GameSpace.GRID_WIDTH;
			Land.instance.UpdateSubmeshNormalTextures(cellX, cellY);
		}
		
		FindStrucIslands();
		Land.instance.UpdateSubmeshes();
	}
	

	
	public void ReadData(NBT.Tags.Tag baseTag)
	{
		NBT.Tags.TagCompound tag;
		if(red)
		{
			// If this side's key is absent, nothing changes.
			if(!((NBT.Tags.TagCompound)baseTag).Contains("RedStruc"))
			{
				return;
			}
			tag = (NBT.Tags.TagCompound)baseTag["RedStruc"];
		}
		else
		{
			if(!((NBT.Tags.TagCompound)baseTag).Contains("BlueStruc"))
			{
				return;
			}
			tag = (NBT.Tags.TagCompound)baseTag["BlueStruc"];
		}
		
		// The loaded array replaces strucData. Health keeps its previous values when "SH" is
		// missing.
		strucData = (int[])tag["S"];
		if(tag.Contains("SH"))
		{
			strucHealthData = (float[])tag["SH"];
		}
		// This is safe from batching
		for(int i = 0; i < strucData.Length; i++)
		{
			int cellX = i%GameSpace.GRID_WIDTH;
			int cellY = i/GameSpace.GRID_WIDTH;
			int largeCX = cellX/GameSpace.LARGEGRID_CELLSIZE;
			int largeCY = cellY/GameSpace.LARGEGRID_CELLSIZE;
			
			int strucCurrentVal = strucData[i];
			// As in SetStrucData, block counts are added to, so they should be zero before
			// loading.
			if(strucCurrentVal > 0)
			{
				strucBuiltLargeData[largeCX + largeCY*GameSpace.LARGEGRID_WIDTH] ++;
			}
		}
		// This is safe from batching, since all we are checking is landData that wont change
		for(int i = 0; i < strucData.Length; i++)
		{
			int cellX = i%GameSpace.GRID_WIDTH;
			int cellY = i/GameSpace.GRID_WIDTH;
			Land.instance.SetSubmeshQuadNEW(cellX, cellY);
		}
		for(int i = 0; i < strucData.Length; i++)
		{
			int cellX = i%GameSpace.GRID_WIDTH;
			int cellY = i/GameSpace.GRID_WIDTH;
			Land.instance.UpdateSubmeshNormalTextures(cellX, cellY);
		}
		FindStrucIslands();
		Land.instance.UpdateSubmeshes();
	}
	
	public void WriteData(NBT.Tags.TagCompound baseTag)
	{
		NBT.Tags.TagCompound tagData = new NBT.Tags.TagCompound();
		// "S" and "SH" under RedStruc or BlueStruc are the layout ReadData expects.
		tagData.Add("S", new NBT.Tags.TagIntArray(strucData));
		tagData.Add("SH", new NBT.Tags.TagFloatArray(strucHealthData));
		if(red)
		{
			baseTag.Add("RedStruc", tagData);
		}
		else
		{
			baseTag.Add("BlueStruc", tagData);
		}
	}
	#endregion
}
