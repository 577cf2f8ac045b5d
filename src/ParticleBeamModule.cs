/*
 * A ship weapon that keeps one target: a missile, particle or other enemy within range. Each
 * update it drains ammo, draws a beam line and applies damage. GameUpdate first drops a target
 * that is invalid or out of range, then searches for missiles before any other enemy, then fires
 * if ammo and stun state allow. The beam object is created in Init and destroyed in DestroyModule.
 */
using UnityEngine;

public class ParticleBeamModule : Module {
	public const int FIRE_RANGE = 10;
	public const float DAMAGE_AMT = 0.06666667f;
	public const float PROJECTILE_DAMAGE_AMT = 0.09090909f;
	
	private const float AMMO_USE = 0.033333335f;
	
	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.PARTICLEBEAM);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.PARTICLEBEAM);
	
	public GameObject particleBeamLinePrefab;
	
	/// <summary>
	/// The range in grid cells: the base of 10, plus 3 when the command module has an amp gem
	/// installed.
	/// </summary>
	public int ACTUAL_FIRE_RANGE {
		get {
			int fireRange = FIRE_RANGE;
			
			if (commandModule.IsAmpGemInstalled()) {
				fireRange += 3;
			}
			
			return fireRange;
		}
	}
	
	private object target;
	
	private ParticleBeamLineManager particleBeamLine;
	
	public override void Init (ShipPlan shipPlan, int anchorCellX, int anchorCellY)
	{
		footprintWidth = WIDTH;
		footprintHeight = HEIGHT;

		// Capacity equals one shot's use, so the module holds ammo for at most one shot at a time.
		MAX_AMMO = AMMO_USE;

		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.PARTICLEBEAM];

		base.Init (shipPlan, anchorCellX, anchorCellY);
		
		particleBeamLine = ((GameObject)GameObject.Instantiate (particleBeamLinePrefab)).GetComponent<ParticleBeamLineManager> ();
		particleBeamLine.enabled = false;
	}
	
	public override void GameUpdate ()
	{
		base.GameUpdate ();
		
		if (dead) {
			return;
		}
		
		bool isOverLand = overLand;
		
		int actualRange = ACTUAL_FIRE_RANGE;
		
		int actualBeamRange = actualRange * GameSpace.GRID_SIZE;
		
		// Over land or with lasers off, any target is dropped at once, so the beam line goes out
		// this update.
		if (isOverLand) {
			target = null;
		}
		
		if (!commandModule.lasersMode) {
			target = null;
		}

		if (target != null) {
			if (target is ParticleBase) {
				// The range is compared in squared world units: 10 cells means the target is
				// dropped past (10*GRID_SIZE)^2 squared distance.
				if ((target as ParticleBase).dead || (((ParticleBase)target).position - transform.position).sqrMagnitude > actualBeamRange * actualBeamRange) {
					target = null;
				}
			}
		}
		if (target != null) {
			if (target is Projectile) {
				if ((target as Projectile).dead || ((((Projectile)target).transform.position - transform.position).sqrMagnitude > actualBeamRange * actualBeamRange)) {
					target = null;
				}
			}
		}
		
		// A new target is sought only when firing is possible, and the missile search comes first
		// so incoming missiles take priority over ships.
		if ((!isOverLand && commandModule.stunnedCount == 0 && commandModule.lasersMode) && ammo >= AMMO_USE) {
			
			if (target == null) {
				target = Projectile.FindNearestProjectile(transform.position, actualRange, 0, 0, !enemy, false, false, typeof(Missile));
			}
			
			if (target == null) {
				target = Ship.FindNearestEnemy (transform, actualRange, !enemy, false, false);
			}

		}
		
		// A stunned module keeps its target but does not fire, and the beam is hidden in the else
		// branch.
		if ((target != null) && (ammo >= AMMO_USE) && commandModule.stunnedCount == 0) {
			int upgradeCount = 0;

			ammo -= AMMO_USE;
			
			particleBeamLine.enabled = true;
			
			if (target is ParticleBase) {
				particleBeamLine.SetPositions(transform.position, (target as ParticleBase).position, 2.0f);
			} else if (target is Projectile) {
				particleBeamLine.SetPositions(transform.position, (target as Projectile).transform.position, 2.0f);
			}
			
			
			// upgradeCount is always 0 here, so the multiplier is 1 and the damage stays at the
			// base constants.
			float modDAMAGE_AMT = DAMAGE_AMT * (1.0f + (upgradeCount/2.0f));
			float projDAMAGE_AMT = PROJECTILE_DAMAGE_AMT * (1.0f + (upgradeCount/2.0f));
			
			if (target is Particle) {
				(target as Particle).Damage(modDAMAGE_AMT);
			} else if (target is VirtualParticle) {
				// A free particle takes full damage. A particle tied to a command module gets a
				// quarter through HitByWeapon. Otherwise a quarter is taken from armor while any
				// remains, and only then from health.
				if ((target as VirtualParticle).particleType == Particle.ParticleType.FREE) {
					(target as VirtualParticle).Damage(modDAMAGE_AMT);
				} else if (target is VirtualParticle && (target as VirtualParticle).commandModule != null) {
					(target as VirtualParticle).HitByWeapon(modDAMAGE_AMT/4.0f);
				} else if ((target as VirtualParticle).armorValue > 0.0f) {
					(target as VirtualParticle).armorValue -= (modDAMAGE_AMT/4.0f);
				} else {
					(target as VirtualParticle).Damage(modDAMAGE_AMT/4.0f);
				}
			} else if (target is Projectile) {
				(target as Projectile).Damage(projDAMAGE_AMT);
				// A projectile brought to zero health is destroyed here, with a sound and, when
				// small explosions are on, a pooled explosion.
				if ((target as Projectile).health <= 0) {
					if (GameSettings.smallExplosions) {
						GameSpace.instance.TKexplosionObjectPool.GetObject(((Projectile)target).transform.position, false);
					}
					AudioController.Play("CannonOnCannonExplosion");
					(target as Projectile).DestroyProjectile();
				}
			}
		} else {
			particleBeamLine.enabled = false;
		}
	}

	/// <summary>
	/// The beam object was instantiated separately in Init, so it is destroyed here before the base
	/// cleanup.
	/// </summary>
	public override void DestroyModule (bool editMode = false)
	{
		if (particleBeamLine != null) {
			Destroy (particleBeamLine.gameObject);
		}
		base.DestroyModule (editMode);
	}

	#region implemented abstract members of Module
	public override string GetDataName ()
	{
		return ShipPlan.ModuleType.PARTICLEBEAM.ToString();
	}
	#endregion
	#region implemented abstract members of Module


	public override NBT.Tags.TagCompound WriteData ()
	{
		NBT.Tags.TagCompound tc = base.WriteData();
		return tc;
	}
	#endregion
	#region implemented abstract members of Module
	public override void ReadData (NBT.Tags.Tag tag)
	{
		base.ReadData(tag);
	}
	#endregion
}
