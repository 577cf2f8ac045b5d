/*
 * A turret unit tied to an owner unit destroys itself once that owner is gone or dead, and
 * otherwise, on each game tick, shoots the nearest opposing Stunner in range. Each shot draws a
 * lightning bolt, deals damage scaled by an upgrade efficiency and spends stored energy, which is
 * refilled by requesting packs afterwards. The firing flag set in the game tick drives the looping
 * sound in the per-frame Update. On load, the owner is resolved from its UID in the late read
 * pass.
 */
using UnityEngine;
using System;

public class DischargeGun : UnitManager {
    public const int FIRE_RANGE = 40;
    [NonSerialized]
    public UnitManager owner;

    private float BASE_DAMAGE_RATE = 0.010000001f;
    private float AMMO_USE = 0.2f;
    private bool firing;

    public Lightning lightningBolt;

    private AudioObject lightningSound;

    public override void Awake() {
        MAX_ENERGY = 1;
        base.Awake();
        isBuilding = false;
        packReceiver = new UnitPackReceiver(this);

        // Starts holding exactly one shot's worth of energy, so it can fire on its first tick.
        energyStore = AMMO_USE;
    }

    public override void Start() {
        base.Start();
    }

    public void Update() {
        HandleSound();
    }

    public override void GameUpdate() {
        if (dead) { return; }

        // Checked before base.GameUpdate so an orphaned gun does no further updating or firing.
        if (owner == null || owner.dead) {
            DestroyUnit();
            return;
        }
        
        base.GameUpdate();

        // Firing comes before the pack request in each tick.
        FireDischarge();

        if (packReceiver != null) {
            packReceiver.RequestPack();
        }
    }

    private void HandleSound() {
        // The sound is started once and reused while firing continues, and is stopped and released
        // when paused, dead or idle.
        if (!GameSpace.instance.paused && firing && !dead) {
            // play sound
            if (lightningSound == null) {
                lightningSound = AudioController.Play("Lightning");
            }
        }
        else if (lightningSound != null) {
            lightningSound.Stop();
            lightningSound = null;
        }
    }

    private void FireDischarge() {
        // At 0.2 per shot, a store of 1 covers five consecutive shots.
        if (energyStore >= AMMO_USE) {
            UnitManager u = FindTarget(FIRE_RANGE);
            if (u != null) {
                float dx = u.transform.position.x - transform.position.x;
                float dy = u.transform.position.y - transform.position.y;
                float angle = Mathf.Atan2(dy, dx);

                // The bolt starts 5 units from the gun's centre along the direction to the target,
                // and both ends are converted into the gun's local space for drawing.
                Vector3 startPosition = transform.InverseTransformPoint(transform.position.x + (Mathf.Cos(angle) * 5), transform.position.y + (Mathf.Sin(angle) * 5), 0);
                Vector3 endPosition = transform.InverseTransformPoint(u.transform.position.x, u.transform.position.y, 0);
                lightningBolt.ClearBolts();
                lightningBolt.DrawBolt(startPosition.x, startPosition.y, endPosition.x, endPosition.y);

                float effic = UpgradeManager.instance.GetEfficiency(UpgradeManager.UpgradeEffect.Damage_StunGun);
                u.Damage(BASE_DAMAGE_RATE * effic);

                firing = true;
                // subtract damage cost
                energyStore -= AMMO_USE;
            }
            else {
                lightningBolt.ClearBolts();
                firing = false;
            }
        }
        else {
            lightningBolt.ClearBolts();
            firing = false;
        }
    }

    private UnitManager FindTarget(int FRC) {
        // Range is given in grid cells, and squared distances are compared to avoid square roots.
        int range = FRC * GameSpace.GRID_SIZE;
        int sqrRange = range * range;
        float closestToMe = float.MaxValue;
        UnitManager closestSoFar = null;

        foreach (Stunner s in GameSpace.instance.stunners) {
            if (s.enemy == enemy) {
                continue;
            }
            float dx = s.transform.position.x - transform.position.x;
            float dy = s.transform.position.y - transform.position.y;
            float dist = dx * dx + dy * dy;
            if (dist <= sqrRange) {
                // A strict comparison keeps the first of equally near stunners.
                if (dist < closestToMe) {
                    closestToMe = dist;
                    closestSoFar = s;
                }
            }
        }

        return closestSoFar;
    }

    public override void DestroyUnit(bool editMode = false) {
        if (lightningSound != null) {
            lightningSound.Stop();
            lightningSound = null;
        }
        base.DestroyUnit(editMode);
        if (packReceiver != null) {
            packReceiver.DestroyModule();
        }
    }

    #region Saving and Loading
    public override string GetDataName() {
        return "DischargeGun";
    }

    public override void ReadData(NBT.Tags.Tag tag) {
        base.ReadData(tag);
        // The tag is kept until the late pass because the owner unit may not be loaded yet.
        lateData = tag;
    }

    public override void ReadDataLate() {
        base.ReadDataLate();
        // owner
        owner = GameSpace.instance.GetUnitByUID((int)lateData["O"]);
        lateData = null;
    }

    public override NBT.Tags.TagCompound WriteData() {
        NBT.Tags.TagCompound tag = base.WriteData();
        // Key "O" stores the owner's UID, matching what ReadDataLate reads back.
        tag.Add("O", new NBT.Tags.TagInt(owner.UID));
        return tag;
    }
    #endregion
}
