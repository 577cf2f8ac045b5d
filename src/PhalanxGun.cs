/*
 * Drives a fixed turret bound to an owner unit. Each game update it counts down its reload; then,
 * with at least one unit of energy, it picks a target by a fixed priority. It fires either a
 * cannon shot at a particle or a land shot at a covered-land cell or a structure cell.
 * targetParticlesFirst decides whether particles are tried before or after land and structures.
 * All three Fire methods share one reload formula, which shortens the wait by an upgrade value.
 * The owner is saved by UID and resolved in ReadDataLate, and the reload counter is saved under
 * "rei".
 */
using NBT;
using NBT.Tags;
using System;
using UnityEngine;

public class PhalanxGun : UnitManager
{
    /// <summary>
    /// The gun destroys itself on the first update where owner is null or dead.
    /// </summary>
    [NonSerialized]
    public UnitManager owner;
    [NonSerialized]
    public bool targetParticlesFirst = true;

    /// <summary>
    /// Updates left before the gun may fire; each Fire method sets it and FirePhalanx counts it
    /// down.
    /// </summary>
    int recharge;

    float AMMO_USE = 1;
    /// <summary>
    /// When set, a player gun ignores upgrades and always waits the full RECHARGE_TIME.
    /// </summary>
    [NonSerialized]
    public bool disallowUpgrades;

    int FIRE_RANGE = 40;
    int RECHARGE_TIME = 30;

    public override void Awake()
    {
        // The cap is one shot's energy, and Awake fills it, so a new gun can fire at once.
        MAX_ENERGY= 1;

        base.Awake();

        isBuilding = false;

        packReceiver = new UnitPackReceiver(this);
        energyStore = AMMO_USE;
    }

    public override void Start()
    {
        base.Start();
    }

    public override void GameUpdate()
    {
        if (dead)
        {
            return;
        }

        if (owner == null || owner.dead)
        {
            DestroyUnit();
            return;
        }

        base.GameUpdate();

        FirePhalanx();

        if (packReceiver != null)
        {
            packReceiver.RequestPack();
        }
    }

