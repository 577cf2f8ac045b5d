/*
 * A homing projectile drawn from a shared pool. It tracks the nearest opposing particle, trades
 * health with opposing particles it touches, and on detonation pushes nearby particles outward.
 * GetMissile pops a pooled instance or instantiates the prefab, then Init resets its movement
 * settings and registers it in the unit list and UID table. GameUpdate steers toward the target
 * with lead, manages the light and trail, then runs CheckCollision. DestroyProjectile undoes the
 * registration, clears per-flight state and pushes the missile back onto the pool stack, where
 * GetMissile can hand the same object out again.
 */
using UnityEngine;
using System.Collections.Generic;
using NBT.Tags;


public class Missile : Projectile
{
    private const float detonateDistance = 4;
    private const float explosiveForce = 0.4f;
    private const int maxAge = 300;

    private const bool poolable = true;

    private Trail lastTrail;

    /// <summary>
    /// Subtracted from BASE_MAX_SPEED in every GameUpdate. It is capped at maxMaxSpeedPenalty, so
    /// the speed limit does not drop below 2 - 1.2 = 0.8.
    /// </summary>
    private float maxSpeedPenalty = 0f;

    private float BASE_MAX_SPEED = 2f;
    private float maxMaxSpeedPenalty = 1.2f;

    ParticleBase target;

    public Light pointLight;

    static public Missile GetMissile(Vector3 startPos, bool enemy)
    {
        Missile m = null;
        if (GameSpace.instance.missilePoolStack.Count > 0)
        {
            // DestroyProjectile left the missile dead and far off-screen, so a pooled missile is
            // marked alive and repositioned before Init.
            m = GameSpace.instance.missilePoolStack.Pop();
            m.dead = false;
            m.transform.position = startPos;
            m.enemy = enemy;
            m.Init();
        }
        else
        {
            GameObject g = (GameObject)Instantiate(GameSpace.instance.missilePrefab, startPos, Quaternion.identity);
            m = g.GetComponent<Missile>();
            m.enemy = enemy;
            m.Init();
        }
        return m;
    }

    public bool AtMaxSpeedPenalty()
    {
        return maxSpeedPenalty >= maxMaxSpeedPenalty;
    }

    public override void Start()
    {
        base.Start();
    }

    protected override void Init()
    {
        base.Init();
        if (GameSettings.pointLights)
            pointLight.gameObject.SetActive(true);

        GameSpace.instance.units.Add(this);
        // An existing entry for this UID is left in place.
        if (!GameSpace.instance.unitUIDTable.ContainsKey(UID))
            GameSpace.instance.unitUIDTable[UID] = this;
        GetComponent<MeshRenderer>().enabled = true;
        selectable = false;
        isBuilding = false;
        maxHealth = 1;
        health = 1;

        realisticMovement = true;
        maxSpeed = BASE_MAX_SPEED;
        turnRate = 50f;
        thrustRate = explosiveForce;
        // Reaching zero health does not destroy the missile by itself. CheckCollision detonates
        // it, and DestroyProjectile returns it to the pool.
        destroyOnZeroHealth = false;

        maxSpeedPenalty = 0f;
    }

    /// <summary>
    /// Assigns an explicit target and adds this missile to the target's targeting list.
    /// DestroyProjectile removes it from that list later.
    /// </summary>
    public void Init(ParticleBase target)
    {
        this.target = target;
        target.targeting.Add(this);
    }

