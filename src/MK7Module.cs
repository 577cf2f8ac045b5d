/*
 * Runs a rotating triple-barrel turret on a ship. Each update it counts down its recharge and
 * fades its point light. When it is loaded and the command module's mk7sMode allows it, it picks a
 * target angle and turns toward it. GetTargetAngle prefers the nearest opposing doppel or command
 * module and otherwise falls back to the strongest slice of a 64-slice particle pie built from the
 * coarse and fine particle grids. The angle stays cached in targetAngle while the body turns, and
 * is reset to float.MinValue once three shots fire. Recharge, light fade, the cached angle and the
 * body rotation are saved and restored through NBT tags.
 */
using UnityEngine;
using System.Collections.Generic;
using NBT;
using NBT.Tags;

public class MK7Module : Module
{
	/// <summary>
	/// Base range in grid cells: FindDoppel and FindShip scale it by GameSpace.GRID_SIZE, and
	/// ACTUAL_FIRE_RANGE adds 13 with an amp gem, giving 73.
	/// </summary>
	public const int FIRE_RANGE = 60;
	
	public GameObject barrels;
	public GameObject body;
	public Light pointLight;
	
	/// <summary>
	/// Updates between volleys before division by WEAPON_FIRE_MULTIPLE; an amp gem lowers it by 27
	/// to 63.
	/// </summary>
	private int RECHARGE_TIME = 90;
	private int recharge;
	/// <summary>
	/// Ammo spent per volley of three shots; Init sets MAX_AMMO to three volleys' worth, 54.
	/// </summary>
	private float AMMO_USE = 18;
	private float lightFade;
	private float LIGHT_FADE_TIME = 30f;
	private float MAX_LIGHT_RANGE = 20f;
	/// <summary>
	/// Cached aim in radians; float.MinValue means no target, which makes GameUpdate search again.
	/// </summary>
	private float targetAngle = float.MinValue;
	
	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.MK7);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.MK7);
	
	/// <summary>
	/// Read from commandModule.mk7sMode: ON searches doppels, ships and particles; DOPPELS, SHIPS
	/// and DOP_SHIP search only the named kinds; PARTICLES searches only particles; OFF stops
	/// GameUpdate from aiming or firing.
	/// </summary>
	public enum FIRE_MODE
	{
		ON,
		PARTICLES,
		DOPPELS,
		SHIPS,
		DOP_SHIP,
		OFF
	}
	
	/// <summary>
	/// Hides the barrels and body models while the module is being built and shows them once it is
	/// finished.
	/// </summary>
	public override bool isBuilding
	{
		set
		{
			base.isBuilding = value;
			barrels.SetActive(!isBuilding);
			body.SetActive(!isBuilding);
		}
		get
		{
			return base.isBuilding;
		}
	}
	
	/// <summary>
	/// Tests whether mid lies on the arc from start to end, in degrees, by turning mid and end into
	/// offsets from start in [0, 360). For mid 10, start 350, end 20, end becomes 30 and mid
	/// becomes 20, so 20 &lt; 30 gives true. The end point itself is excluded, and an arc whose
	/// start equals its end contains nothing.
	/// </summary>
	public bool IsAngleBetween(float mid, float start, float end)
	{
		mid %= 360;
		start %= 360;
		end %= 360;
		
		end = (end - start) < 0 ? (end - start)+360 : (end - start);
		mid = (mid - start) < 0 ? (mid - start)+360 : (mid - start);
		return (mid < end);
	}

	public int ACTUAL_FIRE_RANGE
	{
		get
		{
			int fr = FIRE_RANGE;
			if (commandModule.IsAmpGemInstalled()) fr += 13;
			return fr;
		}
	}
	
	/// <summary>
	/// Footprint, ammo capacity and build cost are set before base.Init so they are in place when
	/// it runs.
	/// </summary>
	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY)
	{
		footprintWidth = WIDTH;
		footprintHeight = HEIGHT;

		MAX_AMMO = AMMO_USE*3;
		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.MK7];
		
		base.Init(shipPlan, anchorCellX, anchorCellY);
	}
	
	/// <summary>
	/// Spawns one cannon shot for this module's side at shotStartLoc, moving along the unit vector
	/// of targetAngle, with 4 health; it reads the field, so it must run before targetAngle is
	/// cleared.
	/// </summary>
	private void FireCannontShot(Vector3 shotStartLoc)
	{
		CannonShot shot = CannonShot.GetCannonShot(shotStartLoc, enemy);
		shot.InitWithDelta(new Vector2(Mathf.Cos(targetAngle),Mathf.Sin(targetAngle)));
		shot.createTrail = true;
		shot.maxHealth = 4;
		shot.health = 4;
	}
	
	public override void GameUpdate()
    {
		base.GameUpdate();
		
		if (dead)
		{
			return;
		}

		// Keeps the light object's active state matched to GameSettings.pointLights, touching it
		// only when it differs.
		if (GameSettings.pointLights)
		{
			if (!pointLight.gameObject.activeSelf) pointLight.gameObject.SetActive(true);
		}
		else
		{
			if (pointLight.gameObject.activeSelf) pointLight.gameObject.SetActive(false);
		}

		if (pointLight.gameObject.activeSelf)
		{
			// Range shrinks linearly with lightFade, so a lightFade of 15 gives 20 * 15 / 30 = 10;
			// the light is switched off once the count reaches 0.
			pointLight.range = MAX_LIGHT_RANGE * lightFade / LIGHT_FADE_TIME;
			lightFade--;
			if (lightFade <= 0)
			{
				lightFade = 0;
				pointLight.gameObject.SetActive(false);
			}
		}
		
		if (recharge > 0) recharge--;
		
		// Aiming needs all of these: built, recharged, at least one volley of ammo, not over land,
		// mode not OFF and the command module not stunned.
		if (!isBuilding && recharge <= 0 && ammo >= AMMO_USE && !overLand && commandModule.mk7sMode != FIRE_MODE.OFF && commandModule.stunnedCount == 0)
		{			
			// Searches only when no angle is cached, so one target angle is kept for every update
			// of a turn.
			if (targetAngle == float.MinValue)
			{
				int FR = ACTUAL_FIRE_RANGE;
				targetAngle = GetTargetAngle(FR);
			}
			
			if (targetAngle != float.MinValue)
			{
				//Turn body towards target angle
				
				bool fire = false;
				
				// The step is π rad converted to degrees and divided by 30, which is 6 degrees per
				// update. A 90-degree turn takes 14 rotations and then snaps on the 15th update.
				float turnAmountConstant = Mathf.PI;
				// The sign of this difference picks the turn direction below; its size is compared
				// against the step in degrees.
				float angleDif = Util.AngleSpan(body.transform.eulerAngles.z, targetAngle*Mathf.Rad2Deg);
				
				float absAngleDif = angleDif < 0 ? -angleDif : angleDif;
				float turnAmount = turnAmountConstant*Mathf.Rad2Deg/30;
				//within threshold - snap to target and fire
				if (absAngleDif <= turnAmount)
				{
					body.transform.eulerAngles = new Vector3(0,0,targetAngle*Mathf.Rad2Deg);
					fire = true;
				}
				//-rotate
				else if (angleDif < 0)
				{
					body.transform.Rotate(0,0,-turnAmount);
				}
				//+rotate
				else
				{
					body.transform.Rotate(0,0,turnAmount);
				}

				// Barrels copy the body rotation every update, so the two always face the same
				// way.
				barrels.transform.rotation = body.transform.rotation;
				
				if (fire)
				{					
					// With an amp gem this is 90 - 27 = 63; a multiple of 1.5 would then give
					// (int)(63 / 1.5) = 42.
					int rechargeTime = RECHARGE_TIME;
					if (commandModule.IsAmpGemInstalled()) rechargeTime -= 27;					
		            recharge = rechargeTime;
					if (recharge != 1) recharge = (int) (recharge / commandModule.WEAPON_FIRE_MULTIPLE);
					
		            ammo -= AMMO_USE;
		            // offsetX and offsetY form a 4-unit vector perpendicular to the aim. The three
		            // shots start 10 units ahead along the aim, one at the centre and one 4 units
		            // to each side, and all fly parallel.
		            float offsetX = Mathf.Cos(targetAngle+Mathf.PI/2)*4;
		            float offsetY = Mathf.Sin(targetAngle+Mathf.PI/2)*4;
		            float scatter = 10;
		            Vector3 shotStartLoc = new Vector3(transform.position.x + Mathf.Cos(targetAngle)*scatter, transform.position.y + Mathf.Sin(targetAngle)*scatter, transform.position.z);
					FireCannontShot(shotStartLoc);
					shotStartLoc = new Vector3(transform.position.x + Mathf.Cos(targetAngle)*scatter+offsetX, transform.position.y + Mathf.Sin(targetAngle)*scatter+offsetY, transform.position.z);
					FireCannontShot(shotStartLoc);
					shotStartLoc = new Vector3(transform.position.x + Mathf.Cos(targetAngle)*scatter-offsetX, transform.position.y + Mathf.Sin(targetAngle)*scatter-offsetY, transform.position.z);
					FireCannontShot(shotStartLoc);
					AudioController.Play("MK7Fire");
					// Clearing the cache makes the next volley search afresh instead of reusing
					// this angle.
					targetAngle = float.MinValue;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns an angle in radians, or float.MinValue. Doppels and ships are searched only when the
	/// mode allows, and the nearer hit wins, with ties going to the doppel. A kind that was not
	/// searched or not found keeps distance float.MaxValue, so it never wins. Particles are tried
	/// only when neither kind gives a target. For DOP_SHIP with a doppel at 30 and a ship at 20,
	/// the first test fails and the ship's angle is returned.
	/// </summary>
	public float GetTargetAngle(int FR)
	{
		float targetAngle = float.MinValue;
		
		float closestDoppelDist = float.MaxValue;
		float closestShipDist = float.MaxValue;
		
		float doppelAngle = float.MinValue;
		float shipAngle = float.MinValue;
		
		if (commandModule.mk7sMode == FIRE_MODE.ON || commandModule.mk7sMode == FIRE_MODE.DOPPELS || commandModule.mk7sMode == FIRE_MODE.DOP_SHIP)
		{
			doppelAngle = FindDoppel(FR, out closestDoppelDist);
		}
		if (commandModule.mk7sMode == FIRE_MODE.ON || commandModule.mk7sMode == FIRE_MODE.SHIPS || commandModule.mk7sMode == FIRE_MODE.DOP_SHIP)
		{
			shipAngle = FindShip(FR, out closestShipDist);
		}
		
		if (doppelAngle != float.MinValue && closestDoppelDist <= closestShipDist)
		{
			return doppelAngle;
		}
		if (shipAngle != float.MinValue && closestShipDist <= closestDoppelDist)
		{
			return shipAngle;
		}
		
		if (commandModule.mk7sMode == FIRE_MODE.ON || commandModule.mk7sMode == FIRE_MODE.PARTICLES)
		{
			targetAngle = FindParticles(FR);
			if (targetAngle != float.MinValue) return targetAngle;
		}
		
		return float.MinValue;
	}
	
	/// <summary>
	/// Picks the highest-scoring slice among those whose summed health exceeds 6, and returns
	/// float.MinValue if no slice qualifies.
	/// </summary>
	private float FindParticles(int FR)
	{
		CalculateParticlePie(FR);
		int bestIndex = int.MinValue;
		
		float bestValue = float.MinValue;
		int particleThreshold = 6; //must be higher than this to count
		for (int i=0; i<PARTICLE_PIE_SLICES; i++)
		{
			float particlePieValue = particlePie[i];
			if (particlePieHealth[i] > particleThreshold && particlePieValue > bestValue)
			{
				bestValue = particlePieValue;
				bestIndex = i;
			}
		}
		
		//bail out if there are no valid targets
		if (bestIndex < 0)
		{
			return float.MinValue;
		}
		
		float INCREMENT = 360*Mathf.Deg2Rad/PARTICLE_PIE_SLICES;
		// Slice i collects cells from angular chunks i and i+1, spanning i*INCREMENT to
		// (i+2)*INCREMENT, so (i+1)*INCREMENT aims at the middle of that span. INCREMENT is 2π/64,
		// about 5.625 degrees, so slice 9 returns the radian value of 56.25 degrees.
		float returnValue = bestIndex*INCREMENT + INCREMENT;
		return returnValue;
	}
	
	/// <summary>
	/// Scans every doppel not on this module's side for the closest one, comparing squared world
	/// distances against (FR * GRID_SIZE)²; the strict &lt; keeps the first of equally distant
	/// doppels. On a hit, distance gets the real distance; otherwise distance stays float.MaxValue
	/// and float.MinValue is returned.
	/// </summary>
	private float FindDoppel(int FR, out float distance)
	{
		Doppel closestDoppel = null;
		float closestDistSq = float.MaxValue;
		distance = float.MaxValue;
		float FRsq = FR*GameSpace.GRID_SIZE*(FR*GameSpace.GRID_SIZE);
		foreach (Doppel d in GameSpace.instance.doppels)
		{
			if (d.enemy == enemy) continue;
			
			float distX = (d.transform.position.x - transform.position.x);
			float distY = (d.transform.position.y - transform.position.y);
			float distSq = distX*distX + distY*distY;
			if (distSq < closestDistSq && distSq <= FRsq)
			{
				closestDistSq = distSq;
				closestDoppel = d;
			}
		}
		if (closestDoppel != null)
		{
			distance = Mathf.Sqrt(closestDistSq);
			Vector2 target;
			// A negative lastPosition.x skips prediction and aims at the current position.
			// Otherwise the displacement since lastPosition is passed to Util.PredictiveTarget as
			// the target's velocity, to lead it.
			if (closestDoppel.lastPosition.x >= 0)
			{
				float timeToHit;
				target = Util.PredictiveTarget(new Vector2(transform.position.x, transform.position.y), new Vector2(closestDoppel.transform.position.x, closestDoppel.transform.position.y), 4f, new Vector2(closestDoppel.transform.position.x-closestDoppel.lastPosition.x, closestDoppel.transform.position.y-closestDoppel.lastPosition.y), out timeToHit);
			}
			else
			{
				target = new Vector2(closestDoppel.transform.position.x, closestDoppel.transform.position.y);
			}
			float angle = Mathf.Atan2(target.y-transform.position.y, target.x-transform.position.x);
			// Atan2 gives (-π, π]; adding 2π to negative results maps the angle into [0, 2π).
			if (angle < 0) angle = Mathf.PI*2+angle;
			return angle;
		}
		else
		{
			return float.MinValue;
		}
	}
	
	/// <summary>
	/// Runs the same search as FindDoppel over the command modules of the other side, with the same
	/// range, prediction and return values.
	/// </summary>
	private float FindShip(int FR, out float distance)
	{
		CommandModule closestModule = null;
		float closestDistSq = float.MaxValue;
		distance = float.MaxValue;
		float FRsq = FR*GameSpace.GRID_SIZE*(FR*GameSpace.GRID_SIZE);
		foreach (CommandModule c in GameSpace.instance.commandModules)
		{
			if (c.enemy == enemy) continue;
			
			float distX = (c.transform.position.x - transform.position.x);
			float distY = (c.transform.position.y - transform.position.y);
			float distSq = distX*distX + distY*distY;
			if (distSq < closestDistSq && distSq <= FRsq)
			{
				closestDistSq = distSq;
				closestModule = c;
			}
		}
		if (closestModule != null)
		{
			distance = Mathf.Sqrt(closestDistSq);
			Vector2 target;
			if (closestModule.lastPosition.x >= 0)
			{
				float timeToHit;
				target = Util.PredictiveTarget(new Vector2(transform.position.x, transform.position.y), new Vector2(closestModule.transform.position.x, closestModule.transform.position.y), 4f, new Vector2(closestModule.transform.position.x-closestModule.lastPosition.x, closestModule.transform.position.y-closestModule.lastPosition.y), out timeToHit);
			}
			else
			{
				target = new Vector2(closestModule.transform.position.x, closestModule.transform.position.y);
			}
			float angle = Mathf.Atan2(target.y-transform.position.y, target.x-transform.position.x);
			if (angle < 0) angle = Mathf.PI*2+angle;
			return angle;
		}
		else
		{
			return float.MinValue;
		}
	}
	
	private const int PARTICLE_PIE_SLICES = 64;
	private float[] particlePie = new float[PARTICLE_PIE_SLICES];
	private float[] particlePieHealth = new float[PARTICLE_PIE_SLICES];
	/// <summary>
	/// Clears both pie arrays, then visits the square of large cells within includeRadius of the
	/// module. Only cells whose opposing-side coarse count is positive get their fine real or
	/// virtual grid scanned. The parameter hides the FIRE_RANGE constant, so the caller's range,
	/// amp gem included, is used.
	/// </summary>
	private void CalculateParticlePie(int FIRE_RANGE)
	{
		// Converts the range in fine cells to large cells, rounded up so the square covers it; a
		// cell size of 16 would turn 60 into 4, giving a 9 by 9 block.
		int includeRadius = Mathf.CeilToInt((float) FIRE_RANGE / GameSpace.LARGEGRID_CELLSIZE);
		for (int i=0; i<PARTICLE_PIE_SLICES; i++)
		{
			particlePie[i] = 0;
			particlePieHealth[i] = 0;
		}

		int largeX = (int) (transform.position.x/GameSpace.LARGEGRID_SIZE);
		int largeY = (int) (transform.position.y/GameSpace.LARGEGRID_SIZE);
		
		int[] largeGridArray;
		int[] virtArray;
		// An enemy module reads the non-enemy coarse grids and vice versa, so only the opposing
		// side's cells are scanned.
		if (enemy)
		{
			largeGridArray = Particles.instance.particleLargeGrid;
			virtArray = Particles.instance.virtualParticleLargeGrid;
		}
		else
		{
			largeGridArray = Particles.instance.enemyParticleLargeGrid;
			virtArray = Particles.instance.enemyVirtualParticleLargeGrid;
		}

		for (int iy=largeY-includeRadius; iy<=largeY+includeRadius; iy++)
		{
			for (int ix = largeX-includeRadius; ix<=largeX+includeRadius; ix++)
			{				
				if (ix < 0 || iy < 0 || ix >= GameSpace.LARGEGRID_WIDTH || iy >= GameSpace.LARGEGRID_HEIGHT) continue;
				if (largeGridArray[ix+iy*GameSpace.LARGEGRID_WIDTH] > 0)
				{
					CalculateParticlePieFromLarge(FIRE_RANGE, ix, iy, Particles.instance.particleGrid, false);
				}
				if (virtArray[ix+iy*GameSpace.LARGEGRID_WIDTH] > 0)
				{
					CalculateParticlePieFromLarge(FIRE_RANGE, ix, iy, Particles.instance.virtualParticleGrid, true);
				}
			}
		}
	}
	/// <summary>
	/// Scores each fine cell of one large cell by its angle from the module's cell. The angle picks
	/// chunk, and each live particle of the other side within FIRE_RANGE fine cells adds its score
	/// and health to both chunk and chunk - 1. Chunk 0 wraps onto slice 63.
	/// </summary>
	private void CalculateParticlePieFromLarge(int FIRE_RANGE, int largeX, int largeY, List<ParticleBase>[] particles, bool virt)
	{
		int x, y;
		int GRIDW = GameSpace.GRID_WIDTH;
		int GRIDH = GameSpace.GRID_HEIGHT;
		int LARGE_CELLSIZE = GameSpace.LARGEGRID_CELLSIZE;
		int LARGE_DIMS = LARGE_CELLSIZE;
		int cellx = cellX;
		int celly = cellY;
		float INCREMENT = 360*Mathf.Deg2Rad/PARTICLE_PIE_SLICES;
		for (y = 0; y < LARGE_DIMS; ++y) {
			for (x = 0; x < LARGE_DIMS; ++x) { 
				int arrX = largeX * LARGE_CELLSIZE + x;
				int arrY = largeY * LARGE_CELLSIZE + y;
				if (arrX < 0 || arrX >= GRIDW || arrY < 0 || arrY >= GRIDH) continue;
				
				int distX = arrX - cellx;
				int distY = arrY - celly;
				List<ParticleBase> particleList = particles[arrX+arrY*GRIDW];
				int listCount = particleList.Count;
				if (listCount == 0) continue;

				float angle = Mathf.Atan2(distY, distX);
				if (angle < 0) angle = Mathf.PI*2+angle;
				int chunk = (int) (angle/INCREMENT);
				int particlePieIndex = chunk-1;
				if (particlePieIndex < 0) particlePieIndex = PARTICLE_PIE_SLICES-1;

				foreach (ParticleBase p in particleList)
				{
					if (p.dead || p.enemy == enemy) continue;
					float distSq = (distX*distX+distY*distY);
					if (distSq > FIRE_RANGE*FIRE_RANGE) continue;

					// Score falls with the fourth power of distance and is capped at 1. Health 2
					// at distance 10 gives 20000 / 10000 = 2, capped to 1, while at distance 20 it
					// gives 20000 / 160000 = 0.125. Virtual particles then count four times, but
					// health sums stay unweighted.
					float score = (p.health*10000/(distSq*distSq));
					if (score > 1) score = 1;
					if (virt) score *= 4;
					particlePie[chunk] += score;
					particlePie[particlePieIndex] += score;
					particlePieHealth[chunk] += p.health;
					particlePieHealth[particlePieIndex] += p.health;
				}
			}
		}
	}
	
	public override string GetDataName()
	{
		return ShipPlan.ModuleType.MK7.ToString();
	}
	
	/// <summary>
	/// Keys R and L must be present, while tA and bR are optional; the barrels are turned to match
	/// a restored body rotation.
	/// </summary>
	public override void ReadData(Tag tag)
	{
		base.ReadData(tag);
		recharge = tag["R"];
		lightFade = tag["L"];
		if ((tag as TagCompound).Contains("tA"))
		{
			targetAngle = tag["tA"];
		}
		if ((tag as TagCompound).Contains("bR"))
		{
			body.transform.eulerAngles = new Vector3(0,0,tag["bR"]);
			barrels.transform.rotation = body.transform.rotation;
		}
	}
	
	/// <summary>
	/// Always writes all four keys, including a targetAngle of float.MinValue when no target is
	/// cached.
	/// </summary>
	public override TagCompound WriteData()
	{
		TagCompound tag = base.WriteData();
		tag.Add("R", new TagInt(recharge));
		tag.Add("L", new TagFloat(lightFade));
		tag.Add("tA", new TagFloat(targetAngle));
		tag.Add("bR", new TagFloat(body.transform.eulerAngles.z));
		return tag;
	}
}
