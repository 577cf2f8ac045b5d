/*
 * Spawns one computer-controlled ship at a time near its own grid cell, then waits before
 * replacing it once that ship is gone. GameUpdate drives the cycle. After updateCount reaches
 * spawnInitialDelay, it calls CreateShip whenever no ship is held and recharge is at or below
 * zero, and it counts recharge down while the held ship is missing or dead. CreateShip turns
 * shipType into a hull and module plan, places the ship and copies this spawner's tuning fields
 * onto the new CommandModule. WriteData saves every setting under ss_ keys, and ReadDataLate
 * reconnects the held ship by its saved UID.
 */
using UnityEngine;
using System.Collections.Generic;
using NBT.Tags;

public class ShipSpawner : PatrolTokensManager {
    
    /// <summary>
    /// top carries the tk2dSprite tinted by SetColor. The visible property hides and shows arms1
    /// and arms2, and arms1 also turns two degrees about its x axis every game tick.
    /// </summary>
    public GameObject top;
    public GameObject arms1;
    public GameObject arms2;
    
    [System.NonSerialized]
    public string shipType = "CRUISER";
    /// <summary>
    /// Must match a ShipBehaviors.BEHAVIOR name after ToUpper, because CreateShip parses it with
    /// Enum.Parse, which throws on an unknown name.
    /// </summary>
    [System.NonSerialized]
    public string behavior = "ROTATE";
    
    /// <summary>
    /// These four values and hasAttractionFields are copied onto every spawned ship.
    /// </summary>
    [System.NonSerialized]
    public float intrinsicEnergyProduction = 0.1f;
    [System.NonSerialized]
    public float buildRate = 0.4f;
    [System.NonSerialized]
    public float healRate = 0.5f;
    [System.NonSerialized]
    public float weaponFireMultiple = 1;
    [System.NonSerialized]
    public bool hasAttractionFields = true;
    /// <summary>
    /// Design used by the special ship types. CUSTOM spawns it unchanged, while MIRROR and the
    /// random types overwrite it with the design they pick, so the saved ss_C data follows the last
    /// such spawn.
    /// </summary>
    [System.NonSerialized]
    public BuildShipData bsd = null;
    
    /// <summary>
    /// recharge is reset to this number of game ticks. No spawning or countdown happens until
    /// updateCount reaches spawnInitialDelay.
    /// </summary>
    [System.NonSerialized]
    public int spawnDelay = 300;
    [System.NonSerialized]
    public int spawnInitialDelay = 0;
    [System.NonSerialized]
    public int spawnOffsetX  = 0;
    [System.NonSerialized]
    public int spawnOffsetY  = 0;

    public GameObject latheNoTargetGO;

    /// <summary>
    /// Created on first use by SetInGameText, kept above the spawner by Update and removed by
    /// DestroyUnit.
    /// </summary>
    UnityEngine.UI.Text inGameText = null;

    /// <summary>
    /// The one ship this spawner waits on. shipCreated records that it was set, so GameUpdate can
    /// notice the tick it becomes null. recharge counts game ticks until the next spawn.
    /// </summary>
    CommandModule ownedShip = null;
    bool shipCreated = false;

    int recharge = 0;


