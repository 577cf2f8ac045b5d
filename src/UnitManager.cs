/*
 * Holds the shared state and per-tick logic of a map unit. The base Awake gives each instance a
 * UID from GameSpace, registers it in the unit list and UID table, and puts it in the building
 * state. Start deploys the footprint and bars, and GameUpdate, which runs only when other code
 * calls it, advances movement, lathe fire, healing, damage checks, footprint and drag-field
 * upkeep, and the attached CrplCore scripts once per game tick. Several setters write into
 * GameSpace collections (goal lists, lathe targets, footprint counts, force fields), and
 * DestroyUnit undoes those registrations once, guarded by dead and destroying. ReadData and
 * WriteData map the state to and from an NBT TagCompound with short keys; CreateUnit builds units
 * by name from GameSpace prefabs, and CloneUnit copies settings onto a new instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NBT.Tags;

/// <summary>
/// Subclasses hook in through the virtual members: BuildComplete, AtDestination, CreateClonedUnit,
/// GetDataName, ReadData/WriteData and the property setters. The ICoreHolder implementation gives
/// CrplCore instances access to this unit's transform.
/// </summary>
public class UnitManager:MonoBehaviour, ICoreHolder 
{
	/// <summary>
	/// In simple (non-realistic) movement this is the distance stepped per GameUpdate, and also the
	/// snap radius: once the destination is within moveSpeed, the unit jumps straight onto it.
	/// </summary>
	public float moveSpeed = 4;
	/// <summary>
	/// Capacity that the energy bar scales against and that hideEnergyBarWhenFull compares with;
	/// nothing in this class clamps energyStore to it.
	/// </summary>
	[NonSerialized]
	public float MAX_ENERGY = 10;
	/// <summary>
	/// Stun zeroes it. When latheUsesEnergy is set, LatheWeapon.Fire receives it and the amount it
	/// returns replaces it.
	/// </summary>
	[NonSerialized]
	public float energyStore = 0;
	/// <summary>
	/// Key of this unit in GameSpace.unitUIDTable; set in Awake and replaced from the "U" tag in
	/// ReadData.
	/// </summary>
	private int _UID;
	private bool _isGoal = false;
	private bool _isPlayerGoal = false;
	/// <summary>
	/// Ticks to wait between GrowStruc attempts. It is also reused as the number of ticks thrust is
	/// held off after the unit spins past 400 degrees.
	/// </summary>
	const int STRUC_RECHARGE_TIME = 15;
	/// <summary>
	/// Countdown that GrowStruc lowers once per call; a grow is only attempted when it reads 0.
	/// </summary>
	private int strucRecharge = 0;
	/// <summary>
	/// Ticks of stun left. GameUpdate draws lightning while it is positive and lowers it by one at
	/// the very end of each tick.
	/// </summary>
	[NonSerialized]
	public int stunnedCount = 0;
	/// <summary>
	/// When set, GameUpdate calls UpdateDragFields to keep this unit's vector in the module force
	/// field.
	/// </summary>
	[NonSerialized]
	public bool hasDragFields = false;
	/// <summary>
	/// Radius in grid cells within which DestroyUnit pushes particles outward; 0 disables the push.
	/// </summary>
	public int explosionPushesParticlesRadius = 0;
	public Lightning lightning;
	/// <summary>
	/// Chooses between the turn-and-thrust steering in GameUpdate and the direct step toward the
	/// destination.
	/// </summary>
	protected bool realisticMovement = false;
	[NonSerialized]
	public int updateCount = 0;
	/// <summary>
	/// Created on first selection and then only shown or hidden, so it is instantiated at most once
	/// per unit.
	/// </summary>
	private GameObject selectionIndicator;
	[NonSerialized]
	private SpriteRenderer spriteRenderer;
	[NonSerialized]
	protected tk2dSprite tkSprite;
	[NonSerialized]
	public int ampGems;
	[NonSerialized]
	public bool createEnergySourceWhenDestroyed = false;
	[NonSerialized]
	public bool createAmpGemWhenDestroyed = false;
	[NonSerialized]
	public bool createTechGemWhenDestroyed = false;
	[NonSerialized]
	public bool destroyOnZeroHealth = true;
	public Vector3 selectionIndicatorScale = new Vector3(3f, 3f, 1f);
	/// <summary>
	/// An x of -1 means there is no destination; every check tests x alone, so only x carries the
	/// sentinel.
	/// </summary>
	private Vector3 destination = new Vector3(-1, -1, -1);
	protected bool rotateWhenMoving = true;
	public bool selectable = true;
	[NonSerialized]
	public bool moveable = true;
	[NonSerialized]
	public bool destroyable = true;
	private bool _hasLathe = false;
	/// <summary>
	/// When present, its health is the authoritative value and health mirrors it after each change.
	/// </summary>
	protected VirtualParticle virtualParticle = null;
	private bool _hasVirtualParticle = false;
	protected LatheWeapon latheWeapon;
	[NonSerialized]
	public LatheWeapon.FIRE_MODE latheFireMode = 0;
	/// <summary>
	/// When false, the lathe is fired with a fixed budget and energyStore is left untouched.
	/// </summary>
	[NonSerialized]
	public bool latheUsesEnergy = false;
	[NonSerialized]
	public int createEnergySourceRange = 40;
	[NonSerialized]
	public float createEnergySourceRate = 3;
	/// <summary>
	/// When set, GameUpdate calls GrowStruc every tick.
	/// </summary>
	[NonSerialized]
	public bool growStruc = false;
	/// <summary>
	/// Set by DestroyUnit. GameUpdate and the collision loops check it to stop work once a core or
	/// a hit has destroyed the unit mid-tick.
	/// </summary>
	[NonSerialized]
	public bool dead = false;
	/// <summary>
	/// Ceiling for auto-heal and the health bar; leaving the building state resets health to this
	/// value.
	/// </summary>
	[NonSerialized]
	public float maxHealth = 1f;
	/// <summary>
	/// Added to health in each GameUpdate while health is below maxHealth, autoHeal is on and the
	/// unit is not building. At 0.0005, one point of health takes 2000 ticks.
	/// </summary>
	protected float lf = 0.0005f;
	/// <summary>
	/// Offset of the health bar from the unit's position. Update reapplies it every frame in world
	/// space, so the unit's rotation does not move the bar.
	/// </summary>
	protected float healthBarX = -6;
	protected float healthBarY = -13;
	protected float healthBarWidth = 12;
	public bool autoHeal = true;
	/// <summary>
	/// Grid cell recorded at the start of each GameUpdate. Comparing it with the cell after
	/// movement tells GameUpdate whether to redeploy the footprint.
	/// </summary>
	[NonSerialized]
	public int lastGameSpaceX = 0;
	[NonSerialized]
	public int lastGameSpaceY = 0;
	/// <summary>
	/// Torn down in DestroyUnit before the unit's other state.
	/// </summary>
	[NonSerialized]
	public PackSource packSource = null;
	/// <summary>
	/// Its paths are read by IsConnectedToEnergyMine, and GameUpdate rewrites its
	/// PACK_REQUEST_RATE.
	/// </summary>
	[NonSerialized]
	public UnitPackReceiver packReceiver = null;
	/// <summary>
	/// Null unless CreateHealthBar has run. The health setter toggles its visibility and GameUpdate
	/// feeds it values.
	/// </summary>
	[NonSerialized]
	public ResourceBar healthBar = null;
	[NonSerialized]
	public ResourceBar energyBar = null;
	[NonSerialized]
	protected float energyBarX = -6;
	protected float energyBarY = -11;
	protected float energyBarWidth = 12;

	public bool hasHealthBar = false;
	public bool hasEnergyBar = false;
	private bool _unitEnabled = true;
	/// <summary>
	/// Footprint size in cells. Loops cover WIDTH/2 cells on each side of the centre cell: 3 covers
	/// offsets -1..1 (3 cells), and 4 covers -2..2 (5 cells).
	/// </summary>
	public int WIDTH = 3;
	public int HEIGHT = 3;
	private bool _isBuilding = false;
	public bool showHealthWhenBuilding = false;
	public bool hideEnergyBarWhenFull = false;
	/// <summary>
	/// Damage applied each tick while mireDamage is on and CheckCoveredLand finds opposing cover;
	/// WriteData saves it only when it differs from 0.05.
	/// </summary>
	public float MIRE_DAMAGE_AMT = 0.05f;
	/// <summary>
	/// In this class it is only saved and loaded, and it is written only when it differs from
	/// 0.002.
	/// </summary>
	public float LATHE_DAMAGE_AMT = 0.002f;
	/// <summary>
	/// Amount builtAmt must reach in ApplyBuildEnergy to finish construction; the health bar shows
	/// builtAmt against it while building.
	/// </summary>
	public float BUILD_COST = 1f;
	/// <summary>
	/// Also sets the thrust cutoff in realistic movement: thrust fires only while the target lies
	/// within twice this angle.
	/// </summary>
	protected float turnRate = 20f; //20 degrees per frame
	/// <summary>
	/// Velocity added per thrusting tick along the unit's facing; at 0.2 with maxSpeed 3, full
	/// speed is reached after 15 ticks.
	/// </summary>
	protected float thrustRate = 0.2f;
	protected float maxSpeed = 3f;
    /// <summary>
    /// Initialised to -1 so that Start can tell it was never set (for example by ReadData) and fill
    /// in the spawn position.
    /// </summary>
    [NonSerialized]
    public Vector3 lastPosition = new Vector3(-1, -1, -1);	
	/// <summary>
	/// Multiplier applied to vel on each tick without thrust: a speed of 3 falls to 2.7 and then
	/// 2.43.
	/// </summary>
	protected float drag = 0.9f;
	/// <summary>
	/// In realistic movement, AtDestination is called once the unit is within this distance of the
	/// destination.
	/// </summary>
	protected float destinationTolerance = 10f;
	private bool _enemy = false;
	public bool createFootprintStart = false;
	[NonSerialized]
	public GameObject invisibleIndicator;
	public bool mireDamage = false;
	public bool particlesDamage = false;
	public bool ignoreShipParticleCollisions = false;
	public bool strucDamage = false;
	/// <summary>
	/// Not read or written elsewhere in this class.
	/// </summary>
	[NonSerialized]
	public int particleCreationCount = 0;
	[NonSerialized]
	public bool recallChildParticles = false;
	/// <summary>
	/// Scripts run in list order each GameUpdate. AddCrplCore creates the list lazily, ReadData
	/// rebuilds it, and DestroyUnit returns the cores to the pool and sets it to null.
	/// </summary>
	public List<CrplCore> crplCores;
	/// <summary>
	/// Cell at which footprint counts were last incremented, or float.MinValue when nothing is
	/// deployed. Removal uses this stored cell so it decrements the same cells even after the unit
	/// has moved.
	/// </summary>
	private Vector2 deployedPosition = new Vector2(float.MinValue, float.MinValue);
	private bool _latheCanTarget = false;
	/// <summary>
	/// Position at the end of the previous GameUpdate; UpdateDragFields derives the movement
	/// direction from it. The negative x start value makes the first tick skip the update.
	/// </summary>
	private Vector3 lastUpdatePosition = new Vector3(-1, -1, 0);
	private float _health;
	/// <summary>
	/// Module cell currently holding this unit's drag vector, or -1 when none is deployed.
	/// </summary>
	private int deployedDragFieldX = -1;
	private int deployedDragFieldY = -1;
	protected bool _selected = false;
	/// <summary>
	/// Construction progress, capped at BUILD_COST.
	/// </summary>
	[NonSerialized]
	public float builtAmt = 0;
	/// <summary>
	/// Flag for a single frame: LateUpdate applies it and then clears it, so whoever wants the
	/// effect must set it again every frame.
	/// </summary>
	[NonSerialized]
	public bool showTotemDamage = false;
	private ParticleSystemManager totemDamagePE;
	public string destroySound = "UnitExplosion";
	public int destroyExplosion; //0 unit explosion, 1 basic explosion
	/// <summary>
	/// Hides the inherited Component.renderer member; Awake fills it, and visible reads and writes
	/// its enabled state.
	/// </summary>
	protected new Renderer renderer;
	/// <summary>
	/// Per-tick displacement in realistic movement, capped at maxSpeed. It is added to the position
	/// even after the destination is cleared.
	/// </summary>
	protected Vector3 vel = new Vector3();
	protected float lastAngleBetween = 0;
	/// <summary>
	/// Ticks left during which thrust is held off after a long spin.
	/// </summary>
	protected int quellThrust = 0;
	/// <summary>
	/// Signed degrees turned in one direction without a sign change; it resets whenever the turn
	/// direction flips.
	/// </summary>
	protected float totalRotation = 0;
	protected bool thrusted = false;
	/// <summary>
	/// Offset added to the destination when realistic movement picks its aim point.
	/// </summary>
	protected Vector3 lead;
	/// <summary>
	/// Guards the main body of DestroyUnit so it runs only once, even if destruction is re-entered.
	/// </summary>
	private bool destroying = false;
	/// <summary>
	/// Prevents the final GameUpdate(true, ...) pass over the cores from running twice.
	/// </summary>
	private bool beenThroughCores = false;
	//late loading variables
	//tags loaded in ReadData that need data from other scene elements
	protected Tag lateData = null;
	/// <summary>
	/// Eight offsets relative to the unit at which stun bolts end; they are re-rolled on each Stun
	/// and created lazily in GameUpdate.
	/// </summary>
	private List<Tuple<float,float>> stunLightningPoints;
	/// <summary>
	/// The drag vector that was added to the field, kept so UndeployDragField can subtract exactly
	/// that vector.
	/// </summary>
	private float deployedDragDeltaX = 0;
	private float deployedDragDeltaY = 0;
	public int UID
	{
		get
		{
			return _UID;
		}
		set
		{
			_UID = value;
		}
	}
	
	public bool isGoal
	{
		// Setting it true only adds the unit to goalEnemies when enemy is already true, so enemy
		// must be set first; ReadData and CloneUnitSettings keep that order.
		get
		{
			return _isGoal;
		}
		set
		{
			// Removing first means repeated sets never leave duplicate entries in goalEnemies.
			GameSpace.instance.goalEnemies.Remove(this);
			_isGoal = value;
			if (_isGoal && enemy)
			{
				GameSpace.instance.goalEnemies.Add(this);
			}
		}
	}
	public bool isPlayerGoal
	{
		get
		{
			return _isPlayerGoal;
		}
		set
		{
			// The same remove-then-add pattern as isGoal, but with no side condition.
			GameSpace.instance.goalPlayer.Remove(this);
			_isPlayerGoal = value;
			if (_isPlayerGoal)
			{
				GameSpace.instance.goalPlayer.Add(this);
			}
		}
	}
	
	public virtual bool hasLathe 
	{
		// Adding or removing the lathe also adds or removes a LatheWeapon component, created with
		// the unit's current side.
		get
		{
			return _hasLathe;
		}
		set
		{
			_hasLathe = value;
			if (_hasLathe && latheWeapon == null)
			{
				latheWeapon = (LatheWeapon) gameObject.AddComponent<LatheWeapon>();
				latheWeapon.enemy = enemy;
			}
			else if (!_hasLathe && latheWeapon != null)
			{
				latheWeapon.DestroyWeapon();
				Destroy(latheWeapon);
				latheWeapon = null;
			}
		}
	}
	public bool hasVirtualParticle 
	{
		// When a particle already exists for the other side, it is discarded and a new one is
		// created on the current side.
		get
		{
			return _hasVirtualParticle;
		}
		set
		{
			_hasVirtualParticle = value;
			if (_hasVirtualParticle && virtualParticle != null && virtualParticle.enemy != enemy)
			{
				virtualParticle.DestroyVirtualParticle();
				virtualParticle = null;
			}
			if (_hasVirtualParticle && virtualParticle == null)
			{
				virtualParticle = new VirtualParticle();
				virtualParticle.Init(Particles.instance, enemy, transform.position, new VirtualParticle.HitCallback(VirtualParticleHitCallback));
				virtualParticle.holder = this;
				// A unit still being built starts with a particle at 0 health; GameUpdate's heal
				// step skips building units, so the particle gains health only once building ends.
				if (isBuilding)
				{
					virtualParticle.health = 0;
				}
				else
				{
					virtualParticle.health = health;
				}
			}
			else if (!_hasVirtualParticle && virtualParticle != null)
			{
				virtualParticle.DestroyVirtualParticle();
				virtualParticle = null;
			}
		}
	}

	public virtual bool unitEnabled
	{
		// Disabled units are tinted to half grey and building units to half alpha; the two
		// combine, giving (0.5,0.5,0.5,0.5) for a disabled unit that is still building.
		get
		{
			return _unitEnabled;
		}
		set
		{
			_unitEnabled = value;
			if (tkSprite != null)
			{
				if (value == true)
				{
					if (isBuilding)
					{
						tkSprite.color = new Color(1f,1f,1f,0.5f);
					}
					else
					{
						tkSprite.color = new Color(1f,1f,1f,1f);
					}
				}
				else
				{
					if (isBuilding)
					{
						tkSprite.color = new Color(0.5f,0.5f,0.5f,0.5f);
					}
					else
					{
						tkSprite.color = new Color(0.5f,0.5f,0.5f,1f);
					}
				}
			}
		}
	}
	public virtual bool isBuilding
	{
		// Same colour rules as unitEnabled, with SpriteRenderer sprites tracking only the building
		// alpha.
		get
		{
			return _isBuilding;
		}
		set
		{
			// Only a change from building to built refills health to maxHealth. Because this runs
			// before _isBuilding changes, the health setter still sees the unit as building and
			// keeps the bar hidden unless showHealthWhenBuilding is set.
			if (_isBuilding && value == false)
			{
				health = maxHealth;
			}
			_isBuilding = value;
			if (!_isBuilding)
			{
				if (spriteRenderer != null)
				{
					spriteRenderer.color = new Color(1f,1f,1f,1f);
				}
				if (tkSprite != null)
				{
					if (unitEnabled)
					{
						tkSprite.color = new Color(1f,1f,1f,1f);
					}
					else
					{
						tkSprite.color = new Color(0.5f,0.5f,0.5f,1f);
					}
				}
			}
			else
			{
				if (spriteRenderer != null)
				{
					spriteRenderer.color = new Color(1f,1f,1f,0.5f);
				}
				if (tkSprite != null)
				{
					if (unitEnabled)
					{
						tkSprite.color = new Color(1f,1f,1f,0.5f);
					}
					else
					{
						tkSprite.color = new Color(0.5f,0.5f,0.5f,0.5f);
					}
				}
			}
		}
	}
	public virtual bool enemy
	{
		// Changing sides updates the lathe and removes a goal unit from goalEnemies; turning enemy
		// on does not add an existing goal, which only the isGoal setter does.
		get
		{
			return _enemy;
		}
		set
		{
			_enemy = value;
			if (!enemy && isGoal)
			{
				GameSpace.instance.goalEnemies.Remove(this);
			}
			if (latheWeapon != null)
			{
				latheWeapon.enemy = enemy;
			}
		}
	}
	public virtual bool createFootprint
	{
		// Backed by createFootprintStart so the inspector value is the initial state. Changing it
		// while a footprint is deployed redeploys it or removes it. Turning it on before any
		// deployment does nothing here; Start, GameUpdate or ReadData deploy it later.
		get
		{
			return createFootprintStart;
		}
		set
		{
			createFootprintStart = value;
			if (createFootprintStart && deployedPosition.x != float.MinValue)
			{
				DeployFootprint(true);
			}	
			else if (!createFootprintStart && deployedPosition.x != float.MinValue)
			{
				DeployFootprint(false);
			}
		}
	}
	public virtual bool visible {
		get {
			// With no Renderer component the unit always reports itself invisible.
			if (renderer == null)
			{
				return false;
			}
			return renderer.enabled;
		}
		set {
			if(renderer != null)
			{
				renderer.enabled = value;
			}
			// In edit mode, hidden units other than Fighters get a child indicator object, which
			// is removed again when they are shown.
			if(!visible && GameSpace.editMode && !invisibleIndicator && !(this is Fighter))
			{
				invisibleIndicator = (GameObject) Instantiate(GameSpace.instance.invisibleIndicatorPrefab);
				invisibleIndicator.transform.parent = transform;
				invisibleIndicator.transform.localPosition = new Vector3(0,0,0);
			}
			else if(visible && GameSpace.editMode && invisibleIndicator != null)
			{
				Destroy(invisibleIndicator);
			}
		}
	}
	public virtual bool latheCanTarget {
		get {
			return _latheCanTarget;
		}
		// Keeps GameSpace.latheTargets in step with the flag on every set.
		set {
			_latheCanTarget = value;
			if(_latheCanTarget)
			{
				GameSpace.instance.latheTargets.Add(this);
			}
			else
			{
				GameSpace.instance.latheTargets.Remove(this);
			}
		}
	}
	public float coordX
	{
		get
		{
			return transform.position.x; 
		}
		set
		{
			transform.position = new Vector3(value,transform.position.y, transform.position.z);
		}
	}
	public float coordY
	{
		get
		{
			return transform.position.y;
		}
		set
		{
			transform.position = new Vector3(transform.position.x,value, transform.position.z);
		}
	}
	/// <summary>
	/// Reads and writes the world position directly; gameSpaceX and gameSpaceY derive grid cells
	/// from it.
	/// </summary>
	public Vector3 coords
	{
		get
		{
			return transform.position;
		}
		set
		{
			transform.position = value;
		}
	}
	public bool showTraceWindow
	{
		// Always reports false, and setting it has no effect.
		get
		{
			return false;
		}
		set
		{
			//do nothing
		}
	}
	
	public float health
	{
		// Setting health only refreshes the bar; clamping, healing and death checks happen in
		// GameUpdate and Damage.
		get
		{
			return _health;
		}
		set
		{
			_health = value;
			if (healthBar != null)
			{
				// The bar is hidden while building (unless showHealthWhenBuilding is set) and at
				// full health, using float.Epsilon as a tolerance so a value that equals maxHealth
				// counts as full.
				if ((isBuilding && !showHealthWhenBuilding) || _health >= maxHealth - float.Epsilon)
				{
					if (healthBar.gameObject.activeSelf)
					{
						healthBar.gameObject.SetActive(false);
					}
				}
				else
				{
					if (!healthBar.gameObject.activeSelf)
					{
						healthBar.gameObject.SetActive(true);
					}
					// While building, the bar shows build progress, which GameUpdate sets, so
					// health is not pushed to it here.
					if (!isBuilding)
					{
						healthBar.SetValue(_health, maxHealth);
					}
				}
			}
		}
	}

	public virtual bool selected
	{
		// Selection is exclusive through gameControls.selectedUnit: selecting this unit takes that
		// slot, and deselecting clears the slot only if this unit still holds it.
		get
		{
			return _selected;
		}
		set
		{
			_selected = value;
			if (_selected)
			{
				GameSpace.instance.gameControls.selectedUnit = this;
			}
			else if (GameSpace.instance.gameControls.selectedUnit == this)
			{
				GameSpace.instance.gameControls.selectedUnit = null;
			}

			if(_selected && selectionIndicator == null)
			{
				selectionIndicator = (GameObject) Instantiate(GameSpace.instance.selectionPrefab);
				selectionIndicator.transform.parent = transform;
				selectionIndicator.transform.localPosition = Vector3.zero;
				selectionIndicator.GetComponent<tk2dSlicedSprite>().scale = selectionIndicatorScale;
			}
			if (selectionIndicator != null)
			{
				selectionIndicator.SetActive(_selected);
			}
		}
	}
	public int gameSpaceX
	{
		// The int cast truncates toward zero, so any x from 0 up to just below GRID_SIZE maps to
		// cell 0, and small negative x values map to 0 as well.
		get
		{
			return (int) (transform.position.x / GameSpace.GRID_SIZE);
		}
	}
	public int gameSpaceY
	{
		get
		{
			return (int) (transform.position.y / GameSpace.GRID_SIZE);
		}
	}
	public int moduleGridX
	{
		// Cell on the coarser module grid, where each cell spans GRID_MODULECELLSIZE game cells;
		// drag fields are indexed on this grid.
		get
		{
			return (int) (transform.position.x / (GameSpace.GRID_SIZE * GameSpace.GRID_MODULECELLSIZE));
		}
	}
	public int moduleGridY
	{
		get
		{
			return (int) (transform.position.y / (GameSpace.GRID_SIZE * GameSpace.GRID_MODULECELLSIZE));
		}
	}
	
	public virtual void Awake () 
	{
		// If the new UID is already in the table, the existing entry is kept and this unit is not
		// registered under it.
		UID = GameSpace.instance.GetNextGUID();
		if (!GameSpace.instance.unitUIDTable.ContainsKey(UID))
		{
			GameSpace.instance.unitUIDTable[UID] = this;
		}
		spriteRenderer = GetComponent<SpriteRenderer>();
		tkSprite = GetComponent<tk2dSprite>();
		renderer = GetComponent<Renderer>();
		GameSpace.instance.units.Add(this);
		// Set last so the sprite and renderer references above exist when the setter applies the
		// half-alpha building tint.
		isBuilding = true;
	}
	public virtual void Start ()
	{
		// A negative x means nothing has set lastPosition yet, so the spawn position is used.
		if (lastPosition.x < 0)
		{
			lastPosition = transform.position;
		}
		if (createFootprint)
		{
			DeployFootprint(true);
		}
		if (hasHealthBar)
		{
			CreateHealthBar();
		}
		if (hasEnergyBar)
		{
			CreateEnergyBar();
		}
		// Lets each attached script run its pre-game step before the first GameUpdate.
		if (crplCores != null)
		{
			foreach (CrplCore core in crplCores)
			{
				core.PreGameUpdate();
			}
		}
	}
	public void ShowEnergyBar(bool show)
	{
		// Bars are created lazily; asking for a bar that already exists, or hiding one that does
		// not, does nothing.
		if (show && energyBar == null)
		{
			CreateEnergyBar();
		}
		else if (!show && energyBar != null && energyBar != null)
		{
			Destroy(energyBar);
			energyBar = null;
		}
	}
	public void ShowHealthBar(bool show)
	{
		if (show && healthBar == null)
		{
			CreateHealthBar();
		}
		else if (!show && healthBar != null && healthBar != null)
		{
			Destroy(healthBar);
			healthBar = null;
		}
	}
	public virtual void Update() 
	{
		// Bars are parented to the unit, so rotation is reset every frame to keep them level, and
		// their position is re-offset in world space, 1.05 toward the camera on z.
		if (healthBar != null)
		{
			healthBar.transform.rotation = Quaternion.identity;
			healthBar.transform.position = new Vector3(transform.position.x+healthBarX,transform.position.y+healthBarY,transform.position.z-1.05f);
		}
		if (energyBar != null)
		{
			energyBar.transform.rotation = Quaternion.identity;
			energyBar.transform.position = new Vector3(transform.position.x+energyBarX,transform.position.y+energyBarY,transform.position.z-1.05f);
		}
		if (selectionIndicator != null && selectionIndicator.activeSelf)
		{
			// Spins the selection ring 2.5 degrees clockwise per frame.
			selectionIndicator.transform.Rotate(0f, 0f, -2.5f);
		}
		if (totemDamagePE != null)
		{
			totemDamagePE.transform.position = transform.position;
		}
	}
	public virtual void LateUpdate ()
	{
		// Applies the one-frame flag and then clears it; the flag is set somewhere in the frame,
		// and LateUpdate runs after all Update calls.
		ShowTotemDamage(showTotemDamage);
		showTotemDamage = false;
	}
	public bool IsMouseOver()
	{
		// Hit test on the footprint rectangle in grid cells: a 3x3 unit at cell (10,10) accepts
		// mouse cells 9 through 11 on each axis.
		int cellX, cellY;
		GameSpace.instance.gameControls.GetMouseCell(out cellX, out cellY);
		int halfX = WIDTH / 2;
		int halfY = HEIGHT / 2;
		int thisGameSpaceX = gameSpaceX;
		int thisGameSpaceY = gameSpaceY;
		return (cellX >= thisGameSpaceX - halfX) && (cellX <= thisGameSpaceX + halfX) && (cellY >= thisGameSpaceY - halfY) && (cellY <= thisGameSpaceY + halfY);
	}
	private void ShowTotemDamage(bool val)
	{
		// The effect is instantiated on demand and then follows the unit in Update.
		if (val && totemDamagePE == null)
		{
			totemDamagePE = ((GameObject) Instantiate(GameSpace.instance.totemDamageEffectPrefab)).GetComponent<ParticleSystemManager>();
		}
		else if (!val && totemDamagePE != null)
		{
			totemDamagePE.DestroyParticleSystem();
		}
	}

	public CrplCore AddCrplCore(string scriptName)//returns new core for name
	{
		// Returns null for a null or empty name without creating the list. Duplicate script names
		// are allowed, and each call attaches another core at the end of the list.
		if (scriptName == null || scriptName == string.Empty)
		{
			return null;
		}
		if (crplCores == null)
		{
			crplCores = new List<CrplCore>();
		}
		CrplCore core = CrplCore.GetCoreFromPool(this, scriptName);
		crplCores.Add(core);
		return core;
	}
	public void RemoveCrplCore(string scriptName)
	{
		if (crplCores != null)
		{
			// Matches are gathered first and removed afterwards, because removing from crplCores
			// while enumerating it would throw. Every core with the name is removed.
			List<CrplCore> removers = new List<CrplCore>();
			foreach (CrplCore core in crplCores)
			{
				if (core.scriptName == scriptName)
				{
					removers.Add(core);
				}
			}
			foreach (CrplCore core in removers)
			{
				crplCores.Remove(core);
			}
		}
	}
	public bool RemoveCrplCore(int index)
	{
		// Out-of-range indices and a missing list return false instead of throwing.
		if (crplCores == null || index < 0 || index >= crplCores.Count)
		{
			return false;
		}
		crplCores.RemoveAt(index);
		return true;
	}
	public CrplCore GetCrplCore(string scriptName, out int index)
	{
		// index ends as the position of the first match. When nothing matches it equals the list
		// count, or stays 0 with no list, so callers must test the returned core for null and not
		// the index.
		index = 0;
		if (crplCores == null)
		{
			return null;
		}
		foreach (CrplCore core in crplCores)
		{
			if (core.scriptName == scriptName)
			{
				return core;
			}
			index++;
		}
		return null;
	}
	public CrplCore GetCrplCore(int index)
	{
		if (crplCores == null || index < 0 || index >= crplCores.Count)
		{
			return null;
		}
		return crplCores[index];
	}
	public List<CrplCore> GetCrplCores()
	{
		return crplCores;
	}
	public bool MoveCrplCoreUp(int index)
	{
		// Swaps the core with its predecessor: index 2 moves to 1. Index 0 cannot move up. Expects
		// crplCores to be non-null.
		if (index < 1 || index >= crplCores.Count)
		{
			return false;
		}
		CrplCore temp = crplCores[index];
		crplCores.RemoveAt(index);
		crplCores.Insert(index - 1, temp);
		return true;
	}
	public bool MoveCrplCoreDown(int index)
	{
		// Swaps the core with its successor; the last index cannot move down. Expects crplCores to
		// be non-null.
		if (index < 0 || index >= crplCores.Count - 1)
		{
			return false;
		}
		CrplCore temp = crplCores[index];
		crplCores.RemoveAt(index);
		crplCores.Insert(index + 1, temp);
		return true;
	}
	public void CompileAllCores()
	{
		if (crplCores == null || crplCores.Count == 0)
		{
			return;
		}
		foreach (CrplCore core in crplCores)
		{
			core.Compile();
		}
	}

	public virtual float VirtualParticleHitCallback(VirtualParticle vp, float damageAmt)
	{
		// The damage absorbed is capped at the unit's current health: 3 damage against 1.2 health
		// returns 1.2. A particle already at or below 0 destroys the unit instead of taking more
		// damage, with no explosion effects suppressed; otherwise the particle is damaged and
		// health is synced from this unit's own particle.
		float retVal = (damageAmt < health) ? damageAmt : health;
		if (vp.health <= 0)
		{
			DestroyUnit(false);
		}
		else
		{
			vp.Damage(damageAmt);
			health = virtualParticle.health;
		}
		return retVal;
	}
	public virtual void ParticleDestroyedCallback(Particle p, bool hitLand)
	{

	}
	Transform ICoreHolder.transform
	{
		get {
			return transform;
		}
	}

    public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
    {
        // Signed angle in radians from v1 to v2 about axis n. Atan2 of n·(v1×v2) and v1·v2 yields
        // a value in -π..π. For v1 = right, v2 = up and n = forward, the cross product is (0,0,1),
        // the dot product is 0, and the result is +π/2 (counter-clockwise).
        return Mathf.Atan2(
            Vector3.Dot(n, Vector3.Cross(v1, v2)),
            Vector3.Dot(v1, v2));
    }

	//returns whether footprint is deployed on map
	public bool IsFootprintDeployed()
	{
		// Any real cell coordinate is greater than float.MinValue, which marks the undeployed
		// state.
		return deployedPosition.x > float.MinValue;
	}
	//creates unit footprint on the tilegrid map
	public void DeployFootprint(bool deploy)
	{
		// Deploying uses the current cell, while undeploying uses the stored deployedPosition, so
		// a moved unit clears the cells it actually marked.
		if (!deploy && deployedPosition.x == float.MinValue)//not deployed, so ignore
		{
			return;
		}
		if (deploy)
		{
			DeployFootprint(deploy, gameSpaceX, gameSpaceY);
		}
		else
		{
			DeployFootprint(deploy, (int) deployedPosition.x, (int) deployedPosition.y);
		}
	}
	private void DeployFootprint(bool deploy, int gsx, int gsy)
	{
		// Redeploying first calls the public overload to remove the old footprint; without that
		// step each move would leave counts raised in the old cells.
		if (deploy && deployedPosition.x > float.MinValue)//already deployed, so undeploy first
		{
			DeployFootprint(false);
		}
		if (!deploy && deployedPosition.x == float.MinValue)//not deployed, so ignore
		{
			return;
		}
		if (deploy)
		{
			deployedPosition = new Vector2(gsx, gsy);
		}
		else
		{
			deployedPosition = new Vector2(float.MinValue, float.MinValue);
		}

		// Counts are per cell and additive, so overlapping units stack and a cell stays marked
		// until every unit covering it has undeployed. Cells off the grid are skipped, and the
		// array is row-major (i + j * GRID_WIDTH).
		int halfWidth = WIDTH / 2;
		int halfHeight = HEIGHT / 2;
		for (int j = gsy - halfHeight; j <= gsy + halfHeight; j++)
		{
			for (int i = gsx -halfWidth; i <= gsx + halfWidth; i++)
			{
				if (i >= 0 && j >= 0 && i < GameSpace.GRID_WIDTH && j < GameSpace.GRID_HEIGHT)
				{
					if (deploy)
					{
						GameSpace.instance.unitFootprintCounts[i + j * GameSpace.GRID_WIDTH]++;
					}
					else
					{
						int count = GameSpace.instance.unitFootprintCounts[i + j * GameSpace.GRID_WIDTH];
						// A decrement never takes a count below 0.
						if (count > 0)
						{
							count--;
						}
						GameSpace.instance.unitFootprintCounts[i + j * GameSpace.GRID_WIDTH] = count;
					}
				}
			}
		}
	}
	public virtual void AddAmpGem()
	{
		ampGems++;
	}
	public virtual void RemoveAmpGem()
	{
		// Removing from zero gems leaves the count at 0.
		if (ampGems > 0)
		{
			ampGems--;
		}
	}
	public virtual void RefreshAmpGemDisplay()
	{
	}
	public virtual void Stun(int stunCount = 450)
	{
		// Stuns for 450 ticks by default, drains stored energy and rolls a new set of bolt end
		// points for the lightning display.
		energyStore = 0;
		stunnedCount = stunCount;
		ChooseStunLightningPoints();
	}
	//used to decide whether a stunner can stun this unit
	public bool IsConnectedToEnergyMine()
	{
		// Returns true as soon as any pack path starts at a PackSource owned by an EnergyMine or a
		// LandEnergyMine. A unit with no receiver or no paths returns false.
		if (packReceiver == null)
		{
			return false;
		}
		List<PackPath> paths = packReceiver.GetPaths();
		if (paths == null || paths.Count == 0)
		{
			return false;
		}
		foreach (PackPath path in paths)
		{
			if (path.startUnit is PackSource)
			{
				if ((path.startUnit as PackSource).owner is EnergyMine || (path.startUnit as PackSource).owner is LandEnergyMine)
				{
					return true;
				}
			}
		}
		return false;
	}
	//used to check whether something is a movable land unit
	public bool IsMovableLandUnit()
	{
		// Only LandUnitManager instances with landMovable set qualify.
		return IsMovableLandUnit(this);
	}
	public static bool IsMovableLandUnit(UnitManager um)
	{
		return um is LandUnitManager && ((um as LandUnitManager).landMovable);
	}

	public void GetCoveredLandCounts(out int red, out int blue)
	{
		// Scans a square of WIDTH/2 cells on each side of the centre on both axes, skipping cells
		// off the grid. Negative cover counts as blue and positive cover as red, while cells at 0
		// are not counted.
		int halfWidth = WIDTH / 2;
		int gsx = gameSpaceX;
		int gsy = gameSpaceY;
		red = 0;
		blue = 0;
		for (int j = -halfWidth; j <= halfWidth; j++)
		{
			for (int i = -halfWidth; i <= halfWidth; i++)
			{
				int thisX = gsx + i;
				int thisY = gsy + j;
				if (thisX < 0 || thisY < 0 || thisX >= GameSpace.GRID_WIDTH || thisY >= GameSpace.GRID_HEIGHT)
				{
					continue;
				}
				int c = Land.instance.landCoveredData[thisX + thisY * GameSpace.GRID_WIDTH];
				if (c < 0)
				{
					blue++;
				}
				else if (c > 0)
				{
					red++;
				}
			}
		}
	}
	public bool CheckCoveredLand()
	{
		// Same square scan as GetCoveredLandCounts. Enemy units are affected by negative cover and
		// player units by positive cover, and the scan stops at the first such cell.
		int halfWidth = WIDTH / 2;
		int gsx = gameSpaceX;
		int gsy = gameSpaceY;

		for (int j = -halfWidth; j <= halfWidth; j++)
		{
			for (int i = -halfWidth; i <= halfWidth; i++)
			{
				int thisX = gsx + i;
				int thisY = gsy + j;
				if (thisX < 0 || thisY < 0 || thisX >= GameSpace.GRID_WIDTH || thisY >= GameSpace.GRID_HEIGHT)
				{
					continue;
				}
				int c = Land.instance.landCoveredData[thisX + thisY * GameSpace.GRID_WIDTH];
				if ((enemy && c < 0) || (!enemy && c > 0))
				{
					return true;
				}
			}
		}
		return false;
	}

	
	/// <summary>
	/// One simulation tick. Position bookkeeping happens first, so later steps can compare the old
	/// cell with the new one. lastUpdatePosition is written last, so the next tick's drag field
	/// sees this tick's movement.
	/// </summary>
	public virtual void GameUpdate() 
	{
		updateCount++;
		lastGameSpaceX = gameSpaceX;
		lastGameSpaceY = gameSpaceY;
		lastPosition = transform.position;
		thrusted = false;

		//handle packReceiver
		if (packReceiver != null && packReceiver.PACK_REQUEST_RATE > 0)
		{
			//index 10 is efficiency
			if (isBuilding)
			{
				// Only receivers with a positive rate are touched. While building, the rate is 14
				// minus round(7 × level × efficiency of upgrade 10); for example, level 2 with
				// efficiency 0.5 gives 14 - 7 = 7. Once built, the rate returns to 14.
				int val = Mathf.RoundToInt(7 * UpgradeManager.instance.GetLevel(10) * UpgradeManager.instance.GetEfficiency(10));
				packReceiver.PACK_REQUEST_RATE = 14 - val;
			}
			else
			{
				packReceiver.PACK_REQUEST_RATE = 14;
			}
		}

		//if we want to move
		if (realisticMovement)
		{
			//first, turn to face direction
			if (destination.x != -1)
			{
				// Aims at destination plus lead and measures the signed turn from the current
				// facing (transform.right) to that point, in degrees.
				Vector3 angled = (destination + lead) - transform.position;
				Vector3 currRot = transform.right;
				float angleBetween = AngleSigned(currRot, angled, Vector3.forward) * Mathf.Rad2Deg;
				// A zero-length aim vector can give NaN; treating it as no turn keeps the rotation
				// and the totals finite.
				if (float.IsNaN(angleBetween))
				{
					angleBetween = 0;
				}
			
				//if thruster should fire
				thrusted = true;
				// With turnRate 20, a target more than 40 degrees off the nose only turns the
				// unit; thrust resumes once it is within that cone.
				if (angleBetween < (-2)*turnRate || angleBetween > 2*turnRate)
				{
					thrusted = false;
				}

				//set angle turned to max turning if greater than
				if (angleBetween < (-turnRate))
				{
					// Turns are capped at turnRate per tick in either direction.
					angleBetween = -turnRate;
				}
				else if (angleBetween > (turnRate))
				{
					angleBetween = turnRate;
				}
				//reset total rotation if angle between current angle and last angle is negative
				if ((angleBetween < 0 && lastAngleBetween > 0) || (angleBetween > 0 && lastAngleBetween < 0))
				{
					// Only an unbroken turn in one direction builds up totalRotation.
					totalRotation = 0;
				}
				// Turning 20 degrees a tick for 21 ticks reaches 420, which passes 400 and
				// triggers the thrust hold below.
				totalRotation += angleBetween;
			
				//turn the required angle
				transform.Rotate(0,0,angleBetween);
				lastAngleBetween = angleBetween;
			
				//if turned more than 360 degrees in succession (400 to give leeway)
				if (totalRotation > 400 || totalRotation < -400)
				{
					//wait 15 frames for thrust
					totalRotation = 0;
					// STRUC_RECHARGE_TIME is reused here purely as a tick count.
					quellThrust = STRUC_RECHARGE_TIME;
				}
			
				//get thrust direction, update vector if should fire thrusters
				if (thrusted && quellThrust == 0)
				{
					// currRot was captured before Rotate, and Vector3 is a value type, so thrust
					// follows the facing from the start of this tick, not the just-rotated one.
					float theta = Mathf.Atan2(currRot.y, currRot.x);
			
					vel.x += Mathf.Cos(theta) * thrustRate;
					vel.y += Mathf.Sin(theta) * thrustRate;
					
					// Caps the speed at maxSpeed while keeping the direction.
					vel = Vector3.ClampMagnitude(vel, maxSpeed);
				}
				else
				{
					// Ticks without thrust, including those inside a thrust hold, bleed speed by
					// the drag factor.
					vel *= drag;
				}
				//decrement quell thrust count
				if (quellThrust > 0)
				{
					// The hold counts down only on ticks that have a destination.
					quellThrust --;
				}
			}
			//move by vector
			transform.position += vel;
			// vel is applied even without a destination, so the unit coasts and slows only while a
			// destination is set.
			float xd = destination.x - transform.position.x;
			float yd = destination.y - transform.position.y;
			float distanceSquared = xd * xd + yd * yd;
			// destination is not cleared here, so AtDestination is called on every tick the unit
			// stays within tolerance unless the override changes it.
			if (destination.x != -1 && (distanceSquared) <= (destinationTolerance * destinationTolerance))
			{
				AtDestination();
			}
		}
		else if (destination.x != -1)
		{
			// Direct movement: the unit steps moveSpeed along the line to the destination. Squared
			// distances are compared, so with moveSpeed 4 a destination 3 away is snapped to
			// instead of overshot.
			Vector3 angled = destination - transform.position;
			float theta = Mathf.Atan2(angled.y, angled.x);
			float dist = angled.sqrMagnitude;

			//move and rotate to amounts needed, reset destination
			if (dist <= moveSpeed*moveSpeed)
			{
				transform.position = new Vector3(destination.x, destination.y, transform.position.z);
				// The destination is cleared before AtDestination runs, so an override can set a
				// new one without having it erased.
				destination = new Vector3(-1,-1,-1);
				AtDestination();
			}
			else
			{
				transform.position += new Vector3(Mathf.Cos(theta) * moveSpeed, Mathf.Sin(theta) * moveSpeed, 0);
			}
			if (rotateWhenMoving)
			{
				// Faces the direction of travel, using the angle taken before this tick's step.
				transform.eulerAngles = new Vector3(0, 0, theta * Mathf.Rad2Deg);
			}
		}
		if (latheWeapon != null)
		{
			// Lathes fire only when the unit is enabled and fully built; otherwise NotFire is
			// called each tick.
			if (unitEnabled && !isBuilding)
			{
				bool didFire;
				if (latheUsesEnergy)
				{
					energyStore = latheWeapon.Fire(energyStore, latheFireMode, out didFire);
				}
				else
				{
					// A fixed budget of 100000 is passed and the returned remainder is discarded,
					// so energyStore is not drained.
					latheWeapon.Fire(100000f, latheFireMode, out didFire);
				}
			}
			else
			{
				latheWeapon.NotFire();
			}
		}

		if (growStruc)
		{
			GrowStruc();
		}
		if (healthBar != null)
		{
			// While building, the health bar shows build progress; afterwards it shows health.
			if (isBuilding)
			{
				healthBar.SetValue(builtAmt, BUILD_COST);
			}
			else
			{
				healthBar.SetValue(health, maxHealth);
			}
		}
		if (energyBar != null)
		{
			// With hideEnergyBarWhenFull set, the bar hides at MAX_ENERGY or above and reappears
			// as soon as the store drops below it.
			if (hideEnergyBarWhenFull)
			{
				if (energyStore >= MAX_ENERGY && energyBar.gameObject.activeSelf)
				{
					energyBar.gameObject.SetActive(false);
				}
				if (energyStore < MAX_ENERGY && !energyBar.gameObject.activeSelf)
				{
					energyBar.gameObject.SetActive(true);
				}
			}
			energyBar.SetValue(energyStore, MAX_ENERGY);
		}

		if (virtualParticle != null)
		{
			// Healing and clamping act on the particle, and then health mirrors it; without a
			// particle the same steps act on health directly.
			if (virtualParticle.health < maxHealth && autoHeal && !isBuilding)
			{
				virtualParticle.health += lf;
			}
			if (virtualParticle.health > maxHealth)
			{
				virtualParticle.health = maxHealth;
			}
			health = virtualParticle.health;
		}
		else
		{
			if (health < maxHealth && autoHeal && !isBuilding)
			{
				health += lf;
			}
			if (health > maxHealth)
			{
				health = maxHealth;
			}
		}
		// Each hazard check can destroy the unit, and the checks after it still run on the dead
		// unit within this tick.
		if (mireDamage && CheckCoveredLand())
		{
			Damage(MIRE_DAMAGE_AMT);
		}
		if (particlesDamage)
		{
			CheckCollisions();
		}
		if (strucDamage)
		{
			CheckStrucCollisions(true);
		}
		if (createFootprint)
		{
			// lastGameSpaceX and lastGameSpaceY were captured before movement, so this redeploys
			// the footprint only when this tick moved the unit into a new cell.
			if (gameSpaceX != lastGameSpaceX || gameSpaceY != lastGameSpaceY)
			{
				DeployFootprint(true);
			}
		}

		if (virtualParticle != null)
		{
			virtualParticle.SetPosition(transform.position);
		}

		if (crplCores != null)
		{
			// The scripts run over a snapshot, so a core that adds or removes cores does not
			// disturb the loop; if a core destroys the unit, the remaining cores are skipped.
			CrplCore[] array = crplCores.ToArray();
			foreach (CrplCore core in array)
			{
				core.GameUpdate(false, false);
				if (dead)
				{
					break;
				}
			}
		}

		if (lightning != null)
		{
			if (stunnedCount > 0)
			{
				if (!lightning.gameObject.activeSelf)
				{
					lightning.gameObject.SetActive(true);
				}
				// Bolts are cleared and redrawn every tick from the unit's centre to the stored
				// offsets.
				lightning.DISPLACEMENT = 10;
				lightning.ClearBolts();
				if (stunLightningPoints == null)
				{
					ChooseStunLightningPoints();
				}
				foreach (Tuple<float,float> tup in stunLightningPoints)
				{
					lightning.DrawBolt(0, 0, tup.x, tup.y);
				}
			}
			else if (lightning.gameObject.activeSelf)
			{
				lightning.gameObject.SetActive(false);
			}
		}

		if (hasDragFields)
		{
			UpdateDragFields();
		}
		// Decremented after the lightning draw, so a stun of N ticks shows bolts on N ticks.
		if (stunnedCount > 0)
		{
			stunnedCount--;
		}
		lastUpdatePosition = transform.position;
	}
	void ChooseStunLightningPoints()
	{
		// Rolls eight offsets uniformly within the footprint rectangle centred on the unit: for a
		// 3x3 unit each offset lies within ±1.5 cells on each axis.
		stunLightningPoints = new List<Tuple<float,float>>();
		for (int i = 0; i < 8; i++)
		{
			float width = WIDTH * GameSpace.GRID_SIZE;
			float height = HEIGHT * GameSpace.GRID_SIZE;
			float xd = GameSpace.instance.RandFloat() * width - width / 2;
			float yd = GameSpace.instance.RandFloat() * height - height / 2;
			Tuple<float, float> tup = new Tuple<float, float>(xd, yd);
			stunLightningPoints.Add(tup);
		}
	}
	
	public void ApplyBuildEnergy(float amt)
	{
		// Energy applied after construction has finished is ignored. Overshoot is discarded: 0.8
		// plus 0.5 against a BUILD_COST of 1 clamps to 1.
		if (isBuilding)
		{
			builtAmt += amt;
			if (builtAmt >= BUILD_COST)
			{
				builtAmt = BUILD_COST;
				// isBuilding is cleared before BuildComplete, so full health and the opaque tint
				// are in place when the hook runs.
				isBuilding = false;
				BuildComplete();
			}
		}
	}
	public virtual void BuildComplete() 
	{
	}
	/// <summary>
	/// Empty hook for subclasses.
	/// </summary>
	public virtual void EnergyFilled() {}

	
	/// <summary>
	/// Called by GameUpdate on arrival; the base version does nothing.
	/// </summary>
	protected virtual void AtDestination() {
	}
	public void SetImageColor(Color c) 
	{
		// Overrides the tint set by isBuilding and unitEnabled until one of those setters runs
		// again.
		if (spriteRenderer != null)
		{
			spriteRenderer.color = c;
		}
		if (tkSprite != null)
		{
			tkSprite.color = c;
		}
	}
	public virtual bool Damage(float amt)
	{
		// Returns true whenever the hit takes health to zero or below, even when
		// destroyOnZeroHealth keeps the unit alive; health is clamped at 0, not left negative.
		if (virtualParticle != null)
		{
			virtualParticle.health -= amt;
			health = virtualParticle.health;
			if (virtualParticle.health <= 0.0f)
			{
				virtualParticle.health = 0f;
				health = virtualParticle.health;
				if (destroyOnZeroHealth)
				{
					DestroyUnit();
				}
				return true;
			}
			return false;
		}
		else
		{
			health -= amt;
			if (health <= 0.0f)
			{
				health = 0;
				if (destroyOnZeroHealth)
				{
					DestroyUnit();
				}
				return true;
			}
			return false;
		}
	}
	void CreateHealthBar()
	{
		healthBar = ((GameObject) Instantiate(Resources.Load("ResourceBar"))).GetComponent<ResourceBar>();
		healthBar.transform.parent = transform;
		healthBar.WIDTH = healthBarWidth;
		healthBar.SetPosition(new Vector3(healthBarX, healthBarY, -1.05f));
		healthBar.transform.localScale = new Vector3(1f, 1f, 1f);
		healthBar.barColor = new Color(0f, 1f, 0f);
		healthBar.RefreshColors();
		// Re-assigning health runs its setter, so the new bar gets its correct visibility and
		// value straight away.
		health = health;
	}
	void CreateEnergyBar()
	{
		energyBar = ((GameObject) Instantiate(Resources.Load("ResourceBar"))).GetComponent<ResourceBar>();
		energyBar.transform.parent = transform;
		energyBar.WIDTH = energyBarWidth;
		energyBar.SetPosition(new Vector3(energyBarX, energyBarY, -1.05f));
		energyBar.transform.localScale = new Vector3(1f, 1f, 1f);
		energyBar.barColor = Color.red;
		energyBar.RefreshColors();
	}

	//transforms game space coords to pixel coords
	public void MoveTo(int gsx, int gsy) 
	{
		// Targets the centre of the cell: gsx * GRID_SIZE + GRID_SIZEHALF on each axis, at z 0. A
		// gsx of -1 cancels the move, whatever gsy is.
		if (gsx == -1)
		{
			destination = new Vector3(-1, -1, -1);
		}
		else
		{
			destination = new Vector3((gsx * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF), (gsy * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF), 0);
		}
	}
	public void MoveToPixel(float x, float y) 
	{
		// An x of -1 cancels the move. Otherwise the target keeps the unit's current z.
		if (x == -1)
		{
			destination = new Vector3(-1, -1, -1);
		}
		else
		{
			destination = new Vector3(x, y, transform.position.z);
		}
	}
	public void CancelMove()
	{
		destination = new Vector3(-1, -1, -1);
	}

	protected virtual void CheckStrucCollisions(bool damageStruc = true)
	{
		// Checks every cell of the footprint. Once the unit is dead, each remaining row breaks out
		// at its first cell.
		int gx = gameSpaceX;
		int gy = gameSpaceY;
		for (int j = -HEIGHT/2; j <= HEIGHT/2; j++)
		{
			for (int i = -WIDTH/2; i <= WIDTH/2; i++)
			{
				if (dead)
				{
					break;
				}
				//only check if there
				CheckStrucCollision(gx + i, gy + j, damageStruc);
			}
		}
	}
	void CheckStrucCollision(int cellX, int cellY, bool damageStruc)
	{
		int struc;
		// An enemy unit reads the blue grid and a player unit the red grid. A reading above 1000
		// counts as a hit, costing the unit 0.25 and, when damageStruc is set, the structure 0.25
		// as well.
		if (enemy)
		{
			struc = GameSpace.instance.blueStruc.GetStruc(cellX, cellY);
		}
		else
		{
			struc = GameSpace.instance.redStruc.GetStruc(cellX, cellY);
		}
		if (struc > 1000)
		{
			if (damageStruc)
			{
				if (enemy)
				{
					GameSpace.instance.blueStruc.DamageStruc(cellX, cellY, 0.25f);
				}
				else
				{
					GameSpace.instance.redStruc.DamageStruc(cellX, cellY, 0.25f);
				}
			}
			Damage(0.25f);
		}
	}

	protected virtual void CheckCollisions()
	{
		// Scans the footprint cells of the normal and virtual particle grids for particles of the
		// other side. Particle lists are copied before iterating, so the grid can change as
		// particles die.
		int gx = gameSpaceX;
		int gy = gameSpaceY;
		List<ParticleBase>[] pGrid = Particles.instance.particleGrid;
		List<ParticleBase>[] virPGrid = Particles.instance.virtualParticleGrid;
		List<Particle> temp = new List<Particle>();
		for (int j = -HEIGHT/2; j <= HEIGHT/2; j++)
		{
			for (int i = -WIDTH/2; i <= WIDTH/2; i++)
			{
				if (gx + i >= 0 && gy + j >= 0 && gx + i < GameSpace.GRID_WIDTH && gy + j < GameSpace.GRID_HEIGHT)
				{
					List<ParticleBase> pList = pGrid[gx + i + (gy + j) * GameSpace.GRID_WIDTH];
					if (pList.Count > 0)
					{
						Particle[] array = new Particle[pList.Count];
						pList.CopyTo(array);
						foreach (Particle p in array)
						{
							// A normal enemy particle deals its health as damage; if the unit
							// survives the hit, the particle is removed, and if the hit destroyed
							// the unit, the particle is left in place.
							if (p.interactionType == Particle.InteractionType.NORMAL && p.enemy != enemy)
							{
								GameSpace.instance.TKexplosionObjectPool.GetObject(p.position, false);
								bool destroyed = Damage(p.health);
								if (!destroyed)
								{
									p.DestroyParticle(false, false);
								}
							}
						}
					}
					// Virtual particles are skipped once the unit is dead.
					if (!dead)
					{
						List<ParticleBase> VpList = virPGrid[gx + i + (gy + j) * GameSpace.GRID_WIDTH];
						if (VpList.Count > 0)
						{
							ParticleBase[] array = VpList.ToArray();
							foreach (ParticleBase p in array)
							{
								if (p.enemy != enemy)
								{
									// With ignoreShipParticleCollisions set, particles held by a
									// HullSection are skipped.
									if (!ignoreShipParticleCollisions || !((p as VirtualParticle).holder is HullSection))
									{
										GameSpace.instance.TKexplosionObjectPool.GetObject(p.position, false);
										// Damage is exchanged: the unit takes the particle's
										// health, and the particle takes the unit's health as it
										// was before the hit.
										float myHealth = health;
										Damage(p.health);
										(p as VirtualParticle).Damage(myHealth);
									}
								}
							}
						}
					}
				}
			}
		}
	}
	void UpdateDragFields()
	{
		// The first call after spawning has no previous position, so it returns without deploying
		// a field.
		if (lastUpdatePosition.x < 0)
		{
			return;
		}
		float deltaX = transform.position.x - lastUpdatePosition.x;
		float deltaY = transform.position.y - lastUpdatePosition.y;
		// Unit direction of the last tick's movement; a unit that did not move gets Atan2(0,0) =
		// 0, which is the vector (1,0).
		float angle = Mathf.Atan2(deltaY, deltaX);
		float cos = Mathf.Cos(angle);
		float sin = Mathf.Sin(angle);

		int i = moduleGridX;
		int j = moduleGridY;
		// The field moves only when the unit enters a new module cell, so the vector stored there
		// keeps the direction it had on entry.
		if (deployedDragFieldX != i || deployedDragFieldY != j)
		{
			UndeployDragField();
			if (SetFieldCell(i, j, cos, sin, true, enemy))
			{
				deployedDragFieldX = i;
				deployedDragFieldY = j;
				deployedDragDeltaX = cos;
				deployedDragDeltaY = sin;
			}
		}
	}
	public static bool SetFieldCell(int i, int j, float deltaX, float deltaY, bool deploy, bool enemy)
	{
		// Returns false for cells outside the module grid, and the field is left unchanged.
		if (i < 0 || j < 0 || i >= GameSpace.GRID_MODULEGRIDWIDTH || j >= GameSpace.GRID_MODULEGRIDHEIGHT)
		{
			return false;
		}
		Vector3 vec = new Vector3(deltaX, deltaY, 0);
		Vector3 f;
		// Player units write to the red field and enemy units to the blue field.
		if (!enemy)
		{
			f = GameSpace.instance.fields.redModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH];
		}
		else
		{
			f = GameSpace.instance.fields.blueModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH];
		}
		if (deploy)
		{
			f += vec;
		}
		else
		{
			f -= vec;
		}
		// Components within 0.00001 of zero are forced to exact zero, so deploy and undeploy pairs
		// that differ only by float error leave a clean zero.
		if (f.x > -0.00001f && f.x < 0.00001f)
		{
			if (f.y > -0.00001f && f.y < 0.00001f)
			{
				f = Vector3.zero;
			}
			else
			{
				f = new Vector3(0, f.y, 0);
			}
		}
		else if (f.y > -0.00001f && f.y < 0.00001f)
		{
			f = new Vector3(f.x, 0, 0);
		}
		if (!enemy)
		{
			GameSpace.instance.fields.redModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH] = f;
		}
		else
		{
			GameSpace.instance.fields.blueModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH] = f;
		}
		return true;
	}
	public void UndeployDragField()
	{
		// Subtracts the exact vector that was added and resets the tracking to none.
		if (deployedDragFieldX != -1)
		{
			SetFieldCell(deployedDragFieldX, deployedDragFieldY, deployedDragDeltaX, deployedDragDeltaY, false, enemy);
			deployedDragFieldX = -1;
			deployedDragFieldY = -1;
			deployedDragDeltaX = 0;
			deployedDragDeltaY = 0;
		}
	}
	public virtual void DestroyUnit(bool editMode = false)
	{
		// A unit already marked dead is ignored entirely.
		if (dead)
		{
			return;
		}
		// The pack modules and the damage effect are torn down before the destroying guard, so
		// they go even when destruction is re-entered.
		if (packSource != null)
		{
			packSource.DestroyModule();
			packSource = null;
		}
		if (packReceiver != null)
		{
			packReceiver.DestroyModule();
			packReceiver = null;
		}
		if (totemDamagePE != null)
		{
			totemDamagePE.DestroyParticleSystem();
		}

		if (destroying)
		{
			return;
		}
		// dead is set before anything that might call back into this unit, so GameUpdate and the
		// collision loops stop early.
		destroying = true;
		dead = true;
		if (virtualParticle != null)
		{
			virtualParticle.DestroyVirtualParticle();
		}
		virtualParticle = null;
		if (hasDragFields)
		{
			UndeployDragField();
		}
		if (latheWeapon != null)
		{
			latheWeapon.DestroyWeapon();
		}
		// The footprint is removed before the object goes, so it leaves no stale counts in the
		// shared grid.
		DeployFootprint(false);
		selected = false;
		if (healthBar != null)
		{
			Destroy(healthBar);
		}
		if (energyBar != null)
		{
			Destroy(energyBar);
		}

		// Edit-mode removal skips the explosion, the sound and every spawn below.
		if (!editMode)
		{
			if (destroyExplosion == 0)
			{
				GameSpace.instance.TKunitExplosionObjectPool.GetObject(transform.position, false);
			}
			else if (destroyExplosion == 1)
			{
				GameSpace.instance.TKexplosionObjectPool.GetObject(transform.position, false);
			}
			if (destroySound != null && destroySound != string.Empty)
			{
				AudioController.Play(destroySound);
			}
		}
		// Unregisters the unit from GameSpace's unit list, the lathe targets and the UID table, so
		// lookups stop returning it.
		GameSpace.instance.units.Remove(this);
		if (latheCanTarget)
		{
			GameSpace.instance.latheTargets.Remove(this);
		}
		if (GameSpace.instance.unitUIDTable.ContainsKey(UID))
		{
			GameSpace.instance.unitUIDTable.Remove(UID);
		}
		if (crplCores != null && !beenThroughCores)
		{
			foreach (CrplCore core in crplCores)
			{
				// Each core gets one final update, called with true as its first argument, and
				// then goes back to the pool.
				core.GameUpdate(true, false);
				CrplCore.ReturnCoreToPool(core);
			}
			beenThroughCores = true;
		}
		// The list is dropped, so GameUpdate's core loop does nothing after destruction.
		crplCores = null;
		// The energy source spawned on death uses this unit's configured range and rate.
		if (!editMode && createEnergySourceWhenDestroyed)
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.energySourcePrefab, transform.position, Quaternion.identity);
			EnergySource es = obj.GetComponent<EnergySource>();
			es.fadeIn = true;
			es.range = createEnergySourceRange;
			es.energyRate = createEnergySourceRate;
		}
		if (!editMode && createAmpGemWhenDestroyed)
		{
			UnitManager um = CreateUnit("AmpGem");
			if (um != null)
			{
				um.transform.position = transform.position;
			}
		}
		if (!editMode && createTechGemWhenDestroyed)
		{
			UnitManager um = CreateUnit("TechGem");
			if (um != null)
			{
				um.transform.position = transform.position;
			}
		}
		// Goal units are removed from their lists and, for isGoal, counted in mission stats by
		// side.
		if (isGoal)
		{
			GameSpace.instance.goalEnemies.Remove(this);
			GameSpace.instance.missionStats.EnemyDestroyed(enemy);
		}
		if (isPlayerGoal)
		{
			GameSpace.instance.goalPlayer.Remove(this);
		}
		if (this is Doppel)
		{
			GameSpace.instance.missionStats.DoppelDestroyed(enemy);
		}

		// Units that die while still building do not push particles.
		if (explosionPushesParticlesRadius > 0 && !isBuilding && !editMode)
		{
			int radius = explosionPushesParticlesRadius;
			int gsx = gameSpaceX;
			int gsy = gameSpaceY;
			float speed = 4;
			// The distance test keeps only cells within radius of the centre (i² + j² ≤ radius²),
			// so the loop's wider upper bound adds no extra cells.
			for (int j = -radius; j < radius * 2; j++)
			{
				for (int i = -radius; i < radius * 2; i++)
				{
					int cellx = gsx + i;
					int celly = gsy + j;
					int distSq = i * i + j * j;
					if (distSq > radius * radius || cellx < 0 || celly < 0 || cellx >= GameSpace.GRID_WIDTH || celly >= GameSpace.GRID_HEIGHT)
					{
						continue;
					}
					List<ParticleBase> particles = Particles.instance.particleGrid[cellx + celly * GameSpace.GRID_WIDTH];
					for (int k = particles.Count - 1; k >= 0; k--)
					{
						// Each particle is given a timed force of speed 4 pointing away from the
						// unit's centre, with 30 passed as the duration argument.
						Vector3 vec = particles[k].position - transform.position;
						float theta = Mathf.Atan2(vec.y, vec.x);
						(particles[k] as Particle).SetTimedForce(new Vector3(Mathf.Cos(theta) * speed, Mathf.Sin(theta) * speed), 30);
					}
				}
			}
		}

		Destroy(gameObject); //destroys the unit
		
	}
	protected void GrowStruc()
	{
		// An enemy unit grows into the red grid and a player unit into the blue grid. A result of
		// 0 leaves the countdown at 0, so the grow is retried next tick; 1002 waits 45 ticks
		// (three times 15) and any other result waits 15.
		if (strucRecharge == 0)
		{
			int structure;
			if (enemy)
			{
				structure = GameSpace.instance.redStruc.Grow(gameSpaceX, gameSpaceY);
			}
			else
			{
				structure = GameSpace.instance.blueStruc.Grow(gameSpaceX, gameSpaceY);
			}
			if (structure == 0)
			{
				return;
			}
			else if (structure == 1002)
			{
				strucRecharge = STRUC_RECHARGE_TIME * 3;
			}
			else
			{
				strucRecharge = STRUC_RECHARGE_TIME;
			}
		}
		else
		{
			strucRecharge--;
		}
	}
	public static UnitManager GetUnitByUID(int UID)
	{
		// Returns null for UIDs that are not registered.
		UnitManager um = null;
		GameSpace.instance.unitUIDTable.TryGetValue(UID, out um);
		return um;
	}
	public UnitManager CloneUnit(int cellX, int cellY)
	{
		// Settings are copied only when the type-specific factory returns a unit.
		UnitManager um = CreateClonedUnit(cellX, cellY);
		if (um != null)
		{
			CloneUnitSettings(um);
		}
		return um;
	}
	//clone type-specific values
	public virtual UnitManager CreateClonedUnit(int cellX, int cellY)
	{
		// The base version returns null, so CloneUnit produces nothing unless a subclass overrides
		// this.
		return null;
	}
	//clone values from this unit over to that unit
	public virtual void CloneUnitSettings(UnitManager um)
	{
		// The order matters: enemy before isGoal, so the goal list is right; isBuilding before
		// health, so the built-state health reset is then overwritten by the copied value; enemy
		// before hasVirtualParticle, so the particle is created on the correct side.
		um.enemy = enemy;
		um.isGoal = isGoal;
		um.moveSpeed = moveSpeed;
		um.MAX_ENERGY = MAX_ENERGY;
		um.energyStore = energyStore;

		um.builtAmt = builtAmt;
		um.destination = destination;
		um.realisticMovement = realisticMovement;
		um.rotateWhenMoving = rotateWhenMoving;
		um.recallChildParticles = recallChildParticles;

		um.isBuilding = isBuilding;
		um.maxHealth = maxHealth;
		um.health = health;
		um.transform.rotation = transform.rotation;
		um.unitEnabled = unitEnabled;
		um.growStruc = growStruc;
		um.strucRecharge = strucRecharge;
		um.createEnergySourceWhenDestroyed = createEnergySourceWhenDestroyed;
		um.createAmpGemWhenDestroyed = createAmpGemWhenDestroyed;
		um.createTechGemWhenDestroyed = createTechGemWhenDestroyed;
		um.createEnergySourceRange = createEnergySourceRange;
		um.createEnergySourceRate = createEnergySourceRate;
		um.turnRate = turnRate;
		um.thrustRate = thrustRate;
		um.maxSpeed = maxSpeed;
		um.vel = vel;
		um.quellThrust = quellThrust;
		um.lead = lead;
		um.drag = drag;
		um.destinationTolerance = destinationTolerance;
		um.destroyOnZeroHealth = destroyOnZeroHealth;
		um.hasLathe = hasLathe;
		um.latheFireMode = latheFireMode;
		um.latheUsesEnergy = latheUsesEnergy;
		um.latheCanTarget = latheCanTarget;
		um.createFootprint = createFootprint;
		um.visible = visible;
		if (crplCores != null)
		{
			// Clones get fresh pooled cores with the same scripts and copies of their
			// setInputVars; no other script state is carried over.
			um.crplCores = new List<CrplCore>();
			foreach (CrplCore core in crplCores)
			{
				CrplCore newCore = CrplCore.GetCoreFromPool(um, core.scriptName);
				foreach (KeyValuePair<string, CrplCore.Data> entry in core.setInputVars)
				{
					newCore.setInputVars[entry.Key] = entry.Value;
				}
				um.crplCores.Add(newCore);
			}
		}

		um.ampGems = ampGems;
		um.stunnedCount = stunnedCount;
		
		// The particle's health is copied after creation, because a new particle starts from the
		// clone's health, or from 0 while building.
		um.hasVirtualParticle = hasVirtualParticle;
		if (um.virtualParticle != null && virtualParticle != null)
		{
			um.virtualParticle.health = virtualParticle.health;
		}
	}

	public static UnitManager CreateUnit(string unitName)
	{
		// Maps a unit type name to its prefab and names the new object. "CommonUnit" is an alias
		// for "PRPLCORE" and "LandOmni" for "Omni". Unknown names are logged and return null.
		if (unitName == "PRPLCORE" || unitName == "CommonUnit")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.commonUnitPrefab);
			obj.name = "PRPLCORE";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "Doppel")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.doppelPrefab);
			obj.name = "Doppel";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandEnergySource")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landEnergySourcePrefab);
			obj.name = "LandEnergySource";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandEnergyMine")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landEnergyMinePrefab);
			obj.name = "LandEnergyMine";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandRoad")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landRoadPrefab);
			obj.name = "LandRoad";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandReactor")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landReactorPrefab);
			obj.name = "LandReactor";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandPhalanx")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landPhalanxPrefab);
			obj.name = "LandPhalanx";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandMuni")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landMuniPrefab);
			obj.name = "LandMuni";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandBog")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landBogPrefab);
			obj.name = "LandBog";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "Omni" || unitName == "LandOmni")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landOmniPrefab);
			obj.name = "Omni";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandRelay")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landRelayPrefab);
			obj.name = "LandRelay";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandLathe")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landLathePrefab);
			obj.name = "LandLathe";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandHarvester")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landHarvesterPrefab);
			obj.name = "LandHarvester";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandHarvesterDrone")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landHarvesterDronePrefab);
			obj.name = "LandHarvesterDrone";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandEnergyPod")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landEnergyPodPrefab);
			obj.name = "LandEnergyPod";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "EnergySource")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.energySourcePrefab);
			obj.name = "EnergySource";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "EnergyMine")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.energyMinePrefab);
			obj.name = "EnergyMine";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "Emitter")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.emitterPrefab);
			obj.name = "Emitter";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "Progenitor")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.progenitorPrefab);
			obj.name = "Progenitor";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "Pickup")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.pickupPrefab);
			obj.name = "Pickup";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "ShipPickup")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.shipPickupPrefab);
			obj.name = "ShipPickup";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "OmniPickup")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.omniPickupPrefab);
			obj.name = "OmniPickup";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "InfoPickup")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.infoPickupPrefab);
			obj.name = "InfoPickup";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "ModulePickup")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.modulePickupPrefab);
			obj.name = "ModulePickup";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "AmpGem")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.ampGemPrefab);
			obj.name = "AmpGem";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "TechGem")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.techGemPrefab);
			obj.name = "TechGem";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "AmpGemFactory")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.ampGemFactoryPrefab);
			obj.name = "AmpGemFactory";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "Totem")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.totemPrefab);
			obj.name = "Totem";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "PhasicMine")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.phasicMinePrefab);
			obj.name = "PhasicMine";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "PhalanxStructure")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.phalanxStructurePrefab);
			obj.name = "PhalanxStructure";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "RangeStructure")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.rangeStructurePrefab);
			obj.name = "RangeStructure";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "ProductionAmpStructure")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.productionAmpStructurePrefab);
			obj.name = "ProductionAmpStructure";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "EnergyCompressionStructure")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.energyCompressionStructurePrefab);
			obj.name = "EnergyCompressionStructure";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "TelepadStructure")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.telepadStructurePrefab);
			obj.name = "TelepadStructure";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "Missile")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.missilePrefab);
			obj.name = "Missile";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "CannonShot")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.cannonShotPrefab);
			obj.name = "CannonShot";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "LandShot")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.landShotPrefab);
			obj.name = "LandShot";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "CargoDrone")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.cargoDronePrefab);
			obj.name = "CargoDrone";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "Fighter")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.fighterPrefab);
			obj.name = "Fighter";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "PhalanxDrone")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.phalanxDronePrefab);
			obj.name = "PhalanxDrone";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "PhalanxGun")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.phalanxGunPrefab);
			obj.name = "PhalanxGun";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "DischargeGun")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.dischargeGunPrefab);
			obj.name = "DischargeGun";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "StrucNode")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.strucNodePrefab);
			obj.name = "StrucNode";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "Stunner")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.stunnerPrefab);
			obj.name = "Stunner";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "Shrapnel")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.shrapnelPrefab);
			obj.name = "Shrapnel";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "Emergent")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.emergentPrefab);
			obj.name = "Emergent";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "MireSpawner")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.mireSpawnerPrefab);
			obj.name = "MireSpawner";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "TiconParticleBurst")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.ticonParticleBurstPrefab);
			obj.name = "TiconParticleBurst";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "TiconGun")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.ticonGunPrefab);
			obj.name = "TiconGun";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "DoppelSpawner")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.doppelSpawnerPrefab);
			obj.name = "DoppelSpawner";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "StunnerSpawner")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.stunnerSpawnerPrefab);
			obj.name = "StunnerSpawner";
			return obj.GetComponent<UnitManager>();
		}
		else if (unitName == "ShipSpawner")
		{
			GameObject obj = (GameObject) Instantiate(GameSpace.instance.shipSpawnerPrefab);
			obj.name = "ShipSpawner";
			return obj.GetComponent<UnitManager>();
		}
		Debug.Log("Could not create: "+unitName+". Not in case list."); 
		return null;
	}

	public virtual string GetDataName()
	{
		// Written under the "n" key of the saved tag.
		return "UnitManager";
	}
	public virtual void ReadData(Tag tag)
	{
		// Re-keys the unit in the UID table from the Awake UID to the saved one. If the saved UID
		// is already taken, the existing entry is kept.
		if (GameSpace.instance.unitUIDTable.ContainsKey(UID))
		{
			GameSpace.instance.unitUIDTable.Remove(UID);
		}
		UID = (int) tag["U"];
		if (!GameSpace.instance.unitUIDTable.ContainsKey(UID))
		{
			GameSpace.instance.unitUIDTable[UID] = this;
		}

		// A missing "ipG" key clears the player-goal flag, while most other missing optional keys
		// keep the current value.
		if ((tag as TagCompound).Contains("ipG"))
		{
			isPlayerGoal = ((byte)tag["ipG"] == 0 ? false : true);
		}
		else
		{
			isPlayerGoal = false;
		}

		// Read before "iG" so that setting isGoal finds the right side and joins goalEnemies.
		if (((TagCompound) tag).Contains("e"))
		{
			enemy = ((byte) tag["e"] == 0 ? false : true);
		}

		if ((tag as TagCompound).Contains("iG"))
		{
			isGoal = ((byte) tag["iG"] == 0 ? false : true);
		}

		// Keys read without a Contains check are required: a tag without one of them fails here.
		moveSpeed = (float) tag["ms"];
		MAX_ENERGY = (float) tag["ME"];
		energyStore = (float) tag["es"];
		if(((TagCompound) tag).Contains("ba"))
		{
			builtAmt = (float) tag["ba"];
		}
		// Restores the saved destination, including the -1 sentinel for none.
		destination = (Vector3) tag["d"];
		realisticMovement = ((byte) tag["rm"] == 0 ? false : true);
		if (((TagCompound) tag).Contains("rotm"))
		{
			rotateWhenMoving = ((byte) tag["rotm"] == 0 ? false : true);
		}
		updateCount = (int) tag["uc"];
		// Stored as shorts by WriteData.
		lastGameSpaceX = (short) tag["lx"];
		lastGameSpaceY = (short) tag["ly"];
		
		if (((TagCompound) tag).Contains("rcp"))
		{
			recallChildParticles = ((byte) tag["rcp"] == 0 ? false : true);
		}
		
		// Set before health, so the built-state refill to maxHealth is overwritten by the saved
		// health.
		isBuilding = (byte) tag["b"] == 0 ? false : true;
		if (((TagCompound) tag).Contains("mh"))
		{
			maxHealth = (float) tag["mh"];
		}
		health = (float) tag["h"];
		
		transform.position = (Vector3) tag["p"];
		transform.rotation = (Quaternion) tag["r"];
		if (((TagCompound) tag).Contains("W"))
		{
			WIDTH = (int)tag["W"];
		}
		if (((TagCompound) tag).Contains("H"))
		{
			HEIGHT = (int)tag["H"];
		}

		if (((TagCompound) tag).Contains("en"))
		{
			unitEnabled = ((byte) tag["en"] == 0 ? false : true);
		}
		if (((TagCompound) tag).Contains("gs"))
		{
			growStruc = ((byte) tag["gs"] == 0 ? false : true);
		}		
		if (((TagCompound) tag).Contains("sr"))
		{
			strucRecharge = (int) tag["sr"];
		}
		// A GravityWell loaded from a tag without "cD" defaults to spawning an energy source;
		// WriteData always writes "cD", so this default applies only to tags that lack it.
		if ((tag as TagCompound).Contains("cD"))
		{
			createEnergySourceWhenDestroyed = ((byte) tag["cD"] == 0 ? false : true);
		}
		else if (this is GravityWell)
		{
			createEnergySourceWhenDestroyed = true;
		}
		if ((tag as TagCompound).Contains("cEsR"))
		{
			createEnergySourceRange = (int) tag["cEsR"];
		}
		if ((tag as TagCompound).Contains("cEsE"))
		{
			createEnergySourceRate = (float) tag["cEsE"];
		}
		if ((tag as TagCompound).Contains("cAG"))
		{
			createAmpGemWhenDestroyed = ((byte) tag["cAG"] == 0 ? false : true);
		}
		if ((tag as TagCompound).Contains("cTG"))
		{
			createTechGemWhenDestroyed = ((byte) tag["cTG"] == 0 ? false : true);
		}

		turnRate = (float) tag["tr"];
		thrustRate = (float) tag["ta"];
		maxSpeed = (float) tag["mp"];
		lastPosition = (Vector3) tag["lp"];
		vel = (Vector3) tag["v"];
		lastAngleBetween = (float) tag["ab"];
		quellThrust = (int) tag["qt"];
		totalRotation = (float) tag["rt"];
		thrusted = ((byte) tag["u"] == 0 ? false : true);
		lead = (Vector3) tag["l"];
		drag = (float) tag["g"];
		destinationTolerance = (float) tag["de"];
		if (((TagCompound) tag).Contains("dzh"))
		{
			destroyOnZeroHealth = ((byte) tag["dzh"] == 0 ? false : true);
		}

		if (((TagCompound) tag).Contains("hl"))
		{
			hasLathe = ((byte) tag["hl"] == 0 ? false : true);
		}
		if (((TagCompound) tag).Contains("lfm"))
		{
			latheFireMode = (LatheWeapon.FIRE_MODE) (int) tag["lfm"];
		}
		if (((TagCompound) tag).Contains("lue"))
		{
			latheUsesEnergy = ((byte) tag["lue"] == 0 ? false : true);
		}		
		if (((TagCompound) tag).Contains("lct"))
		{
			latheCanTarget = ((byte) tag["lct"] == 0 ? false : true);
		}

		// The setter redeploys a footprint that is already deployed; the explicit call covers a
		// unit not yet deployed, and redeploying first removes the old counts, so they are not
		// doubled.
		if (((TagCompound) tag).Contains("cf"))
		{
			createFootprint = ((byte) tag["cf"] == 0 ? false : true);
			if (createFootprint)
			{
				DeployFootprint(true);
			}
		}
		else
		{
			createFootprint = false;
		}
		// A missing "vi" key means the unit is visible.
		if (((TagCompound) tag).Contains("vi"))
		{
			visible = ((byte) tag["vi"] == 0 ? false : true);
		}
		else
		{
			visible = true;
		}
		// Existing cores are cleared and rebuilt from pooled cores, each reading its own saved
		// data.
		if (((TagCompound) tag).Contains("cc"))
		{
			if (crplCores == null)
			{
				crplCores = new List<CrplCore>();
			}
			else
			{
				crplCores.Clear();
			}
			TagCompound array = (TagCompound) tag["cc"];
			foreach (KeyValuePair<string, Tag> entry in array)
			{
				CrplCore core = CrplCore.GetCoreFromPool(this, null);
				core.ReadData(entry.Value);
				crplCores.Add(core);
			}
		}
		
		if (((TagCompound) tag).Contains("agem"))
		{
			ampGems = (int) tag["agem"];
		}
		if (((TagCompound) tag).Contains("stun"))
		{
			stunnedCount = (int) tag["stun"];
		}
		// Applies only when this unit already has a virtual particle; "VPH" does not create one.
		if ((tag as TagCompound).Contains("VPH") && virtualParticle != null)
		{
			virtualParticle.health = (float) tag["VPH"];
		}
		if ((tag as TagCompound).Contains("u_pd"))
		{
			particlesDamage = ((byte) tag["u_pd"] == 0 ? false : true);
		}
		if ((tag as TagCompound).Contains("u_isd"))
		{
			ignoreShipParticleCollisions = ((byte) tag["u_isd"] == 0 ? false : true);
		}
		if ((tag as TagCompound).Contains("u_md"))
		{
			mireDamage = ((byte) tag["u_md"] == 0 ? false : true);
		}
		if ((tag as TagCompound).Contains("u_MDA"))
		{
			MIRE_DAMAGE_AMT = (float) tag["u_MDA"];
		}
		if ((tag as TagCompound).Contains("u_LDA"))
		{
			LATHE_DAMAGE_AMT = (float) tag["u_LDA"];
		}
	}
	public virtual void ReadDataLate()
	{

	}
	public virtual TagCompound WriteData()
	{
		// Many keys are written only when they differ from the field defaults; on reading, a
		// missing key keeps the field's current value, which matches the default on a freshly
		// created unit.
		TagCompound tag = new TagCompound();
		tag.Add("n", new TagString(GetDataName()));
		tag.Add("U", new TagInt(UID));
		if (isGoal)
		{
			tag.Add("iG", new TagByte(isGoal == true ? (byte) 1 : (byte) 0));
		}
		if (isPlayerGoal)
		{
			tag.Add("ipG", new TagByte(isPlayerGoal == true ? (byte)1 : (byte)0));
		}
		// Side is always written, so loading never depends on the reading unit's default side.
		tag.Add("e", new TagByte(enemy == true ? (byte) 1 : (byte) 0));
		tag.Add("ms", new TagFloat(moveSpeed));
		tag.Add("ME", new TagFloat(MAX_ENERGY));
		tag.Add("es", new TagFloat(energyStore));
		tag.Add("ba", new TagFloat(builtAmt));
		tag.Add("d", new TagVector3(destination));
		tag.Add("rm", new TagByte(realisticMovement == true ? (byte) 1 : (byte) 0));
		tag.Add("rotm", new TagByte(rotateWhenMoving == true ? (byte) 1 : (byte) 0));
		tag.Add("uc", new TagInt(updateCount));
		// Grid cells are narrowed to short to match the casts in ReadData.
		tag.Add("lx", new TagShort((short) lastGameSpaceX));
		tag.Add("ly", new TagShort((short) lastGameSpaceY));
		
		if (recallChildParticles)
		{
			tag.Add("rcp", new TagByte((byte) 1));
		}
		tag.Add("h", new TagFloat(health));
		tag.Add("mh", new TagFloat(maxHealth));
		tag.Add("b", new TagByte(isBuilding == true ? (byte) 1 : (byte) 0));
		
		tag.Add("p", new TagVector3(transform.position));
		tag.Add("r", new TagQuaternion(transform.rotation));
		// 3 is the field default, so the common size costs no key.
		if (WIDTH != 3)
		{
			tag.Add("W", new TagInt(WIDTH));
		}
		if (HEIGHT != 3)
		{
			tag.Add("H", new TagInt(HEIGHT));
		}
		if (growStruc)
		{
			tag.Add("gs", new TagByte(growStruc == true ? (byte) 1 : (byte) 0));
		}		
		if (strucRecharge > 0)
		{
			tag.Add("sr", new TagInt(strucRecharge));
		}	
		if (!unitEnabled)
		{
			tag.Add("en", new TagByte(unitEnabled == true ? (byte) 1 : (byte) 0));
		}
		// Always written, unlike most flags, which stops ReadData's GravityWell default from
		// applying to saved units.
		tag.Add("cD", new TagByte(createEnergySourceWhenDestroyed == true ? (byte) 1 : (byte) 0));
		if (createEnergySourceRange != 40)
		{
			tag.Add("cEsR", new TagInt(createEnergySourceRange));
		}
		if (createEnergySourceRate != 3f)
		{
			tag.Add("cEsE", new TagFloat(createEnergySourceRate));
		}
		if (createAmpGemWhenDestroyed)
		{
			tag.Add("cAG", new TagByte(createAmpGemWhenDestroyed == true ? (byte) 1 : (byte) 0));
		}
		if (createTechGemWhenDestroyed)
		{
			tag.Add("cTG", new TagByte(createTechGemWhenDestroyed == true ? (byte) 1 : (byte) 0));
		}
		if (!destroyOnZeroHealth)
		{
			tag.Add("dzh", new TagByte(destroyOnZeroHealth == true ? (byte) 1 : (byte) 0));
		}
		tag.Add("tr", new TagFloat(turnRate));
		tag.Add("ta", new TagFloat(thrustRate));
		tag.Add("mp", new TagFloat(maxSpeed));
		tag.Add("lp", new TagVector3(lastPosition));
		tag.Add("v", new TagVector3(vel));
		tag.Add("ab", new TagFloat(lastAngleBetween));
		tag.Add("qt", new TagInt(quellThrust));
		tag.Add("rt", new TagFloat(totalRotation));
		tag.Add("u", new TagByte(thrusted == true ? (byte) 1 : (byte) 0));
		tag.Add("l", new TagVector3(lead));
		tag.Add("g", new TagFloat(drag));
		tag.Add("de", new TagFloat(destinationTolerance));
		if (hasLathe)
		{
			tag.Add("hl", new TagByte(hasLathe == true ? (byte) 1 : (byte) 0));
		}
		if (latheFireMode != 0)
		{
			tag.Add("lfm", new TagInt((int) latheFireMode));
		}
		if (latheUsesEnergy)
		{
			tag.Add("lue", new TagByte(latheUsesEnergy == true ? (byte) 1 : (byte) 0));
		}
		// Always written, so loading sets latheCanTarget explicitly and updates latheTargets
		// either way.
		tag.Add("lct", new TagByte(latheCanTarget == true ? (byte) 1 : (byte) 0));
		if (createFootprint)
		{
			tag.Add("cf", new TagByte(createFootprint == true ? (byte) 1 : (byte) 0));
		}
		if (!visible)
		{
			tag.Add("vi", new TagByte(visible == true ? (byte) 1 : (byte) 0));
		}
		if (crplCores != null && crplCores.Count > 0)
		{
			TagCompound array = new TagCompound();
			int counter = 0;
			foreach (CrplCore core in crplCores)
			{
				// Cores are keyed "0", "1", ... in list order.
				array.Add(counter.ToString(), core.WriteData());
				counter++;
			}
			tag.Add("cc", array);
		}
		
		if (ampGems != 0)
		{
			tag.Add("agem", new TagInt(ampGems));
		}
		if (stunnedCount != 0)
		{
			tag.Add("stun", new TagInt(stunnedCount));
		}
		// Saved only when a particle exists, and restored only onto a unit that already has one.
		if (virtualParticle != null)
		{
			tag.Add("VPH", new TagFloat(virtualParticle.health));
		}
		if (particlesDamage)
		{
			tag.Add("u_pd", new TagByte(particlesDamage == true ? (byte) 1 : (byte) 0));
		}
		if (ignoreShipParticleCollisions)
		{
			tag.Add("u_isd", new TagByte(ignoreShipParticleCollisions == true ? (byte) 1 : (byte) 0));
		}
		if (mireDamage)
		{
			tag.Add("u_md", new TagByte(mireDamage == true ? (byte) 1 : (byte) 0));
		}
		// Float defaults are compared exactly, so only values set to something other than the
		// initialiser are saved.
		if (MIRE_DAMAGE_AMT != 0.05f)
		{
			tag.Add("u_MDA", new TagFloat(MIRE_DAMAGE_AMT));
		}
		if (LATHE_DAMAGE_AMT != 0.002f)
		{
			tag.Add("u_LDA", new TagFloat(LATHE_DAMAGE_AMT));
		}
		return tag;
	}
}
