/*
 * Spawns and respawns a single Doppel ship unit near this building and keeps it set up from the
 * spawner's settings. Each GameUpdate checks whether the owned Doppel still exists and starts the
 * recharge countdown when it disappears. Once the initial delay has passed and recharge reaches
 * zero, it calls CreateDoppel. CreateDoppel places the new unit at a clamped grid cell offset from
 * the spawner and copies stats, behavior, patrol route and a ship model chosen by shipType.
 * Settings pass to clones through CloneUnitSettings and to saves as NBT data, where the owned
 * Doppel is stored by UID and resolved in ReadDataLate after all units are loaded.
 */
using UnityEngine;
using NBT;
using NBT.Tags;


public class DoppelSpawner : PatrolTokensManager
{
    [System.NonSerialized]
    public string shipType = "LATHE";
    [System.NonSerialized]
    public float intrinsicEnergyProduction = 0.1f;
    [System.NonSerialized]
    public float thrust = 0.02f;
    [System.NonSerialized]
    public float maxVelocity = 0.5f;
    [System.NonSerialized]
    public float rotateSpeed = 0.3f;
    [System.NonSerialized]
    public int weaponRechargeTime = 10;
    [System.NonSerialized]
    public int weaponCount = 1;
    [System.NonSerialized]
    public string behavior = "DEFEND_ROAM";
    [System.NonSerialized]
    public int spawnDelay = 300; //should be used for respawn attempt delay
    /// <summary>
    /// Ticks left before another Doppel may be created. It starts at 0, so the first spawn happens
    /// as soon as updateCount reaches spawnInitialDelay, and it is reset to spawnDelay on each
    /// spawn and each loss.
    /// </summary>
    private int recharge;
    /// <summary>
    /// The single Doppel this spawner currently controls; null when none exists, which is what
    /// allows CreateDoppel to run again.
    /// </summary>
    private Doppel ownedDoppel;
    [System.NonSerialized]
    public BuildShipData bsd;
    [System.NonSerialized]
    public bool hasArmor;

    public GameObject top;
    public GameObject arms1;
    public GameObject arms2;

    /// <summary>
    /// Shown while latheCanTarget is false and hidden while it is true.
    /// </summary>
    public GameObject latheNoTargetGO;
    [System.NonSerialized]
    public int spawnInitialDelay;
    [System.NonSerialized]
    public int spawnOffsetX;
    [System.NonSerialized]
    public int spawnOffsetY;

    /// <summary>
    /// True while ownedDoppel was non-null on the previous update; GameUpdate uses the change from
    /// true to false to detect that the Doppel went away.
    /// </summary>
    bool doppelCreated;


    public DoppelSpawner()
		: base()
	{
	}


    ///
    /// PROPERTES
    ///
    override public bool enemy { get{return base.enemy;} set{ base.enemy = value; SetColor();} }
	/// <summary>
	/// Besides the base visibility, the two rotating arm renderers follow the same flag.
	/// </summary>
	override public bool visible {
		get{return base.visible;} 
		set{
            base.visible = value;
			arms1.GetComponent<Renderer>().enabled = value;
			arms2.GetComponent<Renderer>().enabled = value;
		}
	}
    void SetColor()
    {
        tk2dSprite topSprite = top.GetComponent<tk2dSprite>();
        float colorAlpha = 1f;
        // Enemy spawners get a red tint and friendly ones a blue tint; alpha stays fully opaque.
        if (enemy)
        {
            topSprite.color = new Color(1f, 0.2f, 0.2f, colorAlpha);
        }
        else
        {
            topSprite.color = new Color(0.5f, 0.5f, 1f, colorAlpha);
        }
    }

    public override bool latheCanTarget
    {
        get
        {
            return base.latheCanTarget;
        }
        set
        {
            base.latheCanTarget = value;
            if (latheCanTarget)
            {
                latheNoTargetGO.SetActive(false);
            }
            else
            {
                latheNoTargetGO.SetActive(true);
            }
        }
    }
    ///
    /// STANDARD FUNCTIONS
    ///