	public override bool enemy 
	{
		get { return base.enemy; }
		// Every team change recolours the sprite, so assigning enemy to itself is enough to
		// refresh the colour.
		set { 
			base.enemy = value;
			SetColor();
		}
	}
	public override bool visible
	{
		get { return base.visible; }
		set { 
			base.visible = value;
			arms1.GetComponent<Renderer>().enabled = value;
			arms2.GetComponent<Renderer>().enabled = value;
		}
	}
    /// <summary>
    /// Enemy spawners are tinted red and all others blue. The arms1 torus gets the same fixed
    /// colour for both teams.
    /// </summary>
    void SetColor()
    {
        tk2dSprite sprite = top.GetComponent<tk2dSprite>();

        if (enemy)
        {
            sprite.color = new Color(1f, 0.2f, 0.2f);
        }
        else
        {
            sprite.color = new Color(0.5f, 0.5f, 1f);
        }

        arms1.GetComponent<Torus>().SetColor(new Color(0.5f, 0.75f, 0.75f));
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

            if(latheCanTarget)
            {
                latheNoTargetGO.SetActive(false);
            }
            else
            {
                latheNoTargetGO.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Spawners start as targetable enemy goals. Setting enemy through the property also applies
    /// the red tint, and bsd starts from DefaultData so CUSTOM has a design before any is loaded.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        isBuilding = false;
        latheCanTarget = true;
        enemy = true;

        isGoal = true;

        bsd = new BuildShipData();
        bsd.DefaultData();
    }

    public override void Start () 
    {
        base.Start();
	}
    

    // in pixel space
    public override void Update()
    {
        base.Update();

        if (inGameText != null)
        {
            inGameText.rectTransform.localPosition = transform.position + new Vector3(0f, 15, 0f);
        }
    }


    // in game space    
    public override void GameUpdate()
    {
        base.GameUpdate();

        // On the tick the held reference turns null after a ship existed, recharge restarts from
        // spawnDelay, so the wait is measured from that tick.
        if (ownedShip != null)
        {
            shipCreated = true;
        }
        else
        {
            if (shipCreated)
            {
                recharge = spawnDelay;
                ownedShip = null;
            }
            shipCreated = false;
        }

        // The spawn check runs before the countdown in the same tick. With spawnDelay 300, the
        // tick the reference turns null sets recharge to 300 and lowers it to 299, and the new
        // ship appears 300 ticks later, when recharge is found at 0.
        if (updateCount >= spawnInitialDelay)
        {
            if (ownedShip == null && recharge <= 0)
            {
                CreateShip();
            }

            // recharge stays where CreateShip set it while the ship is alive, and falls only while
            // the ship is dead or absent.
            if (ownedShip == null || ownedShip.dead)
            {
                if (recharge > 0) recharge--;
            }
        }

        arms1.transform.Rotate(2, 0, 0);
    }

    void CreateShip()
    {
        // The target cell is the spawner's cell plus the offset, clamped to the grid edges. For
        // example, gameSpaceX 2 with spawnOffsetX -5 gives -3, which is stored as 0.
        int cellX = gameSpaceX + spawnOffsetX;
        int cellY = gameSpaceY + spawnOffsetY;

        if(cellX < 0)
        {
            cellX = 0;
        }
        else if(cellX >= GameSpace.GRID_WIDTH)
        {
            cellX = GameSpace.GRID_WIDTH - 1;
        }

        if (cellY < 0)
        {
            cellY = 0;
        }
        else if (cellY >= GameSpace.GRID_HEIGHT)
        {
            cellY = GameSpace.GRID_HEIGHT - 1;
        }

        int [,] plan;
        int cx;
        int cy;
        List<ShipPlan.ModulePlan> mp;

        
        // Any shipType outside the five special names is a named design. Its hull plan and command
        // module cell come straight from GetShipData, and bsd is left untouched.
        if((shipType.ToUpper() != "CUSTOM") && (shipType.ToUpper() != "MIRROR") && (shipType.ToUpper() != "RANDOM") && (shipType.ToUpper() != "RAND_MED") && (shipType.ToUpper() != "RAND_SMALL"))
        {
            BuildShipData d = ShipBrowserPanel.GetShipData(shipType, out plan, out cx, out cy);
            mp = d.modulePlans;
        }
        else
        {
            // For the special types bsd supplies the plan. CUSTOM matches none of the branches
            // below and uses bsd as already configured or loaded.
            if (shipType.ToUpper() == "MIRROR")
            {
                // Copies a random design the player has built, falling back to LATHE when
                // GetRandomBuiltButton returns null.
                BuildShipButton b = GameSpace.instance.buildPanel.GetRandomBuiltButton();

                if (b == null)
                {
                    bsd = ShipBrowserPanel.GetShipData("LATHE", out plan, out cx, out cy);
                }
                else
                {
                    bsd = b.GetBuildShipData();
                }
            }
            else if (shipType.ToUpper() == "RANDOM")
            {
                string cShipType = ShipBrowserPanel.shipNames[ Random.Range( 0, ShipBrowserPanel.shipNames.Length) ];
                bsd = ShipBrowserPanel.GetShipData(cShipType, out plan, out cx, out cy);
            }
            else if (shipType.ToUpper() == "RAND_SMALL")
            {
                // Random.Range with int arguments excludes its upper bound, so RAND_SMALL picks
                // from the first 7 names (indices 0 to 6) and RAND_MED from the first 12.
                string cShipType = ShipBrowserPanel.shipNames[ Random.Range( 0, 7) ];
                bsd = ShipBrowserPanel.GetShipData(cShipType, out plan, out cx, out cy);
            }
            else if (shipType.ToUpper() == "RAND_MED")
            {
                string cShipType = ShipBrowserPanel.shipNames[ Random.Range( 0, 12) ];
                bsd = ShipBrowserPanel.GetShipData(cShipType, out plan, out cx, out cy);
            }

            // The command module location from bsd is shifted by one on each axis before it
            // reaches ShipPlan, while the named-design path uses GetShipData's cx and cy as
            // returned.
            plan = bsd.hullPlan;
            cx = bsd.commandModuleLoc.x + 1;
            cy = bsd.commandModuleLoc.y + 1;
            mp = bsd.modulePlans;
        }

        ShipPlan newSplan = new ShipPlan(plan, cx, cy);
        newSplan.SetModulePlans(mp);

        // Starts at the target cell's pixel centre and subtracts the plan's centre offset from its
        // command module, scaled to pixels with zero rotation. This puts the ship's centre, not
        // its command module, on the target cell, and integer division turns the result back into
        // cells. With a centre offset of two cells in x, target cell 10 gives a command module at
        // cell 8.
        Vector2 shipCreatePos = new Vector3((cellX * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF, (cellY * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF, 0f);       
        shipCreatePos -= (Vector2)OffsetTransform2D.RotatePoint(newSplan.GetCenterOffsetFromCommandModule() * GameSpace.GRID_SIZE, 0f);

       
        ownedShip = CommandModule.CreateCommandModule((int)(shipCreatePos.x / GameSpace.GRID_SIZE), (int)(shipCreatePos.y / GameSpace.GRID_SIZE), newSplan, enemy);
        // When CreateCommandModule returns null, ownedShip stays null and recharge is not reset,
        // so CreateShip runs again on the next tick.
        if(ownedShip != null)
        {
            ownedShip.selectable = false;
            ownedShip.PreBuildCM();
            ownedShip.intrinsicEnergyProduction = intrinsicEnergyProduction;
            // The stored rates are divided by 30, so the defaults 0.4 and 0.5 become about 0.0133
            // and 0.0167.
            ownedShip.HULL_BUILD_RATE = buildRate / 30f;
            ownedShip.HULL_HEAL_RATE = healRate / 30f;
            ownedShip.WEAPON_FIRE_MULTIPLE = weaponFireMultiple;
            ownedShip.hasAttractionFields = hasAttractionFields;
            ownedShip.CreateShipBehaviors((ShipBehaviors.BEHAVIOR)System.Enum.Parse(typeof(ShipBehaviors.BEHAVIOR), behavior.ToUpper()));
            ownedShip.GetShipBehaviors().patrolCoordinates = patrolCoordinates;

            recharge = spawnDelay;
        }
    }

    /// <summary>
    /// Creates a white, empty label under the in-game canvas on first use. Later calls only replace
    /// its text.
    /// </summary>
    void SetInGameText(string val)
    {
        if(inGameText == null)
        {
            inGameText = GameObject.Instantiate(GameSpace.instance.inGameTextPrefab) as UnityEngine.UI.Text;
            inGameText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);
            inGameText.text = string.Empty;
            inGameText.color = Color.white;
        }

        inGameText.text = val;
    }
    
    /// <summary>
    /// Returns at once for a spawner already marked dead. Edit-mode removal only clears the patrol
    /// display and label. In play it also spawns the explosion and posts a GOOD event when an enemy
    /// spawner falls, and a BAD one when a friendly spawner falls.
    /// </summary>
    public override void DestroyUnit(bool editMode = false)
    {
	    if(dead)
            return;

        base.DestroyUnit(editMode);
        ShowPatrolCoordinates(false);


        if (inGameText != null)
            GameObject.Destroy(inGameText.gameObject);

        if (editMode == false)
        {
            GameObject.Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(transform.position.x, transform.position.y, -10), Quaternion.identity);
            AudioController.Play("GiantExplosion");

            if (enemy)
            {
                GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "ENEMY SHIP SPAWNER DESTROYED", transform.position);
            }
            else
            {
                GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.BAD, "SHIP SPAWNER DESTROYED", transform.position);
            }
        }
    }

    public override UnitManager CreateClonedUnit(int cellX, int cellY)
    {
	    GameControls gc = GameSpace.instance.gameControls as GameControls;
	    return gc.CreateShipSpawner(cellX, cellY);
    }

    /// <summary>
    /// Copies every setting and the current recharge, but not ownedShip or shipCreated, so the
    /// clone starts with no ship of its own. um must be a ShipSpawner, because ss is used without a
    /// null check. The design is passed by handing the clone's bsd to bsd.GetCopy.
    /// </summary>
    public override void CloneUnitSettings(UnitManager um)
    {
        base.CloneUnitSettings(um);

		ShipSpawner ss = um as ShipSpawner;

        ss.intrinsicEnergyProduction = intrinsicEnergyProduction;
        ss.buildRate = buildRate;
        ss.healRate = healRate;
        ss.weaponFireMultiple = weaponFireMultiple;
        ss.hasAttractionFields = hasAttractionFields;
        
        ss.recharge = recharge;
        
        ss.shipType = shipType;
        ss.behavior = behavior;
        ss.spawnInitialDelay = spawnInitialDelay;
        ss.spawnDelay = spawnDelay;
        ss.spawnOffsetX = spawnOffsetX;
        ss.spawnOffsetY = spawnOffsetY;
        bsd.GetCopy(ss.bsd);
    }

    public override string GetDataName()
    {
        return "ShipSpawner";
    }

    /// <summary>
    /// The five tuning keys are optional, and the fields keep their defaults when a key is absent.
    /// The ss_R through ss_Y keys are read unconditionally. ss_sc is written only when true, so its
    /// absence leaves shipCreated at its default false. The tag is kept in lateData for the UID
    /// lookup in ReadDataLate.
    /// </summary>
    public override void ReadData(NBT.Tags.Tag tag)
    {
        base.ReadData(tag);
        
        if ((tag as TagCompound).Contains("ss_IEP")) intrinsicEnergyProduction = (float)tag["ss_IEP"];
        if ((tag as TagCompound).Contains("ss_HBR")) buildRate = (float)tag["ss_HBR"];
        if ((tag as TagCompound).Contains("ss_HHR")) healRate = (float)tag["ss_HHR"];
        if ((tag as TagCompound).Contains("ss_WFM")) weaponFireMultiple = (float)tag["ss_WFM"];
        if ((tag as TagCompound).Contains("ss_HAF")) hasAttractionFields = (byte)tag["ss_HAF"] != 0;

        recharge = (int)tag["ss_R"];
        
        shipType = (string)tag["ss_S"];
        behavior = (string)tag["ss_B"];
        spawnInitialDelay = (int)tag["ss_I"];
        spawnDelay = (int)tag["ss_D"];
        spawnOffsetX = (int)tag["ss_X"];
        spawnOffsetY = (int)tag["ss_Y"];

        // bsd only really need to be saved if we are using a configured ship 
        if((tag as TagCompound).Contains("ss_C")) bsd.LoadShip((byte[]) tag["ss_C"]);
        if ((tag as TagCompound).Contains("ss_sc")) shipCreated = (byte)tag["ss_sc"] != 0;

        lateData = tag;
    }
    /// <summary>
    /// Resolves the saved ss_O UID through the module table. Without that key the spawner holds no
    /// ship. lateData is cleared once this lookup is done.
    /// </summary>
    public override void ReadDataLate()
    {
        base.ReadDataLate();

        if ((lateData as TagCompound).Contains("ss_O"))
        {
            ownedShip = (CommandModule) Module.GetModuleByUID((int)lateData["ss_O"]);
        }

        lateData = null;

        
        enemy = enemy; // reapply color
    }

    /// <summary>
    /// ss_O is written only while a ship is held, and ss_sc only when shipCreated is true. ss_C
    /// stores bsd whenever it is non-null, even for named designs that never read it.
    /// </summary>
    public override NBT.Tags.TagCompound WriteData()
    {
        TagCompound tag = base.WriteData();

        if (ownedShip != null)
        {
            tag["ss_O"] = new TagInt(ownedShip.UID);
        }

        tag["ss_IEP"] = new TagFloat(intrinsicEnergyProduction);
        tag["ss_HBR"] = new TagFloat(buildRate);
        tag["ss_HHR"] = new TagFloat(healRate);
        tag["ss_WFM"] = new TagFloat(weaponFireMultiple);
        tag["ss_HAF"] = new TagByte(hasAttractionFields ? (byte)1 : (byte)0);

        tag["ss_R"] = new TagInt(recharge);
        
        tag["ss_S"] = new TagString(shipType);
        tag["ss_B"] = new TagString(behavior);
        tag["ss_I"] = new TagInt(spawnInitialDelay);
        tag["ss_D"] = new TagInt(spawnDelay);
        tag["ss_X"] = new TagInt(spawnOffsetX);
        tag["ss_Y"] = new TagInt(spawnOffsetY);

        if(shipCreated)
            tag["ss_sc"] = new TagByte(shipCreated ? (byte)1 : (byte)0);

        if(bsd != null)
            tag["ss_C"] = new TagByteArray(bsd.SaveShip());

        return tag;
    }
}
