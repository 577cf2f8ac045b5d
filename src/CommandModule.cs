/*
 * Runs one ship around its command module: it ties a ShipPlan's hull sections and modules to a
 * single game object, fills an energy store from a pack receiver, intrinsic production and
 * reactors, and spends that store on building and repairing hull first and modules second.
 * GameSpace drives simulation through GameUpdate, while Unity's Update and LateUpdate only adjust
 * display objects such as the ship ghost, range indicators and the totem damage effect. Setup runs
 * CreateCommandModule then CommandModuleInit, with PostLoadInit after loaded hull sections and
 * modules exist. The ship also moves and turns toward a destination or target angle, toggles
 * shields, and keeps an inward attraction force in its team's module force field. It registers
 * itself in shared GameSpace state (command module list, spatial grid, z-slots, selected and
 * headquarters lists); DestroyModule removes those registrations, and ReadData/WriteData carry its
 * state through NBT tags.
 */
using UnityEngine;
using System.Collections.Generic;
using NBT.Tags;

public class CommandModule : Module, IBehaviorControllable
{
	/// <summary>
	/// Peak per-cell pull added by SetAttractionFields; each cell gets between 0.6 and 1.0 of this,
	/// depending on its distance from the field's centre.
	/// </summary>
	private const float ATTRACTION_STRENGTH = 0.03f;
	/// <summary>
	/// Energy capacity with no tanks; every built, living tank found in the module scan adds 500 on
	/// top of this.
	/// </summary>
	private const int BASE_ENERGY_STORE = 50;
	/// <summary>
	/// Frame count of the yellow tint that MoveTo starts; it is also the alarm cooldown in
	/// HullDamagedCallback and the duration of the explosion push in DestroyModule.
	/// </summary>
	private const int MAX_MOVETO_COLOR_COUNTER = 30;

    /// <summary>
    /// Footprint size in cells; CommandModuleInit copies it into footprintWidth/footprintHeight,
    /// and HullSectionBuildComplete maps offsets of -1..1 around the centre cell into this 3x3
    /// grid.
    /// </summary>
    public static int WIDTH = 3;
    public static int HEIGHT = 3;

    /// <summary>
    /// Shield behaviour read by GameUpdate; WriteData stores it only when it differs from AUTO, so
    /// a save without the key loads back as AUTO.
    /// </summary>
    public ShieldModule.FIRE_MODE shieldsMode = ShieldModule.FIRE_MODE.AUTO;

	public HullSectionDisplay hullSectionDisplay;
    public ShipShieldDisplay shipShieldDisplay;
	public tk2dSprite disconnectedSprite;
	public tk2dBaseSprite ampGemSprite;

    /// <summary>
    /// True while a field is applied; SetAttractionFields compares against it so the same force is
    /// never added or subtracted twice in a row.
    /// </summary>
    private bool attractionFieldDeployed;
    /// <summary>
    /// Smoothed measure of energy starvation: each GameUpdate moves it 10% toward the current
    /// shortfall, and its value sets the alpha of disconnectedSprite.
    /// </summary>
    [System.NonSerialized]
    public float indicatorRollingDelay;

	/// <summary>
	/// When false, BuildHull gives no energy to hull, BuildModules gives none to modules, and pack
	/// requests depend on the other conditions in GameUpdate.
	/// </summary>
	[System.NonSerialized]
	public bool repairHull = true;

	//modes
	[System.NonSerialized]
	public bool lasersMode = true;
	/// <summary>
	/// Like repairHull, these mode flags default to true and are written to tags only when false,
	/// so an absent key means true.
	/// </summary>
	[System.NonSerialized]
	public bool missilesMode = true;
	[System.NonSerialized]
	public bool portsMode = true;
	[System.NonSerialized]
	public bool tanksMode = true;
	[System.NonSerialized]
	public bool cargoMode = true;
	[System.NonSerialized]
	public bool fightersMode = true;

    [System.NonSerialized]
    public ShipGhostDisplay shipGhost;

    public ModuleRangeIndicator moduleRangeIndicators;

    /// <summary>
    /// Rebuilt on every BuildModules pass from every module the plan resolves, including ones still
    /// being built; GameUpdate, thrust, port and weapon checks all iterate it.
    /// </summary>
    [System.NonSerialized]
    public List<Module> scannedModules = new List<Module>();

	[System.NonSerialized]
	public bool selectable = true;

    /// <summary>
    /// Installed gem count; InstallAmpGem only adds one when this is zero, and ReleaseAmpGem starts
    /// the countdown that returns the gem to GameSpace.
    /// </summary>
    private int ampGems = 0;
    private const float SHIELD_ENERGY_USE = 0.5f;
	/// <summary>
	/// (-1,-1) means unset; the first GameUpdate records the ship's current offset cell here, and
	/// GetAIHomeCell hands it to the AI.
	/// </summary>
	private Vector2 homeCell = new Vector2(-1,-1);
	/// <summary>
	/// Set when a module is built or destroyed; the next DistributeEnergy pass marks the range
	/// indicators dirty once and then clears it.
	/// </summary>
	private bool dirtyRangesNextFrame = true;

	[System.NonSerialized]
	public int ampGemReleaseCount;
	/// <summary>
	/// Number of game updates between ReleaseAmpGem and the gem being handed back through
	/// GameSpace.ReturnAmpGem.
	/// </summary>
	private int AMP_GEM_RELEASE_TIME = 450;

	/// <summary>
	/// Counted down once per GameUpdate; while it is positive the ship requests no packs, its
	/// behaviours pause, GetThrust returns 0, lightning is drawn and the stun sound plays.
	/// </summary>
	[System.NonSerialized]
	public int stunnedCount;
	/// <summary>
	/// Added to energyStore at the start of every GameUpdate, before the cap checks;
	/// CommandModuleInit copies the plan's ENEMY_ENERGY_PROD_RATE here when it is nonzero.
	/// </summary>
	[System.NonSerialized]
	public float intrinsicEnergyProduction;
	AudioObject stunnedSound;
	public Lightning lightning;

	[System.NonSerialized]
	public BuildShipButton buildShipButton;

	[System.NonSerialized]
	public int totalTankStorage;

	[System.NonSerialized]
	public OffsetTransform2D offsetTransform;

	[System.NonSerialized]
	public int totalShieldCount;

	/// <summary>
	/// The ship's shared energy pool. Production and packs fill it, BuildHull and BuildModules
	/// drain it in that order, and GameUpdate caps it at totalTankStorage and at ENERGYCAP when
	/// that is non-negative.
	/// </summary>
	[System.NonSerialized]
	public float energyStore;

	[System.NonSerialized]
	public PackReceiver packReceiverModule;

	[System.NonSerialized]
	public FootprintDeployer footprintDeployer;

	/// <summary>
	/// Snapshot taken early in GameUpdate. At the end, a changed transform while the ship is no
	/// longer in motion triggers a footprint redeploy, as on the update where a move snaps onto its
	/// destination.
	/// </summary>
	[System.NonSerialized]
	public Vector3 lastPosition;
	[System.NonSerialized]
	public Vector3 lastRotation;

    /// <summary>
    /// Applies a team change to the whole ship: modules and hull section particles, sprites, the
    /// ghost, and the attraction field, which must move from one team's force field to the other's.
    /// </summary>
    public override bool enemy
    {
        get
        {
            return base.enemy;
        }
        set
        {
            if (value != base.enemy) //changing state happened
            {
                if(this.shipPlan != null && this.shipPlan.modules != null) { 
                    // Pushes the new team to every module the plan can resolve; plans with no live
                    // module are skipped.
                    foreach(ShipPlan.ModulePlan mp in this.shipPlan.modules)
                    {
                        Module m = shipPlan.GetModule(mp, this, true);
                        if (m != null)
                        {
                            m.enemy = value;
                        }
                    }
                }
                // Hull sections live in a width x height array with empty cells as null; only
                // sections that own a virtual particle get the new state.
                if(this.shipPlan != null) {
                    HullSection[,] hullSections = shipPlan.GetHullSections();
                    for(int y = 0; y < shipPlan.GetHullHeight(); y++) {
                        for(int x = 0; x < shipPlan.GetHullWidth(); x++) {
                            HullSection hs = hullSections[x,y];
                            if(hs == null) { continue; }
                            if(hs.virtualParticle == null) { continue; }
                            hs.virtualParticle.SetEnemyState(value);
                        }
                    }
                }

                if (value) //changing to enemy
                {
                    if (this.shipGhost != null)
                    {
                        this.shipGhost.DestroyShipGhost();
                        this.shipGhost = null;
                    }
					this.GetComponent<tk2dSprite>().SetSprite("ModuleCommandEnemy");
					this.ampGemSprite.SetSprite("ModuleCommandAmpGemOverlayEnemy");
					this.disconnectedSprite.SetSprite("ModuleCommandEnergyStatusOverlayEnemy");
                }
                else //changing to friendly
                {
                    // Ghosts exist only for selectable friendly ships; it is created hidden and
                    // shown when the ship is selected.
                    if (selectable && this.shipGhost == null)
                    {
                        this.shipGhost = GameObject.Instantiate(GameSpace.instance.shipGhostPrefab).GetComponent<ShipGhostDisplay>();
                        this.shipGhost.Init(shipPlan, false);
                        this.shipGhost.gameObject.SetActive(false);
                    }

					this.GetComponent<tk2dSprite>().SetSprite("ModuleCommand");
					this.ampGemSprite.SetSprite("ModuleCommandAmpGemOverlay");
					this.disconnectedSprite.SetSprite("ModuleCommandEnergyStatusOverlay");
                }

                if (this.attractionFieldDeployedX != -1) //if attraction field deployed recompute
                {
                    // These are saved first because the un-deploy call below resets
                    // attractionFieldDeployedX/Y to -1.
                    int oldX = attractionFieldDeployedX;
                    int oldY = attractionFieldDeployedY;
                    this.SetAttractionFields(this.attractionFieldDeployedX, this.attractionFieldDeployedY, false); //un-deploy old attraction field
                    // SetAttractionFields picks the red or blue field from enemy, so the team must
                    // flip between the removal (old team's field) and the redeploy (new team's
                    // field).
                    base.enemy = value;    //change teams
                    this.SetAttractionFields(oldX, oldY, true); //deploy new attraction field
                }
            }
            // Runs in every case; when the value did not change, this assignment is the setter's
            // only effect.
            base.enemy = value; //change teams
        }
    }

    public bool hasAttractionFields
    {
        get
        {
            return this._hasAttractionFields;
        }
        // Turning the flag off removes a deployed field right away; turning it on deploys nothing
        // here, and GameUpdate places a field once the module-grid cell differs from the last one
        // used.
        set
        {
            this._hasAttractionFields = value; 
            if (value == false && attractionFieldDeployedX != -1) {
                this.SetAttractionFields(this.attractionFieldDeployedX, this.attractionFieldDeployedY, false); //un-deply
            }
        }
    }
    private bool _hasAttractionFields = true;

    /// <summary>
    /// Sentinel (-1,-1,-1) means no destination; IsMoving tests x != -1, and MoveTo stores the
    /// world-space centre of the target cell.
    /// </summary>
    private Vector3 destination = new Vector3(-1, -1, -1);
    /// <summary>
    /// Target heading in radians; float.MinValue means no rotation is pending. GameUpdate turns
    /// toward it and resets it to MinValue on arrival.
    /// </summary>
    private float _targetRotation = float.MinValue;
    public float targetRotation
    {
        get
        {
            return this._targetRotation;
        }
        set
        {
            this._targetRotation = value;
        }
    }

    [System.NonSerialized]
	public bool showTotemDamage;
	ParticleSystemManager totemDamagePE;

	[System.NonSerialized]
	public LatheWeapon.FIRE_MODE latheMode;

	[System.NonSerialized]
	public CannonModule.FIRE_MODE cannonsMode;

	[System.NonSerialized]
	public SpaceModule.FIRE_MODE particleBeamsMode;

	[System.NonSerialized]
	public ParticleGrabberModule.FIRE_MODE particleGrabbersMode;

	[System.NonSerialized]
	public MK7Module.FIRE_MODE mk7sMode;

	[System.NonSerialized]
	public bool dischargeMode = true;

	[System.NonSerialized]
	public float ENERGYCAP = -1;

	/// <summary>
	/// Creates the effect on demand and tears it down when the flag is false; LateUpdate calls this
	/// with showTotemDamage and then clears it, so the effect stays only while the flag is set
	/// again every frame.
	/// </summary>
	void ShowTotemDamage(bool val)
	{
		if (val && totemDamagePE == null) {
			totemDamagePE = GameObject.Instantiate(GameSpace.instance.totemDamageEffectPrefab).GetComponent<ParticleSystemManager>();
		} else if (!val && totemDamagePE != null) {
			totemDamagePE.DestroyParticleSystem ();
		}
	}

