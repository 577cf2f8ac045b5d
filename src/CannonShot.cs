/*
 * Pooled cannon projectile that moves in a straight line by moveSpeed per game update, aimed at
 * where a particle or another projectile is predicted to be. GetCannonShot reuses a shot from
 * cannonShotPoolStack or instantiates the prefab, and DestroyProjectile parks the shot off-screen
 * and pushes it back, so Init and InitInternal must reset per-flight state. Each update the shot
 * ages, releases its target once the predicted impact time has passed, fades its point light,
 * moves and checks collisions in the surrounding 3x3 grid cells. A collision that uses up its
 * health pushes nearby particles outward before the shot returns to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class CannonShot : Projectile
{
	public const float moveSpeed = 4.0f;
	/// <summary>
	/// Lifetime in game updates; at 4 units per update a shot travels at most 1200 units.
	/// </summary>
	const int maxAge = 300;
	/// <summary>
	/// Hit radius against particles; opposing cannon shots use three times this, 12 units.
	/// </summary>
	const float detonateDistance = 4.0f;
	const float explosiveForce = 0.4f;

	Vector3 velocity;
	ParticleBase target;
	float timeToImpact;

	public Light pointLight;

	/// <summary>
	/// Over 60 updates the light range shrinks from MAX_LIGHT_RANGE to 75% of it; at lightFade 30
	/// it is 10 × 0.75 + 0.25 × 10 × 0.5 = 8.75. The light is then switched off.
	/// </summary>
	const float LIGHT_FADE_TIME = 60;
	float lightFade = LIGHT_FADE_TIME;
	float MAX_LIGHT_RANGE = 10.0f;

	const bool poolable = true;

	[System.NonSerialized]
	public bool fromFighter = false;

	[System.NonSerialized]
	public bool createTrail = false;
	Trail lastTrail;

	public tk2dSprite sprite;
	float rotationRate;
	
	public static CannonShot GetCannonShot(Vector3 startPos, bool enemy)
	{
		CannonShot cannonShot = null;
		
		// A pooled shot was marked dead and moved away by DestroyProjectile, so its state and
		// position are restored here.
		if (GameSpace.instance.cannonShotPoolStack.Count > 0)
		{
			cannonShot = GameSpace.instance.cannonShotPoolStack.Pop();
			cannonShot.dead = false;
			cannonShot.transform.position = startPos;
			cannonShot.enemy = enemy;
			
			cannonShot.Init();
		} else
		{
			GameObject obj = Object.Instantiate(GameSpace.instance.cannonShotPrefab, startPos, Quaternion.identity) as GameObject;
			
			cannonShot = obj.GetComponent<CannonShot>();
			cannonShot.enemy = enemy;
			
			cannonShot.Init();
		}

		return cannonShot;
	}
	
	public override void Start ()
	{
		base.Start();
		
		if (GameSettings.pointLights == true)
			pointLight.gameObject.SetActive(true);

		rotationRate = Random.Range(20,30);
		if (Random.Range(0,1000) <500) 
		{
			rotationRate = - rotationRate;
		}
	}
	
	protected override void Init()
	{
		base.Init();

		if (GameSettings.pointLights == true)
			pointLight.gameObject.SetActive(true);
		
		// This re-adds the shot to units, undoing its removal in DestroyProjectile; the UID entry
		// is added only when absent.
		GameSpace.instance.units.Add(this);
		
		if (GameSpace.instance.unitUIDTable.ContainsKey(this.UID) == false)
			GameSpace.instance.unitUIDTable[this.UID] = this;
		
		// DestroyProjectile hid the renderer, so it is turned back on here.
		GetComponent<Renderer>().enabled = true;
	}

	/// <summary>
	/// This aims at a projectile, using its movement since the last update (position minus
	/// lastPosition) as its velocity. timeToImpact receives the predicted flight time, and the shot
	/// registers in the target's targeting list. The returned aim vector is not normalized.
	/// </summary>
	public Vector2 Init(Projectile target)
	{
		projectileTarget = target;
		projectileTarget.targeting.Add(this);

		Vector2 predict = Util.PredictiveTarget(new Vector2(transform.position.x, transform.position.y), new Vector2(target.transform.position.x, target.transform.position.y),
		                                  moveSpeed, new Vector2(target.transform.position.x - target.lastPosition.x, target.transform.position.y - target.lastPosition.y),
		                                  out timeToImpact);

		Vector2 dirVec = predict - new Vector2(transform.position.x, transform.position.y);

		sprite.SetSprite("cannonshot_defense");

		InitInternal(dirVec);

		return dirVec;
	}

	/// <summary>
	/// Same aiming as the projectile overload, but against a particle's position and lastPosition,
	/// with the normal sprite.
	/// </summary>
	public Vector2 Init(ParticleBase target)
	{
		this.target = target;
		target.targeting.Add(this);
		
		Vector2 predict = Util.PredictiveTarget(new Vector2(transform.position.x, transform.position.y), new Vector2(target.position.x, target.position.y),
		                                        moveSpeed, new Vector2(target.position.x - target.lastPosition.x, target.position.y - target.lastPosition.y),
		                                        out timeToImpact);
		
		Vector2 dirVec = predict - new Vector2(transform.position.x, transform.position.y);

		sprite.SetSprite("cannonshot");

		InitInternal(dirVec);

		return dirVec;
	}

	/// <summary>
	/// This fires in a given direction without registering a target.
	/// </summary>
	public void InitWithDelta(Vector2 delta)
	{
		sprite.SetSprite("cannonshot");
		InitInternal(delta);
	}

	void InitInternal(Vector2 dirVec)
	{
		this.selectable = false;
		// Normalizing keeps the speed at moveSpeed however far the aim point is; for example,
		// dirVec (3,4) gives velocity (2.4,3.2).
		velocity = dirVec.normalized * moveSpeed;
		// Atan2 gives the heading in radians, and the factor converts it to the degrees
		// eulerAngles expects.
		transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(dirVec.y, dirVec.x) * 57.29578f);
		isBuilding = false;
		maxHealth = 1.0f;
		health = 1.0f;
		createTrail = false;
		// Health reaching zero does not destroy the shot by itself; CheckCollision calls
		// DestroyProjectile instead.
		destroyOnZeroHealth = false;
		lastTrail = null;
		if (enemy)
			sprite.color = new Color(1f, 0.6f, explosiveForce);
		else
			sprite.color = Color.white;
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate ();

		if (updateCount >= maxAge)
		{
			DestroyProjectile();
			return;
		}

		// Five updates after the predicted impact, the shot drops its targets, and a defensive
		// shot reverts to the normal sprite.
		if (updateCount > timeToImpact + 5)
		{
			if (target != null)
				target.targeting.Remove(this);
			
			if (projectileTarget != null)
			{
				projectileTarget.targeting.Remove(this);
				projectileTarget = null;

				sprite.SetSprite("cannonshot");
			}
			
			target = null;
		}

		if (pointLight.gameObject.activeSelf == true)
		{
			pointLight.range = MAX_LIGHT_RANGE * 0.75f + 0.25f * (MAX_LIGHT_RANGE * (lightFade/LIGHT_FADE_TIME));
			lightFade --;
			if (lightFade <= 0)
			{
				lightFade = 0;
				pointLight.gameObject.SetActive(false);
			}
		}

		transform.position += velocity;
		
		CheckCollision();

		// Passing lastTrail chains each trail segment to the previous one.
		if (createTrail == true && GameSettings.trails == true)
			lastTrail = GameSpace.instance.trails.GetTrailAsStream(transform, lastTrail);
		else
			lastTrail = null;
	}

	void CheckCollision()
	{
		// The grid cell is found by truncating division of the position by GRID_SIZE.
		int gameSpaceX = (int)(transform.position.x / GameSpace.GRID_SIZE);
		int gameSpaceY = (int)(transform.position.y / GameSpace.GRID_SIZE);

		bool collisionOccurred = false;

		int collisionChecks = 0;

		bool enemyCannon = false;

		for (int y = -1; y < 2; y++)
		{
			for (int x = -1; x < 2; x++)
			{
				int checkGameSpaceX = gameSpaceX + x;
				int checkGameSpaceY = gameSpaceY + y;

				if (checkGameSpaceX < 0 || checkGameSpaceY < 0 || checkGameSpaceX >= GameSpace.GRID_WIDTH || checkGameSpaceY >= GameSpace.GRID_HEIGHT)
					continue;

				//Check particles
				List<ParticleBase> particleList = Particles.instance.particleGrid[checkGameSpaceX + checkGameSpaceY * GameSpace.GRID_WIDTH];

				for (int i = particleList.Count - 1; i >= 0; i--)
				{
					// Particles on the same side as the shot are skipped.
					if (particleList[i].enemy == enemy)
						continue;

					if (MyMath.Distance2D(transform.position, particleList[i].position) <= detonateDistance)
					{
						Particle particle = particleList[i] as Particle;

						// Health is copied first, so each side is damaged by the other's health
						// from before the exchange.
						float copyHealth = health;
						Damage(particle.health);
						particle.Damage(copyHealth);

						if (health <= 0)
						{
							collisionOccurred = true;
							break;
						}

						// After the sixth hit, further matches in this cell are ignored.
						collisionChecks++;

						if (collisionChecks > 5)
							break;
					}
				}

				// Opposing cannon shots are checked only by shots aimed at a projectile, and only
				// if no particle hit has used up this shot.
				if (collisionOccurred == false && projectileTarget != null)
				{
					//Check cannon shots
					List<Projectile> projectileList = GameSpace.instance.projectileGrid[checkGameSpaceX + checkGameSpaceY * GameSpace.GRID_WIDTH];
					
					for (int i = projectileList.Count - 1; i >= 0; i--)
					{
						Projectile p = projectileList[i];
						
						if (p.enemy == enemy)
							continue;
						
						if (p is CannonShot == false)
							continue;
						
						if (MyMath.Distance2D(transform.position, p.transform.position) <= detonateDistance * 3)
						{
							float copyHealth = health;
							Damage(p.health);
							p.Damage(copyHealth);

							// The other shot is returned to the pool as soon as its health is
							// gone, with an optional small explosion.
							if (p.health <= 0)
							{
								p.DestroyProjectile();

								//playercannon vs playercannon explosion
								if (GameSettings.smallExplosions)
									GameSpace.instance.TKexplosionObjectPool.GetObject(p.transform.position);
							}

							if (health <= 0)
							{
								collisionOccurred = true;
								// This marks the cannon-on-cannon case for the sound and explosion
								// after the blast.
								enemyCannon = true;
								break;
							}
							
							collisionChecks++;
							
							if (collisionChecks > 5)
								break;
						}
					}
				}

				if (collisionOccurred == false)
				{
					// Resetting the counter gives virtual particle hits their own limit of six.
					collisionChecks = 0;
					
					//Check virtual particles
					List<ParticleBase> virtualList = Particles.instance.virtualParticleGrid[checkGameSpaceX + checkGameSpaceY * GameSpace.GRID_WIDTH];
					
					for (int i = virtualList.Count - 1; i >= 0; i--)
					{
						if (virtualList[i].enemy == enemy)
							continue;

						if (MyMath.Distance2D(transform.position, virtualList[i].position) <= detonateDistance)
						{
							VirtualParticle particle = virtualList[i] as VirtualParticle;

							float copyHealth = particle.health;

							if (particle.particleType == Particle.ParticleType.FREE)
							{
								Debug.Log ("Case 1 that doesn't happen");
								particle.Damage (1.00001f);
							}
							else if (particle.commandModule != null)
							{
								// A command-module particle is hit by the weapon for 4, and the
								// shot then takes 1 damage, its full health from InitInternal.
								float damage = 4;
								particle.HitByWeapon(damage);
								copyHealth = 1;
							}
							else if (fromFighter == true)
							{
								// Fighter shots strip 0.35 armour or deal 0.35 of their health;
								// other shots strip 1.0001 armour or deal their full health. The
								// shot then takes the particle's prior health as damage.
								if (particle.armorValue > 0.0f)
									particle.armorValue -= 0.35f;
								else
									particle.Damage(0.35f * health);
							}
							else if (particle.armorValue > 0.0f)
								particle.armorValue -= 1.0001f;
							else
								particle.Damage(health);
							
							Damage (copyHealth);

							if (health <= 0)
							{
								collisionOccurred = true;

								if (GameSettings.smallExplosions)
									GameSpace.instance.TKexplosionObjectPool.GetObject(transform.position);

								break;
							}
							
							collisionChecks++;
							
							if (collisionChecks > 5)
								break;
						}
					}
				}
			}
		}

		// A spent shot pushes particles in the nearby cells away from its position with a one-time
		// force of magnitude force.
		if (collisionOccurred == true)
		{
			int upgradeLevel = 0;

			float force = explosiveForce;
			if (upgradeLevel > 0) //Cannon Force Upgrade
				force *= 2;
		
			int gridCheck = 2;
			if (upgradeLevel > 1) //Cannon Area Upgrade
				gridCheck = 3;

			for (int y = -gridCheck; y < gridCheck * 2; y++)
			{
				for (int x = -gridCheck; x < gridCheck * 2; x++)
				{
					int checkGameSpaceX = gameSpaceX + x;
					int checkGameSpaceY = gameSpaceY + y;
					
					if (checkGameSpaceX < 0 || checkGameSpaceY < 0 || checkGameSpaceX >= GameSpace.GRID_WIDTH || checkGameSpaceY >= GameSpace.GRID_HEIGHT)
						continue;

					List<ParticleBase> particleList = Particles.instance.particleGrid[checkGameSpaceX + checkGameSpaceY * GameSpace.GRID_WIDTH];
					for (int i = particleList.Count - 1; i >= 0; i--)
					{
						Vector3 moveDir = particleList[i].position - transform.position;

						// The cos and sin of the heading give a unit direction scaled by force;
						// for example, a particle offset (3,4) gains (0.24,0.32).
						float angle = Mathf.Atan2(moveDir.y, moveDir.x);

						(particleList[i] as Particle).oneTimeForce += new Vector3(Mathf.Cos(angle) * force, Mathf.Sin(angle) * force);
					}
				}
			}

			if (enemyCannon == true)
			{
				AudioController.Play("CannonOnCannonExplosion");
				
				//playercannon vs enemycannon explosion
				if (GameSettings.smallExplosions)
					GameSpace.instance.TKexplosionObjectPool.GetObject(transform.position);
			}

			DestroyProjectile();
		}
	}

	public override void DestroyProjectile ()
	{
		// Leaving the targeting lists means the targets no longer count this shot.
		if (target != null)
			target.targeting.Remove(this);

		if (projectileTarget != null)
			projectileTarget.targeting.Remove(this);

		base.DestroyProjectile();

		dead = true;

		if (pointLight != null && pointLight.gameObject.activeSelf == true)
			pointLight.gameObject.SetActive(false);
		
		// The shot is parked at x -10000 with its renderer off instead of being destroyed, and
		// per-flight fields are cleared so GetCannonShot can reuse it.
		transform.position = new Vector3(-10000f, 0f, 0f);
		GetComponent<Renderer>().enabled = false;
		target = null;
		updateCount = 0;
		fromFighter = false;
		lastTrail = null;

		GameSpace.instance.units.Remove(this);

		if (GameSpace.instance.unitUIDTable.ContainsKey(this.UID) == true)
			GameSpace.instance.unitUIDTable.Remove(this.UID);

		GameSpace.instance.cannonShotPoolStack.Push(this);
	}
	
	public override string GetDataName()
	{
		return "CannonShot";
	}
	
	public override void ReadData (NBT.Tags.Tag tag)
	{
		base.ReadData (tag);
		
		// L, V and T are required keys. cT and F are optional, because WriteData writes them only
		// when true.
		lightFade = (float)tag["L"];
		velocity = (Vector3)tag["V"];
		timeToImpact = (float)tag["T"];

		if ((tag as NBT.Tags.TagCompound).Contains("cT"))
			createTrail = !((byte)tag["cT"] == 0);

		if ((tag as NBT.Tags.TagCompound).Contains("F"))
			fromFighter = true;

		// The tag is kept so ReadDataLate can resolve the target particle from its UID under "t".
		lateData = tag;
	}
	
	public override void ReadDataLate ()
	{
		base.ReadDataLate ();

		if ((lateData as NBT.Tags.TagCompound).Contains("t"))
			target = Particles.instance.GetParticleByUIDLoad ((int)lateData["t"]);
		
		// Clearing lateData releases the tag once the target is resolved.
		lateData = null;
	}
	
	public override NBT.Tags.TagCompound WriteData ()
	{
		NBT.Tags.TagCompound tag = base.WriteData();

		tag.Add("L", new NBT.Tags.TagFloat(lightFade));
		tag.Add("V", new NBT.Tags.TagVector3(velocity));
		tag.Add("T", new NBT.Tags.TagFloat(timeToImpact));

		// Only true is written, so the stored byte is always 1.
		if (createTrail)
			tag.Add("cT", new NBT.Tags.TagByte(createTrail ? (byte)1 : (byte)0));

		if (fromFighter)
			tag.Add ("F", new NBT.Tags.TagByte(1));
		
		return tag;
	}
}
