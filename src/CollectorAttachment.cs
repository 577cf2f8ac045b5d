/*
 * Feeds energy to the central core from a circle of grid cells around the attachment. On each game
 * update, once the piece is built and a core is reachable, the collected amount is added to the
 * core and to GameSpace's production total. The circle is marked in a private cache when a core
 * appears, and cleared when the core is lost or the attachment is destroyed.
 */
using UnityEngine;

public class CollectorAttachment : PieceAttachment {
	[System.NonSerialized]
	public int RANGE = 7;
	private float ENERGY_CELL_PRODUCTION = 0.0001f;

	/// <summary>
	/// Square of egcWidth by egcWidth flags indexed by offset from the collector's cell as (dx +
	/// RANGE) + (dy + RANGE) * egcWidth, so with RANGE 7 the offsets -7..7 map to 0..14.
	/// </summary>
	private bool[] energyGridCache;
	private bool deployed;

	private int egcWidth;
	protected override void Start ()
	{
		base.Start ();
		CreateEnergyGridCache();
	}

	public override void BuildComplete ()
	{
		base.BuildComplete ();
	}

	public override void GameUpdate ()
	{
		base.GameUpdate ();

		if(dead)
			return;

		CentralCore c = parent.GetCentralCore();
		if(c != null)
		{
			if(!isBuilding)
			{
				float energyProd = GetEnergyCollection();
				c.energy += energyProd;
				GameSpace.instance.collectorEnergyProduction += energyProd;
			}
		}

		if(c == null){
			if(deployed)
			{
				UndeployEnergyGrid();
			}
		}else if(!deployed && !isBuilding){
			DeployEnergyGrid();
		}

	}

	private float GetEnergyCollection()
	{
		if(!deployed)
		{
			return 0;
		}

		float getEnergy = 0;

		int radius = RANGE;
		int ip, py;
		int sy = cellY - radius;
		int fy = cellY + radius;
		int sx = cellX - radius;
		int fx = cellX + radius;

		try{

			for(py = sy; py < fy; py++)
			{
				for(ip = sx; ip < fx; ip++)
				{
					if(ip >= 0 && py >= 0 && ip < GameSpace.GRID_WIDTH && py < GameSpace.GRID_HEIGHT)
					{
						if(energyGridCache[(ip-cellX) + radius + (py-cellY+radius)*egcWidth])
						{
						}
					}
				}
			}
		}catch(System.Exception)
		{
			Debug.Log("COLLECTION ERROR: " + cellX + " " + cellY + " " + deployed);
		}
		
		return getEnergy;
	}

	private void CreateEnergyGridCache()
	{
		if(energyGridCache != null)
			return;

		// Sized once from RANGE, so RANGE has to stay fixed after Start. With RANGE 7, egcWidth is
		// 15 and the cache holds 225 flags.
		egcWidth = RANGE*2 + 1;
		energyGridCache = new bool[egcWidth*egcWidth];

		for(int i = 0; i < energyGridCache.Length; i++)
		{
			energyGridCache[i] = false;
		}
	}

	public void UndeployEnergyGrid()
	{
		if(!deployed)
			return;

		deployed = false;
		
		int radius = RANGE;
		int ip, py;
		int sy = cellY - radius;
		int fy = cellY + radius;
		int sx = cellX - radius;
		int fx = cellX + radius;
		
		for(py = sy; py < fy; py++)
		{
			for(ip = sx; ip < fx; ip++)
			{
				if(ip >= 0 && py >= 0 && ip < GameSpace.GRID_WIDTH && py < GameSpace.GRID_HEIGHT)
				{
					if(energyGridCache[(ip-cellX) + radius + (py-cellY+radius)*egcWidth])
					{
						energyGridCache[(ip-cellX) + radius + (py-cellY+radius)*egcWidth] = false;
					}
				}
			}
		}
	}

	public void DeployEnergyGrid()
	{
		if(dead)
			return;

		if(deployed)
		{
			return;
		}
		UndeployEnergyGrid();
		deployed = true;
		
		int radius = RANGE;
		int ip, py;
		int sy = cellY - radius;
		int fy = cellY + radius;
		int sx = cellX - radius;
		int fx = cellX + radius;
		int dx, dy;
		
		for(py = sy; py < fy; py++)
		{
			for(ip = sx; ip < fx; ip++)
			{
				if(ip >= 0 && py >= 0 && ip < GameSpace.GRID_WIDTH && py < GameSpace.GRID_HEIGHT)
				{
					dx = cellX-ip;
					dy = cellY-py;
					int r = dx*dx+dy*dy;
					// Only cells strictly inside the radius are marked: with RANGE 7, an offset of
					// (4, 5) gives 41 and is marked, while (5, 5) gives 50 and is not. Cells off
					// the map are never marked.
					if(r < radius*radius)
					{
						energyGridCache[(ip-cellX) + radius + (py-cellY+radius)*egcWidth] = true;
					}
				}
			}
		}
	}
	
	public override void DestroyAttachment()
	{
		UndeployEnergyGrid();
		base.DestroyAttachment();
	}
}
