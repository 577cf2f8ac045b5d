/*
 * A land defence unit that, once built and landed, attacks the highest-priority target in reach on
 * each game tick and pays for it from its energy store. Each GameUpdate tries targets in a fixed
 * order. A stunner within discharge range gets a continuous lightning bolt that damages it every
 * tick. Failing that, it fires at the nearest covered land cell, then the nearest opposing
 * structure, then the nearest ship particle, and each of these three launches one projectile and
 * starts a recharge countdown. GameUpdate sets the firingDischarge flag, and LateUpdate reads it
 * to start or stop the looping lightning sound. Recharge and barrel angle are saved and loaded
 * through the re and br tags.
 */
using UnityEngine;
using UnityEngine.UI;
using NBT;
using NBT.Tags;

public class LandPhalanx : LandUnitManager
{
    /// <summary>
    /// Hides the base class statics with a 5 by 5 footprint, which Awake copies into WIDTH and
    /// HEIGHT.
    /// </summary>
    public static new int UNIT_WIDTH = 5;
    public static new int UNIT_HEIGHT = 5;
    
    /// <summary>
    /// Range passed to the land, structure and ship target searches; NonSerialized keeps Unity from
    /// storing an inspector value for it.
    /// </summary>
    [System.NonSerialized]
    public int FIRE_RANGE = 42;
    /// <summary>
    /// Discharge range in world units. FindDischargeTarget compares it squared against squared
    /// distances, so 140 becomes 19600.
    /// </summary>
    const int DISCHARGE_FIRE_RANGE = 140;
    /// <summary>
    /// Ticks to wait after a projectile shot. The countdown drops by one per tick in the else
    /// branch of GameUpdate.
    /// </summary>
    int RECHARGE_TIME = 30;
    /// <summary>
    /// Energy spent per projectile shot. It is also the minimum store needed for any attack, the
    /// discharge included.
    /// </summary>
    float AMMO_USE = 0.5f;

    /// <summary>
    /// Damage passed to the stunner on every tick the discharge continues, not once per shot.
    /// </summary>
    float DISCHARGE_DAMAGE_RATE = 0.0050000004f;
    /// <summary>
    /// Energy drained per discharge tick. The discharge never sets recharge, so it can repeat every
    /// tick while energyStore stays at or above AMMO_USE.
    /// </summary>
    float DISCHARGE_AMMO_USE = 0.2f;

    public GameObject barrel;
    public GameObject glow;
    /// <summary>
    /// Ticks left before the next attack; zero or below means ready.
    /// </summary>
    int recharge;
    public Lightning lightningEffect;
    bool firingDischarge = false;
    /// <summary>
    /// Handle to the playing lightning loop, null when silent, so HandleSound starts at most one
    /// instance.
    /// </summary>
    AudioObject lightningSound;

    /// <summary>
    /// Sets size, cost, energy cap and bar offsets before base.Awake runs. It then creates the pack
    /// receiver and registers in landPhalanxes, which DestroyUnit undoes.
    /// </summary>
    public override void Awake()
    {
        WIDTH = UNIT_WIDTH;
        HEIGHT = UNIT_HEIGHT;

        BUILD_COST = 50;
        MAX_ENERGY = 10;

        healthBarX = -5;
        healthBarY = -8;
        healthBarWidth = 10;

        energyBarX = -5;
        energyBarY = -6;
        energyBarWidth = 10;

        base.Awake();

        packReceiver = new UnitPackReceiver(this);

        GameSpace.instance.landPhalanxes.Add(this);
    }

