/*
 * Pooled fragment projectile that flies in a straight line while spinning and damages opposing
 * particles within detonateDistance in its 3×3 grid neighbourhood. It returns to the pool when its
 * health is gone or it reaches maxAge ticks. GetShrapnel pops a pooled instance or instantiates
 * one, and Init registers it in GameSpace's unit list and UID table. Callers then set its
 * direction with InitWithDelta. DestroyShrapnel undoes that registration, hides the object and
 * pushes it back onto shrapnelPoolStack for the next GetShrapnel.
 */
using UnityEngine;
using System.Collections.Generic;
using NBT.Tags;

public class Shrapnel : UnitManager {
	/// <summary>
	/// Distance moved per game tick. maxAge is a tick count compared with updateCount.
	/// </summary>
	public const float moveSpeed = 1f;
    private const int maxAge = 300;
    
	/// <summary>
	/// Largest 2D distance at which CheckCollision counts a particle as hit.
	/// </summary>
	private const float detonateDistance = 4.0f;
	
    private const bool poolable = true;


    Vector3 velocity = Vector3.zero;

    /// <summary>
    /// Handed back to the trail system each tick so the trail continues as one stream. It is
    /// cleared when trails are off or the shrapnel is recycled.
    /// </summary>
    Trail lastTrail = null;

    float rotationRate = 0;

    [System.NonSerialized]
    public bool createTrail = true; // not for networking, but for effect

	public static Shrapnel GetShrapnel(Vector3 startPos)
    {
        Shrapnel s = null;
        if(GameSpace.instance.shrapnelPoolStack.Count > 0)
        {
            s = GameSpace.instance.shrapnelPoolStack.Pop();
            // A recycled instance is revived in place. DestroyShrapnel already reset its
            // updateCount to zero, so its age starts over.
            s.dead = false;
            s.transform.position = startPos;
            s.Init();
		}
		else
		{
			GameObject so = (GameObject) Instantiate(GameSpace.instance.shrapnelPrefab, startPos, Quaternion.identity);
            s = so.GetComponent<Shrapnel>();
            s.Init();
		}
        return s;
	}

    public override void Start()
    {
        base.Start();

        // Spin is 20 to 29 degrees per tick, since int Random.Range excludes 30, and it is
        // reversed when the roll is below 500 of 1000. Unity calls Start once per component, so a
        // recycled shrapnel keeps the spin it first got.
        rotationRate = Random.Range(20, 30);
        if(Random.Range(0, 1000) < 500)
        {
            rotationRate = -rotationRate;
        }
    }

    public void Init()
	{
		GameSpace.instance.units.Add(this);
        // The UID check keeps an existing table entry from being overwritten.
        if (!GameSpace.instance.unitUIDTable.ContainsKey(UID))
        {
            GameSpace.instance.unitUIDTable[UID] = this;
        }

        // Turns back on the renderer that DestroyShrapnel disabled.
        GetComponent<Renderer>().enabled = true;
    }

    public void InitWithDelta(Vector2 delta)
    {
        selectable = false;
        // Only the direction of delta matters. A zero delta gives zero velocity and, through
        // Atan2(0,0), a heading of 0 degrees.
        velocity = delta.normalized * moveSpeed;

        transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);

        isBuilding = false;
        // With one health point, any hit dealing 1 or more leaves it at zero or below. Removal
        // then happens in CheckCollision through DestroyShrapnel rather than on zero health.
        maxHealth = 1f;
        health = 1f;

        createTrail = true;

        destroyOnZeroHealth = false;

