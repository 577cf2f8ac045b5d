/*
 * Runs a small escort unit tied to an EnergyMine owner. Each game update it moves either to a
 * parking point beside its upgrade slot or to a jittered grid cell around the owner's particle
 * center. It then shoots a cannon shot at the nearest enemy particle in range and asks its pack
 * receiver for energy. GameUpdate and AtDestination both call FindTargetLocation to set the
 * movement target, and the random offsets are redrawn when the drone arrives or the owner's
 * particle center moves. The owner is saved by UID and resolved in ReadDataLate from the tag that
 * ReadData stored.
 */
using NBT;
using System;
using UnityEngine;

public class PhalanxDrone : UnitManager
{
    /// <summary>
    /// owner and upgradeSlot are set from outside and read on every update, so the drone destroys
    /// itself once owner is null or dead.
    /// </summary>
    [NonSerialized]
    public EnergyMine owner;
    [NonSerialized]
    public EnergyMine.UpgradeSlot upgradeSlot;

    private int targetX;
    private int targetY;
    private float lastParticleCenterX;
    private float lastParticleCenterY;
    private int randomX;
    private int randomY;
    private float orbitAngle;

    /// <summary>
    /// Updates left before the next shot may fire; Fire counts it down.
    /// </summary>
    private int recharge;

    float MOVE_SPEED = 4;
    float ORBIT_DIST = 30;
    int RANGE = 15;
    int RECHARGE_TIME = 30;
    float AMMO_USE = 1;

    public override void Awake()
    {
        // The energy cap is 10, but Awake loads only AMMO_USE (1) into energyStore, so a new drone
        // holds one shot.
        MAX_ENERGY = 10;

        realisticMovement = true;
        turnRate = 10;
        thrustRate = 0.25f;
        moveSpeed = maxSpeed = 2.5f;
        drag = 0.97f;
        destinationTolerance = 3;
        base.Awake();

        isBuilding = false;

        packReceiver = new UnitPackReceiver(this);
        energyStore = AMMO_USE;

        DestroyUnit();
    }

    public override void Start()
    {
        base.Start();

        FindTargetLocation();
    }

    public override void GameUpdate()
    {
        if (dead)
        {
            return;
        }

        // This runs before base.GameUpdate, so nothing else runs for a drone without a live owner.
        if (owner == null || owner.dead)
        {
            DestroyUnit();
            return;
        }

        base.GameUpdate();

        // When the owner's particle center x equals float.MaxValue the drone parks next to its
        // slot; otherwise it chases the target cell.
        if (owner.particleCenter.x == float.MaxValue)
        {
            // The park point lies 1.5 times the slot image's offset from the owner. For example,
            // an owner at (100, 100) with its slot image at (110, 96) gives (115, 94).
            float offsetX = owner.transform.position.x + (owner.upgradeSlotImages[upgradeSlot.slotNumber].transform.position.x - owner.transform.position.x) * 1.5f;
            float offsetY = owner.transform.position.y + (owner.upgradeSlotImages[upgradeSlot.slotNumber].transform.position.y - owner.transform.position.y) * 1.5f;

            float offX = transform.position.x - offsetX;
            float offY = transform.position.y - offsetY;

            float dist = offX * offX + offY * offY;

            // Inside 12 px the drag drops to 0.8 to brake hard; inside 5 px the drone stops
            // outright with zero velocity and plain movement.
            if (dist < 12 * 12)
            {
                drag = 0.8f;
            }

            if (dist > 5 * 5)
            {
                realisticMovement = true;
                MoveToPixel(offsetX, offsetY);
            }
            else
            {
                realisticMovement = false;
                vel = Vector3.zero;
            }
        }
        else
        {
            // Restores the drag and movement mode that the parking branch may have changed.
            realisticMovement = true;
            drag = 0.97f;
            // Moves to the centre of the target grid cell by converting cell indices to pixels.
            MoveToPixel(targetX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, targetY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);
        }

        Fire();

        // The trail puff is placed 3 px behind the drone along its facing.
        if (thrusted)
        {
            float angle = transform.eulerAngles.z * Mathf.Deg2Rad;
            GameSpace.instance.TKshortTrailObjectPool.GetObject(transform.position - new Vector3(Mathf.Cos(angle) * 3, Mathf.Sin(angle) * 3, 0));
        }

        FindTargetLocation();

        if (packReceiver != null)
        {
            packReceiver.RequestPack();
        }
    }