    override public void Awake()
    {
        base.Awake();
        isBuilding = false;

        // Defaults are targetable, hostile and a goal; assigning enemy here also runs SetColor
        // through the property.
        latheCanTarget = true;
        enemy = true;
        isGoal = true;
        // Gives every spawner a ready BuildShipData, so CUSTOM spawns, cloning and saving have
        // data before any is loaded.
        bsd = new BuildShipData();
        bsd.DefaultData();
    }


    override public void Start()
    {
        base.Start();
    }

    override public void GameUpdate()
    {
        base.GameUpdate();

        // On the update where the Doppel first reads null after having existed, recharge restarts
        // from spawnDelay. With spawnDelay 300, a loss at tick T sets 300 and the same tick
        // decrements it to 299. It reaches 0 at T+299, and a new Doppel is created at T+300.
        if (ownedDoppel != null)
        {
            doppelCreated = true;
        }
        else
        {
            if (doppelCreated)
            {
                recharge = spawnDelay;
                ownedDoppel = null;
            }
            doppelCreated = false;
        }

        //create doppel
        if (updateCount >= spawnInitialDelay)
        {
            // Creation needs both no current Doppel and an expired recharge, so a spawner holds
            // one Doppel at a time.
            if (ownedDoppel == null && recharge <= 0)
            {
                CreateDoppel();
            }
            // The countdown also runs while the Doppel object still exists but is flagged dead, so
            // the wait can overlap its removal.
            if (ownedDoppel == null || ownedDoppel.dead)
            {
                if (recharge > 0)
                {
                    recharge--;
                }
            }
        }
        // Spins the arms in opposite directions, 2 degrees per update each.
        arms1.transform.Rotate(0, 0, 2);
        arms2.transform.Rotate(0, 0, -2);
    }

    private void CreateDoppel()
    {
        // If the created unit is not a Doppel the cast gives null; nothing else happens and
        // recharge is left as is, so creation is tried again on the next update.
        ownedDoppel = UnitManager.CreateUnit("Doppel") as Doppel;
        if (ownedDoppel != null)
        {
            int newCellX = gameSpaceX + spawnOffsetX;
            int newCellY = gameSpaceY + spawnOffsetY;
            // Clamps the target cell into the grid; for example gameSpaceX 2 with spawnOffsetX -5
            // gives -3, which becomes column 0.
            if (newCellX < 0)
                newCellX = 0;
            else if (newCellX >= GameSpace.GRID_WIDTH)
                newCellX = GameSpace.GRID_WIDTH - 1;
            if (newCellY < 0)
                newCellY = 0;
            else if (newCellY >= GameSpace.GRID_HEIGHT)
                newCellY = GameSpace.GRID_HEIGHT - 1;
            // Places the unit at the centre of the chosen cell, keeping its own z depth.
            ownedDoppel.transform.position = new Vector3(
                newCellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF,
                newCellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF,
                ownedDoppel.transform.position.z);
            ownedDoppel.enemy = enemy;
            ownedDoppel.createArmor = hasArmor;
            ownedDoppel.intrinsicEnergyProduction = intrinsicEnergyProduction;
            ownedDoppel.thrust = thrust;
            ownedDoppel.maxVelocity = maxVelocity;
            ownedDoppel.rotateSpeed = rotateSpeed;
            ownedDoppel.weaponRechargeTime = weaponRechargeTime;
            ownedDoppel.weaponCount = weaponCount;

            // The behavior name is upper-cased before parsing; a name that matches no BEHAVIOR
            // member makes Enum.Parse throw.
            ownedDoppel.shipBehaviors.behaviorMode = (ShipBehaviors.BEHAVIOR)
                System.Enum.Parse(typeof(ShipBehaviors.BEHAVIOR), behavior.ToUpper());
            ownedDoppel.shipBehaviors.patrolCoordinates = patrolCoordinates;

            // CUSTOM uses this spawner's bsd. MIRROR copies a random ship from the build panel, or
            // uses LATHE when none is returned. RANDOM picks from all shipNames, since integer
            // Random.Range excludes its upper bound. RAND_SMALL takes indices 0 to 6 and RAND_MED
            // 0 to 11. Any other value is used as the model name exactly as written, without
            // upper-casing.
            if (shipType.ToUpper() == "CUSTOM")
            {
                ownedDoppel.SetCustomData(bsd);
            }
            else if (shipType.ToUpper() == "MIRROR")
            {
                BuildShipButton randButton = GameSpace.instance.buildPanel.GetRandomBuiltButton();
                if (randButton == null)
                    ownedDoppel.selectedModel = "LATHE";
                else
                    ownedDoppel.SetCustomData(randButton.GetBuildShipData());
            }
            else if (shipType.ToUpper() == "RANDOM")
            {
                ownedDoppel.selectedModel = ShipBrowserPanel.shipNames[Random.Range(0,ShipBrowserPanel.shipNames.Length)];
            }
			else if (shipType.ToUpper() == "RAND_SMALL")
			{
				ownedDoppel.selectedModel = ShipBrowserPanel.shipNames[Random.Range(0,7)];
			}
			else if (shipType.ToUpper() == "RAND_MED")
			{
				ownedDoppel.selectedModel = ShipBrowserPanel.shipNames[Random.Range(0,12)];
			}
            else
            {
                ownedDoppel.selectedModel = shipType;
            }

            // Recharge is also set on creation, but it only counts down while the Doppel is
            // missing or dead.
            recharge = spawnDelay;
        }
    }

