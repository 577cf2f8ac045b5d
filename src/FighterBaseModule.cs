/*
 * A ship module that spawns a fixed number of fighters when built and steers them toward a target
 * point. Every 15 ticks, while fighters mode is on and the ship is not stunned, it computes a
 * distance-weighted centre of nearby hostile particles relative to its own cell and turns that
 * into a world-space target marked by a crosshair sprite. The weaponsTarget setter owns the
 * crosshair, and an x of float.MinValue means no target. Fighters are saved by UID and the
 * particle centre is saved as well, so the target is rebuilt on load.
 */
using UnityEngine;
using NBT.Tags;
using System.Collections.Generic;

public class FighterBaseModule : Module
{
	public const int FIRE_RANGE = 80;
	
	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.FIGHTERBASE);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.FIGHTERBASE);
	
	public Vector2 particleCenter;
	private SpriteRenderer weaponsTargetSprite;
	private int FIGHTER_COUNT = 2;
	
	private HashSet<Fighter> fighters = new HashSet<Fighter>();
	
	/// <summary>
	/// An x of float.MinValue marks no target.
	/// </summary>
	private Vector2 _weaponsTarget = new Vector2(float.MinValue, float.MinValue);
	public Vector2 weaponsTarget
	{
		get { return _weaponsTarget; }
		set
		{
			_weaponsTarget = value;
			
			if (_weaponsTarget.x == float.MinValue)
			{
				if (weaponsTargetSprite != null)
				{
					// A destroyed Unity object compares equal to null, so the next real target
					// creates a fresh crosshair.
					GameObject.Destroy(weaponsTargetSprite.gameObject);
				}
			}
			else
			{
				if (weaponsTargetSprite == null)
				{
					// The crosshair is created on the first real target and is only moved after
					// that.
					weaponsTargetSprite = GameObject.Instantiate(GameSpace.instance.crossHairsPrefab).GetComponent<SpriteRenderer>();
				}
				
				weaponsTargetSprite.transform.position = new Vector3(_weaponsTarget.x, _weaponsTarget.y, -5);
			}
		}
	}
	
	public int ACTUAL_FIRE_RANGE
	{
		get
		{
			int r = FIRE_RANGE;
			
			return r;
		}
	}
	
	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY)
	{
		footprintWidth = WIDTH;
		footprintHeight = HEIGHT;
		
		MAX_AMMO = 10;
		
		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.FIGHTERBASE];
		
		base.Init(shipPlan, anchorCellX, anchorCellY);
	}
	
	public override bool isBuilding
	{
		get { return base.isBuilding; }
		set
		{
			base.isBuilding = value;

			if (value)
			{
				// Swaps between the building sprite and the finished sprite.
				this.GetComponent<tk2dSprite>().SetSprite("ModuleFighterBaseBuilding");
			}
			else
			{
				this.GetComponent<tk2dSprite>().SetSprite("ModuleFighterBase");
			}
		}
	}
	
	public override void BuildComplete()
	{
		base.BuildComplete();
		
		// Each build completion spawns FIGHTER_COUNT fighters, which take the module's side and
		// keep a reference back to it.
		for (int i = 0; i < FIGHTER_COUNT; ++i)
		{
			Fighter fighter = GameObject.Instantiate(GameSpace.instance.fighterPrefab).GetComponent<Fighter>();
			
			fighter.enemy = enemy;
			fighter.ownerModule = this;
			
			fighters.Add(fighter);
		}
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		bool modeOn = commandModule.fightersMode;
		
		if (modeOn && commandModule.stunnedCount == 0)
		{
			// The target is recomputed only on every 15th update and stays unchanged in between.
			if (updateCount % 15 == 0)
			{
				particleCenter = FindParticlesCenter(FIRE_RANGE);
				
				SetWeaponsTarget();
			}
		}
		else
		{
			// When the mode is off or the ship is stunned, the target and its crosshair are
			// cleared.
			weaponsTarget = new Vector2(float.MinValue, float.MinValue);
		}
	}
	
	private void SetWeaponsTarget()
	{
		// A zero centre counts as no target, including when hostile particles balance out exactly
		// around the module.
		if (particleCenter.x != 0 || particleCenter.y != 0)
		{
			// Turns the cell offset into the world position at the middle of that cell.
			weaponsTarget = new Vector2(
				this.transform.position.x + particleCenter.x * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF,
				this.transform.position.y + particleCenter.y * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);
		}
		else
		{
			weaponsTarget = new Vector2(float.MinValue, float.MinValue);
		}
	}
	
	private Vector2 FindParticlesCenter(int R)
	{
		int myCellX = cellX;
		int myCellY = cellY;
		
		int pCount = 0;
		float totalNormalizer = 0;
		float cellXTotal = 0;
		float cellYTotal = 0;
		
		// Scans the square of cells within R of the module, clipped to the grid, and keeps only
		// cells inside the circle of radius R.
		for (int j = myCellY - R; j <= myCellY + R; ++j)
		{
			for (int i = myCellX - R; i <= myCellX + R; ++i)
			{
				if (i < 0 || j < 0 || i >= GameSpace.GRID_WIDTH || j >= GameSpace.GRID_HEIGHT) continue;
				
				float xDiff = i - myCellX;
				float yDiff = j - myCellY;
				
				float dist2 = xDiff * xDiff + yDiff * yDiff;
				
				if (dist2 <= R * R)
				{
					List<ParticleBase> particles = GameSpace.instance.particles.particleGrid[i + j * GameSpace.GRID_WIDTH];
					
					int n = particles.Count;
					// Only the first particle in a cell is checked; if it is a NORMAL particle of
					// the other side, the whole cell's count is used as its weight.
					if (n > 0 && particles[0] is Particle && (particles[0] as Particle).interactionType == Particle.InteractionType.NORMAL && particles[0].enemy != enemy)
					{
						float normalizer = 1;
						
						pCount += n;
						
						// Weight falls off as 1/d^4, so near clusters dominate. Example: a cell at
						// distance 2 weighs 1/16, one at distance 4 weighs 1/256. At the module's
						// own cell dist2 is 0, so the default weight is kept.
						if (dist2 > 0) normalizer = 1 / (dist2 * dist2);
						
						totalNormalizer += n * normalizer;
						cellXTotal += (i - myCellX) * n * normalizer;
						cellYTotal += (j - myCellY) * n * normalizer;
					}
					
					// Virtual particles belonging to the other side also pull the centre.
					if (GameSpace.instance.particles.virtualParticleGrid[i + j * GameSpace.GRID_WIDTH].Count > 0)
					{
						List<ParticleBase> particles2 = GameSpace.instance.particles.virtualParticleGrid[i + j * GameSpace.GRID_WIDTH];
						
						n = particles2.Count;
						// Comparing with !enemy selects the opposite side.
						if (n > 0 && particles2[0].enemy == !enemy)
						{
							// In the module's own cell these get a weight of 0.1 instead of 1;
							// elsewhere the same distance falloff applies.
							float normalizer = .1f;
							
							pCount += n;
							
							if (dist2 > 0) normalizer = 1 / (dist2 * dist2);
							
							totalNormalizer += n * normalizer;
							cellXTotal += (i - myCellX) * n * normalizer;
							cellYTotal += (j - myCellY) * n * normalizer;
						}
					}
				}
			}
		}
		
		// With nothing weighted the result is the zero vector, which SetWeaponsTarget reads as no
		// target.
		if (totalNormalizer <= 0) return new Vector2(0, 0);
		
		// Weighted mean offset: 2 particles at (2,0) weighing 1/16 each plus 1 at (0,4) weighing
		// 1/256 give a total of 33/256, so x = 64/33, about 1.94, and y = 4/33, about 0.12.
		return new Vector2(cellXTotal / totalNormalizer, cellYTotal / totalNormalizer);
	}
	
	public override void DestroyModule(bool editMode=false)
	{
		// The crosshair lives outside the module, so it is removed first.
		if (weaponsTargetSprite != null)
		{
			GameObject.Destroy(weaponsTargetSprite.gameObject);
		}
		
		base.DestroyModule(editMode);
	}
	
	//write and read from tag
	public override string GetDataName()
	{
		return ShipPlan.ModuleType.FIGHTERBASE.ToString();
	}
	
	public override void ReadData(Tag tag)
	{
		base.ReadData(tag);
		
		// The F key is present only when fighters existed at save time, and each entry is a UID
		// looked up through GameSpace.
		if (((TagCompound)tag).Contains("F"))
		{
			TagList fs = (TagList)tag["F"];
			
			foreach (Tag f in fs)
			{
				fighters.Add((Fighter)GameSpace.instance.GetUnitByUID((int)f));
			}
		}
		
		// Only the centre is stored, so the target and crosshair are rebuilt from it.
		particleCenter = (Vector2)tag["P"];
		SetWeaponsTarget();
	}
	
	public override TagCompound WriteData()
	{
		TagCompound tag = base.WriteData();
		
		if (fighters.Count > 0)
		{
			TagList fs = new TagList((byte)1);
			
			foreach (Fighter f in fighters)
			{
				fs.Add(new TagInt(f.UID));
			}
			
			tag.Add("F", fs);
		}
		
		tag.Add("P", new TagVector2(particleCenter));
		
		return tag;
	}
}