    /// <summary>
    /// Shows the glow whenever the unit is not landed and hides it when landed. SetActive is called
    /// only when the state actually changes.
    /// </summary>
    void UpdateGlow()
    {
        if (currentLandUnitState == LAND_UNIT_STATE.LANDED)
        {
            if (glow.activeSelf)
            {
                glow.SetActive(false);
            }
        }
        else
        {
            if (!glow.activeSelf)
            {
                glow.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Keeps one lightning loop playing while a discharge fires, the game is unpaused and the unit
    /// is alive; otherwise it stops the loop and drops the handle.
    /// </summary>
    void HandleSound()
    {
        if (!GameSpace.instance.paused && firingDischarge && !dead)
        {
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
    /// <summary>
    /// Uses Unity's LateUpdate to drive the sound from the firingDischarge value left by the most
    /// recent GameUpdate.
    /// </summary>
    public void LateUpdate()
    {
        HandleSound();
    }

    public override void GameUpdate()
    {
        base.GameUpdate();

        if (dead) return;

        // The pack request comes before the isBuilding return, so an unfinished unit still asks
        // for packs.
        if (packReceiver != null)
        {
            packReceiver.RequestPack();
        }

        if (isBuilding) return;

        UpdateGlow();

        // Clearing the bolt and the flag every tick makes both vanish on the first tick without a
        // discharge target.
        lightningEffect.ClearBolts();
        firingDischarge = false;


        // If any condition fails, the else branch counts recharge down. If the test passes but no
        // target is found, nothing is spent and recharge stays at or below zero.
        if (!isBuilding && recharge <= 0 && energyStore >= AMMO_USE && currentLandUnitState == LAND_UNIT_STATE.LANDED)
        {
            // rangeIncrease is 0, so range stays at FIRE_RANGE (42) for both sides.
            int rangeIncrease = 0;
            int range = FIRE_RANGE;
            if (!enemy)
            {
                range += 2 * rangeIncrease;
            }

            // Stunners take priority: while one is within 140, the land, structure and ship
            // searches are skipped.
            UnitManager dischargeTarget = FindDischargeTarget(DISCHARGE_FIRE_RANGE);
            if (dischargeTarget != null)
            {
                float angleX = dischargeTarget.transform.position.x - transform.position.x;
                float angleY = dischargeTarget.transform.position.y - transform.position.y;
                // Angle to the target in radians; the barrel takes it in degrees about z.
                float angle = Mathf.Atan2(angleY, angleX);
                barrel.transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);

                // The bolt runs from 5 units out along the aim line to the target. Both endpoints
                // are converted into this unit's local space before drawing.
                Vector3 p1 = transform.InverseTransformPoint(transform.position.x + Mathf.Cos(angle) * 5, transform.position.y + Mathf.Sin(angle) * 5, 0);
                Vector3 p2 = transform.InverseTransformPoint(dischargeTarget.transform.position.x, dischargeTarget.transform.position.y, 0);
                lightningEffect.ClearBolts();
                lightningEffect.DrawBolt(p1.x, p1.y, p2.x, p2.y);

                dischargeTarget.Damage(DISCHARGE_DAMAGE_RATE);
                energyStore -= DISCHARGE_AMMO_USE;

                firingDischarge = true;
            }
            else
            {
                int x, y;
                // Grid coordinates are local position divided by GRID_SIZE, truncated by the int
                // cast. An x of -1 is treated as no covered cell in range.
                Land.instance.GetNearestCoveredLand(enemy, (int)(transform.localPosition.x / GameSpace.GRID_SIZE),
                    (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, Land.instance.GetLand(gameSpaceX, gameSpaceY), out x, out y);
                if (x != -1)
                {
                    int rechargeDecrease = 0;
                    // With rechargeDecrease at 0 this is 30. A shot at tick T sets 30, the else
                    // branch reaches 0 at T+30, and the next shot can come at T+31.
                    int recharge = RECHARGE_TIME;
                    if (!enemy)
                    {
                        recharge -= 4 * rechargeDecrease;
                    }
                    this.recharge = recharge;
                    energyStore -= AMMO_USE;

                    // Aims at the centre of the target cell: cell index times GRID_SIZE plus half
                    // a cell.
                    Vector2 diff = new Vector2(x * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, y * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF) -
                        new Vector2(transform.position.x, transform.position.y);
                    float angle = Mathf.Atan2(diff.y, diff.x);
                    barrel.transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);

                    // The projectile spawns 6 units out along the aim line, at the unit's own z.
                    Vector3 shotPos = new Vector3(transform.position.x + Mathf.Cos(angle) * 6, transform.position.y + Mathf.Sin(angle) * 6, transform.position.z);
                    GameObject landShot = (GameObject)GameObject.Instantiate(GameSpace.instance.landShotPrefab, shotPos, Quaternion.identity);
                    LandShot ls = landShot.GetComponent<LandShot>();
                    Vector2 tarPos = ls.Init(x, y, false);
                    ls.enemy = enemy;

                    AudioController.Play("LandShot");
                }
                else
                {
                    int structX, structY;
                    // Enemy units search blueStruc and others search redStruc; a structX of -1
                    // means none was found.
                    if (enemy)
                    {
                        GameSpace.instance.blueStruc.GetNearestStruc((int)(transform.localPosition.x / GameSpace.GRID_SIZE),
                            (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, true, out structX, out structY);
                    }
                    else
                    {
                        GameSpace.instance.redStruc.GetNearestStruc((int)(transform.localPosition.x / GameSpace.GRID_SIZE),
                            (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, true, out structX, out structY);
                    }

                    if (structX != -1)
                    {
                        int rechargeDecrease = 0;
                        int recharge = RECHARGE_TIME;
                        if (!enemy)
                        {
                            recharge -= 4 * rechargeDecrease;
                        }
                        this.recharge = recharge;
                        energyStore -= AMMO_USE;

                        Vector2 diff = new Vector2(structX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, structY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF) -
                            new Vector2(transform.position.x, transform.position.y);
                        float angle = Mathf.Atan2(diff.y, diff.x);
                        barrel.transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);

                        Vector3 shotPos = new Vector3(transform.position.x + Mathf.Cos(angle) * 6, transform.position.y + Mathf.Sin(angle) * 6, transform.position.z);
                        GameObject landShot = (GameObject)GameObject.Instantiate(GameSpace.instance.landShotPrefab, shotPos, Quaternion.identity);
                        LandShot ls = landShot.GetComponent<LandShot>();
                        ls.enemy = enemy;
                        Vector2 tarPos = ls.Init(structX, structY, true);

                        AudioController.Play("LandShot");
                    }
                    else if (x == -1 && structX == -1)
                    {
                        // Last resort: a ship particle found within range.
                        ParticleBase p = Ship.FindNearestEnemy(transform, range, !enemy, true, true);
                        if (p != null)
                        {
                            int rechargeDecrease = 0;
                            int recharge = RECHARGE_TIME;
                            if (!enemy)
                            {
                                recharge -= 4 * rechargeDecrease;
                            }
                            this.recharge = recharge;
                            energyStore -= AMMO_USE;

                            float duration;
                            // The target's per-tick displacement (position minus lastPosition) and
                            // a speed of 4 go to Util.PredictiveTarget. Barrel and shot then aim
                            // at the point it returns rather than the current position.
                            Vector2 predictiveTarget = Util.PredictiveTarget(new Vector2(transform.position.x, transform.position.y),
                                new Vector2(p.position.x, p.position.y), 4f,
                                new Vector2(p.position.x - p.lastPosition.x, p.position.y - p.lastPosition.y),
                                out duration);
                            Vector2 diff = predictiveTarget - new Vector2(transform.position.x, transform.position.y);

                            float angle = Mathf.Atan2(diff.y, diff.x);
                            barrel.transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);

                            Vector3 shotPos = new Vector3(transform.position.x + Mathf.Cos(angle) * 6, transform.position.y + Mathf.Sin(angle) * 6, transform.position.z);
                            CannonShot cs = CannonShot.GetCannonShot(shotPos, enemy);
                            Vector2 tarPos = cs.Init(p);

                            AudioController.Play("CannonShot");
                        }
                    }
                }
            }
        }
        else
        {
            // Counts down one per tick whenever the fire test fails, stopping at 0.
            if (recharge > 0) recharge--;
        }
    }

    /// <summary>
    /// Returns the nearest stunner whose squared distance is at most FR*FR, or null if none
    /// qualifies. Comparing squares avoids a square root, and on equal distances the earlier
    /// stunner in the list wins.
    /// </summary>
    UnitManager FindDischargeTarget(int FR)
    {
        int range = FR * FR;

        float minDist = float.MaxValue;
        UnitManager unitManager = null;

        foreach (Stunner s in GameSpace.instance.stunners)
        {
            float diffX = s.transform.position.x - transform.position.x;
            float diffY = s.transform.position.y - transform.position.y;
            float dist = diffX * diffX + diffY * diffY;

            if (dist <= range)
            {
                if (dist < minDist)
                {
                    minDist = dist;
                    unitManager = s;
                }
            }
        }

        return unitManager;
    }

    public override void DestroyUnit(bool editMode = false)
    {
        // Unregisters before base destruction, matching the Add in Awake.
        GameSpace.instance.landPhalanxes.Remove(this);

        base.DestroyUnit(editMode);
    }

    public override string GetDataName()
    {
        return "LandPhalanx";
    }

    /// <summary>
    /// Both keys are optional, and a missing one leaves the current value. br holds degrees, the
    /// same z angle that WriteData saves. UpdateGlow then matches the glow to the loaded landing
    /// state.
    /// </summary>
    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);

        if (((TagCompound)tag).Contains("re")) recharge = (int)tag["re"];
        if (((TagCompound)tag).Contains("br"))
        {
            float angle = (float)tag["br"];
            barrel.transform.eulerAngles = new Vector3(0, 0, angle);
        }

        UpdateGlow();
    }

    public override TagCompound WriteData()
    {
        TagCompound c = base.WriteData();
        
        c.Add("re", new TagInt(recharge));
        c.Add("br", new TagFloat(barrel.transform.eulerAngles.z));

        return c;
    }
}