        lastTrail = null;
    }

	
	// in game space
	public override void GameUpdate()
    {
		base.GameUpdate();
            
        // The age check runs first and returns, so an expired shrapnel neither moves nor hits
        // anything on its last tick.
        if(updateCount >= maxAge)
        {
            DestroyShrapnel();
            return;
        }

        Vector3 rot = new Vector3(0, 0, rotationRate);
        transform.Rotate(rot);        
        transform.position += velocity;

        
        // Collision is tested at the new position, after moving.
        CheckCollision();

        if(createTrail && GameSettings.trails)
            lastTrail = GameSpace.instance.trails.GetTrailAsStream(transform, lastTrail);
        else
            lastTrail = null;
	}

	private void CheckCollision()
	{
        // Scans the 3×3 block of cells around the shrapnel's cell and skips cells outside the
        // grid. A particle is hit only if it belongs to the other team and lies within
        // detonateDistance.
        int particleCellX = (int)(transform.position.x / GameSpace.GRID_SIZE);
        int particleCellY = (int)(transform.position.y / GameSpace.GRID_SIZE);

        int removeCount = 0;
        bool selfDestruct = false;

        for (int j = -1; j < 2; j++)
        {
            for (int i = -1; i < 2; i++)
            {
                int fieldCheckCellX = particleCellX + i;
                int fieldCheckCellY = particleCellY + j;

                if (fieldCheckCellX < 0 || fieldCheckCellY < 0 || fieldCheckCellX >= GameSpace.GRID_WIDTH || fieldCheckCellY >= GameSpace.GRID_HEIGHT)
                    continue;
            
                List<ParticleBase> fulls = Particles.instance.particleGrid[fieldCheckCellX + (fieldCheckCellY * GameSpace.GRID_WIDTH)];
                // Iterating from the end keeps the remaining indices valid if the list shrinks
                // during the loop. A real particle costs the shrapnel that particle's health and
                // loses 1 itself.
                for (int u = (fulls.Count - 1); u >= 0; u--)
                {
                    if (fulls[u].enemy != enemy && MyMath.Distance2D(transform.position, fulls[u].position) <= detonateDistance)
                    {
                        Particle p = fulls[u] as Particle;
                        Damage(p.health);
                        p.Damage(1);

                        if (health <= 0)
                        {
                            // Destruction waits until every cell has been scanned, so a shrapnel
                            // already at zero health still damages particles in the cells after
                            // this one.
                            selfDestruct = true;
                        }

                        removeCount++;
                        // Each loop stops after the hit that takes removeCount past 5.
                        if (removeCount > 5)
                        {
                            break;
                        }
                    }
                }
                removeCount = 0;
			
                List<ParticleBase> virtuals = Particles.instance.virtualParticleGrid[fieldCheckCellX + (fieldCheckCellY * GameSpace.GRID_WIDTH)];
                for (int u = (virtuals.Count - 1); u >= 0; u--)
                {
                    if (virtuals[u].enemy != enemy && MyMath.Distance2D(transform.position, virtuals[u].position) <= detonateDistance)
                    {
                        VirtualParticle vp = virtuals[u] as VirtualParticle;

                        // FREE virtual particles take damage directly. Others are spared while
                        // their command module's shield is active, lose armour first while
                        // armorValue is above zero, and only then take damage. Either way the
                        // shrapnel itself takes 2 damage per virtual hit.
                        if(vp.particleType == Particle.ParticleType.FREE)
                        {
                            vp.Damage(1.00001f);
                        }
                        else
                        {
                            if(vp.commandModule != null && vp.commandModule.shieldIsActive)
                            {
                                // nothing
                            }
                            else if(vp.armorValue > 0)
                            {
                                vp.armorValue = vp.armorValue - 1.0001f;
                            }
                            else
                            {
                                vp.Damage(1.0001f);
                            }

                            if(GameSettings.smallExplosions)
                            {
                                GameSpace.instance.TKexplosionObjectPool.GetObject(transform.position, false);
                            }
                        }
						
                        Damage(2);

                        if (health <= 0)
                        {
                            selfDestruct = true;
                        }

                        removeCount++;
                        if (removeCount > 5)
                        {
                            break;
                        }
                    }
                }
            }
        }

        if (selfDestruct)
        {
            DestroyShrapnel();
        }
    }
	
	public void DestroyShrapnel()
	{
        // The instance is parked off-screen at x -10000 and hidden rather than destroyed.
        // updateCount and lastTrail are reset so a reused instance starts fresh.
        dead = true;

        transform.position = new Vector3(-10000, 0, 0);
        GetComponent<Renderer>().enabled = false;

        updateCount = 0;

        lastTrail = null;
 
        GameSpace.instance.units.Remove(this);
        if (GameSpace.instance.unitUIDTable.ContainsKey(UID))
        {
            GameSpace.instance.unitUIDTable.Remove(UID);
        }

        GameSpace.instance.shrapnelPoolStack.Push(this);
    }

    public override string GetDataName()
    {
        return "Shrapnel";
    }

    public override void ReadData(NBT.Tags.Tag tag)
    {
        base.ReadData(tag);

        // The saved tag must contain velocity, while cT is read only when present.
        velocity = (Vector3)tag["V"];

        if ((tag as TagCompound).Contains("cT")) createTrail = (byte)tag["cT"] != 0;

        lateData = tag;
    }
    public override void ReadDataLate()
    {
        base.ReadDataLate();

        lateData = null;
    }

    public override NBT.Tags.TagCompound WriteData()
    {
        TagCompound tag = base.WriteData();

        tag.Add("V", new TagVector3(velocity));

        // cT is written only while createTrail is true.
        if (createTrail)
        {
            tag.Add("cT", new TagByte(createTrail ? (byte)1 : (byte)0));
        }
        
        return tag;
    }
}