    public override void GameUpdate()
    {
        // Recomputed before base.GameUpdate, so this update's movement uses the current penalty.
        maxSpeed = BASE_MAX_SPEED - maxSpeedPenalty;
        base.GameUpdate();

        int destroyAge = 0;
        // With destroyAge at 0, the lifetime is exactly maxAge, 300 updates.
        int myAge = maxAge + destroyAge * 150;

        if (updateCount >= myAge)
        {
            DestroyProjectile();
            return;
        }

        if (GameSettings.pointLights && !pointLight.gameObject.activeSelf)
            pointLight.gameObject.SetActive(true);
        else if (!GameSettings.pointLights && pointLight.gameObject.activeSelf)
            pointLight.gameObject.SetActive(false);

        // After 10 updates the sprite moves to the "Upper" sorting layer. Trails also start only
        // after update 10.
        if (updateCount == 10)
        {
            GetComponent<tk2dSprite>().GetComponent<MeshRenderer>().sortingLayerName = "Upper";
            GetComponent<tk2dSprite>().GetComponent<MeshRenderer>().sortingOrder = 4;
        }

        if (target == null || target.dead)
        {
            // While the target is missing or dead, a new one is searched for only on every 10th
            // update.
            if (updateCount % 10 == 0)
            {
                target = Ship.FindNearestEnemy(transform, 30, !enemy, true);
                if (target != null)
                    target.targeting.Add(this);
            }
        }

        if (target != null)
        {
            float dist = (target.position - transform.position).magnitude;
            // Lead is the target's last per-update displacement times half the distance, clamped
            // to 0.1..10. Example: a target 8 units away that moves 0.5 per update gives dist 4
            // and a lead of 2 along its motion.
            dist /= 2;
            if (dist < 0.1f)
                dist = 0.1f;
            else if (dist > 10f)
                dist = 10f;

            lead = dist * (target.position - target.lastPosition);
            MoveToPixel(target.position.x, target.position.y);

        }

        if (thrusted)
        {
            if (updateCount > 10)
            {
                float angle = transform.eulerAngles.z * Mathf.Deg2Rad;
                if(GameSettings.trails)
                    lastTrail = GameSpace.instance.trails.GetTrailAsStream(transform, lastTrail, 4f);
                else
                    lastTrail = null;
            }
        }
        else
        {
            lastTrail = null;
        }

        CheckCollision();
    }

    public void ImposeMaxSpeedPenalty(float amt)
    {
        this.maxSpeedPenalty += amt;
        if (maxSpeedPenalty > maxMaxSpeedPenalty)
            maxSpeedPenalty = maxMaxSpeedPenalty;
    }

    private void CheckCollision()
    {
        int cellX = (int)(transform.position.x) / GameSpace.GRID_SIZE;
        int cellY = (int)(transform.position.y) / GameSpace.GRID_SIZE;
        bool detonated = false;
        int hits = 0;
        // Scans a 6x6 block of cells, offsets -2 to +3 around the missile's cell. Cells outside
        // the grid are skipped, and the scan stops once the missile has detonated.
        for (int y = -2; y < 4 && !detonated; y++)
        {
            for (int x = -2; x < 4 && !detonated; x++)
            {
                int cX = cellX + x;
                int cY = cellY + y;
                if (cX < 0 || cY < 0 || cX >= GameSpace.GRID_WIDTH || cY >= GameSpace.GRID_HEIGHT)
                    continue;

                List<ParticleBase> particles = Particles.instance.particleGrid[cX + cY * GameSpace.GRID_WIDTH];
                for (int i = particles.Count - 1; i >= 0; i--)
                {
                    if (particles[i].enemy == enemy)
                        continue;
                    if (MyMath.Distance2D(transform.position, particles[i].position) <= detonateDistance)
                    {
                        Particle p = particles[i] as Particle;
                        // The missile's health before the hit is captured first, because Damage
                        // changes it. The missile then takes damage equal to the particle's
                        // health, and the particle takes the captured value.
                        float healthDone = health;
                        Damage(p.health);
                        p.Damage(healthDone);
                        if (health <= 0)
                        {
                            detonated = true;
                            break;
                        }
                        hits++;
                        // Each cell's ordinary-particle pass stops after 7 hits. The counter is
                        // reset before the virtual-particle pass.
                        if (hits > 6)
                            break;
                    }
                }

                hits = 0;

                List<ParticleBase> vParticles = Particles.instance.virtualParticleGrid[cX + cY * GameSpace.GRID_WIDTH];
                for (int i = vParticles.Count - 1; i >= 0 && !detonated; i--)
                {
                    if (vParticles[i].enemy == enemy)
                        continue;
                    if (MyMath.Distance2D(transform.position, vParticles[i].position) <= detonateDistance)
                    {
                        VirtualParticle vp = vParticles[i] as VirtualParticle;
                        float healthDone = vp.health;
                        // What is hit decides the damage. Free particles take 1.00001 damage. A
                        // part with a command module takes four times the missile's health through
                        // HitByWeapon and costs the missile only 0.5. Armoured parts lose 1.0001
                        // armour, and other parts take the missile's health. Except in the
                        // command-module case, the missile takes the part's health from before the
                        // hit.
                        if (vp.particleType == Particle.ParticleType.FREE)
                        {
                            vp.Damage(1.00001f);
                        }
                        else if (vp.commandModule != null)
                        {
                            vp.HitByWeapon(health * 4);
                            healthDone = .5f;
                        }
                        else if (vp.armorValue > 0f)
                        {
                            vp.armorValue = vp.armorValue - 1.0001f;
                        }
                        else
                        {
                            vp.Damage(health);
                        }
                        Damage(healthDone);
                        if (health <= 0)
                        {
                            detonated = true;
                            if (GameSettings.smallExplosions)
                                GameSpace.instance.TKexplosionObjectPool.GetObject(transform.position);
                            break;
                        }
                        hits++;
                        if (hits > 6) //Prevent rocket from going ahead after breaking into a ship and doing more damage
                            break;
                    }
                }
            }
        }

        if (detonated)
        {
            int myRange = 0;
            float myExplosiveForce = explosiveForce;
            // myRange is 0 here, so the force stays 0.4 and myBlast is 2. The blast then covers
            // offsets -2..+3 in each direction.
            if (myRange > 0)
            {
                myExplosiveForce = myExplosiveForce * 2;
            }
            int myBlast = 2;
            if (myRange > 1)
            {
                myBlast = 3;
            }
            for (int y = -myBlast; y < myBlast * 2; y++)
            {
                for (int x = -myBlast; x < myBlast * 2; x++)
                {
                    int cX = cellX + x;
                    int cY = cellY + y;
                    if (cX < 0 || cY < 0 || cX >= GameSpace.GRID_WIDTH || cY >= GameSpace.GRID_HEIGHT)
                        continue;

                    List<ParticleBase> particles = Particles.instance.particleGrid[cX + cY * GameSpace.GRID_WIDTH];
                    for (int i = particles.Count - 1; i >= 0; i--)
                    {
                        Vector3 diff = particles[i].position - transform.position;
                        // Every particle in the blast cells, whatever its side, gets a force of
                        // magnitude 0.4 pointing away from the missile, added to its oneTimeForce.
                        float angle = Mathf.Atan2(diff.y, diff.x);
                        (particles[i] as Particle).oneTimeForce += new Vector3(Mathf.Cos(angle) * myExplosiveForce, Mathf.Sin(angle) * myExplosiveForce);
                    }

                }
            }

            if (GameSettings.smallExplosions)
                GameSpace.instance.TKexplosionObjectPool.GetObject(transform.position);
            DestroyProjectile();
        }
    }