    [System.NonSerialized]
    public bool shieldIsActive = false;

    [System.NonSerialized]
    public bool impervious = false;

    /// <summary>
    /// Keeps GameSpace.selectedShips in step with selection, shows the ghost while selected, and
    /// refreshes the control panel buttons and hull tint in both cases.
    /// </summary>
    public override bool selected
    {
        get
        {
            return base.selected;
        }
        set
        {
            base.selected = value;
            // Contains is checked before Add so repeated selection never puts the ship in the list
            // twice.
            if (value)
            {
                if (!GameSpace.instance.selectedShips.Contains(this))
                {
                    GameSpace.instance.selectedShips.Add(this);
                }

                if (!this.enemy)
                {
                    this.shipGhost.gameObject.SetActive(true);
                }
            }
            else
            {
                // When the ship is deselected in the middle of a move, its ghost stays visible as
                // a marker of where it is headed and at what angle.
                GameSpace.instance.selectedShips.Remove(this);
                if (!this.InMotion())
                {
                    if (this.shipGhost != null)
                    {
                        this.shipGhost.gameObject.SetActive(false);
                    }
                }
                else if (this.shipGhost != null)
                {
                    // Ghost position uses the destination when there is one, otherwise the ship's
                    // current position.
                    if (destination.x != -1)
                    {
                        shipGhost.offsetTransform.position = destination;
                    }
                    else
                    {
                        shipGhost.offsetTransform.position = transform.position;
                    }
                    // Heading priority for the ghost is the queued post-move rotation, then the
                    // active target rotation, then the current angle; both stored values are
                    // radians, so they are converted to degrees for eulerAngles.
                    if (rotateAfterMove != float.MinValue)
                    {
                        shipGhost.offsetTransform.eulerAngles = new Vector3(0, 0, this.rotateAfterMove * Mathf.Rad2Deg);
                    }
                    else if (this.targetRotation != float.MinValue)
                    {
                        shipGhost.offsetTransform.eulerAngles = new Vector3(0, 0, this.targetRotation * Mathf.Rad2Deg);
                    }
                    else
                    {
                        shipGhost.offsetTransform.eulerAngles = this.transform.eulerAngles;
                    }
                    this.shipGhost.SetValidLocationColor(this, null);
                }
            }

            GameSpace.instance.gameControls.shipControlPanel.RefreshButtons();
            UpdateShipColor();
        }
    }
    /// <summary>
    /// Heading in radians queued by QueueRotation; MoveComplete promotes it to targetRotation.
    /// MoveTo, RotateTo and RotateToPrecise all clear it.
    /// </summary>
    private float rotateAfterMove = float.MinValue;

    /// <summary>
    /// Index into GameSpace.commandModuleGrid where this ship is registered; -1 means it is not
    /// registered yet.
    /// </summary>
    private int lastGridCell = -1;

    /// <summary>
    /// Module-grid cell the attraction field was last placed at; -9999 guarantees the first
    /// GameUpdate sees a change and places the field.
    /// </summary>
    private int lastModuleGridX = -9999;
    private int lastModuleGridY = -9999;

    /// <summary>
    /// Centre of the deployed attraction field, or -1 when none is deployed; it is kept so removal
    /// subtracts exactly what deployment added.
    /// </summary>
    private int attractionFieldDeployedX = -1;
    private int attractionFieldDeployedY = -1;

    /// <summary>
    /// Cell of the ship's offset position, found by dividing by GRID_SIZE and truncating; for
    /// example x = 2.5 * GRID_SIZE gives cell 2. Truncation rounds toward zero, so positions just
    /// below 0 also give cell 0.
    /// </summary>
    public int offsetCellX
    {
        get
        {
            return (int)(this.offsetTransform.position.x / GameSpace.GRID_SIZE);
        }
    }

    public int offsetCellY
    {
        get
        {
            return (int)(this.offsetTransform.position.y / GameSpace.GRID_SIZE);
        }
    }

    #region IBehaviorControllable Members