    public override void DestroyUnit(bool editMode = false)
    {
        // Stops a second destruction from repeating the explosion, sound and event.
        if (dead)
            return;

        base.DestroyUnit(editMode);
        ShowPatrolCoordinates(false);

        // In edit mode the unit is removed silently. In play, an explosion and sound follow, plus
        // a good or bad game event depending on which side lost the spawner.
        if (editMode == false)
        {
            GameObject.Instantiate(GameSpace.instance.giantExplosionPrefab,
                                new Vector3(transform.position.x, transform.position.y, -10),
                                Quaternion.identity);
            AudioController.Play("GiantExplosion");


            if (enemy)
            {
                GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "ENEMY DOPPEL SPAWNER DESTROYED", transform.position);
            }
            else
            {
                GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.BAD, "DOPPEL SPAWNER DESTROYED", transform.position);
            }
        }
    }

    public override UnitManager CreateClonedUnit(int cellX, int cellY)
    {
        // Clones are built through the game controls' DoppelSpawner factory at the given cell;
        // CloneUnitSettings then copies the settings.
        return GameSpace.instance.gameControls.CreateDoppelSpawner(cellX, cellY);
    }

    public override void CloneUnitSettings(UnitManager um)
    {
        base.CloneUnitSettings(um);
        // Expects um to be a DoppelSpawner. ownedDoppel and doppelCreated are not copied, so the
        // clone spawns its own Doppel.
        DoppelSpawner ds = (um as DoppelSpawner);
        ds.recharge = recharge;
        ds.shipType = shipType;
        ds.hasArmor = hasArmor;
        ds.intrinsicEnergyProduction = intrinsicEnergyProduction;
        ds.thrust = thrust;
        ds.maxVelocity = maxVelocity;
        ds.rotateSpeed = rotateSpeed;
        ds.weaponRechargeTime = weaponRechargeTime;
        ds.weaponCount = weaponCount;
        ds.behavior = behavior;
        ds.spawnInitialDelay = spawnInitialDelay;
        ds.spawnDelay = spawnDelay;
        ds.spawnOffsetX = spawnOffsetX;
        ds.spawnOffsetY = spawnOffsetY;
        bsd.GetCopy(ds.bsd);
    }

    #region Serialize

    public override string GetDataName()
    {
        return "DoppelSpawner";
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);
        // ds_R, ds_S, ds_A, ds_B, ds_I, ds_D, ds_X and ds_Y are read unconditionally. The stat
        // keys, ds_dc and ds_C are optional and leave the current values in place when absent.
        recharge = (int)tag["ds_R"];
        shipType = (string)tag["ds_S"];
        hasArmor = ((byte)tag["ds_A"] != 0);
        if ((tag as TagCompound).Contains("ds_IEP"))
        {
            intrinsicEnergyProduction = (float)tag["ds_IEP"];
        }
        if ((tag as TagCompound).Contains("ds_T"))
        {
            thrust = (float)tag["ds_T"];
        }
        if ((tag as TagCompound).Contains("ds_MV"))
        {
            maxVelocity = (float)tag["ds_MV"];
        }
        if ((tag as TagCompound).Contains("ds_RS"))
        {
            rotateSpeed = (float)tag["ds_RS"];
        }
        if ((tag as TagCompound).Contains("ds_WRT"))
        {
            weaponRechargeTime = (int)tag["ds_WRT"];
        }
        if ((tag as TagCompound).Contains("ds_WC"))
        {
            weaponCount = (int)tag["ds_WC"];
        }
        behavior = (string)tag["ds_B"];
        spawnInitialDelay = (int)tag["ds_I"];
        spawnDelay = (int)tag["ds_D"];
        spawnOffsetX = (int)tag["ds_X"];
        spawnOffsetY = (int)tag["ds_Y"];
        if ((tag as TagCompound).Contains("ds_dc"))
        {
            // ds_dc is written only when true, so its absence leaves doppelCreated at false.
            doppelCreated = ((byte)tag["ds_dc"] != 0);
        }
        if ((tag as TagCompound).Contains("ds_C"))
        {
            bsd.LoadShip((byte[])tag["ds_C"]);
        }
        // Kept for ReadDataLate, because the owned Doppel's UID can only be resolved once the
        // other units exist.
        lateData = tag;
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();
        if ((lateData as TagCompound).Contains("ds_O"))
        {
            // Turns the saved UID back into a unit; if that unit is not a Doppel the cast leaves
            // ownedDoppel null.
            ownedDoppel = UnitManager.GetUnitByUID((int)lateData["ds_O"]) as Doppel;
        }
        lateData = null;
        // Re-assigning enemy runs its setter, so the tint matches the loaded side.
        enemy = enemy;
    }

    public override TagCompound WriteData()
    {
        TagCompound tag = base.WriteData();
        // ds_O is present only while a Doppel is owned, which ReadDataLate checks with Contains.
        if (ownedDoppel != null)
        {
            tag["ds_O"] = new TagInt(ownedDoppel.UID);
        }
        tag["ds_R"] = new TagInt(recharge);
        tag["ds_S"] = new TagString(shipType);
        tag["ds_A"] = new TagByte((byte)(hasArmor ? 1 : 0));
        tag["ds_IEP"] = new TagFloat(intrinsicEnergyProduction);
        tag["ds_T"] = new TagFloat(thrust);
        tag["ds_MV"] = new TagFloat(maxVelocity);
        tag["ds_RS"] = new TagFloat(rotateSpeed);
        tag["ds_WRT"] = new TagInt(weaponRechargeTime);
        tag["ds_WC"] = new TagInt(weaponCount);
        tag["ds_B"] = new TagString(behavior);
        tag["ds_I"] = new TagInt(spawnInitialDelay);
        tag["ds_D"] = new TagInt(spawnDelay);
        tag["ds_X"] = new TagInt(spawnOffsetX);
        tag["ds_Y"] = new TagInt(spawnOffsetY);
        if (doppelCreated)
        {
            tag["ds_dc"] = new TagByte((byte)(doppelCreated ? 1 : 0));
        }
        if (bsd != null)
        {
            tag["ds_C"] = new TagByteArray(bsd.SaveShip());
        }
        return tag;
    }
    #endregion
}
