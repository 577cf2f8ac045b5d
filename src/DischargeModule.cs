/*
 * Each game tick, a ship weapon picks the nearest opposing stunner within range, turns its barrel
 * toward it, draws a lightning bolt to it, deals a small fixed damage and spends ammo for the
 * shot. GameUpdate decides whether to fire and records the outcome in the firing flag. The
 * per-frame Update reads that flag to start or stop a single looping sound handle, which
 * DestroyModule also stops. Init sets footprint, cost and ammo capacity before handing off to the
 * base Init.
 */
using NBT.Tags;
using UnityEngine;

public class DischargeModule : Module
{
	public GameObject barrel;
	public Lightning lightning;

    [System.NonSerialized]
    public const int FIRE_RANGE = 40;

	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.DISCHARGE);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.DISCHARGE);
	
	private float DAMAGE_RATE = 0.010000001f;
	private float AMMO_USE = 0.2f;
	
	private AudioObject lightningSound = null;
	
	private bool firing = false;
	
	/// <summary>
	/// Range is in grid cells; an installed amp gem adds 15, so 40 becomes 55.
	/// </summary>
	public int ACTUAL_FIRE_RANGE
	{
		get
		{
			int r = FIRE_RANGE;
			if (commandModule.IsAmpGemInstalled()) r += 15;
			return r;
		}
	}
	
	public override bool isBuilding
	{
		get { return base.isBuilding; }
		set
		{
			base.isBuilding = value;
            // The barrel is hidden while the module is being built and shown once building ends.
            barrel.SetActive(!isBuilding);
		}
	}
	
	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY)
	{
		footprintWidth = WIDTH;
		footprintHeight = HEIGHT;
		
		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.DISCHARGE];
		
		// Capacity equals one shot's cost, so at most one shot is held, and the module fires only
		// when that shot is fully stocked.
		MAX_AMMO = AMMO_USE;
		
		base.Init(shipPlan, anchorCellX, anchorCellY);
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		// All five conditions must hold to fire; otherwise the bolt is cleared and firing is
		// reset, which stops the sound on the next frame.
		if (!isBuilding && ammo >= AMMO_USE && !overLand && commandModule.dischargeMode && commandModule.stunnedCount == 0)
		{
			int FRC = ACTUAL_FIRE_RANGE;
			
			UnitManager target = FindTarget(FRC);
			if (target != null)
			{
				float diffX = target.transform.position.x - this.transform.position.x;
				float diffY = target.transform.position.y - this.transform.position.y;
				
				float angle = Mathf.Atan2(diffY, diffX);
				
				// Atan2 returns radians, converted here to degrees for the z rotation; a target
				// straight above gives pi/2, so 90 degrees.
				barrel.transform.eulerAngles = new Vector3(0, 0, 180 / Mathf.PI * angle);
				
				// The bolt starts 5 units out along the aim direction from the module centre, and
				// both ends are converted into the module's local space before drawing.
				Vector3 point0 = transform.InverseTransformPoint(transform.position.x + Mathf.Cos(angle) * 5, transform.position.y + Mathf.Sin(angle) * 5, 0);
				Vector3 point1 = transform.InverseTransformPoint(target.transform.position.x, target.transform.position.y, 0);
				
				// Clearing before drawing leaves a single bolt per tick.
				lightning.ClearBolts();
				lightning.DrawBolt(point0.x, point0.y, point1.x, point1.y);
				
				target.Damage(DAMAGE_RATE);
				
				firing = true;
				
				ammo -= AMMO_USE;
			}
			else
			{
				lightning.ClearBolts();
				
				firing = false;
			}
		}
		else
		{
			lightning.ClearBolts();
			
			firing = false;
		}
	}
	
	public void Update()
	{
		HandleSound();
	}
	
	private void HandleSound()
	{
		if (!GameSpace.instance.paused && firing && !dead)
		{
			// The sound is started once and its handle kept; a null handle means nothing is
			// playing.
			if (lightningSound == null)
			{
				lightningSound = AudioController.Play("Lightning");
			}
		}
		else
		{
			if (lightningSound != null)
			{
				lightningSound.Stop();
				lightningSound = null;
			}
		}
	}
	
	public override void DestroyModule(bool editMode=false)
	{
		base.DestroyModule(editMode);
		
		if (lightningSound != null)
		{
			lightningSound.Stop();
			lightningSound = null;
		}
	}
	
	private UnitManager FindTarget(int FRC)
	{
		// Range is turned from cells into world units and squared, so distances compare without
		// square roots; with a GRID_SIZE of 10, 40 cells give 400 units, squared 160000.
		int FIRE_RANGE_CELLS = FRC * GameSpace.GRID_SIZE;
		int FIRE_RANGE_CELLS2 = FIRE_RANGE_CELLS * FIRE_RANGE_CELLS;
		float dist2 = float.MaxValue;
		UnitManager u = null;
		
		foreach (Stunner stunner in GameSpace.instance.stunners)
		{
			// Only stunners on the other side are candidates.
			if (stunner.enemy == enemy) continue;
			
			float x = stunner.transform.position.x - this.transform.position.x;
			float y = stunner.transform.position.y - this.transform.position.y;
			
			float d2 = x * x + y * y;
			// Keeps the closest stunner inside range, and an equal distance keeps the one found
			// first; null comes back when none qualifies.
			if (d2 <= FIRE_RANGE_CELLS2 && d2 < dist2)
			{
				dist2 = d2;
				u = stunner;
			}
		}
		
		return u;
	}
	
	public override string GetDataName()
	{
		return ShipPlan.ModuleType.DISCHARGE.ToString();
	}
	
	public override void ReadData(Tag tag)
	{
		base.ReadData(tag);
	}
	
	public override TagCompound WriteData()
	{
		TagCompound tag = base.WriteData();
		return tag;
	}
}