    public override void DestroyProjectile()
    {
        if (target != null)
        {
            // The missile is removed from both targeting lists so that no target keeps a reference
            // to a pooled missile.
            target.targeting.Remove(this);
        }
        if (projectileTarget != null)
        {
            projectileTarget.targeting.Remove(this);
        }

        base.DestroyProjectile();
        dead = true;

        if (pointLight != null && pointLight.gameObject.activeSelf)
            pointLight.gameObject.SetActive(false);

        // Moved far off-screen and hidden. On reuse, GetMissile sets the position and Init turns
        // the renderer back on.
        transform.position = new Vector3(-10000, 0, 0);
        GetComponent<MeshRenderer>().enabled = false;

        target = null;
        // Per-flight state is reset here, so a reused missile starts its age, movement and lead
        // from scratch.
        updateCount = 0;
        thrusted = false;
        lastPosition = new Vector3(-1, -1, -1);
        vel = Vector3.zero;
        lastAngleBetween = 0f;
        quellThrust = 0;
        totalRotation = 0;
        thrusted = false;

        lead = Vector3.zero;

        lastTrail = null;

        GameSpace.instance.units.Remove(this);
        if (GameSpace.instance.unitUIDTable.ContainsKey(UID))
            GameSpace.instance.unitUIDTable.Remove(UID);
        GameSpace.instance.missilePoolStack.Push(this);
    }

    public override string GetDataName()
    {
        return "Missile";
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);

        transform.rotation = (Quaternion)tag["R"];

        // The key is optional. Without it the missile keeps its current penalty.
        if ((tag as TagCompound).Contains("mSp"))
            maxSpeedPenalty = (float)tag["mSp"];

        destroyOnZeroHealth = false;

        lateData = tag;
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();

        // The target is resolved by UID in the late pass rather than in ReadData.
        if ((lateData as TagCompound).Contains("t"))
            target = Particles.instance.GetParticleByUIDLoad((int)lateData["t"]);

        lateData = null;
    }

    public override TagCompound WriteData()
    {
        TagCompound tc = base.WriteData();

        if (target != null)
            tc.Add("t", new TagInt(target.UID));
        tc.Add("R", new TagQuaternion(transform.rotation));
        tc.Add("mSp", new TagFloat(maxSpeedPenalty));

        return tc;
    }
}