    public Transform GetAITransform()
    {
        return this.transform;
    }
    public Vector3 GetAIOffsetPosition()
    {
        return this.offsetTransform.position;
    }
    public int GetAIGameSpaceX()
    {
        return this.offsetCellX;
    }
    public int GetAIGameSpaceY()
    {
        return this.offsetCellY;
    }
    public bool GetAIEnemy()
    {
        return this.enemy;
    }
    public bool GetAIBeenAttacked()
    {
        return this.beenAttacked;
    }
    public bool GetAIBuildComplete()
    {
        return buildComplete;
    }
    /// <summary>
    /// Converts alert status into a health figure: GREEN gives 5, YELLOW 4, ORANGE 3 and RED 2.
    /// </summary>
    public float GetAIHealth()
    {
        return (3 - (int)alertStatus)+2;
    }
    public float GetAIMaxHealth()
    {
        return 4;
    }
    public Vector2 GetAIHomeCell()
    {
        return this.homeCell;
    }
    public void AIRotateTo(int gsx, int gsy)
    {
        this.RotateTo(gsx, gsy);
    }
    /// <summary>
    /// Issues a move toward a target cell and returns true once the ship counts as arrived. All
    /// distances are squared world units measured from cell centres.
    /// </summary>
    public bool MoveToDestination(int gsx, int gsy, bool smart)
    {
        float dx = ((gsx * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF) - this.offsetTransform.position.x;
        float dy = ((gsy * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF) - this.offsetTransform.position.y;
        float dist = ((dx * dx) + (dy * dy));
        // Ships with a living ranged weapon aim for a stand-off point instead of the target cell
        // itself.
        if(smart && this.HasRangedWeapon())
        {
            // The stand-off distance is 40 cells in world units; the ship is done as soon as it is
            // already within that radius.
            float desiredRange = 40 * GameSpace.GRID_SIZE;
            if(dist <= desiredRange * desiredRange) {
                return true;
            }
            else
            {
                // The angle points from the target toward the ship, so the stand-off point sits on
                // the ship's side. For example, with the ship due east of the target, -dx is
                // positive, the angle is 0, and the new destination is 40 cells east of the
                // target.
                float desiredAngle = Mathf.Atan2(-dy, -dx);
                float newDestX = ((gsx * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF) + (Mathf.Cos(desiredAngle) * desiredRange);
                float newDestY = ((gsy * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF) + (Mathf.Sin(desiredAngle) * desiredRange);
                // The stand-off point is snapped to a grid cell, and the rest of the method
                // measures from that cell's centre.
                int newDestGridX = (int)(newDestX / GameSpace.GRID_SIZE);
                int newDestGridY = (int)(newDestY / GameSpace.GRID_SIZE);
                float dx2 = ((newDestGridX * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF) - this.offsetTransform.position.x;
                float dy2 = ((newDestGridY * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF) - this.offsetTransform.position.y;
                float dist2 = ((dx2 * dx2) + (dy2 * dy2));
                // Within 4 world units of the stand-off cell centre, no new order is issued and
                // the move counts as done.
                if (dist2 >= 4 * 4)
                {
                    // Orders landing within 80 units are sent with dontRotate, so small
                    // corrections do not turn the ship.
                    this.MoveTo(newDestGridX, newDestGridY, (dist2 <= 80*80), false);
                    if(dist2 <= 2*2)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        else
        {
            // Plain approach: move straight to the cell, and count as arrived within 2 world units
            // of its centre.
            this.MoveTo(gsx, gsy, false, false);
            return dist <= 2 * 2;
        }
    }
    #endregion

    /// <summary>
    /// Spawns the prefab centred in the given cell, keeping the prefab's z until CommandModuleInit
    /// sets the layered z from a z-slot.
    /// </summary>
    public static CommandModule CreateCommandModule(int cellX, int cellY, ShipPlan sp, bool enemy)
    {
        GameObject g = GameObject.Instantiate(GameSpace.instance.moduleCommandPrefab) as GameObject;
        g.name = "CommandModule";
        g.transform.position = new Vector3((cellX * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF, (cellY * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF, g.transform.position.z);
        CommandModule com = g.GetComponent<CommandModule>();
        com.CommandModuleInit(sp, enemy);

        return com;
    }

    /// <summary>
    /// Claims the first free z-slot (a negative entry) by writing this ship's UID into it. When all
    /// slots are taken it returns 0 without claiming, so the ship shares slot 0's depth.
    /// </summary>
    private int GetZSlot()
    {
        for(int i = 0; i < GameSpace.instance.shipZSLots.Length; i++)
        {
            if(GameSpace.instance.shipZSLots[i] < 0)
            {
                GameSpace.instance.shipZSLots[i] = this.UID;
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Frees every slot holding this UID, so one call undoes any number of claims.
    /// </summary>
    private void RemoveZSlot()
    {
        for (int i = 0; i < GameSpace.instance.shipZSLots.Length; i++)
        {
            if (GameSpace.instance.shipZSLots[i] == this.UID)
            {
                GameSpace.instance.shipZSLots[i] = -1;
            }
        }
    }

    /// <summary>
    /// Registers friendly headquarters ships (Ship8 plans or plans with a HEADQUARTERS module) and
    /// hides this object's own renderer for them.
    /// </summary>
    public void PostLoadInit() //used to make fix up work that used to be run in CommandModuleInit before hullsections and modules were loaded
    {
        if(this.shipPlan is Ship8 || this.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.HEADQUARTERS))
        {
            if (!this.enemy)
            {
                GameSpace.instance.headquartersShips.Add(this);
                this.GetComponent<Renderer>().enabled = false;
            }
        }
        // Footprint cells whose hull section is still building are cleared, so only completed
        // sections occupy the footprint; HullSectionBuildComplete fills them in when they finish.
        for(int i = 0; i < footprintParticles.Length; i ++)
        {
            HullSection oldHs = footprintParticles[i];
            if(oldHs != null && oldHs.isBuilding)
            {
                footprintParticles[i] = null; //clear new block over region building loads
            }
        }
    }

	float GetZ(int zSlot)
	{
		// Each slot sits 0.1 further toward the camera: slot 0 gives -3 and slot 5 gives -3.5, so
		// ships draw in distinct layers.
		return -3 + (-zSlot / 10.0f); 
	}

    /// <summary>
    /// Sets up a freshly spawned or loaded ship. Hull sections are created before the build cost is
    /// queried and before Init, and offsetTransform is created only after Init. Passing
    /// cleanFootprint false keeps the existing footprint array, for callers that restore it
    /// themselves.
    /// </summary>
    public void CommandModuleInit(ShipPlan shipPlan, bool enemy, bool cleanFootprint = true)
    {
        this.enemy = enemy;
        GameSpace.instance.commandModules.Add(this);

        // The z-slot depth is applied both to this transform and to the plan's zPosition, so hull
        // and module visuals share the layer.
        int zSlot = this.GetZSlot();
        this.transform.position  = new Vector3(transform.position.x, transform.position.y, GetZ(zSlot));

        this.footprintWidth = WIDTH;
        this.footprintHeight = HEIGHT;

        this.shipPlan = shipPlan;
		shipPlan.zPosition = GetZ(zSlot);

		followHull = false;
        if (!enemy)
        {
            // Only friendly ships get a footprint deployer; every later footprint call checks for
            // null.
            footprintDeployer = new FootprintDeployer(this, shipPlan);
        }

        // Every ship, friendly or enemy, gets a pack receiver; GameUpdate and DistributeEnergy use
        // it without a null check, except in the pack request branch.
        packReceiverModule = new CommandModulePackReceiver(this);

        hullSectionDisplay.Init();
        shipPlan.CreateHullSections(this);

        this.BUILD_COST = shipPlan.GetCommandModuleBuildCost(null);
        // The anchor is one cell down and left of the plan's command cell, so the 3x3 footprint is
        // centred on it.
        this.Init(shipPlan, shipPlan.commandModuleX - 1, shipPlan.commandModuleY - 1);

        // A fresh footprint starts empty (9 nulls); cells are filled as nearby hull sections
        // complete, and the deployer lays the footprint at the spawn pose.
        if (cleanFootprint) {
			this.footprintParticles = new HullSection[this.footprintWidth * this.footprintHeight];
			if (footprintDeployer != null) {
				this.footprintDeployer.DeployFootprint (this.transform.position, this.transform.eulerAngles, true);
			}
		}

		if (this.selectable && !enemy)
		{
			this.shipGhost = GameObject.Instantiate(GameSpace.instance.shipGhostPrefab).GetComponent<ShipGhostDisplay>();
			this.shipGhost.Init(shipPlan, false);
			this.shipGhost.gameObject.SetActive(false);
		}

		//don't crash if there's no preset bumpmap but there is a custom hullpieces texture
		if (shipPlan.customBumpMapTexture == null || shipPlan.customBumpMapTexture.Length == 0) {
			hullSectionDisplay.transform.GetComponent<Renderer> ().material.SetTexture ("_BumpMap", shipPlan.GetBaseHeightTexture ());
		}

		// offsetTransform moves the ship by its plan's centre rather than by the command module's
		// own position; the AI cell getters and movement code use it.
		this.offsetTransform = new OffsetTransform2D(this.transform, shipPlan.GetCenterOffsetFromCommandModule());
        if(this.shipShieldDisplay != null)
        {
            this.shipShieldDisplay.Init(this.shipPlan);
            this.shipShieldDisplay.Refresh();
        }

		// Only a nonzero plan rate overrides intrinsic production, so a zero rate leaves the
		// current value as it is.
		if (shipPlan.ENEMY_ENERGY_PROD_RATE != 0) {
			intrinsicEnergyProduction = shipPlan.ENEMY_ENERGY_PROD_RATE;
		}

		if (enemy)
		{
			this.GetComponent<tk2dSprite>().SetSprite("ModuleCommandEnemy");
			this.ampGemSprite.SetSprite("ModuleCommandAmpGemOverlayEnemy");
			disconnectedSprite.SetSprite("ModuleCommandEnergyStatusOverlayEnemy");
		}

        // Friendly headquarters ships register here as well as in PostLoadInit.
        if (this.shipPlan is Ship8 || this.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.HEADQUARTERS))
        {
            if (!this.enemy)
            {
                GameSpace.instance.headquartersShips.Add(this);
            }
        }
    }

    
    /// <summary>
    /// Finishes the command module itself and its centre hull section, without touching other hull
    /// sections or modules, unlike CompletelyBuild.
    /// </summary>
    public void PreBuildCM()
    {
        this.isBuilding = false;
        this.builtAmt = BUILD_COST;
        this.BuildComplete();
    }
    private ShipBehaviors shipBehaviors;
    /// <summary>
    /// Creates behaviours once; later calls keep the existing object and ignore the new mode.
    /// </summary>
    public void CreateShipBehaviors(ShipBehaviors.BEHAVIOR mode)
    {
        if(shipBehaviors == null)
        {
            shipBehaviors = new ShipBehaviors(this);
            shipBehaviors.behaviorMode = mode;
        }
    }

    public ShipBehaviors GetShipBehaviors()
    {
        return this.shipBehaviors;
    }

	/// <summary>
	/// A non-null stunnedSound means the stun sound is playing. It starts when the ship is stunned,
	/// alive and unpaused, and stops and is released when any of those no longer holds.
	/// </summary>
	void HandleSound()
	{
		// stunned sound
		if(!GameSpace.instance.paused && stunnedCount > 0 && !dead)
		{
			if(stunnedSound == null)
			{
				stunnedSound = AudioController.Play("Stunned");
			}
		}
		else
		{
			if(stunnedSound != null)
			{
				stunnedSound.Stop();
				stunnedSound = null;
			}
		}
	}

    /// <summary>
    /// Applies an edited module layout. If the plan's command cell moved, the whole ship is
    /// destroyed instead. Otherwise modules absent from the new list are destroyed before the
    /// plan's module list is replaced.
    /// </summary>
    public void ApplyNewModules(List<ShipPlan.ModulePlan> newModules, IntPair commandModuleLoc)
    {
		// if the position of the command module has changed, just destroy and respawn
		if(commandModuleLoc.x != anchorCellX || commandModuleLoc.y != anchorCellY)
		{
			this.DestroyModule(false);
			return;
		}

        // check modules for removed modules first, destroy any that are gone
        foreach (ShipPlan.ModulePlan mp in this.shipPlan.modules)
        {
            Module m = this.shipPlan.GetModule(mp, this, false);
            if (m == null) { continue; }
            // Matching uses module type and anchor cell, so a module shifted by one cell counts as
            // removed and is destroyed.
            if(ModulePlansContainsModule(m, newModules) == false) { //it's not in the new modules so, destroy
                m.DestroyModule(); //copy of logic in BuildableButton's Put function
            }
        }

        // apply the new modules
        this.shipPlan.SetModulePlans(newModules);
    }

    /// <summary>
    /// A module matches a plan when its data name equals the plan's type name and both anchor
    /// coordinates agree.
    /// </summary>
    private bool ModulePlansContainsModule(Module m, List<ShipPlan.ModulePlan> modulePlans)
    {
        string mPlanName = m.GetDataName();
        foreach (ShipPlan.ModulePlan mp in modulePlans)
        {
            if (mp.moduleType.ToString() == mPlanName && mp.locX == m.anchorCellX && mp.locY == m.anchorCellY)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Instantly finishes the ship: the command module, every hull section with 9999 build energy
    /// (registering footprint cells), then every module. It then sets capacity to 50 plus 500 per
    /// tank and fills the store; two tanks give 1050.
    /// </summary>
    public void CompletelyBuild() //for cheats in maps
    {
        this.isBuilding = false;
        this.builtAmt = BUILD_COST;
        this.BuildComplete();
        // The loop bounds come from hullPlan's dimensions and index the section array with them,
        // with empty cells as null.
        HullSection[,] hsArray = this.shipPlan.GetHullSections();
        for (int y = 0; y < this.shipPlan.hullPlan.GetLength(1); y++)
        {
            for (int x = 0; x < this.shipPlan.hullPlan.GetLength(0); x++)
            {

                HullSection hs = hsArray[x, y];
                if (hs == null) { continue; }
                hs.ApplyBuildEnergy(9999);
                HullSectionBuildComplete(hs);
            }
        }

        this.shipPlan.UpdateHullSections(this);

        int total = BASE_ENERGY_STORE;
        foreach (ShipPlan.ModulePlan mp in this.shipPlan.modules)
        {
            Module m = this.shipPlan.GetModule(mp, this, false);
            if (m == null) { continue; }
            m.ApplyBuildEnergy(9999);

			if(m is TankModule) {
				total += 500;
			}
        }

		(this.packReceiverModule as CommandModulePackReceiver).MAX_ENERGY = total;
		// The store is filled to capacity without the energy compressor multiplier; the next
		// GameUpdate recomputes capacity with it and clamps the store.
		this.energyStore = total;
    }

    /// <summary>
    /// Records the time of the hit, which shield AUTO mode uses to keep shields up for 90 updates
    /// afterwards. Headquarters ships also sound an alarm, at most once every 30 updates.
    /// </summary>
    public void HullDamagedCallback()
    {
        if(GameSpace.instance.headquartersShips.Contains(this) && GameSpace.instance.updateCount - alarmPlayTime > MAX_MOVETO_COLOR_COUNTER)
        {
			AudioController.Play("Alarm");
            alarmPlayTime = GameSpace.instance.updateCount;
        }   
        this.beenAttacked = true;
        this.lastHullDamageUpdateCount = GameSpace.instance.updateCount;
    }

    /// <summary>
    /// Adds (deploy) or subtracts (remove) an inward radial force in the team's module force field,
    /// within 25 cells of (x, y). Removal passes the same centre so it cancels what deployment
    /// added.
    /// </summary>
    private void SetAttractionFields(int x, int y, bool deploy)
    {
        // If the state already matches, the call does nothing, so callers must remove an old field
        // before deploying one at a new centre.
        if(attractionFieldDeployed == deploy) { return; } // already set

        if (deploy)
        {
            attractionFieldDeployedX = x;
            attractionFieldDeployedY = y;
        }
        else
        {
            attractionFieldDeployedX = -1;
            attractionFieldDeployedY = -1;
        }
        attractionFieldDeployed = deploy;

        int fx = x;
        int fy = y;

        // Every cell within 25 cells of the centre gets a pull; cells outside the module grid are
        // skipped.
        int maxRange = 25; //moduleattraction range
        for (int i = -maxRange; i <= maxRange; i++)
        {
            for (int j = -maxRange; j < maxRange; j++)
            {
                int nx = fx + j;
                int ny = fy + i;

                if (nx < 0 || ny < 0 || nx >= GameSpace.GRID_MODULEGRIDWIDTH || ny >= GameSpace.GRID_MODULEGRIDHEIGHT) { continue; }

                // The angle runs from the centre to the cell, and the force below negates it so
                // the pull points back toward the centre.
                float angleToCell = Mathf.Atan2(i, j);
                float distToCell = Mathf.Sqrt(j * j + i * i);

                if (distToCell <= maxRange)
                {
                    // Strength falls linearly from 1.0 at the centre to 0.6 at the edge. A cell 10
                    // to the right has forceMul = 0.6 + 0.6 * 0.4 = 0.84, giving a force of about
                    // (-0.0252, 0).
                    float forceMul = 0.6f + ((1 - distToCell / maxRange)*0.4f);
                    Vector3 forceToApply = new Vector3(-Mathf.Cos(angleToCell) * ATTRACTION_STRENGTH * forceMul, -Mathf.Sin(angleToCell) * ATTRACTION_STRENGTH*forceMul,0);

                    Vector3 oldVal;
                    if (enemy) { oldVal = GameSpace.instance.fields.redModuleForceVectorField[nx + (ny * GameSpace.GRID_MODULEGRIDWIDTH)]; }
                    else { oldVal = GameSpace.instance.fields.blueModuleForceVectorField[nx + (ny * GameSpace.GRID_MODULEGRIDWIDTH)]; }

                    if (deploy)
                    {
                        oldVal += forceToApply;
                    }
                    else
                    {
                        oldVal -= forceToApply;
                    }

                    // Components within 1e-6 of zero are snapped to exactly 0, so repeated
                    // add/subtract cycles leave no floating-point residue in cells that should be
                    // empty.
                    if (oldVal.x > -0.000001f && oldVal.x < 0.000001f)
                    {
                        if (oldVal.y > -0.000001f && oldVal.y < 0.000001f)
                        {
                            oldVal = Vector3.zero;
                        }
                        else
                        {
                            oldVal = new Vector3(0, oldVal.y, 0);
                        }
                    }
                    else if(oldVal.y > -0.000001f && oldVal.y < 0.000001f)
                    {
                        oldVal = new Vector3(oldVal.x, 0, 0);
                    }

                    if (enemy) { GameSpace.instance.fields.redModuleForceVectorField[nx + (ny * GameSpace.GRID_MODULEGRIDWIDTH)] = oldVal; }
                    else { GameSpace.instance.fields.blueModuleForceVectorField[nx + (ny * GameSpace.GRID_MODULEGRIDWIDTH)] = oldVal; }
                }
            }
        }
    }

    /// <summary>
    /// Moves the range indicators onto the ghost while it is visible and back onto the ship
    /// otherwise, resetting the local pose with a 0.05 z offset. Reparenting happens only when the
    /// parent actually changes.
    /// </summary>
    public void Update() //update of monobehavior, called every frame, don't use to alter game state, just display
    {
        this.HandleSound();

        if(this.shipGhost != null && shipGhost.gameObject.activeSelf)
        {
            if(moduleRangeIndicators.transform.parent != shipGhost.transform)
            {
                moduleRangeIndicators.transform.SetParent(shipGhost.transform);
                moduleRangeIndicators.transform.localRotation = Quaternion.identity;
                moduleRangeIndicators.transform.localPosition = new Vector3(0, 0, 0.05f);
            }
        }
        else
        {
            if (moduleRangeIndicators.transform.parent != this.transform)
            {
                moduleRangeIndicators.transform.SetParent(this.transform);
                moduleRangeIndicators.transform.localRotation = Quaternion.identity;
                moduleRangeIndicators.transform.localPosition = new Vector3(0, 0, 0.05f);
            }
        }

        // While the multi-select key is held, the ghost and range indicators are hidden.
        if (shipGhost != null)
        {
            shipGhost.SetInvisible(GameSpace.instance.gameControls.multiSelectKeyDown);
        }

        this.moduleRangeIndicators.SetHide(GameSpace.instance.gameControls.multiSelectKeyDown);

        if (this.selected)
        {
            this.moduleRangeIndicators.Show();
        }

        if(this.totemDamagePE != null)
        {
            this.totemDamagePE.transform.position = this.transform.position;
        }
    }

	/// <summary>
	/// Runs after every Update, so anything that sets showTotemDamage during the frame keeps the
	/// effect alive for that frame only.
	/// </summary>
	public void LateUpdate()
	{
		ShowTotemDamage (showTotemDamage);

		//clear this every frame
		showTotemDamage = false;
	}

    /// <summary>
    /// Simulation step, in this order: stun visuals, production and pack requests, the starvation
    /// indicator, the attraction field, energy distribution, movement, module scan and shields,
    /// capacity caps, rotation, footprint, behaviours, and grid and colour updates.
    /// </summary>
    public override void GameUpdate() //Update call by gamespace, alter game state in here
    {
        base.GameUpdate();
        if (this.dead) { return; }

        // Plays the warp-in sound once, on the update where the inherited counter is 1, for
        // friendly Ship8 plans.
        if(updateCount == 1 && this.shipPlan is Ship8 && !enemy)
        {
            AudioController.Play("WarpIn");
        }

        lastPosition = transform.position;
        lastRotation = transform.eulerAngles;
        // The home cell is recorded lazily on the first update that finds it unset.
        if (this.homeCell.x < 0)
        {
            homeCell = new Vector2(this.offsetCellX, this.offsetCellY);
        }

        // While stunned, bolts are redrawn every update from the ship's origin to the chosen hull
        // cells, with cell offsets scaled to world units.
        if (this.stunnedCount > 0)
        {
            if (!lightning.gameObject.activeSelf)
            {
                lightning.gameObject.SetActive(true);
            }
            lightning.DISPLACEMENT = 10f;
            lightning.ClearBolts();
            // Points can be missing after a load that restored stunnedCount, so they are chosen
            // here on demand.
            if (stunLightningPoints == null)
            {
                ChooseStunLightningPoints();
            }
            foreach (var v in stunLightningPoints)
            {
                lightning.DrawBolt(0, 0, v.x * GameSpace.GRID_SIZE, v.y * GameSpace.GRID_SIZE);
            }
        }
        else
        {
            if (lightning.gameObject.activeSelf)
            {
                lightning.gameObject.SetActive(false);
            }
        }

		//apply intrinsic production
		energyStore += intrinsicEnergyProduction;
		// A negative ENERGYCAP means there is no cap.
		if (ENERGYCAP >= 0 && energyStore > ENERGYCAP) {
			energyStore = ENERGYCAP;
		}

        // The pack request interval shrinks with upgrade 10: level 1 at efficiency 1 gives
        // podcount 7, so the rate becomes 14 - 7 = 7. The rate is rewritten only while it is
        // positive.
        int podcount = Mathf.RoundToInt(7 * UpgradeManager.instance.GetLevel(10) * UpgradeManager.instance.GetEfficiency(10));
        if (packReceiverModule.PACK_REQUEST_RATE > 0)
        {
            packReceiverModule.PACK_REQUEST_RATE = 14 - podcount;
        }
		// Stunned ships request nothing; otherwise packs are requested when hull repair is on,
		// when the ship is built, or when ENERGYCAP lies in [0, 1).
		if (packReceiverModule != null && this.stunnedCount == 0)
		{
			if (repairHull || !isBuilding || (ENERGYCAP < 1 && ENERGYCAP >= 0)) {
				packReceiverModule.RequestPack ();
			}
		}

        // While building, the shortfall is how many updates the pending pack is overdue beyond the
        // request rate, doubled; once built, it is how far the store is below 25. For a built ship
        // holding 15 energy, the delay settles toward 10.
        if (this.isBuilding)
        {
            float diff = 0;
            if (packReceiverModule.NeedsPack())
            {
                diff = GameSpace.instance.updateCount - packReceiverModule.GetPackRequestTime();
                diff -= packReceiverModule.PACK_REQUEST_RATE;
                if (diff < 0) { diff = 0; }
                else { diff *= 2; }

                // Exponential smoothing: 10% of the new shortfall plus 90% of the old value.
                this.indicatorRollingDelay = 0.1f * diff + this.indicatorRollingDelay * 0.9f;
            }
        }
        else
        {
            float diff = (25) - this.energyStore;
            if (diff < 0)
            {
                diff = 0;
            }
            this.indicatorRollingDelay = 0.1f * diff + this.indicatorRollingDelay * 0.9f;
        }

        // The field follows the ship's module-grid cell. A cell change removes the old field, and
        // a new one is placed only once the ship is built. While building, lastModuleGridX/Y stay
        // stale, so the check repeats until the build finishes.
        if (this.hasAttractionFields)
        {
            if (this.moduleGridX != this.lastModuleGridX || this.moduleGridY != this.lastModuleGridY)
            {
                if (this.attractionFieldDeployedX != -1)
                {
                    this.SetAttractionFields(this.attractionFieldDeployedX, this.attractionFieldDeployedY, false); //remove old attraction field
                }
                if (!isBuilding)
                {
                    this.lastModuleGridX = this.moduleGridX;
                    this.lastModuleGridY = this.moduleGridY;
                    this.SetAttractionFields(this.lastModuleGridX, this.lastModuleGridY, true); //apply new attraction field
                }
            }
        }

        // Hull and module energy is spent before movement and capacity are computed, using the
        // MAX_ENERGY set on the previous update.
        this.DistributeEnergy(); //also checks for scannedHull / distributes energy between building stuff

        float angleSpan = 0;

        float thrust = 0;
        // Movement runs only for built ships with a destination. Each update steps straight toward
        // the destination by thrust, whatever the ship's facing; the facing only feeds into the
        // thrust amount.
        if (!isBuilding && this.destination.x != -1)
        {
            float dx = this.destination.x - this.offsetTransform.position.x;
            float dy = this.destination.y - this.offsetTransform.position.y;
            float sq = (dx * dx + dy * dy);
            float angle = Mathf.Atan2(dy, dx);

            angleSpan = Util.AngleSpan(transform.eulerAngles.z, angle * Mathf.Rad2Deg);

            thrust = this.GetThrust(angleSpan);
            // When the remaining distance is within one step, the ship snaps onto the destination,
            // clears it and runs MoveComplete.
            if (sq < thrust * thrust)
            {
                this.offsetTransform.position = new Vector3(this.destination.x, this.destination.y, transform.position.z);
                this.destination = new Vector3(-1, -1, -1);
                this.MoveComplete();
            }
            else
            {
                this.offsetTransform.position = this.offsetTransform.position + new Vector3(Mathf.Cos(angle) * thrust, Mathf.Sin(angle) * thrust, 0);
            }
        }

		// Each active energy compressor adds 10% capacity: three compressors give a multiplier of
		// 1.3.
		float energyCompressorMultiplier = 1f + GameSpace.instance.activeEnergyCompressorCount / 10.0f;

        float currentShieldAmmo = 0;
        this.totalShieldCount = 0;
        // Capacity and MAX_AMMO restart from the base store every update and are rebuilt from the
        // module scan.
        this.totalTankStorage = CommandModule.BASE_ENERGY_STORE;
		this.MAX_AMMO = totalTankStorage * energyCompressorMultiplier;
		float reactorProductionRate = 0;
        // One pass over scanned modules collects tank capacity, the number of shields holding at
        // least 0.5 ammo, and total reactor output; engines are skipped.
        foreach (Module mod in this.scannedModules)
        {
			if(mod is EngineModule) { continue; }
			 
			else if (mod is TankModule)
            {
				if(!mod.dead && !mod.isBuilding)
				{
					this.totalTankStorage += 500;
				}
            }
            else if (mod is ShieldModule)
            {
                float modAmmo = (mod as ShieldModule).ammo;
                if (modAmmo >= SHIELD_ENERGY_USE)
                {
                    currentShieldAmmo = modAmmo;
                    this.totalShieldCount++;
                }
            }
            else if(mod is ReactorModule)
            {
                reactorProductionRate += (mod as ReactorModule).PRODUCTION_RATE;
            }
        }

        if (this.totalShieldCount >= 1)
        {
			// Shields are up when the mode is ON, or when it is AUTO and hull damage happened
			// within the last 90 updates. The >= 0 test keeps AUTO off until the first hit,
			// because the counter starts at int.MinValue.
			if (shieldsMode == ShieldModule.FIRE_MODE.ON || (shieldsMode == ShieldModule.FIRE_MODE.AUTO && this.lastHullDamageUpdateCount >= 0 && GameSpace.instance.updateCount - this.lastHullDamageUpdateCount <= 90))
            {
                this.shieldIsActive = true;
                // The 0.5 per-update shield cost is split across eligible shields: with two
                // shields, each loses 0.25.
                float ammoToRemove = SHIELD_ENERGY_USE / this.totalShieldCount;

                foreach (Module mod in this.scannedModules)
                {
                    if (mod is ShieldModule)
                    {
                        float modAmmo = (mod as ShieldModule).ammo;
                        if (modAmmo >= SHIELD_ENERGY_USE)
                        {
                            mod.ammo -= ammoToRemove;

                        }
                    }
                }
            }
            else
            {
                this.shieldIsActive = false;
            }
        }
        else
        {
            this.shieldIsActive = false;
        }

        if (this.shieldIsActive && !this.shipShieldDisplay.gameObject.activeSelf)
        {
            this.shipShieldDisplay.gameObject.SetActive(true);
        }
        else if (!this.shieldIsActive && this.shipShieldDisplay.gameObject.activeSelf)
        {
            this.shipShieldDisplay.gameObject.SetActive(false);
        }
        // Reactor output arrives after shields are paid for and before the caps below.
        energyStore += reactorProductionRate;

		totalTankStorage = (int)(totalTankStorage * energyCompressorMultiplier);

		// With tanks mode on, the pack receiver may fill up to full tank capacity; with it off,
		// only up to MAX_AMMO. For example, two tanks and three compressors give (50 + 1000) * 1.3
		// = 1365 against a MAX_AMMO of 65.
		if (tanksMode)
		{
      		(packReceiverModule as CommandModulePackReceiver).MAX_ENERGY = totalTankStorage;
        }
		else
		{
			(packReceiverModule as CommandModulePackReceiver).MAX_ENERGY = (int)MAX_AMMO;
		}
		if(this.energyStore > totalTankStorage)
        {
            this.energyStore = totalTankStorage;
        }

		if(this.ENERGYCAP >= 0 && this.energyStore > this.ENERGYCAP)
		{
			this.energyStore = this.ENERGYCAP;
		}

        // Turns toward targetRotation by at most GetRotationRate per update, in the direction
        // given by the sign of the degree span, and snaps and finishes once the remaining span
        // fits within one step.
        if(!this.isBuilding && this.targetRotation != float.MinValue) //only move if this is built, this should be in distributeenergy, once it's a unit - can remove the "is building" check
        {
            float attemptRotationSpan = Util.AngleSpan(this.transform.eulerAngles.z, this.targetRotation * Mathf.Rad2Deg);
            float attemptRotationSpanAbs = attemptRotationSpan;
            if(attemptRotationSpanAbs < 0) { attemptRotationSpanAbs = -attemptRotationSpanAbs; }
            float maxRotation = GetRotationRate();
            if(attemptRotationSpanAbs <= maxRotation)
            {
                this.transform.eulerAngles = new Vector3(0,0, this.targetRotation * Mathf.Rad2Deg);
                this.targetRotation = float.MinValue;
                this.RotateComplete();
            }
            else
            {
                if(attemptRotationSpan < 0)
                {
                    this.offsetTransform.Rotate(0,0, -maxRotation);
                }
                else
                {
                    this.offsetTransform.Rotate(0, 0, maxRotation);
                }
            }
        }
        // The module-facing ammo value mirrors the store, but never above MAX_AMMO.
        ammo = energyStore;
        if (ammo > MAX_AMMO)
        {
            ammo = MAX_AMMO;
        }

		// EnemyShip1 plans spin slowly by a fixed 0.1 every update.
		if (shipPlan is EnemyShip1) {
            this.offsetTransform.Rotate(0, 0, 0.1f);
		}

        this.shipPlan.UpdateHullSections(this);

        // The footprint is laid again only once the ship has stopped after its transform changed,
        // not on every step of a move.
        if(this.transform.position != lastPosition || this.transform.eulerAngles != lastRotation)
        {
            if (!InMotion() && this.footprintDeployer != null) {
                this.footprintDeployer.DeployFootprint(this.transform.position, this.transform.eulerAngles, true);
            }
        }

        // Behaviours are skipped while stunned; the stun then counts down after them, so a stun of
        // N blocks N updates.
        if (this.shipBehaviors != null && this.stunnedCount == 0)
        {
            this.shipBehaviors.GameUpdate(); 
        }

        if (this.stunnedCount > 0)
        {
            this.stunnedCount--;
        }

        this.UpdateGrid();
        this.UpdateShipColor();

        // Alpha is 0.08 times the rolling delay, so a delay of 10 gives 0.8 and a delay near 12.5
        // reaches full opacity.
        float c = this.indicatorRollingDelay / 10;
        if (c < 0) { c = 0; }
        Color newColor = new Color(0, 0, 0, c * 0.8f);
        this.disconnectedSprite.color = newColor;

        // When the release countdown reaches zero, the gem goes back to GameSpace's pool and the
        // overlay is refreshed.
        if(this.ampGemReleaseCount > 0)
        {
            this.ampGemReleaseCount--;
            if(this.ampGemReleaseCount == 0)
            {
                GameSpace.instance.ReturnAmpGem(1);
                this.RefreshAmpGemDisplay();
            }
        }
        this.RefreshAmpGemDisplay();
    }

    /// <summary>
    /// Shows or hides the gem overlay only on a change of state, and marks range indicators dirty
    /// only on those changes.
    /// </summary>
    public void RefreshAmpGemDisplay()
    {
        if(this.ampGems > 0 && this.ampGemSprite.gameObject.activeSelf == false)
        {
            this.ampGemSprite.gameObject.SetActive(true);
			this.moduleRangeIndicators.dirtyRanges = true;
        }
        else if(this.ampGems == 0 && this.ampGemSprite.gameObject.activeSelf == true)
        {
            this.ampGemSprite.gameObject.SetActive(false);
			this.moduleRangeIndicators.dirtyRanges = true;
        }
    }

    /// <summary>
    /// Empties the energy store, starts the countdown (450 updates by default) and picks new bolt
    /// endpoints.
    /// </summary>
    public virtual void Stun(int stunCount = 450)
    {
        this.energyStore = 0;
        this.stunnedCount = stunCount;
        ChooseStunLightningPoints();
    }

	/// <summary>
	/// Makes 10 random draws of hull cells, skips empty ones (value 0), and stores the rest as
	/// offsets from the command cell, so the list holds between 0 and 10 points.
	/// </summary>
	private void ChooseStunLightningPoints()
	{
		stunLightningPoints = new List<Tuple<float, float>>();
		for (int i = 0; i < 10; i++)
		{
			int x = GameSpace.instance.Rand() % this.shipPlan.GetHullWidth();
			int y = GameSpace.instance.Rand() % this.shipPlan.GetHullHeight();

			int v = this.shipPlan.hullPlan[x, y];
			if (v == 0) { continue; }
			var n = new Tuple<float, float>(((float)x - this.shipPlan.commandModuleX), (float)y - this.shipPlan.commandModuleY);
			stunLightningPoints.Add(n);
		}
	}

    private List<Tuple<float,float>> stunLightningPoints;

    /// <summary>
    /// Rotates the hull centre's offset from the command cell (converted from cells to world units)
    /// by the ship's z angle and adds it to the position. An offset of (2, 0) cells at 90 degrees
    /// adds (0, 2 * GRID_SIZE).
    /// </summary>
    public Vector2 GetHullCenterPosition()
    {
        float angle = this.transform.localRotation.eulerAngles.z * Mathf.Deg2Rad;
        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);
        Vector2 hullCenter = this.shipPlan.GetHullCenter();
        float hullCenterOffsetX = (hullCenter.x - this.shipPlan.commandModuleX) * GameSpace.GRID_SIZE;
        float hullCenterOffsetY = (hullCenter.y - this.shipPlan.commandModuleY) * GameSpace.GRID_SIZE;

        return new Vector2(this.transform.position.x + hullCenterOffsetX * cos - hullCenterOffsetY * sin, 
                           this.transform.position.y + hullCenterOffsetY * cos + hullCenterOffsetX * sin);

    }

    /// <summary>
    /// Rotates the ship by the given degrees while keeping fixed the point that lies, along the
    /// current heading, as far away as the hull centre's offset is long.
    /// </summary>
    private void HullRotate(float degrees)
    {
		//rotate around hull center
        Vector2 oldHullCenter = shipPlan.GetHullCenter();
        float oldOffsetX = (oldHullCenter.x - shipPlan.commandModuleX) * GameSpace.GRID_SIZE;
        float oldOffsetY = (oldHullCenter.y - shipPlan.commandModuleY) * GameSpace.GRID_SIZE;
        float dist = Mathf.Sqrt(oldOffsetX * oldOffsetX + oldOffsetY * oldOffsetY);
        float angle = transform.eulerAngles.z * Mathf.Deg2Rad;
        float oldCenterX = transform.position.x + Mathf.Cos(angle) * dist;
        float oldCenterY = transform.position.y + Mathf.Sin(angle) * dist;

        transform.Rotate(0, 0, degrees);
        angle = transform.eulerAngles.z * Mathf.Deg2Rad;
        float offsetX = Mathf.Cos(angle) * dist;
        float offsetY = Mathf.Sin(angle) * dist;

        // The position is moved back from the kept point along the new heading by the same
        // distance, so that point does not move.
        this.transform.position = new Vector3(oldCenterX - offsetX, oldCenterY - offsetY, this.transform.position.z);
    }

	/// <summary>
	/// Set to 30 by MoveTo and decremented by each friendly, selectable UpdateShipColor call; while
	/// positive, it drains blue from the tint.
	/// </summary>
	int moveToColorCounter = 0;
	private void UpdateShipColor()
	{
		if (this.enemy)
		{
			this.hullSectionDisplay.GetComponent<Renderer>().material.color = new Color(1.0f, 0.5f, 0.5f);
			return;
		}
        else if (!selectable)
        {
            this.hullSectionDisplay.GetComponent<Renderer>().material.color = new Color(0.45f, 0.6f, 1.0f); //light blue
            return;
        }
		else
		{
			if (this.selected)
			{
				this.hullSectionDisplay.GetComponent<Renderer>().material.color = new Color(0.5f, 1.0f, 0.5f);
			}
			else
			{
				this.hullSectionDisplay.GetComponent<Renderer>().material.color = Color.white;
				if (moveToColorCounter > 0)
				{
					Color c = this.hullSectionDisplay.GetComponent<Renderer>().material.color;
                    // At the full counter, blue is 1 - 0.9 = 0.1, a yellow tint; at 15 it is 0.55,
                    // and at 0 the hull is white again.
                    this.hullSectionDisplay.GetComponent<Renderer>().material.color = new Color(c.r * 1.0f, c.g * 1.0f, c.b * (1.0f-0.9f*(moveToColorCounter / (float)MAX_MOVETO_COLOR_COUNTER)));
                }
			}
		}

		// Enemy and unselectable ships return earlier, so their counter does not count down.
		if (moveToColorCounter > 0) { moveToColorCounter--; }
	}

    /// <summary>
    /// Keeps the ship in exactly one bucket of the spatial commandModuleGrid and moves it only when
    /// its cell index changes.
    /// </summary>
    private void UpdateGrid()
    {
        if (this.dead) { return; }
        int x, y;
        this.GetGridCoords(out x, out y);
        // Outside the grid the previous registration is left in place rather than removed.
        if (x < 0 || x >= GameSpace.GRID_WIDTH || y < 0 || y >= GameSpace.GRID_HEIGHT)
        {
            return;
        }

        int gridCell = x + (y * GameSpace.GRID_WIDTH);
        if (gridCell != this.lastGridCell)
        {
            if (this.lastGridCell != -1)
            {
                GameSpace.instance.commandModuleGrid[this.lastGridCell].Remove(this);
            }
            GameSpace.instance.commandModuleGrid[gridCell].Add(this);
            this.lastGridCell = gridCell;
        }
    }

    /// <summary>
    /// The ship counts as in motion while it has a destination or a pending heading more than 0.001
    /// radians from its current angle.
    /// </summary>
    public bool InMotion()
    {
        return IsMoving() || IsRotating();
    }
    public bool IsMoving()
    {
        return this.destination.x != -1;
    }
    public bool IsRotating()
    {
        return this.targetRotation != float.MinValue && Mathf.Abs(transform.eulerAngles.z * Mathf.Deg2Rad - this.targetRotation) > 0.001f;
    }

    /// <summary>
    /// A queued heading becomes the active rotation once the move ends; the ghost is hidden only if
    /// the ship is then idle and not selected.
    /// </summary>
    private void MoveComplete()
    {
        if(this.rotateAfterMove != float.MinValue)
        {
            targetRotation = this.rotateAfterMove;
            this.rotateAfterMove = float.MinValue;
        }

        if(!InMotion() && !selected)
        {
            if(this.shipGhost != null)
            {
                this.shipGhost.gameObject.SetActive(false);
            }
        }
    }
    private void RotateComplete()
    {
        if (!InMotion() && !selected)
        {
            if (this.shipGhost != null)
            {
                this.shipGhost.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Gives the centre hull section, at the plan's command cell, its full build cost and resets
    /// the starvation indicator.
    /// </summary>
    public void BuildComplete()
    {
        HullSection commandModuleCenter = this.shipPlan.GetHullSections()[this.shipPlan.commandModuleX, this.shipPlan.commandModuleY];
        commandModuleCenter.ApplyBuildEnergy(commandModuleCenter.BUILD_COST);
        this.indicatorRollingDelay = 0;
    }

    /// <summary>
    /// True for any living port; with mustBeActive it must also be connectable.
    /// </summary>
    public bool HasPort(bool mustBeActive)
    {
        if (this.scannedModules != null && this.scannedModules.Count > 0)
        {
            foreach (Module m in this.scannedModules)
            {
                if (m is PortModule && !m.dead)
                {
                    if (mustBeActive == false || (m as PortModule).connectable)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Missile launchers, cannons and MK7s count as ranged weapons; MoveToDestination uses this to
    /// choose the stand-off approach.
    /// </summary>
    public bool HasRangedWeapon()
    {
        if (this.scannedModules != null && this.scannedModules.Count > 0)
        {
            foreach (Module m in this.scannedModules)
            {
                if (m is MissileLauncherModule || m is CannonModule || m is MK7Module)
                {
                    if (!m.dead)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public void ShowPaths()
    {
        this.packReceiverModule.ShowPaths();
        if(this.scannedModules != null && this.scannedModules.Count > 0)
        {
            foreach(Module m in this.scannedModules)
            {
                if(m is PortModule && !m.dead && (m as PortModule).connectable)
                {
                    (m as PortModule).ShowPaths();
                }
            }
        }
    }

    /// <summary>
    /// True when any of the receiver's pack paths starts at a pack source owned by an energy mine
    /// or a land energy mine.
    /// </summary>
    public bool IsConnectedToEnergyMine()
    {
        List<PackPath> paths = this.packReceiverModule.GetPaths();
        if (paths == null || paths.Count == 0)
        {
            return false;
        }
        foreach (PackPath p in paths)
        {
            if (p.startUnit is PackSource)
            {
                if ((p.startUnit as PackSource).owner is EnergyMine || (p.startUnit as PackSource).owner is LandEnergyMine)
                { 
                    return true;
                }
            }
        }
        return false;
    }

	/// <summary>
	/// With no built engines the rate is a fixed 0.2. Otherwise it is 50 / hull count * engines *
	/// (1 + upgrade): 100 hull sections and two engines with no upgrade give 1.0.
	/// </summary>
	float GetRotationRate()
	{
		if (engineCount == 0) {
			return 200*0.001f;
		}

		float s = UpgradeManager.instance.GetLevel (10) * UpgradeManager.instance.GetEfficiency (10);
		return (50f / this.scannedHullCount) * this.engineCount * (1 + s);
	}

	/// <summary>
	/// Per-update travel distance: zero while stunned, otherwise a base of 0.2 plus engine thrust
	/// scaled by hull size, then upgrade, plasma and THRUST_MULTIPLIER factors.
	/// </summary>
	float GetThrust(float angleSpan)
	{
		if (stunnedCount > 0) { return 0; }
		float engineBonus = 0;
		// Only built engines contribute; each engine's thrust depends on the span between the
		// ship's facing and its travel direction.
		foreach (Module mod in this.scannedModules)
		{
			if (mod is EngineModule && !mod.isBuilding)
			{
				engineBonus += (mod as EngineModule).GetThrust(angleSpan);
			}
		}

		float upgradeBoost = 0;
		if(enemy)
		{
			upgradeBoost = 0;
		}
		else
		{
			upgradeBoost = 0.8f * UpgradeManager.instance.GetLevel(10) * UpgradeManager.instance.GetEfficiency(10);
		}
		float thrustMul = 1 + upgradeBoost;

		// Plasma of the opposing colour covering the hull slows the ship by up to 80%: enemy ships
		// read the blue count, friendly ships the red count.
		float plasmaSatMul;
		if(this.enemy)
		{
            plasmaSatMul = (float)shipPlan.bluePlasmaCount / (float)this.scannedHullCount;
		}
		else
		{
            plasmaSatMul = (float)shipPlan.redPlasmaCount / (float)this.scannedHullCount;
		}
		// The multiplier is floored at 0.1, so saturated ships still crawl.
		thrustMul *= (1 - (0.8f * plasmaSatMul));
		if (thrustMul < 0.1f) { thrustMul = 0.1f; }

		// With engine bonus 1, hull count 65 and multiplier 1, this gives (0.2 + 65 * 1 / 65) * 1
		// = 1.2 world units per update.
		return ((0.2f + (BASE_THRUST * engineBonus / scannedHullCount)) * thrustMul) * THRUST_MULTIPLIER;
	}

    [System.NonSerialized]
    public float energyNeeded = 0;
    /// <summary>
    /// Works out how much more energy the receiver may take, then spends the store on hull before
    /// modules and refreshes range indicators from the fresh module scan.
    /// </summary>
    private void DistributeEnergy()
    {
        this.moduleBuilding = false;
        this.hullBuilding = false;
		// Shortfalls below one unit are treated as zero.
		energyNeeded = (packReceiverModule as CommandModulePackReceiver).MAX_ENERGY - this.energyStore;
        if (energyNeeded < 1)
        {
            energyNeeded = 0;
        }
        this.BuildHull();
        this.BuildModules();

        if (this.scannedModules != null)
        {
            this.moduleRangeIndicators.RefreshModuleRangeIndicators(scannedModules, this);
			// The dirty flag is applied after the refresh, so the range redraw takes effect on a
			// later pass.
			if (dirtyRangesNextFrame)
			{
				this.moduleRangeIndicators.dirtyRanges = true;
				this.dirtyRangesNextFrame = false;
			}
        }
    }

    [System.NonSerialized]
    public bool moduleBuilding = false, hullBuilding = false;

    /// <summary>
    /// Raises the alert level but never lowers it; the enum order GREEN &lt; YELLOW &lt; ORANGE
    /// &lt; RED decides.
    /// </summary>
    private void SetAlertAtLeast(ALERT_STATUS atLeast)
    {
        if ((int)atLeast >= (int)this.alertStatus)
        {
            this.alertStatus = atLeast;
        }
    }

    /// <summary>
    /// Hull sections within one cell of the command cell fill the 3x3 footprint. An offset of (-1,
    /// 1) becomes index 0 + 2 * 3 = 6, and the section records this ship as its occupying module.
    /// </summary>
    private void HullSectionBuildComplete(HullSection hs)
    {
        int cellOffsetX = hs.bodyPlanX - this.shipPlan.commandModuleX;
        int cellOffsetY = hs.bodyPlanY - this.shipPlan.commandModuleY;

        if (cellOffsetX <= 1 && cellOffsetX >= -1 && cellOffsetY <= 1 && cellOffsetY >= -1)
        {
            cellOffsetX++;
            cellOffsetY++;
            this.footprintParticles[cellOffsetX + cellOffsetY * this.footprintWidth] = hs;
            hs.occupyingModule = this;
        }
    }

    [System.NonSerialized]
    public int scannedHullCount = 0;
    [System.NonSerialized]
    public int hullToBuildCount = 0;

    private int engineCount = 0;

    /// <summary>
    /// The order of these values matters to SetAlertAtLeast and GetAIHealth.
    /// </summary>
    public enum ALERT_STATUS { GREEN, YELLOW, ORANGE, RED }
    [System.NonSerialized]
    public ALERT_STATUS alertStatus;
    /// <summary>
    /// int.MinValue means never damaged; shield AUTO mode requires a non-negative value.
    /// </summary>
    int lastHullDamageUpdateCount = int.MinValue;
    [System.NonSerialized]
    public bool destroying;

    [System.NonSerialized]
    public float THRUST_MULTIPLIER = 1;

    /// <summary>
    /// Scales engine bonus per hull section in GetThrust.
    /// </summary>
    protected float BASE_THRUST = 65;
    [System.NonSerialized]
    public float HULL_BUILD_RATE = 1.0f / 60.0f;
    [System.NonSerialized]
    public float HULL_HEAL_RATE = 1.0f / 60.0f;
    [System.NonSerialized]
    public float WEAPON_FIRE_MULTIPLE = 1;

    /// <summary>
    /// Becomes true the first time a hull scan finds nothing left to build, and is not reset by
    /// BuildHull.
    /// </summary>
    bool buildComplete = false;
    bool beenAttacked = false;

    /// <summary>
    /// Scans the hull for sections needing energy, sets the alert to YELLOW or GREEN, shares the
    /// store among those sections, then destroys sections no longer connected.
    /// </summary>
    private void BuildHull()
    {
        this.scannedHullCount = 0;
        this.hullToBuildCount = 0;
        float totalHs;
        bool[,] hullConnectLookup;
        List<HullSection> buildableList = this.shipPlan.ScanHull(out totalHs, out hullConnectLookup, out this.scannedHullCount);
        this.hullToBuildCount = buildableList.Count;
        if(buildableList.Count > 0)
        {
            this.alertStatus = ALERT_STATUS.YELLOW;
        }
        else
        {
            this.alertStatus = ALERT_STATUS.GREEN;
            this.buildComplete = true;
        }

        // Nothing is spent when the store is empty (at most 0.0001) or when hull repair is off;
        // the connectivity cleanup still runs.
        if (buildableList.Count > 0 & this.energyStore > 0.0001f && this.repairHull)
        {
            foreach (HullSection hs in buildableList)
            {
                float missing = hs.GetEnergyNeeded();
                float portion = (missing / totalHs);
                float provide;

                // Each section's share is its fraction of the total need times the remaining
                // store. With store 30 and needs 10 and 50, the first gets 10/60 * 30 = 5, and the
                // second gets 50/60 * 25, about 20.8.
                provide = Mathf.Min(portion * this.energyStore, missing);

                // Sections under construction receive build energy, and a shield refresh plus
                // footprint registration on completion; finished sections receive healing energy.
                if (hs.isBuilding)
                {
                    bool complete = hs.ApplyBuildEnergy(provide);
                    if (complete)
                    {
                        if (this.shipShieldDisplay != null)
                        {
                            this.shipShieldDisplay.Refresh();
                        }
                        this.HullSectionBuildComplete(hs);
                    }
                }
                else
                {
                    hs.ApplyHealthEnergy(provide);
                }
                this.energyStore -= provide;
                this.hullBuilding = true;
            }
        }

        // Runs after every scan, even when no energy was spent, using the connectivity map from
        // ScanHull.
        this.shipPlan.DestroyDisconnectedHullSections(hullConnectLookup);
    }

    /// <summary>
    /// Range indicators are flagged on the next DistributeEnergy pass rather than now.
    /// </summary>
    public void ModuleBuilt(Module m)
    {
        dirtyRangesNextFrame = true;
    }

    /// <summary>
    /// Flags range indicators immediately and once more on the next DistributeEnergy pass.
    /// </summary>
    public void ModuleDestroyed(Module m)
    {
		moduleRangeIndicators.dirtyRanges = true;
		dirtyRangesNextFrame = true;
    }

	/// <summary>
	/// Sets ammo directly on every module the plan can resolve, leaving the ship's own store
	/// unchanged.
	/// </summary>
	public void SetAllModulesAmmo(float amt)
	{
		if (this.shipPlan.modules != null)
		{
			foreach (ShipPlan.ModulePlan mp in this.shipPlan.modules)
			{
				Module m = this.shipPlan.GetModule(mp, this, false);
				if (m == null) { continue; }
				m.ammo = amt;
			}
		}
	}

	[System.NonSerialized]
	public bool hasCargoDroneModule = false;
	[System.NonSerialized]
	public bool hasLathe = false;
	[System.NonSerialized]
	public bool hasTank = false;
	
	/// <summary>
	/// Rebuilds scannedModules and the capability flags, feeds modules from the store, and raises
	/// the alert for broken modules.
	/// </summary>
	private void BuildModules()
    {
		hasCargoDroneModule = false;
		hasLathe = false;
		hasTank = false;

		this.scannedModules.Clear();
        float totalNeeded = 0;

        // Plans with no live module and modules still building both count as broken.
        int broken = 0;
		engineCount = 0;

        if (this.shipPlan.modules != null)
        {
            foreach (ShipPlan.ModulePlan mp in this.shipPlan.modules)
            {
                Module m = this.shipPlan.GetModule(mp, this, false);
                if (m == null) { broken++; continue; }
				scannedModules.Add (m);
                totalNeeded += m.GetEnergyNeeded();
				if(!m.isBuilding && m is EngineModule) {
					engineCount++;
				}
            }
        }

        // If the store covers every module's need, each is filled completely; otherwise each gets
        // a proportional share of the remaining store.
        bool provide100 = false;
        if(totalNeeded <= this.energyStore)
        {
            provide100 = true;
        }

        foreach (Module m in this.scannedModules)
        {  
			// With hull repair off, no module receives energy, neither build energy nor ammo.
			float missing = repairHull ? m.GetEnergyNeeded() : 0;
            // The capability flags are set only for built modules, because building ones take the
            // first branch.
            if (m.isBuilding)
            {
                broken++;
            }
			else if(m is CargoDroneModule) {
				hasCargoDroneModule = true;
			}
			else if(m is LatheModule) {
				hasLathe = true;
			}
			else if(m is TankModule) {
				hasTank = true;
			}

			

            if (missing > 0)
            {
                if (provide100)
                {
                    //satisfy all modules
                    if (m.isBuilding)
                    {
                        m.ApplyBuildEnergy(missing);
                    }
                    else
                    {
                        m.ApplyAmmoEnergy(missing);
                    }
                    this.energyStore -= missing;
                }
                else
                {
                    // Shares shrink as the store drains: with store 40 and needs 30 and 30, the
                    // first gets 30/60 * 40 = 20, and the second 30/60 * 20 = 10.
                    float portion = (missing / totalNeeded);
                    float energyProvide = portion * this.energyStore;

                    if (m.isBuilding)
                    {
                        m.ApplyBuildEnergy(energyProvide);
                    }
                    else
                    {
                        m.ApplyAmmoEnergy(energyProvide);
                    }
                    this.energyStore -= energyProvide;
                }
                this.moduleBuilding = true;
            }
        }

        // Two or more broken modules raise the alert to RED and one raises it to ORANGE, on top of
        // BuildHull's GREEN or YELLOW.
        if(broken >= 2)
        {
            this.SetAlertAtLeast(ALERT_STATUS.RED);
        }
		else if(broken >= 1)
        {
            this.SetAlertAtLeast(ALERT_STATUS.ORANGE);
        }
    }

    /// <summary>
    /// Called on save load, and energy mine changes
    /// </summary>
	public void RefreshModuleRangeIndicatorsOnLoad()
    {
        // Forces a range redraw built from every module the plan resolves, whether or not it
        // currently has energy.
        this.moduleRangeIndicators.dirtyRanges = true;

        //make list directly from ship plan (don't use scanned due to energy availability)
        List<Module> sModules = new List<Module>();
        if (this.shipPlan.modules != null)
        {
            foreach (ShipPlan.ModulePlan mp in this.shipPlan.modules)
            {
                Module m = this.shipPlan.GetModule(mp, this, false);
                if (m == null) { continue; }
                sModules.Add(m);
            }
        }
        this.moduleRangeIndicators.RefreshModuleRangeIndicators(sModules, this);
    }

    /// <summary>
    /// Takes radians and converts them to degrees for SetRotationDegrees.
    /// </summary>
    public void SetRotation(float angle)
    {
        this.SetRotationDegrees(angle * Mathf.Rad2Deg);
    }

    /// <summary>
    /// Snaps the rotation, then brings along the hull sections, the footprint (friendly ships) and
    /// every resolvable module's pose.
    /// </summary>
    public void SetRotationDegrees(float angle)
    {
        this.transform.eulerAngles = new Vector3(0, 0, angle);
        this.shipPlan.UpdateHullSections(this);

		if (footprintDeployer  != null) {
            this.footprintDeployer.DeployFootprint(this.transform.position, this.transform.eulerAngles, true);
        }

        if (this.shipPlan.modules != null)
        {
            foreach (ShipPlan.ModulePlan mp in this.shipPlan.modules)
            {
                Module m = this.shipPlan.GetModule(mp, this, true);
                if (m == null) { continue; }
                m.SetLocationAndRotation();
            }
        }
    }

    /// <summary>
    /// The cell helpers place the ship at cell centres: cell 3 becomes 3 * GRID_SIZE +
    /// GRID_SIZEHALF.
    /// </summary>
    public void SetPositionCellX(int cellX)
    {
        this.SetPosition(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, this.transform.position.y);
    }

    public void SetPositionCellY(int cellY)
    {
        this.SetPosition(this.transform.position.x, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);
    }

    public void SetPositionCell(int cellX, int cellY)
    {
        this.SetPosition(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);
    }

    /// <summary>
    /// Teleports the ship, keeping its z, then updates hull sections, footprint and module
    /// positions as SetRotationDegrees does.
    /// </summary>
    public void SetPosition(float x, float y)
    {
        this.transform.position = new Vector3(x, y, this.transform.position.z);

        this.shipPlan.UpdateHullSections(this);

        if (footprintDeployer != null) {
            this.footprintDeployer.DeployFootprint(this.transform.position, this.transform.eulerAngles, true);
        }

        if (this.shipPlan.modules != null)
        {
            foreach (ShipPlan.ModulePlan mp in this.shipPlan.modules)
            {
                Module m = this.shipPlan.GetModule(mp, this, true);
                if (m == null) { continue; }
                m.SetLocationAndRotation();
            }
        }
    }

    /// <summary>
    /// Move the ship to the destination
    /// </summary>
    /// <param name="gsx"></param>
    /// <param name="gsy"></param>
    /// <param name="dontRotate"></param>
    /// <param name="playSound">Only play the move sound if this is a user-initiated move (not a behaviors based one)</param>
    public void MoveTo(int gsx, int gsy, bool dontRotate, bool playSound = true)
    {
        // An x of -1 cancels the move. Otherwise the destination becomes the target cell's centre,
        // the yellow tint starts, and the ship turns toward the target unless dontRotate, which
        // drops any pending turn.
        if (gsx == -1)
        {
            this.destination = new Vector3(-1, -1, -1);
        }
        else
        {
            this.destination = new Vector3((gsx * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF, (gsy * GameSpace.GRID_SIZE) + GameSpace.GRID_SIZEHALF, this.transform.position.z);
			this.moveToColorCounter = MAX_MOVETO_COLOR_COUNTER;
            if (dontRotate)
            {
                this.targetRotation = float.MinValue;
            }
            else
            {
                this.RotateTo(gsx, gsy);
            }
            this.UpdateShipColor();
            if (playSound)
            {
                AudioController.Play("ShipMove");
            }
        }
        // Any queued post-move rotation is cleared in every case, so QueueRotation must be called
        // after MoveTo.
        this.rotateAfterMove = float.MinValue;
        // Friendly ships lay their footprint at the ghost's pose, the planned end state.
        if (this.shipGhost != null && footprintDeployer != null)
        {
            this.footprintDeployer.DeployFootprint(this.shipGhost.transform.position, this.shipGhost.transform.eulerAngles, true);
        }
    }

    /// <summary>
    /// Sets the heading in radians from the ship's transform position, not its offset position, to
    /// the centre of the target cell, and drops any queued rotation.
    /// </summary>
    public void RotateTo(int gsx, int gsy)
    {
        Vector3 dest = new Vector3((gsx * GameSpace.GRID_SIZE) + (GameSpace.GRID_SIZE / 2), (gsy * GameSpace.GRID_SIZE) + (GameSpace.GRID_SIZE / 2), 0);
        Vector3 delta = dest - this.transform.position;
        this.targetRotation = Mathf.Atan2(delta.y, delta.x);
		this.rotateAfterMove = float.MinValue;
    }
	/// <summary>
	/// Ignored while building; otherwise it aims at an exact world point and relays the footprint
	/// at the ghost's pose.
	/// </summary>
	public void RotateToPrecise(float px, float py)
	{
		if(isBuilding) { return; }
		Vector3 dest = new Vector3 (px, py, 0);
		Vector3 delta = dest - this.transform.position;
		this.targetRotation = Mathf.Atan2 (delta.y, delta.x);
		this.rotateAfterMove = float.MinValue;

		if (this.shipGhost != null && footprintDeployer != null)
		{
			this.footprintDeployer.DeployFootprint(this.shipGhost.transform.position, this.shipGhost.transform.eulerAngles, true);
		}
	}

    public void SetTargetRotation(float a)
    {
        this.targetRotation = a;
    }

    /// <summary>
    /// Stored in radians; it takes effect in MoveComplete, after the current move finishes.
    /// </summary>
    public void QueueRotation(float rotation)
    {
        this.rotateAfterMove = rotation;
    }

    public bool IsAmpGemInstalled()
    {
        return ampGems > 0;
    }

    public int GetAmpGemReleaseCount()
    {
        return this.ampGemReleaseCount;
    }

    /// <summary>
    /// Installs only when no gem is fitted and no release is counting down, and only if GameSpace
    /// can supply one; range indicators are then rebuilt from the full module list.
    /// </summary>
    public bool InstallAmpGem()
    {
        if(ampGems == 0 && ampGemReleaseCount == 0)
        {
            if(GameSpace.instance.TakeAmpGem())
            {
                ampGems++;
                this.RefreshAmpGemDisplay();
                RefreshModuleRangeIndicatorsOnLoad();
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// The gem is not returned right away: the countdown hands it back after AMP_GEM_RELEASE_TIME
    /// updates, and InstallAmpGem refuses until then.
    /// </summary>
    public bool ReleaseAmpGem()
    {
        if(ampGems > 0)
        {
            ampGems--;
            this.ampGemReleaseCount = AMP_GEM_RELEASE_TIME;
            this.RefreshAmpGemDisplay();
            RefreshModuleRangeIndicatorsOnLoad();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tears the ship down: effects, z-slot, grid, ghost, footprint, modules, attraction field,
    /// hull, pack receiver, then explosion, events and headquarters handling. The base class call
    /// at the end runs in every case.
    /// </summary>
    public override void DestroyModule(bool editMode = false)
    {
		destroying = true;
        // The dead check keeps the teardown from running twice on repeated calls.
        if (!this.dead)
        {
			if(totemDamagePE != null) {
				totemDamagePE.DestroyParticleSystem();
			}
			// stunned sound
			if(stunnedSound != null)
			{
				stunnedSound.Stop();
				stunnedSound = null;
			}

            // A fitted gem, or one still counting down, is dropped into the world as an AmpGem
            // unit at the ship's position.
            if (this.ampGems > 0 || this.ampGemReleaseCount > 0)
            {
                UnitManager amp = UnitManager.CreateUnit("AmpGem");
                amp.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, amp.transform.position.z);
            }

            RemoveZSlot();

            if (this.lastGridCell != -1)
            {
                GameSpace.instance.commandModuleGrid[this.lastGridCell].Remove(this);
            }

            if (this.shipGhost != null)
            {
                this.shipGhost.gameObject.SetActive(false);
                this.shipGhost.DestroyShipGhost();
            }

            if (footprintDeployer != null) {
                this.footprintDeployer.UndeployFootprint();
            }

            GameSpace.instance.commandModules.Remove(this);

            if (this.shipPlan != null)
            {
                foreach (ShipPlan.ModulePlan mp in this.shipPlan.modules)
                {
                    Module m = this.shipPlan.GetModule(mp, this, false);
                    if (m != null && !m.dead)
                    {
                        m.DestroyModule(editMode);
                    }
                }
            }

            // The field is removed while enemy still names the right team's field.
            if (this.attractionFieldDeployedX != -1)
            {
                this.SetAttractionFields(this.attractionFieldDeployedX, this.attractionFieldDeployedY, false);
            }
            if (this.shipPlan != null)
            {
                this.shipPlan.DestroyHullSections(true, true);
            }

            if (this.packReceiverModule != null)
            {
                this.packReceiverModule.DestroyModule();
            }

            if (this.buildShipButton != null)
            {
                this.buildShipButton.commandModule = null;
            }

            if (!editMode)
            {
                // Friendly Ship8 ships warp out instead of exploding when losing the HQ does not
                // fail the mission; other ships explode only if they were built or had received
                // some build energy.
                if (this.shipPlan is Ship8 && !this.enemy && !GameSpace.instance.failOnHQLoss)
                {
                    GameSpace.instance.TKwarpOutObjectPool.GetObject(this.offsetTransform.position,false);
                    AudioController.Play("WarpOut");
                }
                else if (!this.isBuilding || this.builtAmt > 0)
                {
                    Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(this.transform.position.x, this.transform.position.y, -10), Quaternion.identity);
                    if (this.enemy)
                    {
                        AudioController.Play("GiantExplosion");//big ship explosion sound
                    }
                    else
                    {
                        AudioController.Play("GiantExplosion2");
                    }
                }
            }

            // Built ships push nearby particles outward for 30 updates with a force of 4, within a
            // 15-cell radius of the ship's cell.
            if(!editMode && !isBuilding)
            {
                int radius = 15;
                int centerGridX = this.cellX;
                int centerGridY = this.cellY;
                float pushForceMul = 4;
                // The loop bounds run past the radius on the positive side, but the distance test
                // below limits the effect to the circle.
                for (int y = -radius; y < (radius * 2); y++)
                {
                    for (int x = -radius; x < (radius * 2); x++)
                    {
                        int nx = centerGridX + x;
                        int ny = centerGridY + y;
                        int distSq = (x * x + y * y);
                        if (distSq > radius * radius || nx < 0 || ny < 0 || nx >=  GameSpace.GRID_WIDTH || ny >= GameSpace.GRID_HEIGHT)
                        { continue; }

                        List<ParticleBase> cellPara = Particles.instance.particleGrid[nx + ny * GameSpace.GRID_WIDTH];
                        for (int i = cellPara.Count - 1; i >= 0; i--)
                        {
                            // Each particle is pushed along the line from the ship's centre to the
                            // particle.
                            Vector3 diff = cellPara[i].position - this.transform.position;
                            float blowAngle = Mathf.Atan2(diff.y, diff.x);
                            (cellPara[i] as Particle).SetTimedForce(new Vector3(Mathf.Cos(blowAngle) * pushForceMul, Mathf.Sin(blowAngle) * pushForceMul), CommandModule.MAX_MOVETO_COLOR_COUNTER);
                        }
                    }
                }
            }

            if (!editMode)
            {
                GameSpace.instance.missionStats.ShipDestroyed(this.enemy);

                string name;
                if (this.buildShipButton != null)
                {
                    name = this.buildShipButton.shipName;
                }
                else
                {
                    //reached when the user recreates a destroyed command ship in the editor and then destroys it
                    name = "SHIP";
                }

                // Both a missing build button and an empty name fall back to "SHIP" in the event
                // text.
                if (name == string.Empty)
                {
                    name = "SHIP";
                }

                // Headquarters ships have their own event messages; a friendly HQ reports only
                // when its loss does not fail the mission.
                if (this.shipPlan is Ship8 || this.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.HEADQUARTERS))
                {
                    if (this.enemy)
                    {
                        GameEventManager.instance.AddEventAtPixel( GameEventManager.EVENT_TYPE.GOOD, "ENEMY HQ DESTROYED", this.transform.position);
                    }
                    else
                    {
                        if (!GameSpace.instance.failOnHQLoss)
                        {
                            GameEventManager.instance.AddEventAtPixel( GameEventManager.EVENT_TYPE.BAD, "HQ JUMPED TO SAFETY", this.transform.position);
                        }
                    }
                }
                else if (this.enemy)
                {
                    GameEventManager.instance.AddEventAtPixel( GameEventManager.EVENT_TYPE.GOOD, "ENEMY " + name + " DESTROYED", this.transform.position);
                }
                else
                {
                    GameEventManager.instance.AddEventAtPixel( GameEventManager.EVENT_TYPE.BAD, name + " DESTROYED", this.transform.position);
                }
            }

            // Losing a friendly Ship8 starts the HQ wait countdown, using the map's jump time when
            // it is non-negative and the default otherwise; when losing the HQ fails the mission,
            // the count is set to 99999999.
            if (this.shipPlan is Ship8 && !this.enemy)
            {
                GameSpace.instance.headquartersShips.Remove(this);

                if (!GameSpace.instance.failOnHQLoss)
                {
                    if (GameSpace.instance.hqJumpTime >= 0)
                    {
                        GameSpace.instance.hqWaitCount = GameSpace.instance.hqJumpTime;
                    }
                    else
                    {
                        GameSpace.instance.hqWaitCount = GameSpace.HQ_WAIT_TIME;
                    }
                }
                else
                {
                    GameSpace.instance.hqWaitCount = 99999999;
                }
            }
            else if (this.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.HEADQUARTERS) && !this.enemy)
            {
                GameSpace.instance.headquartersShips.Remove(this);
            }

            // When losing the HQ fails the mission, losing any headquarters ship, friendly or
            // enemy, ends the mission as failed, unless it is already complete.
            if (GameSpace.instance.failOnHQLoss)
            {
                if (this.shipPlan is Ship8 || this.shipPlan.ContainsModulePlan(ShipPlan.ModuleType.HEADQUARTERS))
                {
                    if (!GameSpace.instance.missionStats.complete)
                    {
                        GameSpace.instance.MissionComplete(false);
                    }
                }
            }
        }
        base.DestroyModule(editMode);
    }

	int alarmPlayTime = 0;

    public override string GetDataName()
    {
        return ShipPlan.ModuleType.COMMAND.ToString();
    }

    /// <summary>
    /// Restores state from a tag. The z-slot is released first and claimed again after the base
    /// data is read, because slots are keyed by UID. The keys AF through LR must be present; all
    /// later keys are optional and keep the current values when absent.
    /// </summary>
    public override void ReadData(Tag tag)
    {
        this.RemoveZSlot();

        base.ReadData(tag);

        int zSlot = this.GetZSlot();
        this.transform.position  = new Vector3(transform.position.x, transform.position.y, GetZ(zSlot));
        this.shipPlan.zPosition = GetZ(zSlot);

		// Flags are stored as bytes, with any nonzero value meaning true.
		bool af = 0 != (byte)tag["AF"];
        int ax = (int)tag["AX"];
        int ay = (int)tag["AY"];
        // lastModuleGridX/Y keep their -9999 start values here, so the first GameUpdate sees a
        // cell change, removes this restored field and places it again at the current cell.
        if (af)
        {
            this.SetAttractionFields(ax, ay, true);
        }
        this.destination = (Vector3)tag["D"];
        this.targetRotation = (float)tag["TR"];
        this.rotateAfterMove = (float)tag["RM"];
        this.energyStore = (float)tag["E"];
        this.lastPosition = (Vector3)tag["LP"];
        this.lastRotation = (Vector3)tag["LR"];

		if(((TagCompound)tag).Contains("EC")) {
			this.ENERGYCAP = (float)tag["EC"];
		}

		if (footprintDeployer != null && ((TagCompound)tag).Contains("FD")) {
			footprintDeployer.ReadData (tag["FD"]);
		}

        // A ghost saved as visible is shown and restored; otherwise it keeps its hidden state from
        // initialisation.
        if (((TagCompound)tag).Contains("G") && this.shipGhost != null)
        {
            this.shipGhost.gameObject.SetActive(true);
            this.shipGhost.ReadData(tag["G"]);
        }

        if (((TagCompound)tag).Contains("hAf"))
        {
            this.hasAttractionFields = (0 != (byte)tag["hAf"]);
        }

        if (((TagCompound)tag).Contains("mRH"))
        {
			this.repairHull = (0 != (byte)tag["mRH"]);
        }
        if (((TagCompound)tag).Contains("mLM"))
        {
            this.latheMode = (LatheWeapon.FIRE_MODE)((int)tag["mLM"]);
        }
        if(((TagCompound)tag).Contains("mLAM"))
        {
			this.lasersMode = (0 != (byte)tag["mLAM"]);
        }
        if(((TagCompound)tag).Contains("mCM"))
        {
            this.cannonsMode = (CannonModule.FIRE_MODE)((int)tag["mCM"]);
        }
        if (((TagCompound)tag).Contains("mMM"))
        {
			this.missilesMode = (0 != (byte)tag["mMM"]);
        }
        if(((TagCompound)tag).Contains("mPBM"))
        {
            this.particleBeamsMode = (SpaceModule.FIRE_MODE)((int)tag["mPBM"]);
        }
        if (((TagCompound)tag).Contains("mPM"))
        {
			this.portsMode = (0 != (byte)tag["mPM"]);
        }
		if (((TagCompound)tag).Contains("mTM"))
		{
			this.tanksMode = (0 != (byte)tag["mTM"]);
		}
		if (((TagCompound)tag).Contains("mCAM"))
		{
			this.cargoMode = (0 != (byte)tag["mCAM"]);
		}
		if(((TagCompound)tag).Contains("mSMo")) {
			shieldsMode = (ShieldModule.FIRE_MODE)(int)tag ["mSMo"];
		}
		if (((TagCompound)tag).Contains("mFM"))
		{
			this.fightersMode = (0 != (byte)tag["mFM"]);
		}
		if (((TagCompound)tag).Contains("mPG"))
		{
			this.particleGrabbersMode = (ParticleGrabberModule.FIRE_MODE)((int)tag["mPG"]);
		}
		if (((TagCompound)tag).Contains("mMK7"))
		{
			this.mk7sMode = (MK7Module.FIRE_MODE)((int)tag["mMK7"]);
		}
		if (((TagCompound)tag).Contains("mDM"))
		{
			this.dischargeMode = (0 != (byte)tag["mDM"]);
		}
		if (((TagCompound)tag).Contains("agem"))
        {
            this.ampGems = (int)tag["agem"];
        }
        if (((TagCompound)tag).Contains("agrc"))
        {
            this.ampGemReleaseCount = (int)tag["agrc"];
        }
        if (((TagCompound)tag).Contains("stun"))
        {
            this.stunnedCount = (int)tag["stun"];
        }
        if(((TagCompound)tag).Contains("sTm"))
        {
            this.THRUST_MULTIPLIER = (float)tag["sTm"];
        }
		if(((TagCompound)tag).Contains("hC")) {
			this.homeCell = (Vector2)tag ["hC"];
		}
		if(((TagCompound)tag).Contains("bC")) {
			this.buildComplete = (0 != (byte)tag ["bC"]);
		}
		if(((TagCompound)tag).Contains("bA")) {
			this.beenAttacked = (0 != (byte)tag ["bA"]);
		}
		if(((TagCompound)tag).Contains("iep")) {
			this.intrinsicEnergyProduction = (float)tag ["iep"];
		}
		if(((TagCompound)tag).Contains("hbr")) {
			this.HULL_BUILD_RATE = (float)tag["hbr"];
		}
		if(((TagCompound)tag).Contains("hhr")) {
			this.HULL_HEAL_RATE = (float)tag["hhr"];
		}
		if(((TagCompound)tag).Contains("wfm")) {
			this.WEAPON_FIRE_MULTIPLE = (float)tag["wfm"];
		}
		// Saved behaviours replace any existing object with one rebuilt from the tag.
		if (((TagCompound)tag).Contains("d_SB"))
		{
			shipBehaviors = new ShipBehaviors(this);
			shipBehaviors.ReadData((TagCompound)tag["d_SB"]);
		}
		if (((TagCompound)tag).Contains("SE"))
		{
			this.selectable = (0 != (byte)tag["SE"]);
		}
        if (((TagCompound)tag).Contains("iMp"))
        {
            this.impervious = (0 != (byte)tag["iMp"]);
        }
        if (((TagCompound)tag).Contains("lhduc"))
        {
            this.lastHullDamageUpdateCount = (int)tag["lhduc"];
        }

		// Colour and gem overlay are refreshed so the loaded flags show at once.
		UpdateShipColor();
        RefreshAmpGemDisplay();
    }

    /// <summary>
    /// Writes the core keys every time, and writes most flags and modes only when they differ from
    /// their defaults, which ReadData supplies when a key is absent.
    /// </summary>
    public override TagCompound WriteData()
    {
        TagCompound tag = base.WriteData();
		tag.Add("AF", new TagByte(this.attractionFieldDeployed ? (byte)1 : (byte)0));
        tag.Add("AX", new TagInt(this.attractionFieldDeployedX));
        tag.Add("AY", new TagInt(this.attractionFieldDeployedY));
        tag.Add("LX", new TagInt(this.lastModuleGridX));
        tag.Add("LY", new TagInt(this.lastModuleGridY));
        tag.Add("D", new TagVector3(this.destination));
        tag.Add("TR", new TagFloat(this.targetRotation));
        tag.Add("RM", new TagFloat(this.rotateAfterMove));
        tag.Add("E", new TagFloat(this.energyStore));
        tag.Add("LP", new TagVector3(lastPosition));
        tag.Add("LR", new TagVector3(lastRotation));
        // The ship plan is written as a nested compound under "sp".
        tag.Add("sp", this.shipPlan.WriteData());
        if(this.THRUST_MULTIPLIER != 1)
        {
            tag.Add("sTm", new TagFloat(this.THRUST_MULTIPLIER));
        }
		if(this.ENERGYCAP >= 0) {
			tag.Add("EC", new TagFloat(this.ENERGYCAP));
		}
        if (this.shipGhost != null && this.shipGhost.gameObject.activeSelf)
        {
            tag.Add("G", this.shipGhost.WriteData());
        }
		if (footprintDeployer != null) {
			tag.Add ("FD", footprintDeployer.WriteData ());
		}
        // Because these flags are written only when false, the byte stored for them is 0.
        if (this.hasAttractionFields == false)
        {
			tag.Add ("hAf", new TagByte (this.hasAttractionFields ? (byte)1 : (byte)0));
        }
        if (this.repairHull == false)
        {
			tag.Add ("mRH", new TagByte (this.repairHull ? (byte)1 : (byte)0));
        }
        if(this.latheMode != 0)
        {
            tag.Add("mLM", new TagInt((int)this.latheMode));
        }
        if(this.lasersMode == false)
        {
			tag.Add ("mLAM", new TagByte (this.lasersMode ? (byte)1 : (byte)0));
        }
        if(this.cannonsMode != 0)
        {
            tag.Add("mCM", new TagInt((int)this.cannonsMode));
        }
        if (this.missilesMode == false)
        {
			tag.Add ("mMM", new TagByte (this.missilesMode ? (byte)1 : (byte)0));
        }
        if (this.particleBeamsMode != 0)
        {
            tag.Add("mPBM", new TagInt((int)this.particleBeamsMode));
        }
        if (this.portsMode == false)
        {
			tag.Add ("mPM", new TagByte (this.portsMode ? (byte)1 : (byte)0));
        }
		if (this.tanksMode == false)
		{
			tag.Add ("mTM", new TagByte (this.tanksMode ? (byte)1 : (byte)0));
		}
		if (this.cargoMode == false)
		{
			tag.Add ("mCAM", new TagByte (this.cargoMode ? (byte)1 : (byte)0));
		}
		if (shieldsMode != ShieldModule.FIRE_MODE.AUTO) {
			tag.Add("mSMo", new TagInt((int)shieldsMode));
		}
		if (this.fightersMode == false)
		{
			tag.Add ("mFM", new TagByte (this.fightersMode ? (byte)1 : (byte)0));
		}
		if(this.particleGrabbersMode != 0)
		{
			tag.Add("mPG", new TagInt((int)this.particleGrabbersMode));
		}
		if(this.mk7sMode != 0)
		{
			tag.Add("mMK7", new TagInt((int)this.mk7sMode));
		}
		if (this.dischargeMode == false)
		{
			tag.Add("mDM", new TagByte (this.dischargeMode ? (byte)1 : (byte)0));
		}
        if(this.ampGems != 0)
        {
            tag.Add("agem", new TagInt(this.ampGems));
        }
        if(this.ampGemReleaseCount != 0)
        {
            tag.Add("agrc", new TagInt(this.ampGemReleaseCount));
        }
        if(this.stunnedCount != 0)
        {
            tag.Add("stun", new TagInt(this.stunnedCount));
        }
		// Home cell, build and attack flags, the rates, selectable and last hull damage time are
		// written on every save.
		tag ["hC"] = new TagVector2 (homeCell);
		tag ["bC"] = new TagByte (buildComplete ? (byte)1 : (byte)0);
		tag ["bA"] = new TagByte (beenAttacked ? (byte)1 : (byte)0);
		if(intrinsicEnergyProduction != 0) {
			tag["iep"] = new TagFloat(intrinsicEnergyProduction);
		}
		tag ["hbr"] = new TagFloat (HULL_BUILD_RATE);
		tag ["hhr"] = new TagFloat (HULL_HEAL_RATE);
		tag ["wfm"] = new TagFloat (WEAPON_FIRE_MULTIPLE);
		
		if(shipBehaviors != null)
		{
			tag ["d_SB"] = shipBehaviors.WriteData ();
		}
		tag ["SE"] = new TagByte (selectable ? (byte)1 : (byte)0);
        if (this.impervious)
        {
            tag["iMp"] = new TagByte(impervious ? (byte)1 : (byte)0);
        }
        tag["lhduc"] = new TagInt(this.lastHullDamageUpdateCount);
        return tag;
    }
}