    protected override void AtDestination()
    {
        base.AtDestination();

        SelectNewRandoms();

        FindTargetLocation();

        orbitAngle += 0.6f;
    }

    /// <summary>
    /// The target is the owner's cell plus the random offset, with the particle center added when
    /// one is set. When the center has moved, new randoms are drawn only after the target is set,
    /// so they take effect on the next call. Always returns true.
    /// </summary>
    bool FindTargetLocation()
    {
        if (owner.particleCenter.x == float.MaxValue)
        {
            targetX = owner.gameSpaceX + randomX;
            targetY = owner.gameSpaceY + randomY;
        }
        else
        {
            targetX = (int)(owner.particleCenter.x + owner.gameSpaceX) + randomX;
            targetY = (int)(owner.particleCenter.y + owner.gameSpaceY) + randomY;
        }

        if (owner.particleCenter.x != lastParticleCenterX || owner.particleCenter.y != lastParticleCenterY)
        {
            SelectNewRandoms();
        }

        lastParticleCenterX = owner.particleCenter.x;
        lastParticleCenterY = owner.particleCenter.y;

        return true;
    }

    void SelectNewRandoms()
    {
        // Unity's integer Range excludes its max, so each offset is -5 to 4 cells.
        randomX = UnityEngine.Random.Range(-5, 5);
        randomY = UnityEngine.Random.Range(-5, 5);
    }

    void Fire()
    {
        // The decrement comes before the check in the same call. After a shot sets recharge to 30,
        // the next shot can fire exactly 30 updates later if there is energy and a target.
        if (recharge > 0)
        {
            recharge--;
        }

        if (recharge <= 0 && energyStore >= AMMO_USE)
        {
            ParticleBase target = Ship.FindNearestEnemy(transform, RANGE, true, true, false);

            if (target != null)
            {
                recharge = RECHARGE_TIME;
                energyStore -= AMMO_USE;
                // The shot starts 6 px ahead along the drone's current facing; the drone is not
                // turned toward the target.
                Vector3 shotStart = new Vector3(transform.position.x + Mathf.Cos(transform.eulerAngles.z * Mathf.Deg2Rad) * 6, transform.position.y + Mathf.Sin(transform.eulerAngles.z * Mathf.Deg2Rad) * 6, transform.position.z);
                GameObject shot = (GameObject)GameObject.Instantiate(GameSpace.instance.cannonShotPrefab, shotStart, Quaternion.identity);
                //shot config
                CannonShot cs = shot.GetComponent<CannonShot>();
                cs.fromFighter = true;
                Vector2 actualTarget = cs.Init(target);
                // The shot inherits the drone's side flag.
                cs.enemy = enemy;

                AudioController.Play("CannonShot");
            }
        }
    }

    public override void DestroyUnit(bool editMode = false)
    {
        base.DestroyUnit(editMode);

        packReceiver.DestroyModule();
    }

    #region IO

    public override string GetDataName()
    {
        return "PhalanxDrone";
    }

    /// <summary>
    /// The keys must match WriteData. The whole tag is kept in lateData for ReadDataLate.
    /// </summary>
    public override void ReadData(NBT.Tags.Tag tag)
    {
        base.ReadData(tag);
        targetX = (int)tag["X"];
        targetY = (int)tag["Y"];
        lastParticleCenterX = (float)tag["lX"];
        lastParticleCenterY = (float)tag["lY"];
        randomX = (int)tag["rX"];
        randomY = (int)tag["rY"];

        lateData = tag;
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();
        // The owner is looked up by the UID saved under "O" and cast to EnergyMine, then the
        // stored tag is dropped.
        owner = (EnergyMine)GameSpace.instance.GetUnitByUID((int)lateData["O"]);
        lateData = null;
    }

    public override NBT.Tags.TagCompound WriteData()
    {
        NBT.Tags.TagCompound tagCompound = base.WriteData();
        tagCompound.Add("O", new NBT.Tags.TagInt(owner.UID));
        tagCompound.Add("X", new NBT.Tags.TagInt(targetX));
        tagCompound.Add("Y", new NBT.Tags.TagInt(targetY));
        tagCompound.Add("lX", new NBT.Tags.TagFloat(lastParticleCenterX));
        tagCompound.Add("lY", new NBT.Tags.TagFloat(lastParticleCenterY));
        tagCompound.Add("rX", new NBT.Tags.TagInt(randomX));
        tagCompound.Add("rY", new NBT.Tags.TagInt(randomY));
        return tagCompound;
    }

    #endregion
}
