/*
 * Runs a landed unit that, on each game tick, gathers energy and spends it on three things: a
 * lathe weapon, infecting its own cell, and cannon shots. Energy comes in passively when upgrade 9
 * has a level, and also through a pack receiver. Update handles the per-frame visuals: the range
 * indicator follows a planned move ghost, a selected waypoint's ghost, or the unit itself, and it
 * is redrawn when the cannon upgrade level changes. Player-set ctrl_ flags gate each behaviour.
 * Awake registers the unit in GameSpace.landOmnis and DestroyUnit removes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NBT;
using NBT.Tags;

public class LandOmni : LandUnitManager
{
    /// <summary>
    /// Base search radius passed to the nearest mire, structure and particle lookups in FireShot.
    /// </summary>
    public const int SHOT_FIRE_RANGE = 42; //Default 36. Should be equal to BlueStruc.BLUE_DEFENSE_RADIUS

    private const int SHOT_DISCHARGE_FIRE_RANGE = 140; //Based on stunner's default FR. Should be int

    /// <summary>
    /// Ticks between successful infections in MireLand and the energy each one costs. A failed
    /// infection costs nothing and leaves the timer at zero, so it is retried on the next tick.
    /// </summary>
    private int MIRE_RECHARGE_TIME = 4;
    private float MIRE_AMMO_USE = 0.35f;

    /// <summary>
    /// Copied into MAX_ENERGY and maxHealth in Awake.
    /// </summary>
    private int MAX_ENERGY_BASE = 100;
    private int HEALTH_BASE = 10;

    private int SHOT_RECHARGE_TIME = 30; // frames per shot, decreases with upgrades
    private float SHOT_AMMO_USE = 0.5f;    // Should equal get shot's damage

    private float SHOT_DISCHARGE_DAMAGE_RATE = 0.005f;
    private float SHOT_DISCHARGE_AMMO_USE = 0.2f;

    /// <summary>
    /// Cooldown counters set by MireLand and FireShot and decremented once at the end of each
    /// non-building GameUpdate.
    /// </summary>
    private int mireRecharge;
    private int shotRecharge;

    /// <summary>
    /// Kept out of Unity serialization. These flags persist through the NBT tags in WriteData and
    /// ReadData instead.
    /// </summary>
    [NonSerialized]
    public bool ctrl_mireEnabled = true; //mire() function active
    [NonSerialized]
    public bool ctrl_latheEmitters = true; //turret fires at emitters
    [NonSerialized]
    public bool ctrl_latheEnergySources = true; // esources
    [NonSerialized]
    public bool ctrl_latheStructures = true; // structures (excluding emitters/esources
    [NonSerialized]
    public bool ctrl_latheOther = true; // all other items (excl walkers and bombs)
    [NonSerialized]
    public bool ctrl_fireAtParticles = true; // use cannon against particles
    [NonSerialized]
    public bool ctrl_fireAtMire = true; // use cannon against mire
    [NonSerialized]
    public bool ctrl_fireAtStruc = true; // use cannon against structures

    /// <summary>
    /// Copied into WIDTH and HEIGHT in Awake. The 5 by 5 size matches the -2..2 cell block that
    /// TransmuteToLand fills.
    /// </summary>
    public static int UNIT_WIDTH = 5;
    public static int UNIT_HEIGHT = 5;

    /// <summary>
    /// Fetched in Awake from the same GameObject, so a LatheWeapon component must be present there.
    /// </summary>
    private LatheWeapon lWeapon;

    /// <summary>
    /// Hides the base glow field. UpdateGlow shows this object only while the unit is not landed.
    /// </summary>
    public new GameObject glow;
    public GameObject barrel;

    public Lightning lightningEffect;

    private bool shotFiringDischarge;

    public GameObject energyBolt;

    public OmniRangeIndicator omniRangeIndicator;
    /// <summary>
    /// Cannon level seen on the previous Update. Starting at -1 makes the first comparison mark the
    /// ranges dirty for any non-negative level.
    /// </summary>
    private int lastUpgradedToCannons = -1;

    /// <summary>
    /// At altitude zero the barrel draws on the LowerUnits layer with no virtual particle. Any
    /// other altitude moves it to Upper and enables the virtual particle. The check reads back the
    /// base getter after the base has stored the value.
    /// </summary>
    protected override float altitude{
        get{ return base.altitude; }
        set{ 
            base.altitude = value;
            if (altitude == 0){
                barrel.GetComponent<Renderer>().sortingLayerName = "LowerUnits";
                hasVirtualParticle = false;
            }
            else{
                barrel.GetComponent<Renderer>().sortingLayerName = "Upper";
                hasVirtualParticle = true;
            }
        }
    }
    /// <summary>
    /// The barrel is hidden for as long as the unit is under construction.
    /// </summary>
    public override bool isBuilding{
        get{ return base.isBuilding; }
        set{ 
            base.isBuilding = value;
            barrel.gameObject.SetActive(!isBuilding);
        }
    }

    public override void Awake(){

        WIDTH = UNIT_WIDTH;
        HEIGHT = UNIT_HEIGHT;

        BUILD_COST = 20f;

        MAX_ENERGY = MAX_ENERGY_BASE;
        maxHealth = HEALTH_BASE;
        lf = 0.01f;

        healthBarX = -6f;
        healthBarY = -9f;
        healthBarWidth = 12f;

        energyBarX = -6f;
        energyBarY = -7f;
        energyBarWidth = 12f;

        // Size, cost, stats and bar layout are all assigned before base.Awake runs.
        base.Awake();

        packReceiver = new UnitPackReceiver(this);

        // Paired with the Remove in DestroyUnit.
        GameSpace.instance.landOmnis.Add(this);

        lWeapon = GetComponent<LatheWeapon>();
        // Gives the lathe the same side as the unit.
        lWeapon.enemy = enemy;
    }

    public override void Update ()
    {
        base.Update ();

        // Update range indicator: if operating - attach to self, else - attach to ghost, if being planned
        // don't update if multiple items are selected
        if (tempMoveTarget != null)
        {
            // Reparenting happens only when the parent actually changes. After it, local rotation
            // and position are reset so the indicator sits centred on the ghost, 0.05 along z.
            if (omniRangeIndicator.transform.parent != tempMoveTarget.ghost.transform)
            {
                omniRangeIndicator.transform.SetParent(tempMoveTarget.ghost.transform);
                omniRangeIndicator.transform.localRotation = Quaternion.identity;
                omniRangeIndicator.transform.localPosition = new Vector3(0f, 0f, 0.05f);
            }
            omniRangeIndicator.Show();
        }
        // look for this unit in the schedule (can only be one occurence per unit)
        else if (GameSpace.instance.gameControls.selectedWaypoints.Count > 0 && !GameSpace.instance.gameControls.multiSelectKeyDown)
        {
            // Runs only when the multi-select key is not held. It shows the indicator on the ghost
            // of whichever selected waypoint belongs to this unit.
            foreach (MoveTarget mt in GameSpace.instance.gameControls.selectedWaypoints)
            {
                if (mt.lum == this)
                {
                    if (omniRangeIndicator.transform.parent != mt.ghost.transform)
                    {
                        omniRangeIndicator.transform.SetParent(mt.ghost.transform);
                        omniRangeIndicator.transform.localRotation = Quaternion.identity;
                        omniRangeIndicator.transform.localPosition = new Vector3(0f, 0f, 0.05f);
                    }
                    omniRangeIndicator.Show();
                }
            }
        }
        // fall back
        else{
            // Show is not called in this branch, so the indicator's visibility is left as it was.
            if (omniRangeIndicator.transform.parent != transform)
            {
                omniRangeIndicator.transform.SetParent(transform);
                omniRangeIndicator.transform.localRotation = Quaternion.identity;
                omniRangeIndicator.transform.localPosition = new Vector3(0f, 0f, 0.05f);
            }
        }

        //regardless of whether it is being operated/planned - redraw the ranges if the cannon strength has changed
        int cannonLvl = UpgradeManager.instance.GetLevel((int)UpgradeManager.upgrades.cannons);
        // The ranges are dirty only on an Update where the level differs from the last one. For
        // example, a level change from 0 to 1 sets dirty for one frame, and it is false again on
        // the next frame.
        omniRangeIndicator.dirtyRanges = (cannonLvl == lastUpgradedToCannons) ? false : true;
        // The flag passed tells the indicator whether any cannon level is unlocked.
        omniRangeIndicator.RefreshOmniRangeIndicators(cannonLvl > 0);
        lastUpgradedToCannons = cannonLvl;

        //powind
        if ( UpgradeManager.instance.GetLevel(9)>0 && currentLandUnitState == LAND_UNIT_STATE.LANDED){
            // SetActive is called only on a change of state. The bolt stays active while upgrade 9
            // has a level and the unit is landed.
            if (!energyBolt.activeSelf)
                energyBolt.SetActive(true);
        }
        else if (energyBolt.activeSelf)
            energyBolt.SetActive (false);

    }

    /// <summary>
    /// Called at the end of each non-building GameUpdate and after ReadData, so the glow matches
    /// the loaded landed state.
    /// </summary>
    private void UpdateGlow()
    {
        if (currentLandUnitState == LAND_UNIT_STATE.LANDED){
            if (glow.activeSelf)
                glow.SetActive(false);
        }
        else{
            if( !glow.activeSelf)
                glow.SetActive(true);
        }
    }

    /// <summary>
    /// Order of steps: base update, dead check, passive energy, pack request, return if building,
    /// weapons, cooldowns, glow. Because of the early return while building, cooldowns and glow are
    /// not updated during construction.
    /// </summary>
    public override void GameUpdate ()
    {
        base.GameUpdate ();

        if (dead)
            return;

        // Powind
        if (!isBuilding && GameSpace.instance.upgradeManager.GetLevel(9) > 0 && energyStore < MAX_ENERGY) 
        {
            // Gains efficiency × 0.2 per tick, clamped to MAX_ENERGY. At efficiency 1 that is 0.2
            // per tick, so an empty store of 100 fills in 500 ticks.
            energyStore += GameSpace.instance.upgradeManager.GetEfficiency(9) * (0.2f);
            if (energyStore > MAX_ENERGY)
                energyStore = MAX_ENERGY;
        }

        // wireless
        if (packReceiver != null)
        {
            // upgraded with powind
            if (GameSpace.instance.upgradeManager.GetLevel(9) > 0)
            {
                // Conservative request : only if not finished building yet, or the powind upgrade is not operational
                if (energyStore < MAX_ENERGY-1 && (isBuilding || GameSpace.instance.upgradeManager.GetEfficiency(9)<1))
                    packReceiver.RequestPack();
            }
            else
            {
                // Without upgrade 9 a pack is requested on every tick. With it, a pack is
                // requested only when energy is more than 1 below max and the unit is either still
                // building or upgrade 9's efficiency is below 1.
                packReceiver.RequestPack();
            }
        }

        if (isBuilding)
            return;

        // Weapons act only when the unit is enabled and landed. In every other case the lathe is
        // told to stop.
        if (unitEnabled && !isBuilding && currentLandUnitState == LAND_UNIT_STATE.LANDED)
        {

            // lathe
            bool isFiring = false;

            // Slot 0 of multiFireMode is left untouched. If all four lathe flags are off, Fire is
            // skipped, isFiring stays false and NotFire runs.
            if (ctrl_latheEmitters || ctrl_latheEnergySources || ctrl_latheStructures || ctrl_latheOther){

                lWeapon.multiFireMode[1] = ctrl_latheEmitters; // first item is safety (individual ctrl bits prioritized separately)
                lWeapon.multiFireMode[2] = ctrl_latheEnergySources;
                lWeapon.multiFireMode[3] = ctrl_latheStructures;
                lWeapon.multiFireMode[4] = ctrl_latheOther;

                // Fire takes the current store and returns what remains after lathe use.
                energyStore = lWeapon.Fire(energyStore, LatheWeapon.FIRE_MODE.OFF, out isFiring);
            }

            if (!isFiring)
            {
                lWeapon.NotFire();
            }

            //uppdate mire propagation
            if(ctrl_mireEnabled)
                MireLand();

            //update cannon fire
            if (enemy || UpgradeManager.instance.GetLevel((int)UpgradeManager.upgrades.cannons) > 0)
            {
                // A cannon needs the unit to be an enemy or a cannon level above zero, plus at
                // least one target flag.
                if (ctrl_fireAtParticles || ctrl_fireAtStruc || ctrl_fireAtMire)
                    FireShot();
            }
        }
        else
        {
            lWeapon.NotFire();
        }

        // Decrement cooldowns
        if (mireRecharge > 0)
            mireRecharge--;
        // The decrement happens in the same tick that a cooldown is set. A shot that sets
        // shotRecharge to 30 leaves 29 after this line, so the next shot comes exactly 30 ticks
        // later.
        if (shotRecharge > 0)
            shotRecharge--;

        UpdateGlow();
    }

    /// <summary>
    /// Returns the number of kwh generated per frame.  One full charge per second.
    /// </summary>
    /// <returns>The energy production.</returns>
    public float GetEnergyProduction()
    {
        float efficiency = GameSpace.instance.upgradeManager.GetEfficiency((int)UpgradeManager.upgrades.powInd);//Efficiency
        return efficiency / 30f;
    }

#region Transmutation
    public void SetTransmute()
    {
        TransmuteToLand();
    }

    /// <summary>
    /// Sets the 5 by 5 block of cells centred on the unit to land height 1, then destroys the unit
    /// and plays the sound. Cells outside the grid are skipped, so a unit at cell (0,0) changes
    /// only the 9 cells from (0,0) to (2,2).
    /// </summary>
    public void TransmuteToLand()
    {
        int cellX = gameSpaceX;
        int cellY = gameSpaceY;
        int size = 2;
        for (int offsetY = -size; offsetY <= size; offsetY ++){
            for (int offsetX = -size; offsetX <= size; offsetX++){
                CreateLand(cellX + offsetX, cellY + offsetY, 1);
            }
        }
        // editMode true suppresses the destroyed event in DestroyUnit.
        DestroyUnit(true);
        AudioController.Play("Transmute");
    }

    private void CreateLand(int cellX, int cellY, int h)
    {
        // Bounds check: a cell is written only if 0 <= x < GRID_WIDTH and 0 <= y < GRID_HEIGHT.
        if (cellX >= 0 && cellY >= 0 && cellX < GameSpace.GRID_WIDTH && cellY < GameSpace.GRID_HEIGHT)
        {
            GameSpace.instance.land.SetLand(cellX, cellY, h);
        }
    }
    #endregion

    /// <summary>
    /// Needs a zero cooldown and at least 0.35 energy. Energy is spent and the cooldown started
    /// only when InfectLand reports that the cell was infected.
    /// </summary>
    private void MireLand()
    {
        if (mireRecharge <= 0 && energyStore >= MIRE_AMMO_USE)
        {
            int h = Land.instance.GetCovered(gameSpaceX, gameSpaceY);
            bool canInfect = Land.instance.InfectLand(gameSpaceX, gameSpaceY, enemy, -1);
            if (canInfect){
                energyStore -= MIRE_AMMO_USE;
                mireRecharge = MIRE_RECHARGE_TIME;
            }
        }
    }

    /// <summary>
    /// Requires a zero cooldown and at least 0.5 energy. Targets are tried in order: covered land,
    /// then structures, then particles. Each successful branch returns, so at most one shot is
    /// fired per call.
    /// </summary>
    private void FireShot()
    {
        if (shotRecharge <= 0 && energyStore >= SHOT_AMMO_USE)
        {

            int rangeBonus = 0;
            int FR = SHOT_FIRE_RANGE;
            if (!enemy)
            {
                FR += rangeBonus * 2;
            }

            // Unit discharge
            UnitManager dischargeTarget = null;

            if (dischargeTarget != null)
            {
                float xDist = dischargeTarget.transform.position.x - transform.position.x;
                float yDist = dischargeTarget.transform.position.y - transform.position.y;
                float angle = Mathf.Atan2(yDist, xDist);
                barrel.transform.eulerAngles = new Vector3(0f, 0f, angle * Mathf.Rad2Deg);

                Vector3 shotStart = transform.InverseTransformPoint(transform.position.x + Mathf.Cos(angle) * 5, transform.position.y + Mathf.Sin(angle) * 5, 0f);
                Vector3 shotEnd = transform.InverseTransformPoint(dischargeTarget.transform.position.x, dischargeTarget.transform.position.y, 0f);
                lightningEffect.ClearBolts();
                lightningEffect.DrawBolt(shotStart.x, shotStart.y, shotEnd.x, shotEnd.y);

                dischargeTarget.Damage(SHOT_DISCHARGE_DAMAGE_RATE);
                energyStore -= SHOT_DISCHARGE_AMMO_USE;
                shotFiringDischarge = true;

                return;
            }

            // shoot mire
            int mireX, mireY;
            // The unit's cell is localPosition divided by GRID_SIZE and truncated. The search is
            // limited to FR and takes the current cell's land value. Both outputs stay -1 when no
            // cell qualifies.
            if (ctrl_fireAtMire)
                Land.instance.GetNearestCoveredLand(enemy, (int)(transform.localPosition.x / (float)GameSpace.GRID_SIZE), (int)(transform.localPosition.y / (float)GameSpace.GRID_SIZE), FR, Land.instance.GetLand(gameSpaceX, gameSpaceY), out mireX, out mireY);
            else
            {
                mireX = -1;
                mireY = -1;
            }

            if (mireX != -1){

                // Upgrade effect is zero for enemy units, so they always recharge in the full 30
                // ticks.
                float upgradeEff = (enemy ? 0 : UpgradeManager.instance.GetLevel((int)UpgradeManager.upgrades.cannons) * UpgradeManager.instance.GetEfficiency((int)UpgradeManager.upgrades.cannons));
                // For example, cannon level 3 at efficiency 0.5 gives 1.5, so the recharge is 30 -
                // 15 = 15 ticks.
                shotRecharge = SHOT_RECHARGE_TIME - (int)(10f * upgradeEff);
                energyStore -= SHOT_AMMO_USE;

                // Aims at the centre of the target cell. The shot spawns 6 units out from the unit
                // along that aim.
                Vector2 dist = new Vector2(mireX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, mireY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF) - new Vector2(transform.position.x, transform.position.y);
                
                float angle = Mathf.Atan2(dist.y, dist.x);
                barrel.transform.eulerAngles = new Vector3(0f, 0f, angle * Mathf.Rad2Deg);
                Vector3 shotPos = new Vector3(transform.position.x + Mathf.Cos(angle) * 6, transform.position.y + Mathf.Sin(angle) * 6, transform.position.z);

                GameObject shotGO = (GameObject)Instantiate(GameSpace.instance.landShotPrefab, shotPos, Quaternion.identity);
                LandShot shot = shotGO.GetComponent<LandShot>();
                // The third argument is false for covered land and true in the structure branch
                // below.
                Vector2 target = shot.Init(mireX, mireY, false);
                shot.enemy = enemy;
                AudioController.Play("LandShot");
                return;
            }

            // shoot structure
            int structureX, structureY;
            if (ctrl_fireAtStruc){
                if (enemy){
                    // Enemy units search blueStruc and player units search redStruc.
                    GameSpace.instance.blueStruc.GetNearestStruc((int)(transform.localPosition.x / (float)GameSpace.GRID_SIZE), (int)(transform.localPosition.y / (float)GameSpace.GRID_SIZE), FR, true, out structureX, out structureY);
                }
                else{
                    GameSpace.instance.redStruc.GetNearestStruc((int)(transform.localPosition.x / (float)GameSpace.GRID_SIZE), (int)(transform.localPosition.y / (float)GameSpace.GRID_SIZE), FR, true, out structureX, out structureY);
                }
            }
            else
            {
                structureX = -1;
                structureY = -1;
            }

            if (structureX != -1)
            {

                float upgradeEff = (enemy ? 0 : UpgradeManager.instance.GetLevel((int)UpgradeManager.upgrades.cannons) * UpgradeManager.instance.GetEfficiency((int)UpgradeManager.upgrades.cannons));
                shotRecharge = SHOT_RECHARGE_TIME - (int)(10f * upgradeEff);
                energyStore -= SHOT_AMMO_USE;

                Vector2 dist = new Vector2(structureX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, structureY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF) - new Vector2(transform.position.x, transform.position.y);
                float angle = Mathf.Atan2(dist.y, dist.x);
                barrel.transform.eulerAngles = new Vector3(0f, 0f, angle * Mathf.Rad2Deg);
                Vector3 shotPos = new Vector3(transform.position.x + Mathf.Cos(angle) * 6, transform.position.y + Mathf.Sin(angle) * 6, transform.position.z);

                GameObject shotGO = (GameObject)Instantiate(GameSpace.instance.landShotPrefab, shotPos, Quaternion.identity);
                LandShot shot = shotGO.GetComponent<LandShot>();
                shot.enemy = enemy;
                Vector2 target = shot.Init(structureX, structureY, true);
                AudioController.Play("LandShot");
                return;
            }

            // shoot particles
            if (mireX == -1 && structureX == -1 && ctrl_fireAtParticles)
            {
                // Nearest particle within FR; the side argument is the inverse of this unit's
                // side.
                ParticleBase target = Ship.FindNearestEnemy(transform, FR, !enemy, true, true);

                if (target != null){

                    float upgradeEff = (enemy ? 0 : UpgradeManager.instance.GetLevel((int)UpgradeManager.upgrades.cannons) * UpgradeManager.instance.GetEfficiency((int)UpgradeManager.upgrades.cannons));
                    shotRecharge = SHOT_RECHARGE_TIME - (int)(10f * upgradeEff);
                    energyStore -= SHOT_AMMO_USE;

                    float intercept;
                    // Leads the target using a shot speed of 4 and the target's velocity, taken
                    // from its movement since lastPosition. The barrel points at the predicted
                    // intercept, while the shot itself is initialised with the particle.
                    Vector2 intercept1 = Util.PredictiveTarget(new Vector2(transform.position.x, transform.position.y), new Vector2(target.position.x, target.position.y), 4f, new Vector2(target.position.x - target.lastPosition.x, target.position.y - target.lastPosition.y), out intercept);
                     
                    Vector2 dist = intercept1 - new Vector2(transform.position.x, transform.position.y);
                    float angle = Mathf.Atan2(dist.y, dist.x);
                    barrel.transform.eulerAngles = new Vector3(0f, 0f, angle * Mathf.Rad2Deg);
                    Vector3 shotPos = new Vector3(transform.position.x + Mathf.Cos(angle) * 6, transform.position.y + Mathf.Sin(angle) * 6, transform.position.z);

                    CannonShot shot = CannonShot.GetCannonShot(shotPos, enemy);
                    Vector2 target1 = shot.Init(target);
                    AudioController.Play("CannonShot");
                    return;
                }
            }
        }
    }

    private UnitManager FindDischargeTarget(int FR)
    {
        int rangeSquared = FR * FR;
        float distance = float.MaxValue;
        UnitManager closest = null;

        foreach (Stunner stunner in GameSpace.instance.stunners)
        {
            float xDist = stunner.transform.position.x - transform.position.x;
            float yDist = stunner.transform.position.y - transform.position.y;

            float distanceSquared = xDist * xDist + yDist * yDist;
            if (distanceSquared <= rangeSquared && distanceSquared < distance)
            {
                distance = distanceSquared;
                closest = stunner;
            }
        }
        return closest;
    }

    /// <summary>
    /// The dead guard stops a second removal and a second event. Losing an enemy omni posts a GOOD
    /// event, losing a player omni posts a BAD one, and neither is posted in edit mode. The lathe
    /// is destroyed after the base teardown.
    /// </summary>
    public override void DestroyUnit(bool editMode = false)
    {
        if (dead)
            return;

        GameSpace.instance.landOmnis.Remove(this);

        if (!editMode){
            if (enemy)
            {
                GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "ENEMY OMNI DESTROYED", transform.position);
            }
            else
            {
                GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.BAD, "OMNI DESTROYED", transform.position);
            }
        }

        base.DestroyUnit(editMode);

        if (lWeapon != null){
            lWeapon.DestroyWeapon();
        }
    }

    #region SaveLoad

    public override string GetDataName()
    {
        return "LandOmni";
    }

    /// <summary>
    /// A flag is overwritten only when its key is present, and any nonzero byte reads as true.
    /// Because WriteData stores only false flags, an absent key keeps the field's default of true.
    /// </summary>
    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);

        if (((TagCompound)tag).Contains("O_c_le"))
            ctrl_latheEmitters = ((byte)tag["O_c_le"] == 0) ? false : true;
        if (((TagCompound)tag).Contains("O_c_lm"))
            ctrl_latheEnergySources = ((byte)tag["O_c_lm"] == 0) ? false : true;
        if (((TagCompound)tag).Contains("O_c_ls"))
            ctrl_latheStructures = ((byte)tag["O_c_ls"] == 0) ? false : true;
        if (((TagCompound)tag).Contains("O_c_lo"))
            ctrl_latheOther = ((byte)tag["O_c_lo"] == 0) ? false : true;
        if (((TagCompound)tag).Contains("O_c_fp"))
            ctrl_fireAtParticles = ((byte)tag["O_c_fp"] == 0) ? false : true;
        if (((TagCompound)tag).Contains("O_c_fm"))
            ctrl_fireAtMire = ((byte)tag["O_c_fm"] == 0) ? false : true;
        if (((TagCompound)tag).Contains("O_c_fs"))
            ctrl_fireAtStruc = ((byte)tag["O_c_fs"] == 0) ? false : true;
        if (((TagCompound)tag).Contains("O_c_m"))
            ctrl_mireEnabled = ((byte)tag["O_c_m"] == 0) ? false : true;

        UpdateGlow();
    }

    /// <summary>
    /// Only flags that are false are written, each as byte 0, so a unit with every control on adds
    /// no keys.
    /// </summary>
    public override TagCompound WriteData()
    {
        // individual controls
        TagCompound data = base.WriteData();

        if (!ctrl_latheEmitters)
            data["O_c_le"] = new TagByte((byte)(ctrl_latheEmitters ? 1 : 0));
        if (!ctrl_latheEnergySources)
            data["O_c_lm"] = new TagByte((byte)(ctrl_latheEnergySources ? 1 : 0));
        if (!ctrl_latheStructures)
            data["O_c_ls"] = new TagByte((byte)(ctrl_latheStructures ? 1 : 0));
        if (!ctrl_latheOther)
            data["O_c_lo"] = new TagByte((byte)(ctrl_latheOther ? 1 : 0));
        if (!ctrl_fireAtParticles)
            data["O_c_fp"] = new TagByte((byte)(ctrl_fireAtParticles ? 1 : 0));
        if (!ctrl_fireAtMire)
            data["O_c_fm"] = new TagByte((byte)(ctrl_fireAtMire ? 1 : 0));
        if (!ctrl_fireAtStruc)
            data["O_c_fs"] = new TagByte((byte)(ctrl_fireAtStruc ? 1 : 0));
        if (!ctrl_mireEnabled)
            data["O_c_m"] = new TagByte((byte)(ctrl_mireEnabled ? 1 : 0));

        return data;
    }
    #endregion
}