    void FirePhalanx()
    {
        // An update that counts down returns without firing. A reload value R therefore gives one
        // shot every R + 1 updates; for example, 30 gives 31.
        if (recharge > 0)
        {
            recharge--;
            return;
        }

        if (recharge <= 0 && energyStore >= AMMO_USE)
        {
            int bonus = 0;
            int range = FIRE_RANGE;
            if (!enemy)
            {
                range += (2 * bonus);
            }
            ParticleBase target;

            if (targetParticlesFirst)
            {
                // The third argument is !enemy, so it flips for enemy guns.
                target = Ship.FindNearestEnemy(transform, range, !enemy, true, false);
                if (target != null)
                {
                    FireAtParticle(target);
                }
                else
                {
                    int landX;
                    int landY;
                    // The land search uses the gun's cell, found by dividing its local position by
                    // GRID_SIZE and truncating. A landX of -1 means nothing was found within
                    // range.
                    Land.instance.GetNearestCoveredLand(enemy, (int)(transform.localPosition.x / GameSpace.GRID_SIZE), (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, -1, out landX, out landY);

                    if (landX != -1)
                    {
                        FireAtLand(landX, landY);
                    }
                    else
                    {
                        int strucX;
                        int strucY;
                        // An enemy gun searches blueStruc, and a player gun searches redStruc.
                        if (enemy)
                        {
                            GameSpace.instance.blueStruc.GetNearestStruc((int)(transform.localPosition.x / GameSpace.GRID_SIZE), (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, true, out strucX, out strucY);
                        }
                        else
                        {
                            GameSpace.instance.redStruc.GetNearestStruc((int)(transform.localPosition.x / GameSpace.GRID_SIZE), (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, true, out strucX, out strucY);
                        }

                        // A strucX of -1 means no structure was found. Nothing is fired, so energy
                        // is kept, recharge stays 0 and the search repeats next update.
                        if (strucX != -1)
                        {
                            FireAtStruc(strucX, strucY);
                        }
                    }
                }
            }
            else
            {
                // Runs the same searches in reverse order, with particles last.
                int landX;
                int landY;
                Land.instance.GetNearestCoveredLand(enemy, (int)(transform.localPosition.x / GameSpace.GRID_SIZE), (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, -1, out landX, out landY);

                if (landX != -1)
                {
                    FireAtLand(landX, landY);
                }
                else
                {
                    int strucX;
                    int strucY;
                    if (enemy)
                    {
                        GameSpace.instance.blueStruc.GetNearestStruc((int)(transform.localPosition.x / GameSpace.GRID_SIZE), (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, true, out strucX, out strucY);
                    }
                    else
                    {
                        GameSpace.instance.redStruc.GetNearestStruc((int)(transform.localPosition.x / GameSpace.GRID_SIZE), (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, true, out strucX, out strucY);
                    }

                    if (strucX != -1)
                    {
                        FireAtStruc(strucX, strucY);
                    }
                    else
                    {
                        target = Ship.FindNearestEnemy(transform, range, !enemy, true, false);
                        if (target != null)
                        {
                            FireAtParticle(target);
                        }
                    }
                }
            }
        }
    }

    void FireAtParticle(ParticleBase target)
    {
        // Sets the reload bonus. Enemy guns always use 1; player guns use 0 when upgrades are
        // disallowed, otherwise upgrade level 3 times its efficiency.
        float upgrade;
        if (enemy)
        {
            upgrade = 1;
        }
        else
        {
            if (disallowUpgrades)
            {
                upgrade = 0;
            }
            else
            {
                upgrade = UpgradeManager.instance.GetLevel(3) * UpgradeManager.instance.GetEfficiency(3);
            }
        }

        // For example, level 2 at efficiency 0.5 gives upgrade 1 and a reload of 30 - 10 = 20. The
        // cast truncates, so an upgrade of 0.75 gives 7 and a reload of 23.
        recharge = RECHARGE_TIME - (int)(10 * upgrade);
        energyStore -= AMMO_USE;
        float predictedTime;
        // Leads the target, taking its velocity as its movement since its last position and
        // passing 4 as the shot speed. The gun is then turned to face the predicted point.
        Vector2 futureTilePos = Util.PredictiveTarget(new Vector2(transform.position.x, transform.position.y),
                                                                       new Vector2(target.position.x, target.position.y),
                                                                       4,
                                                                       new Vector2(target.position.x - target.lastPosition.x, target.position.y - target.lastPosition.y),
                                                                       out predictedTime);
        Vector2 diff = futureTilePos - new Vector2(transform.position.x, transform.position.y);
        float angle = Mathf.Atan2(diff.y, diff.x);
        transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
        // The muzzle point is 6 px from the gun centre along the aim angle.
        Vector3 shotStart = new Vector3(transform.position.x + Mathf.Cos(angle) * 6, transform.position.y + Mathf.Sin(angle) * 6, transform.position.z);
        CannonShot cs = CannonShot.GetCannonShot(shotStart, enemy);
        //shot config
        Vector2 actualTarget = cs.Init(target);
        // The shot's health is set to 1 after Init.
        cs.maxHealth = 1;
        cs.health = 1;

        AudioController.Play("CannonShot");
    }

    void FireAtLand(int landX, int landY)
    {
        float upgrade;
        if (enemy)
        {
            upgrade = 1;
        }
        else
        {
            if (disallowUpgrades)
            {
                upgrade = 0;
            }
            else
            {
                upgrade = UpgradeManager.instance.GetLevel(3) * UpgradeManager.instance.GetEfficiency(3);
            }
        }

        recharge = RECHARGE_TIME - (int)(10 * upgrade);
        energyStore -= AMMO_USE;
        // Aims at the centre of the land cell, converting cell indices to pixels with
        // GRID_SIZEHALF.
        Vector2 diff = new Vector2(landX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, landY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF) - new Vector2(transform.position.x, transform.position.y);
        float angle = Mathf.Atan2(diff.y, diff.x);
        transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
        Vector3 shotStart = new Vector3(transform.position.x + Mathf.Cos(angle) * 6, transform.position.y + Mathf.Sin(angle) * 6, transform.position.z);
        GameObject shot = (GameObject)GameObject.Instantiate(GameSpace.instance.landShotPrefab, shotStart, Quaternion.identity);
        //shot config
        LandShot cs = shot.GetComponent<LandShot>();
        // Init's last argument is false for land cells; FireAtStruc passes true.
        Vector2 actualTarget = cs.Init(landX, landY, false);
        cs.enemy = enemy;

        AudioController.Play("LandShot");
    }

    void FireAtStruc(int strucX, int strucY)
    {
        float upgrade;
        if (enemy)
        {
            upgrade = 1;
        }
        else
        {
            if (disallowUpgrades)
            {
                upgrade = 0;
            }
            else
            {
                upgrade = UpgradeManager.instance.GetLevel(3) * UpgradeManager.instance.GetEfficiency(3);
            }
        }

        recharge = RECHARGE_TIME - (int)(10 * upgrade);
        energyStore -= AMMO_USE;

        // Uses the same aiming and land-shot prefab as FireAtLand, but sets the shot's side before
        // Init.
        Vector2 diff = new Vector2(strucX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, strucY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF) - new Vector2(transform.position.x, transform.position.y);
        float angle = Mathf.Atan2(diff.y, diff.x);
        transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
        Vector3 shotStart = new Vector3(transform.position.x + Mathf.Cos(angle) * 6, transform.position.y + Mathf.Sin(angle) * 6, transform.position.z);
        GameObject shot = (GameObject)GameObject.Instantiate(GameSpace.instance.landShotPrefab, shotStart, Quaternion.identity);
        //shot config
        LandShot cs = shot.GetComponent<LandShot>();
        cs.enemy = enemy;
        Vector2 actualTarget = cs.Init(strucX, strucY, true);

        AudioController.Play("LandShot");
    }

    public override void DestroyUnit(bool editMode = false)
    {
        base.DestroyUnit(editMode);

        // packReceiver is checked for null before it is released.
        if (packReceiver != null)
        {
            packReceiver.DestroyModule();
        }
    }

    #region IO

    public override string GetDataName()
    {
        return "PhalanxGun";
    }

    public override void ReadData(NBT.Tags.Tag tag)
    {
        base.ReadData(tag);
        // A tag without "rei" leaves recharge at its current value, which is 0 on a fresh gun.
        if (((TagCompound)tag).Contains("rei"))
        {
            recharge = (int)tag["rei"];
        }
        // Kept so ReadDataLate can resolve the owner.
        lateData = tag;
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();
        // The owner is looked up by the UID under "O"; any UnitManager is accepted.
        owner = (GameSpace.instance.GetUnitByUID((int)lateData["O"]));
        lateData = null;
    }

    public override NBT.Tags.TagCompound WriteData()
    {
        NBT.Tags.TagCompound tagCompound = base.WriteData();
        tagCompound.Add("O", new NBT.Tags.TagInt(owner.UID));
        tagCompound.Add("rei", new NBT.Tags.TagInt(recharge));
        return tagCompound;
    }

    #endregion
}
