using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// MonoBehaviour whose live instance is published through the static instance field. Fields marked
/// NonSerialized are runtime state that Unity does not store with the scene, while the public
/// unmarked fields are assigned in the inspector.
/// </summary>
public class GameSpace : MonoBehaviour {
	/// <summary>
	/// Set in Awake and cleared in OnDisable, so it is null before the scene wakes and after this
	/// component is disabled. Code running outside that window must check for null, as OnGUI does.
	/// </summary>
	static public GameSpace instance = null;

	/// <summary>
	/// Number of simulation updates the totems keep firing once all of them are charged.
	/// CheckTotems measures it against updateCount, so at 30 updates per second this is 4 seconds.
	/// </summary>
	public const int TOTEM_FIRE_TIME = 120;

  /// <summary>
  /// Canvases whose CanvasScaler follows the UI scale setting. Awake appends the scene's
  /// AchievementCanvas, so at runtime the array holds one more entry than the inspector shows.
  /// </summary>
  public Canvas[] canvases;
  public Texture2D customImageAtlas;
  public Texture2D customImagePPAtlas;

  [NonSerialized]
  public CustomImages customImages;
	[NonSerialized]
	public GAME_GOAL gameGoal;
	[NonSerialized]
	public float gameGoalMirePercent;
	[NonSerialized]
	public bool failOnHQLoss;
	[NonSerialized]
	public bool showSpecialEnding;
	[NonSerialized]
	public string GUID;
	[NonSerialized]
	public string GUIDPostfix;
	[NonSerialized]
	public bool SPEED_CONTROL_DISABLED;
	[NonSerialized]
	public bool UNIT_CONTROL_DISABLED;
	[NonSerialized]
	public bool GOD;
	[NonSerialized]
	public bool userCancelAction = false;
  /// <summary>
  /// Passed from the static LoadGame to the next Awake, which copies it into GUID and resets it to
  /// null so that a later scene does not pick it up again.
  /// </summary>
  static public string guidToApply = null;
  /// <summary>
  /// Counter behind GetNextGUID, which returns the current value and then increments it.
  /// </summary>
  [NonSerialized]
  public int currentUID;
  /// <summary>
  /// Mission-wide table of CrplCore.Data values keyed by string. Each GameSpace creates a new empty
  /// table, so values do not carry over from one scene's instance to the next.
  /// </summary>
  [NonSerialized]
  public Dictionary<string, CrplCore.Data> globalHeap = new Dictionary<string, CrplCore.Data>();
  [NonSerialized]
  public int hqJumpTime = -1;
  /// <summary>
  /// Cleared by the first GameUpdate that gets past its early returns. That pass starts the music,
  /// the MISSION_START conversation and the GameLoadedGameUpdate of each live unit's CrplCore, so
  /// all of these happen only once per mission.
  /// </summary>
  [NonSerialized]
  public bool firstUpdate = true;
  /// <summary>
  /// Any code that wants Resources.UnloadUnusedAssets sets this flag. LateUpdate performs the
  /// unload and clears the flag, which keeps the call outside the simulation step.
  /// </summary>
  [NonSerialized]
  public bool unloadUnusedAssetsFlag = false;
  [NonSerialized]
	public MissionStats missionStats = new MissionStats();
	public int blueEmergentManualRallyPoint = -1;

	static public string GAME_VERSION = MainMenu.VERSION;
	static public string fileToLoad = null;
	static public ProceduralMap proceduralMap = null;
	/// <summary>
	/// World size in game units. LoadGame overwrites it and GAMESPACE_HEIGHT from the mission file
	/// or the procedural map, and ReassignConstants must run afterwards so that every derived grid
	/// dimension matches.
	/// </summary>
	static public int GAMESPACE_WIDTH = 2000;
	static public int GAMESPACE_HEIGHT = 2000;
	static public int LARGEGRID_CELLSIZE = 3;
	/// <summary>
	/// Game units per grid cell. The default 2000 x 2000 space therefore has 500 x 500 cells. The
	/// value cellX * GRID_SIZE + GRID_SIZEHALF is the centre of a cell, which is how
	/// CreateProceduralGame places pods.
	/// </summary>
	static public int GRID_SIZE = 4;
	/// <summary>
	/// Edge length of a large-grid cell in game units: 4 * 3 = 12. It is computed once when the
	/// class loads and ReassignConstants does not recompute it, so it stays correct only while
	/// GRID_SIZE and LARGEGRID_CELLSIZE keep their values.
	/// </summary>
	static public int LARGEGRID_SIZE = (GRID_SIZE * LARGEGRID_CELLSIZE);
	static public int GRID_SIZEHALF = GRID_SIZE/2;
	static public int GRID_MODULECELLSIZE = 1;
	static public int PIECESIZE = 5;
	/// <summary>
	/// Cell counts along each axis. Integer division drops a partial cell, so a width of 2002 still
	/// gives 500 cells.
	/// </summary>
	static public int GRID_WIDTH = GAMESPACE_WIDTH/GRID_SIZE;
	static public int GRID_HEIGHT = GAMESPACE_HEIGHT/GRID_SIZE;
	/// <summary>
	/// The large grid rounds up instead, so a partial block still gets a cell: ceil(500 / 3) = 167.
	/// </summary>
	static public int LARGEGRID_WIDTH = Mathf.CeilToInt((float)GRID_WIDTH / (float)LARGEGRID_CELLSIZE);
	static public int LARGEGRID_HEIGHT = Mathf.CeilToInt((float)GRID_HEIGHT / (float)LARGEGRID_CELLSIZE);
	static public int GRID_MODULEGRIDWIDTH = Mathf.CeilToInt((float)GRID_WIDTH / (float)GRID_MODULECELLSIZE);
	static public int GRID_MODULEGRIDHEIGHT = Mathf.CeilToInt((float)GRID_HEIGHT / (float)GRID_MODULECELLSIZE);
	/// <summary>
	/// The piece grid uses blocks of PIECESIZE cells and rounds down: 500 / 5 = 100.
	/// </summary>
	static public int PIECE_GRIDWIDTH = GRID_WIDTH / PIECESIZE;
	static public int PIECE_GRIDHEIGHT = GRID_HEIGHT / PIECESIZE;
	/// <summary>
	/// Number of updates before a queued amp gem becomes usable. GameUpdate compares it with
	/// updateCount minus each stamp in ampGemsWaiting; 600 updates is 20 seconds at 30 updates per
	/// second.
	/// </summary>
	static public int AMP_GEM_WAIT_TIME = 600;
	static public int HQ_WAIT_TIME = 600;
  /// <summary>
  /// Five ascending levels that end at 1.0, each roughly three times the one before.
  /// </summary>
  static public float[] FIELD_LEVELS = new float[] {1.23e-2f, 3.7e-2f, 1.11e-1f, 3.33e-1f, 1.0f};
	/// <summary>
	/// Category the mission was started from. LoadGame sets it, GetGUIDForSave checks it for heap
	/// missions, and LeaveGame hands it back to the main menu.
	/// </summary>
	static public CATEGORY launchCategory = CATEGORY.STORY;
	static public bool embeddedLoad = false;
	static public bool editMode = false;
	static public string editorDirName = null;
	static public int heapID;
  /// <summary>
  /// Returns GUID with GUIDPostfix appended when a postfix is set; for example, GUID "5Story" with
  /// postfix "_b" gives "5Story_b". A null postfix returns GUID unchanged. MissionComplete records
  /// completion stats under this combined key.
  /// </summary>
  public string CombinedGUID {
    get {
      string val = GUID;

      if (GUIDPostfix != null) {
        val = GUID + GUIDPostfix;
      }

      return val;
    }
  }
  /// <summary>
  /// Fixed cap of 100 for both energy and enemyEnergy. GameUpdate clamps both values after each
  /// simulation step, so either can exceed 100 while a step is still running.
  /// </summary>
  public float MAX_ENERGY {
		get { return 100f; }
	}
	private string _title = string.Empty;
	/// <summary>
	/// Setting the title also writes it into titleText. The value "Prologue" additionally hides
	/// that text object, and this setter never shows it again for a later title.
	/// </summary>
	public string title {
		get { return _title; }
		set { 
			_title = value; 
			titleText.text = _title;
			if (value == "Prologue")
			{
				titleText.gameObject.SetActive(false);
			}
		}
	}
	[NonSerialized]
	public string desc = string.Empty;
	[NonSerialized]
	public int particle0Health = 1;
	[NonSerialized]
	public int particle1Health = 2;
	[NonSerialized]
	public int particle2Health = 3;

	/// <summary>
	/// Always reports keyboard input as enabled.
	/// </summary>
	public bool keyboardInput {
		get { return true; }
	}

  public GameObject audioControllerRef;
	public OpeningPanel openingPanel;
	public SpecialOpening specialOpeningPanel;
	public ConversationPanel conversationPanel;
	[NonSerialized]
	public ConversationsManager conversationsManager;
	public Canvas	UICanvas;
	public Canvas flatCanvas;
	public Canvas inGameCanvas;
	public Canvas worldSpaceCanvas;
	public GameObject editorPanel;
	public GameObject debugPanel;
  public Text	inGameTextPrefab;
  public Text gameTimeText;
  public ImportantMessage importantMessage;
  public SelectionBox selectionBox;

	public Sprite ship0BuildSprite;
	public Sprite ship1BuildSprite;
	public Sprite ship2BuildSprite;
	public Sprite ship3BuildSprite;
	public Sprite ship4BuildSprite;
	public Sprite ship5BuildSprite;
	public Sprite ship6BuildSprite;
	public Sprite ship7BuildSprite;
	public Sprite ship8BuildSprite;
	public Sprite ship9BuildSprite;
	public Sprite ship10BuildSprite;
	public Sprite playSprite;
	public Sprite pauseSprite;
	public Sprite soundOnSprite;
	public Sprite soundOffSprite;
	public Sprite upgradeRangeSprite;
	public Sprite upgradeAmpSprite;
	public Sprite upgradePhalanxSprite;
	public GameObject playPauseButton;
	public GameObject speedButtonHalfX;
	public GameObject speedButton1X;
	public GameObject speedButton2X;
	public GameObject speedButton4X;
	public GameObject muteButton;
	public EnergyBarManager energyBarManager;
	public StoreBarManager storeBarManager;
	public AmpGemCountManager ampGemCountManager;
	public TechUpgradesButtonManager techUpgradeButtonManager;
	public Text	titleText;
	public Text	redParticlesText;
	public Text	blueParticlesText;
	public Text	redEmergentText;
	public Text	blueEmergentText;
	public Text	blueMirePercent;
	public Text	redMirePercent;
	public Text	landHeightText;
	public GameObject aimLinePrefab;
	public GameObject simpleLinePrefab;
	public GameObject totemDamageEffectPrefab;
	public GameObject inventoryPanel;
	public GameObject shipBuildButtonPrefab;

	public GameObject giantExplosionPrefab = null;
	public GameObject mediumExplosionPrefab = null;
	public GameObject	hullBuildEffectPrefab = null;
	public GameObject lightningPrefab = null;
	public GameObject invisibleIndicatorPrefab = null;
	public GameObject patrolCoordinateTokenPrefab = null;

	public GameObject commonUnitPrefab = null;
	public GameObject doppelPrefab = null;
	public GameObject emitterPrefab = null;
	public GameObject progenitorPrefab = null;
	public GameObject asteroidPrefab = null;
	public GameObject shipPrefab = null;
	public GameObject selectionPrefab = null;
	public GameObject barPrefab = null;
	public GameObject crossHairsPrefab = null;
	public GameObject stunnerPrefab = null;
	public GameObject shipGhostPrefab = null;

	public GameObject moduleCommandPrefab = null;
	public GameObject moduleCollectorPrefab = null;
	public GameObject moduleMissileLauncherPrefab = null;
	public GameObject moduleCannonPrefab = null;
	public GameObject moduleSpacePrefab = null;
	public GameObject moduleDischargePrefab = null;
	public GameObject moduleParticleBeamPrefab = null;
	public GameObject moduleEnginePrefab = null;
	public GameObject moduleTankPrefab = null;
	public GameObject moduleCargoDronePrefab = null;
	public GameObject modulePortPrefab = null;
	public GameObject moduleLathePrefab = null;
	public GameObject moduleFighterBasePrefab = null;
	public GameObject moduleParticleMakerPrefab = null;
	public GameObject moduleShieldPrefab = null;
	public GameObject moduleInfectorPrefab = null;
	public GameObject moduleReactorPrefab = null;
	public GameObject moduleHeadquartersPrefab = null;
	public GameObject moduleParticleGrabberPrefab = null;
	public GameObject moduleMK7Prefab = null;

	public GameObject cargoDronePrefab = null;
	public GameObject fighterPrefab = null;
	public GameObject phalanxDronePrefab = null;
	public GameObject phalanxGunPrefab = null;
	public GameObject dischargeGunPrefab = null;
	public GameObject cannonShotPrefab = null;
	public GameObject missilePrefab = null;
	public GameObject shrapnelPrefab = null;
	public GameObject landShotPrefab = null;
	public GameObject emergentPrefab = null;
	public GameObject mireSpawnerPrefab = null;
	public GameObject ticonParticleBurstPrefab = null;
	public GameObject ticonGunPrefab = null;
	public GameObject doppelSpawnerPrefab = null;
	public GameObject stunnerSpawnerPrefab = null;
	public GameObject shipSpawnerPrefab = null;
	public GameObject powerLinePrefab = null;
	public GameObject packetPathPrefab = null;
	public GameObject packPathPrefab = null;
	public GameObject shipGhostPathPrefab = null;
	public GameObject piecePrefab = null;
	public GameObject collectorPrefab = null;
	public GameObject portPrefab = null;
	public GameObject centralCorePrefab = null;
	public GameObject energyMinePrefab = null;
	public GameObject energySourcePrefab = null;
	public GameObject pickupPrefab = null;
	public GameObject shipPickupPrefab = null;
	public GameObject omniPickupPrefab = null;
	public GameObject infoPickupPrefab = null;
	public GameObject modulePickupPrefab = null;
	public GameObject ampGemPrefab = null;
	public GameObject techGemPrefab = null;
	public GameObject phasicMinePrefab = null;
	public GameObject ampGemFactoryPrefab = null;
	public GameObject totemPrefab = null;
	public GameObject landEnergySourcePrefab = null;
	public GameObject landEnergyMinePrefab = null;
	public GameObject landRoadPrefab = null;
	public GameObject landReactorPrefab = null;
	public GameObject landPhalanxPrefab = null;
	public GameObject landMuniPrefab = null;
	public GameObject landBogPrefab = null;
	public GameObject landOmniPrefab = null;
	public GameObject landRelayPrefab = null;
	public GameObject landLathePrefab = null;
	public GameObject landHarvesterPrefab = null;
	public GameObject landEnergyPodPrefab = null;
	public GameObject landHarvesterDronePrefab = null;
	public GameObject strucNodePrefab = null;
	public GameObject ghostPiecePrefab = null;
	public GameObject ghostCentralCorePrefab = null;
	public GameObject ghostCollectorPrefab = null;
	public GameObject ghostPortPrefab = null;
	public GameObject ghostCommonUnitPrefab = null;
	public GameObject ghostDoppelPrefab = null;
	public GameObject ghostEmitterPrefab = null;
	public GameObject ghostProgenitorPrefab = null;
	public GameObject ghostEnergySourcePrefab = null;
	public GameObject ghostEnergyMinePrefab = null;
	public GameObject ghostPickupPrefab = null;
	public GameObject ghostShipPickupPrefab = null;
	public GameObject ghostOmniPickupPrefab = null;
	public GameObject ghostInfoPickupPrefab = null;
	public GameObject ghostModulePickupPrefab = null;
	public GameObject ghostAmpGemPrefab = null;
	public GameObject ghostTechGemPrefab = null;
	public GameObject ghostPhasicMinePrefab = null;
	public GameObject ghostAmpGemFactoryPrefab = null;
	public GameObject ghostTotemPrefab = null;
	public GameObject ghostMireSpawnerPrefab = null;
	public GameObject ghostTiconParticleBurstPrefab = null;
	public GameObject ghostTiconGunPrefab = null;
	public GameObject ghostDoppelSpawnerPrefab = null;
	public GameObject ghostStunnerSpawnerPrefab = null;
	public GameObject ghostShipSpawnerPrefab = null;
	public GameObject rangeStructurePrefab = null;
	public GameObject energyCompressionStructurePrefab = null;
	public GameObject telepadStructurePrefab = null;
	public GameObject energyPodPrefab = null;
	public GameObject phalanxStructurePrefab = null;
	public GameObject productionAmpStructurePrefab = null;
	public GameObject ghostRangeStructurePrefab = null;
	public GameObject ghostEnergyCompressionStructurePrefab = null;
	public GameObject ghostTelepadStructurePrefab = null;
	public GameObject ghostPhalanxStructurePrefab = null;
	public GameObject ghostProductionAmpStructurePrefab = null;
	public GameObject ghostLandEnergySourcePrefab = null;
	public GameObject ghostLandEnergyMinePrefab = null;
	public GameObject ghostLandRoadPrefab = null;
	public GameObject ghostLandReactorPrefab = null;
	public GameObject ghostLandPhalanxPrefab = null;
	public GameObject ghostLandMuniPrefab = null;
	public GameObject ghostLandBogPrefab = null;
	public GameObject ghostLandOmniPrefab = null;
	public GameObject ghostLandRelayPrefab = null;
	public GameObject ghostLandLathePrefab = null;
	public GameObject ghostLandHarvesterPrefab = null;
	public GameObject ghostLandEnergyPodPrefab = null;
	public GameObject ghostStrucNodePrefab = null;

	public GameObject uiLinePrefab = null;
	public GameObject waypointLinePrefab = null;
	public GameObject ghostLandPhalanxMovePrefab = null;
	public GameObject ghostLandMuniMovePrefab = null;
	public GameObject ghostLandBogMovePrefab = null;
	public GameObject ghostLandOmniMovePrefab = null;
	public GameObject ghostLandRelayMovePrefab = null;
	public GameObject ghostLandLatheMovePrefab = null;
	public GameObject ghostLandHarvesterMovePrefab = null;
	public GameObject peonPrefab = null;
	public GameObject latheLinePrefab = null;
	public GameObject fieldPaintRectangle = null;
	public GameObject paintRectangle = null;
	public GameObject targetPoint = null;

	public GameObject emergentRallyPointPrefab = null;
	public Characters characters;

	//// DYNAMIC DATA

	// Manager References
	[NonSerialized]
	public UpgradeManager upgradeManager;
	[NonSerialized]
	public InputManager inputManager;
	public GameControls gameControls;
	public BuildPanel buildPanel;
	public TelepadPanel telepadPanel;
	public PowerMeter powerMeter;

	// Generic Simple Frame Animator
	[NonSerialized]
	public SimpleFrameAnimator simpleFrameAnimatorHead = null;
	/// <summary>
	/// Head and tail of the intrusive linked list of SimpleFrameAnimator nodes. Each node carries
	/// its own next pointer, and UpdateAnimations walks the list once per simulation step.
	/// </summary>
	[NonSerialized]
	public SimpleFrameAnimator simpleFrameAnimatorTail = null;
	[NonSerialized]
	public SimpleTKFrameAnimator simpleTKFrameAnimatorHead = null;
	[NonSerialized]
	public SimpleTKFrameAnimator simpleTKFrameAnimatorTail = null;
	[NonSerialized]
	public Dictionary<int, SimpleTKFrameAnimator> simpleTKFrameAnimatorDictionary = new Dictionary<int, SimpleTKFrameAnimator>();
	/// <summary>
	/// Head and tail of the GameEffect linked list that UpdateGameEffects walks once per simulation
	/// step.
	/// </summary>
	[NonSerialized]
	public GameEffect gameEffectsHead = null;
	[NonSerialized]
	public GameEffect gameEffectsTail = null;
	public ObjectPool	TKshortTrailObjectPool;

	public ObjectPool TKwarpOutObjectPool; 
	public ObjectPool TKwarpInObjectPool; 
	public ObjectPool TKexplosionObjectPool; 
	public ObjectPool TKexplosion2ObjectPool; 
	public ObjectPool TKlandExplosionObjectPool;
	public ObjectPool TKpickupObjectPool;
	public ObjectPool TKunitExplosionObjectPool;
	public ObjectPool TKgiantExplosionObjectPool;
	public ObjectPool TKemergentSpawnObjectPool;
	public ObjectPool TKportalObjectPool;
	public ObjectPool TKportalInObjectPool;
	public ObjectPool hullBuildEffectObjectPool;
	public ObjectPool bigExplosionObjectPool;
	public ObjectPool packetPool;
	public ObjectPool packPool;
	public ObjectPool phasicPool;
	public ObjectPool landPackPool;
	public ObjectPool landCollectionEffectPackPool;
	public ObjectPool missileTrailEffectPool;
  /// <summary>
  /// Stacks of spare CannonShot, Shrapnel, Missile and Emergent instances; all four start empty.
  /// </summary>
  public Stack<CannonShot> cannonShotPoolStack = new Stack<CannonShot>();
	public Stack<Shrapnel> shrapnelPoolStack = new Stack<Shrapnel>();
	public Stack<Missile> missilePoolStack = new Stack<Missile>();
	public Stack<Emergent> emergentPoolStack = new Stack<Emergent>();
	// Performance
	[NonSerialized]
	public Analyzer analyzer = null;

	/// <summary>
	/// One List&lt;Projectile&gt; per grid cell, GRID_WIDTH * GRID_HEIGHT entries in total. Awake
	/// gives each cell its own empty list, so no cell is ever null after Awake.
	/// </summary>
	[NonSerialized]
	public List<Projectile>[] projectileGrid = null;

	/// <summary>
	/// One int per large-grid cell, for player and enemy projectiles respectively. Awake sizes both
	/// arrays to LARGEGRID_WIDTH * LARGEGRID_HEIGHT, and every entry starts at zero.
	/// </summary>
	[NonSerialized]
	public int[] projectileLargeGrid = null;
	[NonSerialized]
	public int[] enemyProjectileLargeGrid = null;

  /// <summary>
  /// Objects that must all be gone before DESTROY_ENEMIES or TOTAL_DESTRUCTION can succeed. When
  /// the totems finish firing, CheckTotems destroys the enemy UnitManagers held in this set.
  /// </summary>
  [NonSerialized]
	public HashSet<object> goalEnemies = new HashSet<object>();
	/// <summary>
	/// Items the player still has to collect. COLLECT_ITEMS completes when this set is empty, and
	/// for the other goals a non-empty set holds back completion while requireAllItemCollection is
	/// true.
	/// </summary>
	[NonSerialized]
	public HashSet<object> goalPlayer = new HashSet<object>();
	/// <summary>
	/// Mire income in GameUpdate is paid only while this set is non-empty.
	/// </summary>
	[NonSerialized]
	public HashSet<CommandModule> headquartersShips = new HashSet<CommandModule>();

	[NonSerialized]
	public Dictionary<string, IndicatorArrow> indicatorArrows = new Dictionary<string, IndicatorArrow>();

	/// <summary>
	/// Runtime UID lookups for units, modules, particles and bonds. These are separate from the
	/// private load tables used by GetUnitByUID and GetModuleByUID.
	/// </summary>
	[NonSerialized]
	public Dictionary<int, UnitManager> unitUIDTable = new Dictionary<int, UnitManager>();
	[NonSerialized]
	public Dictionary<int, Module> moduleUIDTable = new Dictionary<int, Module>();
	[NonSerialized]
	public Dictionary<int, ParticleBase> particleUIDTable = new Dictionary<int, ParticleBase>();
	[NonSerialized]
	public Dictionary<int, Bond> bondUIDTable = new Dictionary<int, Bond>();
	[NonSerialized]
	public HashSet<CrplCore> activeCrplCores = new HashSet<CrplCore>();
	[NonSerialized]
	public Stack<CrplCore> corePool = new Stack<CrplCore>();
	[NonSerialized]
	public Dictionary<string, CrplCompiler.CachedCompile> compileCache = new Dictionary<string, CrplCompiler.CachedCompile>();
	[NonSerialized]
	public float DEFAULT_MAX_DELTA = 0.75f;

	[NonSerialized]
	public ScriptManager scriptManager = null;

	/// <summary>
	/// GameUpdate sets this to false at the start of every frame and while paused, and to true
	/// after each completed simulation step. It is therefore true only after a frame that ran at
	/// least one step.
	/// </summary>
	[NonSerialized]
	public bool speedFrame = false;

	public Particles	particles;
	public Bonds		bonds;
	public Walls		walls;
	public Fields		fields;
	public Plasma		plasma;
	public Land		  land;
	public Struc    redStruc;
	public Struc    blueStruc;
	public Trails		trails;
	public EmergentTrails		emergentTrails;

	[NonSerialized]
	public float		hullRateMod = 0;
	[NonSerialized]
	public float    redEmergentRate = 0;
	[NonSerialized]
	public float    enemyEnergy = 0;
	/// <summary>
	/// Player energy pool. GameUpdate adds mire income each step and clamps the total to MAX_ENERGY
	/// after the step.
	/// </summary>
	[NonSerialized]
	public float		energy = 0;
	[NonSerialized]
	public float		landEnergyPodEnergy = 0;
	[NonSerialized]
	public float		harvesterEnergy = 0;
	[NonSerialized]
	public float    remnant = 0;
	[NonSerialized]
	public int      phasic = 0;
	[NonSerialized]
	public int      techGems = 0;
	[NonSerialized]
	public int      ampGems = 0;
	/// <summary>
	/// updateCount stamps of amp gems that cannot be used yet, oldest first. GameUpdate turns each
	/// stamp into one ampGems point once AMP_GEM_WAIT_TIME updates have passed since it was taken.
	/// </summary>
	[NonSerialized]
	public Queue<int> ampGemsWaiting = new Queue<int>();
	[NonSerialized]
	public float    energyProductionBonus = 0;
	[NonSerialized]
	public bool     allowShipAmp = true;
	/// <summary>
	/// Twelve flags, all of which Awake sets to true.
	/// </summary>
	[NonSerialized]
	public bool[]   techAvailable = new bool[12];
	/// <summary>
	/// Awake sets all 100 slots to -1.
	/// </summary>
	[NonSerialized]
	public int[]   shipZSLots = new int[100];
	/// <summary>
	/// Number of simulation steps run per frame. GameUpdate loops while speedLoop &lt;
	/// SPEED_MULTIPLE, so 1, 2 and 4 give that many steps, and 0.5 is special-cased to one step on
	/// every other frame.
	/// </summary>
	[NonSerialized]
	public float SPEED_MULTIPLE = 1;

	/// <summary>
	/// Live red and blue particle counts. They are recounted from zero in every simulation step and
	/// shown in the HUD, and TOTAL_DESTRUCTION needs the red count at zero.
	/// </summary>
	private int 		redParticleCount = 0;
	private int 		blueParticleCount = 0;
	[NonSerialized]
	public bool enemyDefensiveStruc = false;
	[NonSerialized]
	public SimplexNoiseGenerator noise;
	[NonSerialized]
	public bool TEMPERATURE_COLORING;
	/// <summary>
	/// Backing field for paused. Assign through the property so that the play/pause button is
	/// refreshed.
	/// </summary>
	private bool _paused;
	/// <summary>
	/// Set to true to let the next frame run its simulation steps while the game is paused.
	/// LateUpdate clears it at the end of every frame.
	/// </summary>
	[NonSerialized]
	public bool step;
	/// <summary>
	/// Simulation steps completed in this mission. It drives game time, amp gem delays, totem
	/// timing and mission time, and it does not advance while paused.
	/// </summary>
	[NonSerialized]
	public int updateCount;
	/// <summary>
	/// Incremented once at the end of a GameUpdate that reached the mesh rebuild. GameUpdate checks
	/// for the value 1 to reapply the zoom.
	/// </summary>
	[NonSerialized]
	public int rawUpdateCount;
	/// <summary>
	/// One set per grid cell. Awake allocates only the outer array, so each slot stays null until
	/// it is filled.
	/// </summary>
	[NonSerialized]
	public HashSet<object>[] occupiedMap;
	[NonSerialized]
	public int[] unitFootprintCounts;
	[NonSerialized]
	public CentralCore centralCore;
	[NonSerialized]
	public int activeEnergyCompressorCount;
	[NonSerialized]
	public float collectorEnergyProduction;
	[NonSerialized]
	public float energyProduction;
	[NonSerialized]
	public float mineEnergyProduction;
	[NonSerialized]
	public float mireEnergyProduction;
	[NonSerialized]
	public Camera mainCamera;
	public Camera uiPerspectiveCamera;
	public Camera flatCanvasCamera;
	public Camera backgroundCamera;
	public Camera powerAreaCamera;
	public Camera plasmaCamera;
	public Camera rangeIndicatorCamera;
	public Camera particleCamera;
	public Camera landCamera;
	public BackgroundManager backgroundManager;
	public ShipEditor shipEditor;
	private bool _canConfigShips;
	private bool _canCreateStruc;
	[NonSerialized]
	public bool particlesOverMiredLand;
	/// <summary>
	/// Scale factor for mire income. GameUpdate multiplies the income by landEnergyTotal / 30, so
	/// the default 30 leaves it unchanged and 60 doubles it. Procedural maps set this from their
	/// settings.
	/// </summary>
	[NonSerialized]
	public float landEnergyTotal = 30f;
	/// <summary>
	/// State of the generator in RandDouble. Awake seeds it with a random value between 1 and
	/// 10000000000, and every RandDouble call replaces it with the next state.
	/// </summary>
	[NonSerialized]
	public double randSeed = 1d;
	[NonSerialized]
	public int maxOmnis = 10;
	[NonSerialized]
	public int maxStrucNodes = 10;
	[NonSerialized]
	public int startRedEmergentHealth = 5;
	[NonSerialized]
	public int startBlueEmergentHealth = 5;
	[NonSerialized]
	public int maxRedEmergentHealth = 20;
	[NonSerialized]
	public int maxBlueEmergentHealth = 20;
	[NonSerialized]
	public int maxRedEmergents = 50;
	[NonSerialized]
	public int maxBlueEmergents = 25;
	[NonSerialized]
	public float blueEmergentRate = 0.2f;
  [NonSerialized]
	public int blueEmergentTargetCell = -1;
	[NonSerialized]
	public int redEmergentTargetCell = -1;
	[NonSerialized]
	public int redEmergentSpawnTargetCell = -1;
	[NonSerialized]
	public int blueEmergentSpawnTargetCell = -1;

	[NonSerialized]
	public HashSet<PatrolCoordinateToken> patrolTokens = new HashSet<PatrolCoordinateToken>();

  // Global Game Object Tracking
  [NonSerialized]
	public HashSet<UnitManager>	latheTargets = new HashSet<UnitManager>();
	[NonSerialized]
	public HashSet<UnitManager> units = new HashSet<UnitManager>();
	[NonSerialized]
	public HashSet<LandUnitManager>	landUnits = new HashSet<LandUnitManager>();
	[NonSerialized]
	public HashSet<Module> modules = new HashSet<Module>();
	[NonSerialized]
	public HashSet<CommandModule> commandModules = new HashSet<CommandModule>();

	[NonSerialized]
	public HashSet<Asteroid> asteroids = new HashSet<Asteroid>();

	[NonSerialized]
	public HashSet<IPacketReceiver> packetReceivers = new HashSet<IPacketReceiver>();
	[NonSerialized]
	public HashSet<IPacketDispatcher> packetDispatchers = new HashSet<IPacketDispatcher>();

	[NonSerialized]
	public HashSet<Piece> pieces = new HashSet<Piece>();
	/// <summary>
	/// One Piece per grid cell, GRID_WIDTH * GRID_HEIGHT entries allocated in Awake. Empty cells
	/// hold null.
	/// </summary>
	[NonSerialized]
	public Piece[] pieceGrid;

	[NonSerialized]
	public HashSet<Packet> packets = new HashSet<Packet>();

	[NonSerialized]
	public HashSet<TiconGun> ticonGuns = new HashSet<TiconGun>();

	[NonSerialized]
	public HashSet<TiconParticleBurst> ticonParticleBursts = new HashSet<TiconParticleBurst>();

	[NonSerialized]
	public HashSet<CommonUnit> commonUnits = new HashSet<CommonUnit>();
	/// <summary>
	/// Command modules per grid cell. Awake gives every cell its own empty list.
	/// </summary>
	[NonSerialized]
	public List<CommandModule>[] commandModuleGrid;

	[NonSerialized]
	public HashSet<AmpGemFactory> ampGemFactories = new HashSet<AmpGemFactory>();
	[NonSerialized]
	public HashSet<Totem> totems = new HashSet<Totem>();
  [NonSerialized]
	public HashSet<PhasicMine> phasicMines = new HashSet<PhasicMine>();
	[NonSerialized]
	public HashSet<EnergyMine> energyMines = new HashSet<EnergyMine>();
	[NonSerialized]
	public HashSet<EnergySource> energySources = new HashSet<EnergySource>();
	[NonSerialized]
	public HashSet<EnergyPod> energyPods = new HashSet<EnergyPod>();

	[NonSerialized]
	public HashSet<GravityWell> emitters = new HashSet<GravityWell>();
	[NonSerialized]
	public HashSet<Progenitor> progenitors = new HashSet<Progenitor>();

	[NonSerialized]
	public HashSet<Pickup> pickups = new HashSet<Pickup>();
	[NonSerialized]
	public HashSet<ShipPickup> shipPickups = new HashSet<ShipPickup>();
	[NonSerialized]
	public HashSet<OmniPickup> omniPickups = new HashSet<OmniPickup>();
	[NonSerialized]
	public HashSet<InfoPickup> infoPickups = new HashSet<InfoPickup>();
	[NonSerialized]
	public HashSet<ModulePickup> modulePickups = new HashSet<ModulePickup>();
	[NonSerialized]
	public HashSet<TechGem> techGemsCollection = new HashSet<TechGem>();
	[NonSerialized]
	public HashSet<AmpGem> ampGemsCollection = new HashSet<AmpGem>();
	[NonSerialized]
	public HashSet<Stunner> stunners = new HashSet<Stunner>();
	[NonSerialized]
	public HashSet<LandEnergyPod> landEnergyPods = new HashSet<LandEnergyPod>();
	[NonSerialized]
	public HashSet<Doppel> doppels = new HashSet<Doppel>();
	[NonSerialized]
	public HashSet<Emergent> redEmergents = new HashSet<Emergent>();
	[NonSerialized]
	public HashSet<Emergent> blueEmergents = new HashSet<Emergent>();

	[NonSerialized]
	public HashSet<LandEnergySource>	landEnergySources = new HashSet<LandEnergySource>();
	[NonSerialized]
	public HashSet<LandEnergyMine> landEnergyMines = new HashSet<LandEnergyMine>();
	[NonSerialized]
	public HashSet<LandMuni> landMunis = new HashSet<LandMuni>();
	[NonSerialized]
	public HashSet<LandLathe> landLathes = new HashSet<LandLathe>();
	[NonSerialized]
	public HashSet<LandHarvester> landHarvesters = new HashSet<LandHarvester>();
	[NonSerialized]
	public HashSet<LandBog> landBogs = new HashSet<LandBog>();
	[NonSerialized]
	public HashSet<LandOmni> landOmnis = new HashSet<LandOmni>();
	[NonSerialized]
	public HashSet<LandRelay> landRelays = new HashSet<LandRelay>();
	[NonSerialized]
	public HashSet<LandPhalanx> landPhalanxes = new HashSet<LandPhalanx>();
	[NonSerialized]
	public HashSet<StrucNode>	strucNodes = new HashSet<StrucNode>();

  // Ship Editor
  [NonSerialized]
  public HashSet<ShipGhostDisplay> shipGhosts = new HashSet<ShipGhostDisplay>();

  [NonSerialized]
	public HashSet<IPackSource> packSources = new HashSet<IPackSource>();
	[NonSerialized]
	public HashSet<IPackReceiver> packReceivers = new HashSet<IPackReceiver>();
	[NonSerialized]
	public HashSet<Pack> packs = new HashSet<Pack>();
	[NonSerialized]
	public HashSet<LandPack> landPacks = new HashSet<LandPack>();
	[NonSerialized]
	public HashSet<Phasic> phasics = new HashSet<Phasic>();
	[NonSerialized]
	public HashSet<Ripple>	ripples = new HashSet<Ripple>();

	[NonSerialized]
	public HashSet<LandCollectionEffectPack>	landCollectionEffectPacks = new HashSet<LandCollectionEffectPack>();

	/// <summary>
	/// An ordered list rather than a set, so the order in which ships were selected is kept.
	/// </summary>
	[NonSerialized]
	public List<CommandModule>	selectedShips = new List<CommandModule>();
	[NonSerialized]
	public HashSet<ParticleSystemManager>		particleSystems = new HashSet<ParticleSystemManager>();

	[NonSerialized]
	public HashSet<TelepadStructure>	telepads = new HashSet<TelepadStructure>();

	[NonSerialized]
	public HashSet<EnergyCompressionStructure>	energyCompressionStructures = new HashSet<EnergyCompressionStructure>();

	[NonSerialized]
	public float	energyStorageMultiplier = 1;

  private float _zoomLevel = 1f;

	[NonSerialized]
	public bool requireAllItemCollection = true;

	/// <summary>
	/// Last windowed resolution seen by CheckForResolutionChange; both values are -1 until the
	/// first check.
	/// </summary>
	private int lastScreenWidth = -1;
	private int lastScreenHeight = -1;
	/// <summary>
	/// While true, GameUpdate calls PositionPanels. It starts true so the panels are placed on the
	/// first frame, and UI scale or lean changes set it again.
	/// </summary>
	private bool positionPanelsDirty = true;

	private int lastLandRemovalPercent = -1;

	/// <summary>
	/// updateCount at which the totems started firing, or -1 while they are not firing.
	/// </summary>
	[NonSerialized]
	public int totemFiringStartTime = -1;

	private int _hqWaitCount;

	/// <summary>
	/// Setting this also refreshes the play/pause button when gameControls exists, so the flag can
	/// be set before the controls are assigned.
	/// </summary>
	public bool paused {
		get { return _paused; }
		set { _paused = value; 
			if ( gameControls != null ) {
				gameControls.SetPlayPauseButton();
			}
		}
	}
	/// <summary>
	/// Updates remaining before the HQ can jump in. A change from non-zero to zero plays HQReady
	/// and posts an info event, and any non-zero value keeps the build button covered. Values above
	/// 99999 show LOST FOREVER; other values show whole seconds rounded up, so 135 updates is 4.5
	/// seconds and shows "5 sec".
	/// </summary>
	public int hqWaitCount { 
		get { return _hqWaitCount; } 
		set { 
			if ( _hqWaitCount != 0 && value == 0 ) {
				AudioController.Play( "HQReady" );
				GameEventManager.instance.AddEvent( GameEventManager.EVENT_TYPE.INFO, "HQ READY TO JUMP IN" );
			}
			_hqWaitCount = value;

			buildPanel.hqShipBuildButtonCover.SetActive( hqWaitCount != 0 );

			if ( hqWaitCount > 99999 )
				buildPanel.hqShipBuildButtonRemainingText.text = "LOST FOREVER";
			else
				buildPanel.hqShipBuildButtonRemainingText.text = GetTimeStringSeconds( _hqWaitCount / 30.0f, false ) + " sec";
		} 
	}

	/// <summary>
	/// Setting the zoom resizes the main camera immediately through SetCameraSize, using the
	/// current screen height.
	/// </summary>
	public float zoomLevel { 
		get {
			return _zoomLevel;
		} 
		set { 
			_zoomLevel = value;
			SetCameraSize( Screen.height );
		}
	}

	public bool				canConfigShips {
		get { return _canConfigShips; }
		set { _canConfigShips = value; }
	}
	/// <summary>
	/// The structure edit button is visible when either editMode or this value is true, so editMode
	/// alone keeps it on.
	/// </summary>
	public bool				canCreateStruc {
		get { return _canCreateStruc; }
		set { 
			_canCreateStruc = value; 
			gameControls.editStrucButton.SetActive( editMode || _canCreateStruc );
		} 
	}

	/// <summary>
	/// Recomputes every derived grid dimension from a new world size. For example, 800 x 600 gives
	/// a 200 x 150 cell grid, a 67 x 50 large grid, a 200 x 150 module grid and a 40 x 30 piece
	/// grid. Existing arrays are not resized, so Awake must run after the last call for its grids
	/// to match.
	/// </summary>
	static public void ReassignConstants( int w, int h ) {
		GAMESPACE_WIDTH = w;
		GAMESPACE_HEIGHT = h;
		GRID_WIDTH = GAMESPACE_WIDTH/GRID_SIZE;
		GRID_HEIGHT = GAMESPACE_HEIGHT/GRID_SIZE;
		GRID_MODULEGRIDWIDTH = Mathf.CeilToInt((float)GRID_WIDTH / (float)GRID_MODULECELLSIZE);
		GRID_MODULEGRIDHEIGHT = Mathf.CeilToInt((float)GRID_HEIGHT / (float)GRID_MODULECELLSIZE);
		PIECE_GRIDWIDTH = GRID_WIDTH / PIECESIZE;
		PIECE_GRIDHEIGHT = GRID_HEIGHT / PIECESIZE;
		LARGEGRID_WIDTH = Mathf.CeilToInt((float)GRID_WIDTH / (float)LARGEGRID_CELLSIZE);
		LARGEGRID_HEIGHT = Mathf.CeilToInt((float)GRID_HEIGHT / (float)LARGEGRID_CELLSIZE);
	}


	/// <summary>
	/// OnGUI draws this text while it is neither null nor empty and the menu panel is closed. A
	/// running GameUpdate resets it to null before its steps, so a message shown during play must
	/// be set again on every frame.
	/// </summary>
	[NonSerialized]
	public string message = null;
	/// <summary>
	/// Adds a red X close button to the message. OnGUI describes how dismissal behaves when paused
	/// and when running.
	/// </summary>
	[NonSerialized]
	public bool messageDismissible = false;
	[NonSerialized]
	public bool messageDismissed = false;
	[NonSerialized]
	public float messageX = 0;
	[NonSerialized]
	public float messageY = 0;
	public GUISkin skin;
	public GameObject fileBrowserPanelPrefab;
	public GameObject indicatorArrowPrefab;
	GUIStyle dismissCloseButtonStyle = null;
	int slowUpdate = 0;
	/// <summary>
	/// ManualResetEvent created unsignalled. ThreadPoolCallback takes an event of this type and
	/// sets it when it finishes.
	/// </summary>
	private System.Threading.ManualResetEvent mre = new ManualResetEvent(false);

  /// <summary>
  /// Immediate-mode drawing of the current message. The size comes from the skin's "message" style,
  /// is widened by 20 when a close button is needed, and is capped at 780 px wide. A messageX or
  /// messageY of -1 centres the message on that axis.
  /// </summary>
  public void OnGUI()
  {
    if(this.message != null && this.message != String.Empty &&
           instance != null &&
           this.gameControls != null &&
           this.gameControls.menuPanel.activeSelf == false) {

      GUI.color = Color.white;

      Vector2 s = instance.skin.GetStyle("message").CalcSize(new GUIContent(this.message));

      if(this.messageDismissible) {
        s = new Vector2(s.x + 20, s.y);
      }

      if(s.x > 780) {
        s.x = 780;
      }

      float x = this.messageX;
      float y = this.messageY;

      // Centring example: on a screen 1920 px wide, a message 400 px wide starts at x = 960 - 200
      // = 760.
      if(this.messageX == -1) {
        x = (Screen.width / 2) - (s.x / 2);
      }

      if(this.messageY == -1) {
        y = (Screen.height / 2) - (s.y / 2);
      }

      GUI.Label(new Rect(x, y, s.x, s.y), this.message, instance.skin.GetStyle("message"));

      // The close-button style is built on first use and reused on later calls.
      if(this.messageDismissible) {
        if(this.dismissCloseButtonStyle == null) {
          this.dismissCloseButtonStyle = new GUIStyle(GUI.skin.button);
          this.dismissCloseButtonStyle.margin = new RectOffset(0, 0, 2, 0);
          this.dismissCloseButtonStyle.padding = new RectOffset(0, 0, 0, 0);
          this.dismissCloseButtonStyle.border = new RectOffset(5, 5, 5, 5);
          this.dismissCloseButtonStyle.contentOffset = new Vector2(-2f, 0);
          this.dismissCloseButtonStyle.alignment = TextAnchor.MiddleCenter;
          this.dismissCloseButtonStyle.fontStyle = FontStyle.Bold;
        }

        Color c = GUI.contentColor;

        GUI.contentColor = new Color(1.0f, .2f, 0.2f);
        bool dismissButton = GUI.Button(new Rect(x + s.x - 16, y + 2, 14, 13), "X", this.dismissCloseButtonStyle);

        // While paused, a click latches messageDismissed, and the message and its dismissible flag
        // are then cleared. While running, messageDismissed only reflects whether the button was
        // clicked during this OnGUI call.
        if(this.paused) {
          if(!this.messageDismissed) {
            this.messageDismissed = dismissButton;
          }

          if(this.messageDismissed) {
            this.message = null;
            this.messageDismissible = false;
          }
        }
        else {
          this.messageDismissed = dismissButton;
        }

        // Restores the content colour that was in effect before the red X was drawn.
        GUI.contentColor = c;
      }
    }
  }

	/// <summary>
	/// Records the screen size only in windowed mode; size changes while full screen are not
	/// recorded.
	/// </summary>
	private void CheckForResolutionChange() {;
		if ( !Screen.fullScreen ) {
			if ( Screen.width != lastScreenWidth || Screen.height != lastScreenHeight ) {
				lastScreenWidth = Screen.width;
				lastScreenHeight = Screen.height;
			}
		}
	}


  /// <summary>
  /// Prepares runtime state before Start runs. It publishes instance, applies the GUID handed over
  /// by LoadGame, recomputes the grid constants, allocates every per-cell array from them, creates
  /// the managers and compiles all scripts.
  /// </summary>
  void Awake() {
		// Copies the inspector canvases into an array one entry larger and appends
		// AchievementCanvas, so UI scale changes reach it too. The scene must contain an object
		// with that name, because GetComponent on a null Find result throws.
		Canvas[] temp = new Canvas[canvases.Length + 1];
    this.canvases.CopyTo(temp, 0);
		temp[canvases.Length] = GameObject.Find("AchievementCanvas").GetComponent<Canvas>();
		canvases = temp;

		// Takes the GUID left by LoadGame and clears the static so that it applies to this scene
		// only.
		if ( guidToApply != null ) {
			GUID = guidToApply;
			guidToApply = null;
		}
		// The editor and debug panels are shown only in edit mode.
		if ( editMode ) {
			editorPanel.SetActive( true );
			debugPanel.SetActive( true );
		} else {
			editorPanel.SetActive( false );
			debugPanel.SetActive( false );
		}
		// The audio controller is created from its prefab only when no object named
		// AudioController exists yet.
		if ( !GameObject.Find( "AudioController" ) ) {
			Debug.Log( "Created AudioController" );
      GameObject audioController = (GameObject)Instantiate(this.audioControllerRef);
			audioController.name = "AudioController";
		}
		// Must run before the allocations below, which are sized from GRID_WIDTH, GRID_HEIGHT and
		// the large-grid dimensions.
		ReassignConstants( GAMESPACE_WIDTH, GAMESPACE_HEIGHT );
		// All twelve tech flags start out available.
		for ( int i=0;i<12;i++  )
			techAvailable[i] = true;
		Debug.Log( "GameSpace Awake");
		instance = this;

    // Turns vsync off and fixes the frame rate at 30. The time helpers divide updateCount by 30,
    // so one update is treated as 1/30 of a second.
    QualitySettings.vSyncCount = 0;
    Application.targetFrameRate = 30;

    // The main camera starts centred on the map and keeps its own depth.
    mainCamera = Camera.main;
		mainCamera.transform.position = new Vector3( GAMESPACE_WIDTH/2, GAMESPACE_HEIGHT/2, mainCamera.transform.position.z );

		plasmaCamera.gameObject.SetActive( true );
		rangeIndicatorCamera.gameObject.SetActive( true );
		particleCamera.gameObject.SetActive( true );
		landCamera.gameObject.SetActive( true );

		// Every slot starts at -1.
		for ( int i=0; i<shipZSLots.Length; i++ ) {
			shipZSLots[i] = -1;
		}

		conversationsManager = new ConversationsManager(); 
    upgradeManager = new UpgradeManager();
		// InputManager receives the controls and the camera here, and GameUpdate drives it each
		// frame.
		inputManager = new InputManager( gameControls, mainCamera );
		// Per-cell arrays; on the default 500 x 500 grid each has 250000 entries. The loop below
		// gives every command-module cell and projectile cell its own empty list.
		pieceGrid = new Piece[GRID_WIDTH * GRID_HEIGHT];
		commandModuleGrid = new List<CommandModule>[GRID_WIDTH * GRID_HEIGHT];
		projectileGrid = new List<Projectile>[GRID_WIDTH * GRID_HEIGHT];
		projectileLargeGrid = new int[LARGEGRID_WIDTH * LARGEGRID_HEIGHT];
		enemyProjectileLargeGrid = new int[LARGEGRID_WIDTH * LARGEGRID_HEIGHT];
		for ( int i=0; i<GRID_WIDTH * GRID_HEIGHT; i++ ) {
			commandModuleGrid[i] = new List<CommandModule>();
			projectileGrid[i] = new List<Projectile>();
		}
		noise = new SimplexNoiseGenerator();

		// Only the outer arrays are allocated here; occupiedMap slots stay null.
		occupiedMap = new HashSet<object>[GRID_WIDTH * GRID_HEIGHT];
		unitFootprintCounts = new int[GRID_WIDTH * GRID_HEIGHT];

		// Randomizing the seed in the constructor breaks determinism!
		randSeed = UnityEngine.Random.Range( 1.0f, 10000000000.0f );

    this.customImages = new CustomImages();

    // All scripts are compiled in Awake, before Start loads any mission.
    this.scriptManager = new ScriptManager();
    this.scriptManager.CompileAllScripts();

		analyzer = new Analyzer();

		Debug.Log( "GameSpace.Awake Complete");
	}

	/// <summary>
	/// Loads a mission from a file path, or from embedded data when embeddedLoad is true.
	/// </summary>
	static public void LoadGame( string fileToLoad, bool embeddedLoad, bool editMode, CATEGORY category, int heapID ) {
		LoadGame( fileToLoad, null, embeddedLoad, editMode, category, heapID );
	}

	/// <summary>
	/// Starts a procedurally generated map, with no file and no embedded data.
	/// </summary>
	static public void LoadGame( ProceduralMap proceduralMap, bool editMode, CATEGORY category, int heapID ) {
		LoadGame( null, proceduralMap, false, editMode, category, heapID );
	}

	/// <summary>
	/// Records what the next GameSpace should load and sizes the grid constants to fit it; it does
	/// not load a scene itself. If a non-embedded file does not exist, it returns before changing
	/// anything. A file supplies width, height and GUID from its header, while a procedural map
	/// gives its size in cells, so 200 x 150 cells become 800 x 600 units.
	/// </summary>
	static public void LoadGame( string fileToLoad, ProceduralMap proceduralMap, bool embeddedLoad, bool editMode, CATEGORY category, int heapID ) {
		if ( !embeddedLoad && fileToLoad != null && !File.Exists( fileToLoad ) )
			return;
		AudioController.StopAll();
		GameSpace.fileToLoad = fileToLoad;
		GameSpace.proceduralMap = proceduralMap;
		GameSpace.embeddedLoad = embeddedLoad;
		GameSpace.editMode = editMode;
		launchCategory = category;
		GameSpace.heapID = heapID;
		string guid = null;
		if ( fileToLoad != null ) {
			string ignored1, ignored2, ignored3;
			// Only the dimensions and the GUID are used; the three ignored outputs are discarded.
			if ( embeddedLoad )
				SaveGameManager.PreLoadMissionEmbedded( out GAMESPACE_WIDTH, out GAMESPACE_HEIGHT, out ignored1, out ignored2, out ignored3, out guid, fileToLoad );
			else
				SaveGameManager.PreLoadMission( out GAMESPACE_WIDTH, out GAMESPACE_HEIGHT, out ignored1, out ignored2, out ignored3, out guid, fileToLoad );
			// Only file loads hand their GUID to Awake. For procedural maps, CreateProceduralGame
			// sets GUID instead.
			guidToApply = guid;
		} else if ( proceduralMap != null ) {
			GAMESPACE_WIDTH = proceduralMap.settings.mapWidth * GRID_SIZE;
			GAMESPACE_HEIGHT = proceduralMap.settings.mapHeight * GRID_SIZE;
			guid = proceduralMap.GUID;
		}
		// Recomputes the grid dimensions from the new size. If neither a file nor a map is given,
		// the previous size is kept.
		ReassignConstants( GAMESPACE_WIDTH, GAMESPACE_HEIGHT );
		Debug.Log( "LoadGame preload width=" + GAMESPACE_WIDTH + " height=" + GAMESPACE_HEIGHT );
	}

	/// <summary>
	/// Outside edit mode, adds this mission's stat deltas to the lifetime stats and saves them. It
	/// then stops all audio, clears the editor state and loads the MainMenuLoadingScreen scene,
	/// telling the menu which category to open.
	/// </summary>
	public void LeaveGame() {
		if ( !editMode ) {
			// Each stat receives a MissionStats counter minus its matching ...I field; for
			// example, 120 in redParticlesDestroyed with 20 in redParticlesDestroyedI adds 100.
			Achievements.instance.AddToStat( "STAT_REDPARTICLESDESTROYED", missionStats.redParticlesDestroyed - missionStats.redParticlesDestroyedI );
			Achievements.instance.AddToStat( "STAT_REDEMERGENTDESTROYED", missionStats.redEmergentsDestroyed - missionStats.redEmergentsDestroyedI );
			Achievements.instance.AddToStat( "STAT_REDSTUNNERSDESTROYED", missionStats.redStunnersDestroyed - missionStats.redStunnersDestroyedI );
			Achievements.instance.AddToStat( "STAT_REDSTRUCTURESDESTROYED", missionStats.redEnemiesDestroyed - missionStats.redEnemiesDestroyedI );
			Achievements.instance.AddToStat( "STAT_REDDOPPELSDESTROYED", missionStats.redDoppelsDestroyed - missionStats.redDoppelsDestroyedI );
			Achievements.instance.AddToStat( "STAT_REDSHIPSDESTROYED", missionStats.redShipsDestroyed - missionStats.redShipsDestroyedI );
			Achievements.instance.AddToStat( "STAT_BLUEPARTICLESDESTROYED", missionStats.blueParticlesDestroyed - missionStats.blueParticlesDestroyedI );
			Achievements.instance.AddToStat( "STAT_BLUEEMERGENTDESTROYED", missionStats.blueEmergentsDestroyed - missionStats.blueEmergentsDestroyedI );
			Achievements.instance.AddToStat( "STAT_BLUESTUNNERSDESTROYED", missionStats.blueStunnersDestroyed - missionStats.blueStunnersDestroyedI );
			Achievements.instance.AddToStat( "STAT_BLUESTRUCTURESDESTROYED", missionStats.blueEnemiesDestroyed - missionStats.blueEnemiesDestroyedI );
			Achievements.instance.AddToStat( "STAT_BLUEDOPPELSDESTROYED", missionStats.blueDoppelsDestroyed - missionStats.blueDoppelsDestroyedI );
			Achievements.instance.AddToStat( "STAT_BLUESHIPSDESTROYED", missionStats.blueShipsDestroyed - missionStats.blueShipsDestroyedI );
			SaveGameManager.SaveAchievementsAndStats();
		}
		AudioController.StopAll();
		editorDirName = null;
		editMode = false;
		// Tells the main menu which category screen to show on return.
		MainMenu.categoryScreenToShow = launchCategory;
		SceneManager.LoadScene( "MainMenuLoadingScreen" );
	}

	/// <summary>
	/// Maps a procedural ship inventory code from 1 to 15 to the name of its embedded ship data.
	/// Code 0 and any other value return null, and CreateProceduralGame skips those.
	/// </summary>
	private byte[] GetShipData( int val ) {
		switch ( val ) {
		case 1:
			return SaveGameManager.ReadDataEmbedded( "ship_lathe" );
		case 2:
			return SaveGameManager.ReadDataEmbedded( "ship_destroyer" );
		case 3:
			return SaveGameManager.ReadDataEmbedded( "ship_cruiser" );
		case 4:
			return SaveGameManager.ReadDataEmbedded( "ship_relay" );
		case 5:
			return SaveGameManager.ReadDataEmbedded( "ship_tanker" );
		case 6:
			return SaveGameManager.ReadDataEmbedded( "ship_grabber" );
		case 7:
			return SaveGameManager.ReadDataEmbedded( "ship_wolf" );
		case 8:
			return SaveGameManager.ReadDataEmbedded( "ship_marauder" );
		case 9:
			return SaveGameManager.ReadDataEmbedded( "ship_discharger" );
		case 10:
			return SaveGameManager.ReadDataEmbedded( "ship_bignose" );
		case 11:
			return SaveGameManager.ReadDataEmbedded( "ship_cclass" );
		case 12:
			return SaveGameManager.ReadDataEmbedded( "ship_carrier" );
		case 13:
			return SaveGameManager.ReadDataEmbedded( "ship_varro" );
		case 14:
			return SaveGameManager.ReadDataEmbedded( "ship_joven" );
		case 15:
			return SaveGameManager.ReadDataEmbedded( "ship_hammer" );
		default:
			return null;
		}
	}

	/// <summary>
	/// Builds a mission in Start from a ProceduralMap. It sets GUID, title and description,
	/// replaces a MISSION_START page with a random quote, adds build buttons for stocked ships,
	/// applies the land, plasma and structure data, and creates each emitter, spawner, energy
	/// source, pod and amp gem at its cell with the map's settings.
	/// </summary>
	private void CreateProceduralGame( ProceduralMap map ) {
		GUID = map.GUID;
		Conversation conversation = conversationsManager.GetConversation( "MISSION_START" );
		// Page 0 is removed and a page is added that shows a randomly chosen quote, using
		// character index 7.
		conversation.RemovePage( 0 );
		Conversation.ConversationPage page = new Conversation.ConversationPage();
		page.character = 7;
		// The quote is picked with UnityEngine.Random rather than RandDouble, so choosing it does
		// not advance randSeed.
		page.message = Quotes.quotes[UnityEngine.Random.Range( 0, Quotes.quotes.Length )] + "\n                                       Precursor Artifact. Origin World Unknown.\n";
		conversation.AddPage( page );
		conversationsManager.missionStartEnabled = true;
		title = map.mapName;
		if ( map.mapDesc == null || map.mapDesc == string.Empty )
			desc = "Simulacrum Mission";
		else
			desc = map.mapDesc;
		backgroundManager.SetBackground( map.backgroundImage );
		// Index i is the build slot. Empty slots (code 0) and codes with no ship data leave that
		// slot without a button.
		for ( int i=0; i<map.settings.shipInventory.Length; i++ ) {
			if ( map.settings.shipInventory[i] != 0 ) {
				BuildShipData shipData = new BuildShipData();
				byte[] data = GetShipData( map.settings.shipInventory[i] );
				if ( data != null ) {
					shipData.LoadShip( data );
					buildPanel.AddBuildButton( shipData, i );
				}
			}
		}
		landEnergyTotal = map.settings.GetLandEnergyTotal();
		// Both emergent rates scale linearly with their settings; a setting of 3 gives 0.6.
		blueEmergentRate = map.settings.emergent * 0.2f;
		redEmergentRate = map.settings.enemyEmergent * 0.2f;
		// Any non-zero enemyStruc setting turns on enemy defensive structures.
		enemyDefensiveStruc = map.settings.enemyStruc != 0;
		land.SetLandData( map.landData );
		plasma.SetTerrainData( map.plasmaData );
		blueStruc.SetStrucData( map.playerStrucData, true );
		redStruc.SetStrucData( map.enemyStrucData, true );
		// gameControls creates each object at its cell; the object is then cast to its concrete
		// type and given the map's values.
		foreach( ProceduralMap.MapEmitter emitterData in map.emitters ) {
			GravityWell emitter = (GravityWell)instance.gameControls.CreateEmitter( emitterData.cellX, emitterData.cellY );
			emitter.enemy = emitterData.enemy;
			emitter.productionInterval = emitterData.productionInterval;
			emitter.particleType = emitterData.particleType;
			emitter.enemyPattern = emitterData.enemyPattern;
			emitter.targetProbability = emitterData.targetProbability;
			emitter.emitterTargetProbability = emitterData.emitterTargetProbability;
			emitter.MAX_PARTICLE_COUNT = emitterData.maxParticles;
			emitter.terminationTime = emitterData.terminationTime;
		}
		foreach( ProceduralMap.MapStunnerSpawner spawnerData in map.stunnerSpawners ) {
			StunnerSpawner spawner = (StunnerSpawner)instance.gameControls.CreateStunnerSpawner( spawnerData.cellX, spawnerData.cellY );
			spawner.enemy = spawnerData.enemy;
			spawner.stunnerWaveCount = spawnerData.count;
			spawner.stunnerWaveInitialDelay = spawnerData.initialDelay;
			spawner.stunnerWaveDelay = spawnerData.delay;
		}
		foreach( ProceduralMap.MapDoppelSpawner spawnerData in map.doppelSpawners ) {
			DoppelSpawner spawner = (DoppelSpawner)instance.gameControls.CreateDoppelSpawner( spawnerData.cellX, spawnerData.cellY );
			spawner.enemy = spawnerData.enemy;
			spawner.spawnInitialDelay = spawnerData.initialDelay;
			spawner.spawnDelay = spawnerData.delay;
			spawner.shipType = spawnerData.shipType;
			spawner.behavior = spawnerData.shipBehavior;
			spawner.spawnDelay = spawnerData.delay;
			spawner.weaponCount = spawnerData.weaponCount;
			spawner.hasArmor = spawnerData.hasArmor;
			spawner.intrinsicEnergyProduction = spawnerData.intrinsicEnergyProduction;
			spawner.weaponRechargeTime = spawnerData.weaponRechargeTime;
		}
		foreach( ProceduralMap.MapShipSpawner spawnerData in map.shipSpawners ) {
			ShipSpawner spawner = (ShipSpawner)instance.gameControls.CreateShipSpawner( spawnerData.cellX, spawnerData.cellY );
			spawner.enemy = spawnerData.enemy;
			spawner.spawnInitialDelay = spawnerData.initialDelay;
			spawner.spawnDelay = spawnerData.delay;
			spawner.shipType = spawnerData.shipType;
			spawner.behavior = spawnerData.shipBehavior;
			spawner.intrinsicEnergyProduction = spawnerData.intrinsicEnergyProduction;
		}
		foreach( ProceduralMap.MapEnergySource sourceData in map.energySources ) {
			EnergySource source = (EnergySource)instance.gameControls.CreateEnergySource( sourceData.cellX, sourceData.cellY );
			source.energyRate = sourceData.energyRate;
			// An enemyAndBuilt source also gets an enemy energy mine on the same cell.
			if ( sourceData.enemyAndBuilt ) {
				EnergyMine mine = (EnergyMine)instance.gameControls.CreateEnergyMine( sourceData.cellX, sourceData.cellY );
				mine.enemy = true;
			}
		}
		foreach( ProceduralMap.MapEnergyPod podData in map.energyPods ) {
			UnitManager pod = UnitManager.CreateUnit( "LandEnergyPod" );
			// Pods are placed at the centre of their cell, keeping the prefab's z; cell 10 becomes
			// 10 * 4 + 2 = 42 units.
			pod.transform.position = new Vector3( podData.cellX * GRID_SIZE + GRID_SIZEHALF, podData.cellY * GRID_SIZE + GRID_SIZEHALF, pod.transform.position.z );
		}
		foreach( ProceduralMap.MapAmpGem gemData in map.ampGems ) {
			instance.gameControls.CreateAmpGem( gemData.cellX, gemData.cellY );
		}
		// Only the first amp gem factory in the list is created.
		if ( map.ampGemFactories.Count > 0 ) {
			AmpGemFactory factory = (AmpGemFactory)instance.gameControls.CreateAmpGemFactory( map.ampGemFactories[0].cellX, map.ampGemFactories[0].cellY );
			factory.MAX_GEMS = map.ampGemFactories[0].maxGems;
		}
	}

	/// <summary>
	/// Applies the new scale to every canvas, re-applies the current lean so the rotated panels are
	/// refreshed, and marks the panels for repositioning.
	/// </summary>
	public void OnUIScaleChanged( float scale ) {
		foreach( Canvas canvas in canvases ) {
			canvas.GetComponent<CanvasScaler>().scaleFactor = scale;
		}
		OnUILeanChanged( buildPanel.transform.eulerAngles.y );
		positionPanelsDirty = true;
	}

	/// <summary>
	/// Rotates the build panel by val about the y axis and the editor panel by the opposite angle,
	/// so the two panels lean symmetrically.
	/// </summary>
	public void OnUILeanChanged( float val ) {
		buildPanel.transform.eulerAngles = new Vector3( 0f, val, 0f );
		editorPanel.transform.eulerAngles = -buildPanel.transform.eulerAngles;
		positionPanelsDirty = true;
	}

	/// <summary>
	/// Places the info panel at the build panel's top-right corner and the three editor side panels
	/// at the editor panel's top-left corner. Each world corner is projected through the
	/// perspective UI camera and then into the flat canvas's local space.
	/// </summary>
	private void PositionPanels() {
		Vector3[] corners = new Vector3[4];
		RectTransform flatRect = flatCanvas.transform as RectTransform;
		(buildPanel.transform as RectTransform).GetWorldCorners( corners );
		// While the build panel's corner z is not 1, the method returns and stays dirty, so the
		// next GameUpdate tries again.
		if ( corners[0].z != 1f ) {
			positionPanelsDirty = true;
			return;
		}
		// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that order,
		// so index 2 here is the top-right corner and index 1 below is the top-left.
		Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint( uiPerspectiveCamera, corners[2] );
		Vector2 localPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle( flatRect, screenPoint, flatCanvasCamera, out localPoint );
		(gameControls.infoPanel.transform as RectTransform).anchoredPosition = new Vector2( RectTransformExtensions.GetWidth( flatRect ) / 2f + localPoint.x + 2f, 0f );

		(editorPanel.transform as RectTransform).GetWorldCorners( corners );
		screenPoint = RectTransformUtility.WorldToScreenPoint( uiPerspectiveCamera, corners[1] );
		RectTransformUtility.ScreenPointToLocalPointInRectangle( flatRect, screenPoint, flatCanvasCamera, out localPoint );
		// Each of the three editor side panels moves only in x and keeps its own y.
		RectTransform panelRect = gameControls.setMissionDataPanel.transform as RectTransform;
		panelRect.anchoredPosition = new Vector2( localPoint.x - RectTransformExtensions.GetWidth( flatRect ) / 2f, panelRect.anchoredPosition.y );
		panelRect = gameControls.generalSettingsPanel.transform as RectTransform;
		panelRect.anchoredPosition = new Vector2( localPoint.x - RectTransformExtensions.GetWidth( flatRect ) / 2f, panelRect.anchoredPosition.y );
		panelRect = gameControls.addStructuresPanel.transform as RectTransform;
		panelRect.anchoredPosition = new Vector2( localPoint.x - RectTransformExtensions.GetWidth( flatRect ) / 2f, panelRect.anchoredPosition.y );
		positionPanelsDirty = false;
	}

	/// <summary>
	/// Runs after Awake. It reads the settings, applies the saved UI scale and lean, and loads the
	/// mission LoadGame chose: a file, embedded data, a procedural map or an editor directory. It
	/// then shows either the opening panel or the special prelude opening.
	/// </summary>
	void Start() {
		GameSettings.Read();
		ControlsManager.Read();
		// The game starts paused at zoom 0.5, and the zoom setter sizes the camera at once.
		zoomLevel = 0.5f;
		paused = true;
		SoundManager.ResetCounts();
		// The UI scale is clamped to the range 0.1 to 4 and written back when it was out of range;
		// a stored 6 becomes 4 and is saved.
		if ( GameSettings.uiscale != 1f ) {
			if ( GameSettings.uiscale < 0.1f ) {
				GameSettings.uiscale = 0.1f;
				GameSettings.Write();
			}
			if ( GameSettings.uiscale > 4f ) {
				GameSettings.uiscale = 4f;
				GameSettings.Write();
			}
			foreach( Canvas canvas in canvases ) {
				canvas.GetComponent<CanvasScaler>().scaleFactor = GameSettings.uiscale;
			}
		}
		// The lean is applied only when it differs from -45.
		if ( GameSettings.uilean != -45f ) {
			OnUILeanChanged( GameSettings.uilean );
		}
		// Only one load source is used, in this priority order: file, procedural map, then a new
		// editor directory.
		if ( fileToLoad != null ) {
			if ( embeddedLoad )
				SaveGameManager.LoadMissionEmbedded( fileToLoad, true );
			else
				SaveGameManager.LoadMission( fileToLoad, true );
		} else if ( proceduralMap != null ) {
			CreateProceduralGame( proceduralMap );
		} else if ( editMode && editorDirName != null ) {
			// An editor directory without a save.pf1 gets one written from the current state.
			string savePath = FileManager.GetEditorBaseDir() + editorDirName + "/save.pf1";
			if ( !File.Exists( savePath ) ) {
				SaveGameManager.SaveMission( savePath, false );
			}
		}
		if ( !editMode ) {
			// 0Prelude gets the special opening, with speed and unit control disabled and the game
			// UI hidden.
			if ( GUID == "0Prelude" && !editMode ) {
				Debug.Log( "Special Opening" );
				SPEED_CONTROL_DISABLED = true;
				UNIT_CONTROL_DISABLED = true;
				specialOpeningPanel.gameObject.SetActive( true );
				gameControls.ShowGameUI( false );
			} else {
				openingPanel.gameObject.SetActive( true );
				openingPanel.Init();
			}
		} else {
			gameControls.editStrucButton.SetActive( true );
		}
	}

	/// <summary>
	/// Adds amt gems straight to the usable pool, bypassing the waiting queue.
	/// </summary>
	public void ReturnAmpGem( int amt ) {
		ampGems += amt;
	}

	/// <summary>
	/// Spends one gem when one is available. Otherwise it returns false and leaves the count at 0.
	/// </summary>
	public bool TakeAmpGem() {
		if ( ampGems > 0 ) {
			ampGems--;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Heap missions with a non-negative heapID save under that ID as text, so 42 gives "42". Every
	/// other mission saves under GUID.
	/// </summary>
	public string GetGUIDForSave() {
		if ( launchCategory == CATEGORY.HEAP && heapID >= 0 )
			return heapID.ToString();
		return GUID;
	}


	/// <summary>
	/// Per-frame entry point. It refreshes the resource bars, shows the terraform tools only while
	/// upgrade 11 is above level 0, runs GameUpdate, and shows a deferred complete panel once no
	/// conversation is on screen.
	/// </summary>
	void Update() {
		CheckForResolutionChange();
		this.energyBarManager.Refresh();
		this.storeBarManager.Refresh();
		this.ampGemCountManager.Refresh();
		this.techUpgradeButtonManager.Refresh();
		// Without that upgrade, both the terraform button and an open terraform panel are hidden.
		if ( upgradeManager.GetLevel( 11 ) > 0 ) {
			if ( !gameControls.editTerraformButton.activeSelf )
				gameControls.editTerraformButton.SetActive( true );
		} else {
			if ( gameControls.editTerraformButton.activeSelf )
				gameControls.editTerraformButton.SetActive( false );
			if ( gameControls.terraformPanel.activeSelf )
				gameControls.terraformPanel.SetActive( false );
		}

    this.GameUpdate();
    // MissionComplete sets deferredCompletePanel when an end conversation plays, so the panel
    // appears on the first frame after the conversation closes.
    if(this.deferredCompletePanel && !this.conversationsManager.IsConversationShowing()) {
			this.deferredCompletePanel = false;
      this.ShowCompletePanel();
		}
	}

	/// <summary>
	/// Playlist completion callback; for 0Prelude it stops the music.
	/// </summary>
	void MusicFinished( AudioObject ao ) {
		if ( GUID == "0Prelude" )
			AudioController.StopMusic();
	}

	/// <summary>
	/// Runs one frame of game logic. It first handles first-frame setup, input, submesh updates and
	/// HUD text; when paused without step, it only lets common units react and then returns.
	/// Otherwise it runs the simulation steps, each in a fixed order, and then rebuilds the
	/// particle, bond and trail meshes once.
	/// </summary>
	private void GameUpdate() {
		if ( !(GUID == "0Prelude" || GUID == "1Story" || GUID == "2Story" || GUID == "3Story" || GUID == "4Story" || GUID == "5Story" || GUID == "3Inception" || GUID == "7Inception" ) )
			return;

		if ( openingPanel.gameObject.activeSelf )
			return;

		// Assigning zoomLevel to itself re-runs SetCameraSize with the screen height current at
		// that point.
		if ( rawUpdateCount == 1 ) {
			zoomLevel = zoomLevel;
		}
		if ( positionPanelsDirty ) {
			PositionPanels();
		}

		// The one-time block below also hooks MusicFinished onto the playlist's audio object. When
		// the game is muted, the music still starts but its category is paused.
		if ( firstUpdate ) {
			firstUpdate = false;
			// The opening conversation plays only outside edit mode, on a fresh mission
			// (updateCount 0) and when it is enabled, so a loaded game with progress skips it.
			if ( !editMode && updateCount == 0 && conversationsManager.missionStartEnabled ) {
				conversationsManager.ShowConversation("MISSION_START", false, 2f, 8f, false);
			}
			// 0Prelude and 16Story get a single track each; every other mission gets the
			// five-track list.
			if ( GUID == "0Prelude" ) {
				AudioController.SetMusicPlaylist( new string[] { "SpecialOpening" } );
			} else if ( GUID == "16Story" ) {
				AudioController.SetMusicPlaylist( new string[] { "Final Mission" } );
			} else {
				AudioController.SetMusicPlaylist( new string[] { "0The Great Constructor", "1Have Ship - Will Travel", "2Birth Of An Empire", "3Emitter O'Clock", "4Evolution" } );
			}
			AudioObject ao = AudioController.PlayMusicPlaylist();
			ao.completelyPlayedDelegate = MusicFinished;
			if ( GameSettings.mute ) {
				AudioController.PauseCategory( "Music", 0 );
			}
			// Apply any file-loaded state to coroutines and script controlled vars
			UnitManager[] tempUMan = new UnitManager[units.Count];
			// Works on a snapshot so cores can add or remove units while they are notified. Dead
			// and null units are skipped.
			units.CopyTo( tempUMan );
			foreach( UnitManager um in tempUMan ) {
				if ( um != null && !um.dead ) {
					List<CrplCore> cores = um.GetCrplCores();
					if ( cores != null ) {
						foreach( CrplCore core in cores ) {
							core.GameLoadedGameUpdate();
						}
					}
				}
			}
		}

		// Input handling and submesh updates run on every frame that reaches this point, paused or
		// not.
		inputManager.HandleInput();

		slowUpdate++;

		fields.UpdateSubmeshes();
		plasma.UpdateSubmeshes();
		land.UpdateSubmeshes();

		redParticlesText.text = redParticleCount.ToString();
		blueParticlesText.text = blueParticleCount.ToString();

		// The emergent counter group is visible while either side has emergents. activeSelf is
		// checked first so SetActive is called only when the state actually changes.
		if ( redEmergents.Count > 0 || blueEmergents.Count > 0 ) {
			if ( !redEmergentText.transform.parent.gameObject.activeSelf)
				redEmergentText.transform.parent.gameObject.SetActive( true );
		} else {
			if ( redEmergentText.transform.parent.gameObject.activeSelf)
				redEmergentText.transform.parent.gameObject.SetActive( false );
		}
		redEmergentText.text = redEmergents.Count.ToString();
		blueEmergentText.text = blueEmergents.Count.ToString();

		float bluePercent, redPercent;
		// Percent of the land covered by each side, guarded against zero land; 250 of 1000 cells
		// shows 25.
		if ( Land.instance.landTotal > 0 ) {
			bluePercent = ((float)Land.instance.blueCoverTotal / (float)Land.instance.landTotal) * 100;
			redPercent = ((float)Land.instance.redCoverTotal / (float)Land.instance.landTotal) * 100;
		} else {
			bluePercent = 0;
			redPercent = 0;
		}
		blueMirePercent.text = Mathf.RoundToInt( bluePercent ).ToString();
		redMirePercent.text = Mathf.RoundToInt( redPercent ).ToString();
		
		int iMouseX, iMouseY;
		gameControls.GetMouseCell( out iMouseX, out iMouseY );
		// The land height under the mouse is shown only for values above 0.
		int landVal = land.GetLand( iMouseX, iMouseY );
		if ( landVal <= 0 ) {
			if ( landHeightText.gameObject.activeSelf )
				landHeightText.gameObject.SetActive( false );
		} else {
			if ( !landHeightText.gameObject.activeSelf )
				landHeightText.gameObject.SetActive( true );
			landHeightText.text = "Land Height: " + landVal.ToString();
		}

		gameTimeText.text = GetCurrentGameTimeString();

		// When paused without step, common units get PausedGameUpdate on a snapshot and the method
		// returns. No simulation, mesh rebuild or rawUpdateCount increment happens on such a
		// frame.
		if ( paused && !step ) {
			speedFrame = false;
			if ( commonUnits.Count > 0 ) {
				CommonUnit[] tempUnits = new CommonUnit[commonUnits.Count];
				commonUnits.CopyTo( tempUnits );
				foreach( CommonUnit unit in tempUnits ) {
					unit.PausedGameUpdate();
        }
      }
			return;
		}
		speedFrame = false;
		// A local copy, so the half-speed case can run a full step without changing the setting.
		float speedMultiple = SPEED_MULTIPLE;
		if ( SPEED_MULTIPLE == 0.5f ) {
			// NOTE:  If SPEED_MULTIPLE == 0.5 then we skip every other update cycle in GameUpdate and iterate only once otherwise.
			if ( slowUpdate % 2 == 0 )
				return;
			// Once every other call, the accumulated speedMultiple will total up to 1.0, so set that here
			speedMultiple = 1.0f;
		}

		// Cleared before the steps, so only a message set during this frame's simulation is drawn.
		message = null;
		// The bound may be fractional: 2 runs steps 0 and 1, and 1.5 also runs two steps because 1
		// < 1.5.
		for( int speedLoop = 0; speedLoop < speedMultiple; speedLoop++ ) {

      // The step order matters. Land updates first; then every particle integrates before any
      // particle interacts, so all interactions see positions from the same step; then bonds apply
      // their constraints, and finally each particle applies its own.
      land.GameUpdate();
      {
				// Update all particle positions
				for ( int i=particles.particles.Count-1; i>=0; i-- ) {
					Particle p = particles.particles[i];
					p.Integrate();
				}
			}
			{
				// Interact nearby particles with one another
				for ( int i=particles.particles.Count-1; i>=0; i-- ) {
					particles.particles[i].InteractNearby();
				}
			}
			{
				for ( int i=bonds.bonds.Count-1; i>=0; i-- ) {
					bonds.bonds[i].Constrain();
				}
			}
			// The counts reset every step and are rebuilt from particles still alive after the
			// constraints.
			redParticleCount = 0;
			blueParticleCount = 0;
			{
				for ( int i=particles.particles.Count-1; i>=0; i-- ) {
					Particle p = particles.particles[i];
					p.Constrain( true );
					if ( p.dead == false ) {
						if ( p.enemy )
							redParticleCount++;
						else
							blueParticleCount++;
					}
				}
			}
			// The production figures are rebuilt every step as per-second rates, which is the
			// per-step amount times 30.
			energyProduction = 0;
			mineEnergyProduction = 0;
			mireEnergyProduction = 0;
			float energyDemand = 0;
			foreach( IPackReceiver ipr in packReceivers ) {
				if ( ipr is CommandModulePackReceiver && ((ipr as CommandModulePackReceiver).commandModule as CommandModule).IsConnectedToEnergyMine() ) {
					energyDemand += (ipr as CommandModulePackReceiver).GetEnergyDemand();
				} else if ( ipr is UnitPackReceiver && (ipr as UnitPackReceiver).unit is CargoDrone && ((ipr as UnitPackReceiver).unit as CargoDrone).currentState == CargoDrone.STATE.HARVESTING ) {
					energyDemand += (ipr as UnitPackReceiver).GetEnergyDemand();
				}
			} 

			// Mire income per step = (1 + level * efficiency * 0.5) * blueEnergyTotal / Land's
			// landEnergyTotal * this landEnergyTotal / 30. For example, upgrade level 0, half the
			// land energy blue and the default 30 give 0.5 energy per step, and 15 is added to
			// both production figures.
			energyProductionBonus = 1;
			if ( Land.instance.landTotal > 0 ) {
				float hqProductionBonus = 1 + ((float)UpgradeManager.instance.GetLevel( 1 ) * UpgradeManager.instance.GetEfficiency( 1 ) * 0.5f);
				float mireEnergy = hqProductionBonus * ((float)Land.instance.blueEnergyTotal / (float)Land.instance.landEnergyTotal) * (landEnergyTotal / 30f);
				// With no headquarters ship there is no mire income, even when land exists.
				if ( headquartersShips.Count == 0 ) {
					mireEnergy = 0;
				}
				energy += mireEnergy;
				energyProduction += mireEnergy * 30f;
				mireEnergyProduction += mireEnergy * 30f;
			}
			// Counts the compressors that are finished and alive in this step.
			activeEnergyCompressorCount = 0;
			foreach( EnergyCompressionStructure ecs in energyCompressionStructures ) {
				if ( !ecs.isBuilding && !ecs.dead )
					activeEnergyCompressorCount++;
			}
			landEnergyPodEnergy = 0;
			// Units and modules update from snapshot arrays, so an update can destroy or create
			// objects without changing a set that is being enumerated, which would throw.
			UnitManager[] tempUnits = new UnitManager[units.Count];
			units.CopyTo( tempUnits );
			foreach( UnitManager unit in tempUnits ) {
				unit.GameUpdate();
			}
			// Command modules update in a first pass and all other live modules in a second, so
			// every command module has stepped before any other module in the same step.
			Module[] tempModules = new Module[modules.Count];
			modules.CopyTo( tempModules );
			foreach( Module module in tempModules ) {
        if (module is CommandModule && !module.dead) {
          module.GameUpdate();
        }
			}
			foreach( Module module in tempModules ) {
				if ( !(module is CommandModule) && !module.dead )
					module.GameUpdate();
			}

			land.CreateEmergents();

			CheckTotems();

			// Compares landEnergyPodEnergy before and after DispatchPacks. A drop is pod energy
			// spent by dispatch, and the block below takes it out of the pods' own stores.
			float podDeltaEnergy = landEnergyPodEnergy;
			DispatchPacks();
			float podRemovedEnergy = podDeltaEnergy - landEnergyPodEnergy;
			if ( podRemovedEnergy > 0 ) {
				// Deal with pods disappearing in the middle of routing
				List<LandEnergyPod> orderedPods = new List<LandEnergyPod>();
				foreach ( LandEnergyPod l in landEnergyPods ) {
					if ( !l.isBuilding && !l.dead && l.unitEnabled )
						orderedPods.Add( l );
				}
				orderedPods.Sort(	delegate( LandEnergyPod p1, LandEnergyPod p2 ) {
					if ( p1.energyStore > p2.energyStore )
						return 1;
					else if ( p1.energyStore < p2.energyStore ) 
						return -1;
					return 0; 
				} );
				// Reclaim the energy from lowest to highest pod
				foreach( LandEnergyPod l in orderedPods ) {
					// Each pod gives up at most what it holds. Needing 5 from pods holding 2 and
					// 10 takes 2 and then 3, leaving 7 in the second pod.
					float removedEnergy = podRemovedEnergy > l.energyStore ? l.energyStore : podRemovedEnergy;
					l.energyStore -= removedEnergy;
					podRemovedEnergy -= removedEnergy;
					if ( podRemovedEnergy < 0 ) {
						podRemovedEnergy = 0;
						break;
					}
				}
			}

			// The remaining transient objects also update from snapshots, for the same reason as
			// units.
			LandPack[] tempLandPacks = new LandPack[landPacks.Count];
			landPacks.CopyTo( tempLandPacks );
			foreach( LandPack landPack in tempLandPacks ) {
				landPack.GameUpdate();
			}
			Pack[] tempPacks = new Pack[packs.Count];
			packs.CopyTo( tempPacks );
			foreach( Pack pack in tempPacks ) {
				pack.GameUpdate();
			}
			Phasic[] tempPhasics = new Phasic[phasics.Count];
			phasics.CopyTo( tempPhasics );
			foreach( Phasic phasic in tempPhasics ) {
				phasic.GameUpdate();
			}
			Ripple[] tempRipples = new Ripple[ripples.Count];
			ripples.CopyTo( tempRipples );
			foreach( Ripple ripple in tempRipples ) {
				ripple.GameUpdate();
			}
			LandCollectionEffectPack[] tempLandCollectionEffectPacks = new LandCollectionEffectPack[landCollectionEffectPacks.Count];
			landCollectionEffectPacks.CopyTo( tempLandCollectionEffectPacks );
			foreach( LandCollectionEffectPack landCollectionEffectPack in tempLandCollectionEffectPacks ) {
				landCollectionEffectPack.GameUpdate();
			}

			UpdateTrails();
			UpdateAnimations();
			UpdateGameEffects();

			// The caps are applied after every producer has run this step.
			if ( energy > MAX_ENERGY )
				energy = MAX_ENERGY;
      if ( enemyEnergy > MAX_ENERGY )
        enemyEnergy = MAX_ENERGY;
			if ( particleSystems.Count > 0 ) {
				ParticleSystemManager[] temp = new ParticleSystemManager[particleSystems.Count];
				particleSystems.CopyTo( temp );
				foreach( ParticleSystemManager psm in temp ) {
					psm.GameUpdate();
				}
			}
			// Stamps are dequeued oldest first until one is younger than AMP_GEM_WAIT_TIME; a
			// stamp of 1000 yields a gem at updateCount 1600. A young stamp at the front holds
			// back any stamps behind it.
			if ( ampGemsWaiting.Count > 0 ) {
				while ( true ) {
					int updateDiff = instance.updateCount - ampGemsWaiting.Peek();
					if ( updateDiff >= AMP_GEM_WAIT_TIME ) {
						ampGems++;
						ampGemsWaiting.Dequeue();
					} else {
						break;
					}
					if ( ampGemsWaiting.Count == 0 )
						break;
				}
			}
			// Each step takes one update off the HQ countdown. The decrement goes through the
			// property, so reaching 0 triggers the ready notice.
			if ( hqWaitCount > 0 )
				hqWaitCount--;
			speedFrame = true;

			// Statistics gathering...
			if ( !missionStats.complete ) {
				UpdateMissionStats();
			}
			// The goal check runs after every step and does nothing once the mission is complete.
			CheckForMissionCompletion();

			updateCount++;	// Total number of updates since launch in this mission
			userCancelAction = false;
		}
		// Meshes are rebuilt once per frame, after all steps have run.
		particles.UpdateMesh();
		bonds.UpdateMesh();
		trails.UpdateMesh();
		emergentTrails.UpdateMesh();

		rawUpdateCount++;	// Pure count of game updates, regardless of paused or speed
	}

	/// <summary>
	/// Runs the totem cycle. When every totem is charged, they all start firing at the current
	/// updateCount; after TOTEM_FIRE_TIME updates they stop, and every enemy UnitManager in
	/// goalEnemies, every enemy energy mine and every live enemy command module is destroyed. With
	/// no totems the method does nothing.
	/// </summary>
	private void CheckTotems() {
		if ( totems.Count == 0 )
			return;
		if ( totemFiringStartTime >= 0 ) {
			// Totems are firing.  Check for duration.
			if ( updateCount - totemFiringStartTime >= TOTEM_FIRE_TIME ) {
				// The totem has fired long enough.  Remove all red and ally entities in the game.
				foreach( Totem ttm in totems ) {
					ttm.firing = false;
				}
				// Works on snapshots, so destruction can change these sets without breaking the
				// enumeration.
				object[] tempGoalEnemies = new object[goalEnemies.Count];
				goalEnemies.CopyTo(tempGoalEnemies);
				foreach( object o in tempGoalEnemies ) {
					// Destroy all enemy units
					if ( o is UnitManager && (o as UnitManager).enemy )
						(o as UnitManager).DestroyUnit(false);
				}
				EnergyMine[] tempEnergyMines = new EnergyMine[energyMines.Count];
				energyMines.CopyTo( tempEnergyMines );
				foreach ( EnergyMine em in tempEnergyMines ) {
					if ( em.enemy )
						em.DestroyUnit(false);
				}
				CommandModule[] tempCommandModules = new CommandModule[commandModules.Count];
				commandModules.CopyTo( tempCommandModules );
				foreach( CommandModule commandModule in tempCommandModules ) {
					if ( !commandModule.dead && commandModule.enemy )
						commandModule.DestroyModule(false);
				}
				// Returns to the not-firing state; the totems must all report charged again before
				// they fire.
				totemFiringStartTime = -1;
			}
		} else {
			// Totems aren't firing.  Test to see if they should.
			bool allCharged = true;
			foreach( Totem ttm in totems ) {
				if ( !ttm.isCharged ) {
					allCharged = false;
					break;
				}
			}
			if ( allCharged ) {
				// For example, if every totem is charged at updateCount 900, the destruction
				// happens at 1020.
				totemFiringStartTime = updateCount;
				foreach( Totem ttm in totems ) {
					ttm.firing = true;
				}
			}
		}
	}

	/// <summary>
	/// Only mission time is recorded here, as the step count.
	/// </summary>
	private void UpdateMissionStats() {
		missionStats.missionTime = updateCount;

	}

	/// <summary>
	/// Checks the current GAME_GOAL after each step until the mission is complete, and never in
	/// edit mode. For every goal except COLLECT_ITEMS, meeting it while requireAllItemCollection is
	/// true and items remain shows a collect message instead of completing. CUSTOM is never
	/// completed here.
	/// </summary>
	private void CheckForMissionCompletion() {
		if ( editMode )
			return;
		
		if ( !missionStats.complete ) {
      if ( gameGoal == GAME_GOAL.DESTROY_ENEMIES ) {
				if ( goalEnemies.Count == 0 ) {
					if ( requireAllItemCollection && goalPlayer.Count > 0 ) {
						if ( !importantMessage.gameObject.activeSelf ) {
							importantMessage.Show( "COLLECT ALL ITEMS TO COMPLETE MISSION" );
						}
					} else {
						if ( importantMessage.gameObject.activeSelf ) {
							importantMessage.Hide();
						}
						MissionComplete( true );
					}
				}
			} else if ( gameGoal == GAME_GOAL.TOTAL_DESTRUCTION ) {
				// First get a count of all enemies left
				bool noGoalEnemies = goalEnemies.Count == 0;
				// Total destruction also needs no red particles, no red emergents and no enemy
				// energy mine.
				bool noRedParticles = redParticleCount == 0;
				bool noRedEmergents = redEmergents.Count == 0;
				bool noEnemyStruc = true;
				foreach( EnergyMine em in energyMines ) {
					if ( em.enemy ) {
						noEnemyStruc = false;
						break;
					}
				}
				if ( noGoalEnemies && noRedParticles && noRedEmergents && noEnemyStruc ) {
					if ( requireAllItemCollection && goalPlayer.Count > 0 ) {
						if ( !importantMessage.gameObject.activeSelf ) {
							importantMessage.Show( "COLLECT ALL ITEMS TO COMPLETE MISSION" );
						}
					} else {
						if ( importantMessage.gameObject.activeSelf ) {
							importantMessage.Hide();
						}
						MissionComplete( true );
					}
				}
			} else if ( gameGoal == GAME_GOAL.COLLECT_ITEMS ) {
				// The collect goal completes as soon as goalPlayer is empty, whatever enemies
				// remain.
				if ( goalPlayer.Count == 0 ) {
					if ( importantMessage.gameObject.activeSelf ) {
						importantMessage.Hide();
					}
					MissionComplete( true );
				}
			} else if ( gameGoal == GAME_GOAL.PERCENT_MIRE ) {
				// Percent of the land mired blue; 600 of 1000 cells gives 60, which meets a goal
				// of 60.
				float cmpr = ((float)Land.instance.blueCoverTotal / (float)Land.instance.landTotal) * 100;
				if ( cmpr >= gameGoalMirePercent ) {
					if ( requireAllItemCollection && goalPlayer.Count > 0 ) {
						if ( !importantMessage.gameObject.activeSelf ) {
							importantMessage.Show( "COLLECT ALL ITEMS TO COMPLETE MISSION" );
						}
					} else {
						if ( importantMessage.gameObject.activeSelf ) {
							importantMessage.Hide();
						}
						MissionComplete( true );
					}
				}
			} else if ( gameGoal == GAME_GOAL.CUSTOM ) {
			}
		}
	}

	/// <summary>
	/// Marks the mission finished as a win or a loss, pauses, and shows the end conversation or the
	/// complete panel. A success, or 16Story with the special ending, records completion stats
	/// under CombinedGUID and unlocks that story's achievement. 0Prelude unlocks its achievement
	/// even on failure, and achievements and stats are saved last.
	/// </summary>
	public void MissionComplete( bool success ) {
		missionStats.complete = true;
		missionStats.completeVictory = success;

    if (success || (GUID == "16Story" && showSpecialEnding))
    {
      MissionCompletionStats.SetData(this.CombinedGUID, this.updateCount);
    }	

		paused = true;
		
		// With an end conversation, the panel waits until Update sees the conversation closed or
		// ConversationComplete reports MISSION_END.
		if ( conversationsManager.missionEndEnabled ) {
			conversationsManager.ShowConversation("MISSION_END", false, 2f, 8f, false);
			deferredCompletePanel = true;
		} else {
			ShowCompletePanel();
		}
		
		if ( GUID == "0Prelude" ) {
			Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_1, false );
			UpdateStoryCompletion( false );
		}

		// 1Story to 15Story map to ACH_2 to ACH_16 in order, and 16Story maps to ACH_18. Each
		// unlock also recounts story completion.
		if ( success || (GUID == "16Story" && showSpecialEnding) ) {
			if ( GUID == "1Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_2, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "2Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_3, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "3Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_4, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "4Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_5, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "5Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_6, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "6Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_7, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "7Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_8, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "8Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_9, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "9Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_10, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "10Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_11, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "11Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_12, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "12Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_13, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "13Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_14, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "14Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_15, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "15Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_16, false );
				UpdateStoryCompletion( false );
			} else if ( GUID == "16Story" ) {
				Achievements.instance.UnlockAchievement( Achievements.Achievement.ACH_18, false );
				UpdateStoryCompletion( false );
			}
		}
		SaveGameManager.SaveAchievementsAndStats();
	}

	/// <summary>
	/// Counts how many of ACH_1 to ACH_19 are achieved (0 to 19) and stores the result as
	/// STAT_STORYMISSIONSCOMPLETED. Unless its argument is true, it then shows progress toward
	/// ACH_0 while ACH_0 is not yet achieved.
	/// </summary>
	public static void UpdateStoryCompletion( bool suppressSteam = false ) {
		Debug.Log( "UpdateStoryCompletion" );
		int storiesComplete = 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_1 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_2 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_3 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_4 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_5 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_6 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_7 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_8 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_9 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_10 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_11 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_12 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_13 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_14 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_15 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_16 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_17 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_18 ).achieved ? 1 : 0;
		storiesComplete += Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_19 ).achieved ? 1 : 0;
		Achievements.instance.SetStat( "STAT_STORYMISSIONSCOMPLETED", storiesComplete );
		if ( !suppressSteam ) {
			if ( !Achievements.instance.GetAchievementRecord( Achievements.Achievement.ACH_0 ).achieved ) {
				Achievements.instance.ShowAchievementProgress( Achievements.Achievement.ACH_0 );
			}
		}
	}

  /// <summary>
  /// Set while the complete panel waits for the end conversation; Update clears it and shows the
  /// panel.
  /// </summary>
  bool deferredCompletePanel = false;
  /// <summary>
  /// Never shows a panel in edit mode. 0Prelude gets its special panel; the special ending gets the
  /// final panel, with controls locked and the game UI hidden; any other mission mutes the music,
  /// plays the win or lose sound and shows the standard panel.
  /// </summary>
  void ShowCompletePanel() {
    if (editMode) {
      return;
    }

    if (this.GUID == "0Prelude" && !editMode) {
      instance.gameControls.specialMissionCompletePanel.gameObject.SetActive(true);
    }
    else if (this.showSpecialEnding && !editMode) {
      instance.gameControls.finalMissionCompletePanel.gameObject.SetActive(true);
      this.SPEED_CONTROL_DISABLED = true;
      this.UNIT_CONTROL_DISABLED = true;
      this.gameControls.ShowGameUI(false);
    }
    else {
      SoundManager.MuteMusic();
      if (this.missionStats.completeVictory) {
        AudioController.Play("MissionComplete-Winner");
      }
      else {
        AudioController.Play("MissionComplete-Loser");
      }

      this.gameControls.missionCompletePanel.Show(this.missionStats.completeVictory);
    }
  }

	/// <summary>
	/// Callback for finished conversations. Only MISSION_END opens the complete panel, and a null
	/// name is ignored.
	/// </summary>
	public void ConversationComplete( string name ) {
		if ( name == null )
			return;
		if ( name == "MISSION_END" ) {
			ShowCompletePanel();
		}
	}

	/// <summary>
	/// Player-facing text for gameGoal. PERCENT_MIRE includes the target, so 75 gives "Mire 75% of
	/// the land".
	/// </summary>
	public string GetObjectiveText() {
		if ( gameGoal == GAME_GOAL.DESTROY_ENEMIES ) {
			return "Destroy all enemy structures.";
		} else if ( gameGoal == GAME_GOAL.TOTAL_DESTRUCTION ){
			return "Destroy every single last enemy, including particles.";
		} else if ( gameGoal == GAME_GOAL.COLLECT_ITEMS ) {
			return "Collect any and all tech licenses and info caches.";
		} else if ( gameGoal == GAME_GOAL.PERCENT_MIRE ) {
			return "Mire " + gameGoalMirePercent.ToString() + "% of the land";
		} else if ( gameGoal == GAME_GOAL.CUSTOM ) {
			return "Custom";
		} else {
			return "Unknown";
		}
	}

	/// <summary>
	/// Loops over square roots for 9999999 iterations on the calling thread, then sets the passed
	/// ManualResetEvent if one was given.
	/// </summary>
	static public void ThreadPoolCallback( object obj ) {
		ManualResetEvent mre = (ManualResetEvent)obj;
		for ( int i=1; i<10000000; i++ ) {
			Mathf.Sqrt( i );
		}
		if ( mre != null )
			mre.Set();
	}
	/// <summary>
	/// Walks both animator lists, reading next before each GameUpdate so that a node which unlinks
	/// itself during its own update does not break the walk.
	/// </summary>
	void UpdateAnimations() {
		{
			SimpleFrameAnimator sfa = simpleFrameAnimatorHead;
			while ( sfa != null ) {
				SimpleFrameAnimator next = sfa.next;
				sfa.GameUpdate();
				sfa = next;
			}
		}
		{
			SimpleTKFrameAnimator sfa = simpleTKFrameAnimatorHead;
			while ( sfa != null ) {
				SimpleTKFrameAnimator next = sfa.next;
				sfa.GameUpdate();
				sfa = next;
			}
		}

	}

	/// <summary>
	/// Walks the game effects the same way, caching next before each update.
	/// </summary>
	void UpdateGameEffects() {
		{
			GameEffect ge = gameEffectsHead;
			while ( ge != null ) {
				GameEffect next = ge.next;
				ge.GameUpdate();
				ge = next;
			}
		}
	}

	void UpdateTrails() {
		trails.GameUpdate();
		emergentTrails.GameUpdate();
	}

	/// <summary>
	/// Computes the orthographic size from the screen height and the zoom, truncated to an even
	/// integer, with the integer division done first. At 1080 px and zoom 0.75: 540 * 0.75 / 2 =
	/// 202.5, truncated to 202 and doubled to 404. At zoom 0.5 the result is 270.
	/// </summary>
	void SetCameraSize( int screenHeight ) {
		mainCamera.orthographicSize = (float)((int)(screenHeight / 2 * zoomLevel / 2.0f) * 2);
	}

	/// <summary>
	/// Integrates particles start to start + count - 1; that range must lie inside
	/// particles.particles.
	/// </summary>
	void MTParticleIntegrate( int start, int count ) {
		for (int i=start; i<start+count; i++ ) {
			Particle p = particles.particles[i];
			p.Integrate();
		}
	}

	/// <summary>
	/// Runs after every Update. It clears step, moves the background camera with a parallax offset,
	/// refreshes the land unit counters when the number of available omnis changes, and performs a
	/// requested asset unload.
	/// </summary>
	void LateUpdate() {
		step = false;
		float xcenter = Screen.width/2f;
		float ycenter = Screen.height/2f;
		// The background moves a tenth as far as the main camera, in the opposite direction. A
		// camera 100 units right of the map centre puts the background camera 10 units left of the
		// screen centre.
		float centerX = xcenter + ((GAMESPACE_WIDTH/2f - mainCamera.transform.position.x) * 0.1f);
		float centerY = ycenter + ((GAMESPACE_HEIGHT/2f - mainCamera.transform.position.y ) * 0.1f);
		// The height-to-width ratio, capped at 1, scales the background size; 1920 x 1080 gives
		// 0.5625 and a size of 506.25.
		float zoomScale = (float)Screen.height / (float)Screen.width;
		if ( zoomScale > 1 )
			zoomScale = 1;
		backgroundCamera.orthographicSize = 900 * zoomScale;
		backgroundCamera.transform.position = new Vector3( centerX, centerY, backgroundCamera.transform.position.z );

		// The labels refresh only when the number of available omnis changes. lastAvailableOmnis
		// starts at -1, so the first frame refreshes unless the available count is itself -1.
		int curAvailOmnis = maxOmnis - GetCurrentOmniCount();
		if ( curAvailOmnis != lastAvailableOmnis ) {
			int curOmniCount = GetCurrentOmniCount();
			gameControls.omnisAvailableText.text = curOmniCount.ToString() + " of " + maxOmnis.ToString();

			// The other land unit counts are rewritten in the same branch, so they change on
			// screen only together with an omni count change.
			gameControls.landLatheAmtText.text = landLathes.Count.ToString();
			gameControls.landHarvesterAmtText.text = landHarvesters.Count.ToString();
			gameControls.landBogAmtText.text = landBogs.Count.ToString();
			gameControls.landRelayAmtText.text = landRelays.Count.ToString();
			gameControls.landPhalanxAmtText.text = landPhalanxes.Count.ToString();
			gameControls.landOmniAmtText.text = landOmnis.Count.ToString();

			lastAvailableOmnis = curAvailOmnis;
			// At or above maxOmnis, the build button is replaced by the max-built notice.
			if ( curOmniCount >= maxOmnis ) {
				if ( gameControls.omniBuildButton.activeSelf )
					gameControls.omniBuildButton.SetActive( false );
				if ( !gameControls.omniMaxBuiltText.activeSelf )
					gameControls.omniMaxBuiltText.SetActive( true );
			} else {
				if ( !gameControls.omniBuildButton.activeSelf )
					gameControls.omniBuildButton.SetActive( true );
				if ( gameControls.omniMaxBuiltText.activeSelf )
					gameControls.omniMaxBuiltText.SetActive( false );
			}
		}

		if ( unloadUnusedAssetsFlag ) {
			// Leave this here to ensure it happens outside the physics loop
			unloadUnusedAssetsFlag = false;
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// Number of available omnis at the last label refresh; -1 triggers the first refresh.
	/// </summary>
	private int lastAvailableOmnis = -1;

	public int GetCurrentOmniCount() {
		return landOmnis.Count;
	}
	public int GetCurrentStrucNodeCount() {
		return strucNodes.Count;
	}

	/// <summary>
	/// Called once per step to match each receiver that needs a pack with a source. Receivers are
	/// ordered by pack request time, with ties broken by UID so the order does not depend on
	/// HashSet enumeration. Land units take part in the sort but are skipped, and every other
	/// receiver goes to DispatchPack in that order.
	/// </summary>
	void DispatchPacks() {
		// Create a sorted list
		List<object> sortedList = new List<object>();
		List<CargoDrone> cargoDroneSubList = null;
		List<int> packTimes = null;
		foreach ( IPackReceiver ipr in instance.packReceivers ) {
			if ( ipr.NeedsPack() ) {
				sortedList.Add( ipr );
				// Cargo drones are also collected, together with their current request times, for
				// the reassignment below.
				if ( ipr is UnitPackReceiver && (ipr as UnitPackReceiver).unit is CargoDrone ) {
					if ( cargoDroneSubList == null ) {
						cargoDroneSubList = new List<CargoDrone>();
						packTimes = new List<int>();
					}
					cargoDroneSubList.Add( (ipr as UnitPackReceiver).unit as CargoDrone );
					packTimes.Add( (ipr as UnitPackReceiver).GetPackRequestTime() );
				}
			}
		}
		// Reorder receivers such that the cargo drones with the lowest store get the earliest request times
		if ( cargoDroneSubList != null ) {
			// The two lists are sorted independently and then zipped: drones by energyStore from
			// highest to lowest, and times from earliest to latest. The set of request times stays
			// the same; only which drone holds which time changes. For example, stores 8 and 3
			// with times 50 and 40 leave the drone storing 8 at 40 and the one storing 3 at 50.
			cargoDroneSubList.Sort( 
				delegate( CargoDrone cd1, CargoDrone cd2 ) {
					if ( cd1.energyStore > cd2.energyStore )
						return -1;
					else if ( cd1.energyStore < cd2.energyStore )
						return 1;
					return 0;
				}
			);
			packTimes.Sort(
				delegate( int t1, int t2 ) {
					return t1 - t2;
				}
			);
			int index = 0;
			foreach( CargoDrone cd in cargoDroneSubList ) {
				// This runs before sortedList is sorted, so the main ordering already uses the
				// reassigned times.
				cd.packReceiver.SetPackRequestTime( packTimes[index] );
        index++;
      }
    }
    // LandUnitManager entries use their land pack request time and UID; all other entries use the
    // IPackReceiver values. Two entries with time 10 and UIDs 7 and 4 sort with UID 4 first.
    sortedList.Sort( 
			delegate( object um1, object um2 ) {
				int um1_time = um1 is LandUnitManager ? (um1 as LandUnitManager).GetLandPackRequestTime() : (um1 as IPackReceiver).GetPackRequestTime();
				int um2_time = um2 is LandUnitManager ? (um2 as LandUnitManager).GetLandPackRequestTime() : (um2 as IPackReceiver).GetPackRequestTime();
				int um1_uid = um1 is LandUnitManager ? (um1 as LandUnitManager).UID : (um1 as IPackReceiver).GetUID();
				int um2_uid = um2 is LandUnitManager ? (um2 as LandUnitManager).UID : (um2 as IPackReceiver).GetUID();
				int val = um1_time - um2_time;
				if ( val == 0 ) {
					if ( um1_uid > um2_uid )
						return 1;
					else if ( um1_uid < um2_uid )
						return -1;
					return 0;
				}
				return val;
			}
		);
		bool discard;
		foreach ( object irc in sortedList ) {
			if ( irc is LandUnitManager )
				continue;
			bool ret = DispatchPack( irc as IPackReceiver, out discard );
		}
	}

  /// Handles the dispatch work for packs, doesn't work for land units.
	bool DispatchPack( IPackReceiver pr, out bool connectedToGlobalEnergy ) {
		// Among the receiver's paths, picks the shortest whose source has at least 1 energy
		// available, skipping the port paths that the rules below exclude, and asks that source to
		// dispatch along it. Returns false when no path qualifies. connectedToGlobalEnergy reports
		// whether any path starts at an energy mine or land energy mine, even a path that is not
		// chosen.
		float shortestDistance = float.MaxValue;
		IPackSource psx = null;
		List<PackPath> paths = pr.GetPaths();
		PackPath bestPath = null;
		connectedToGlobalEnergy = false;
		foreach ( PackPath pp in paths ) {
			if ( (pp.startUnit as PackSource).owner is PortModule && pp.endUnit is CommandModulePackReceiver && ((pp.endUnit as CommandModulePackReceiver).commandModule as CommandModule).HasPort( true ) && !((pp.startUnit as PackSource).owner as PortModule).isBuilding ) {
				// A finished port only dispatches packs to the HQ while it holds more energy than the HQ
				float portEnergy = ((pp.startUnit as PackSource).owner as PortModule).commandModule.energyStore;
				float hqEnergy = (pp.endUnit as CommandModulePackReceiver).commandModule.energyStore + (pp.endUnit as CommandModulePackReceiver).commandModule.packReceiverModule.assignedPacks;
				// For example, a port holding 10 that faces an HQ with 8 stored plus 1 assigned is
				// skipped, because 10 <= 10; with 11 the port may dispatch.
				if ( portEnergy <= hqEnergy + 1 )
					continue;
			}
			if ( (pp.startUnit as PackSource).owner is PortModule && pp.endUnit is CommandModulePackReceiver && ((pp.endUnit as CommandModulePackReceiver).commandModule as CommandModule).IsConnectedToEnergyMine() ) {
				// Ports never dispatch to HQ when HQ is connected to global energy
				continue;
			}
			if ( (pp.startUnit as PackSource).owner is PortModule && pp.endUnit is UnitPackReceiver && ((pp.endUnit as UnitPackReceiver).GetOwner() as UnitManager).IsConnectedToEnergyMine() ) {
				// Ports never dispatch to Ships when Ship is connected to global energy
        continue;
			}
			if ( (pp.startUnit as PackSource).owner is EnergyMine || (pp.startUnit as PackSource).owner is LandEnergyMine ) {
				// Energy Mines with non-zero pack store mark the destination as connected to global energy due to this energy ignoring the global energy cap
				connectedToGlobalEnergy = true;
      }
			// Sources below 1 available energy are never chosen. When distances tie, the first
			// path found is kept, since only a strictly shorter path replaces it.
			if ( pp.startUnit.AvailableEnergy() >= 1 ) {
				float d = pp.GetDistance();
				if ( d < shortestDistance ) {
					psx = pp.startUnit;
					bestPath = pp;
					shortestDistance = d;
				}
			}
			else {
				// Debug logging traces path choice for LandRelay receivers only.
				if ( pr.GetOwner() is LandRelay ) {
					Debug.Log( "Path from " + (pp.startUnit as PackSource).owner + " pointed to zero energy source for " + (pr.GetOwner() as UnitManager).gameSpaceY );
        }
			}
		}
		if ( 	psx != null ) {
			if ( pr.GetOwner() is LandRelay ) {
				Debug.Log( "Chosen Dispatcher for " + (pr.GetOwner() as UnitManager).gameSpaceY + " : " + (bestPath.startUnit as PackSource).owner );
			}
			psx.DispatchPack( pr, bestPath );
			return true;
		}
		return false;
	}

	/// <summary>
	/// Game time from simulation steps at 30 per second; updateCount 3765 is 125.5 seconds and
	/// shows "2:05.5".
	/// </summary>
	public string GetCurrentGameTimeString() {
		return GetTimeString( updateCount / 30.0f );
	}

	/// <summary>
	/// Splits the time into whole seconds and tenths. With showFrac the seconds are zero-padded, as
	/// in "04.5". Without it any tenth rounds the seconds up, so 4.5 gives "5" and 4.0 gives "4".
	/// </summary>
	public static string GetTimeStringSeconds( float sec, bool showFrac = true ) {
		int seconds = (int)sec;
		int partialSeconds = (int)((sec - (int)sec) * 10.0f);
		if ( showFrac ) {
			return String.Format("{0:D2}.{1:D}", seconds, partialSeconds);
		} else {
			if ( partialSeconds > 0 )
				seconds++;
			return String.Format("{0:D}", seconds);
		}
	}

	/// <summary>
	/// Splits seconds into hours, minutes, seconds and tenths by truncation. Under an hour the
	/// format is "m:ss.t", otherwise "h:mm:ss.t". onlySec gives "m:ss" without the hours, so 3725
	/// seconds shows as "2:05".
	/// </summary>
	public static string GetTimeString( float sec, bool onlySec = false ) {
		int hours = (int)(sec / 3600.0f);
		int minutes = (int)((sec - hours * 3600) / 60.0f);
		int seconds = (int)(sec - hours * 3600 - minutes * 60);
		int partialSeconds = (int)((sec - (int)sec) * 10.0f);
		if ( onlySec ) {
			return String.Format("{0:D}:{1:D2}", minutes, seconds);
		}
		if ( hours == 0 ) {
			return String.Format("{0:D}:{1:D2}.{2:D}", minutes, seconds, partialSeconds);
		}
		return String.Format("{0:D}:{1:D2}:{2:D2}.{3:D}", hours, minutes, seconds, partialSeconds);
	}
	/// <summary>
	/// Same split without tenths: 125.5 gives "2:05" and 3725 gives "1:02:05".
	/// </summary>
	public static string GetTimeStringNoFrac( float sec ) {
		int hours = (int)(sec / 3600.0f);
		int minutes = (int)((sec - hours * 3600) / 60.0f);
		int seconds = (int)(sec - hours * 3600 - minutes * 60);
		int partialSeconds = (int)((sec - (int)sec) * 10.0f);
		if ( hours == 0 ) {
			return String.Format("{0:D}:{1:D2}", minutes, seconds);
		}
		return String.Format("{0:D}:{1:D2}:{2:D2}", hours, minutes, seconds);
	}


	/// <summary>
	/// Builds the editor preview. It cancels current UI actions, hides edit handles and
	/// invisibility indicators, renders the whole map through GetScreenShotTexture with preview
	/// set, and then turns the indicators back on.
	/// </summary>
	public Texture2D GetPreviewTexture( float zoom = 1 ) {
		// Cancel all ui
		gameControls.Cancel(false);
		foreach( CommonUnit cu in commonUnits ) {
			cu.TemporaryHideEditHandle();
		}
		foreach( UnitManager um in units ) {
			if ( um.invisibleIndicator != null ) {
				um.invisibleIndicator.SetActive( false );
			}
		}

		Texture2D ret = GetScreenShotTexture( true, zoom, true );

		foreach( UnitManager um in units ) {
			if ( um.invisibleIndicator != null ) {
				um.invisibleIndicator.SetActive( true );
			}
		}

		return ret;
	}

	/// <summary>
	/// Renders the full map like GetScreenShotTexture, but with the background camera at (512,
	/// 512), the particle camera rendered after the main and range cameras, and the field
	/// visibility left unchanged.
	/// </summary>
	public Texture2D GetPreviewTextureOLD( float zoom = 1 ) {
		Texture2D ret;

		// Set scene and camera correctly for full render
		Vector3 savedMainScenePosition = mainCamera.transform.position;
		float savedMainSceneOrtho = mainCamera.orthographicSize;
		float savedMainSceneAspect = mainCamera.aspect;
		Vector3 savedBackScenePosition = backgroundCamera.transform.position;
		float savedBackSceneOrtho = backgroundCamera.orthographicSize;
		float savedBackSceneAspect = backgroundCamera.aspect;
		
		float minGameDim = GAMESPACE_HEIGHT < GAMESPACE_WIDTH ? (float)GAMESPACE_HEIGHT : (float)GAMESPACE_WIDTH;

		mainCamera.transform.position = new Vector3( (float)(GAMESPACE_WIDTH/2), (float)(GAMESPACE_HEIGHT/2), savedMainScenePosition.z );
		// The orthographic size is half the map height, so the whole map height fits the render
		// texture.
		mainCamera.orthographicSize = (float)(GAMESPACE_HEIGHT / 2);
		
		backgroundCamera.transform.position = new Vector3( 512, 512, -1000);
		backgroundCamera.orthographicSize = 288;

		plasmaCamera.transform.position = mainCamera.transform.position;
		plasmaCamera.orthographicSize = mainCamera.orthographicSize;

		rangeIndicatorCamera.transform.position = mainCamera.transform.position;
		rangeIndicatorCamera.orthographicSize = mainCamera.orthographicSize;

		particleCamera.transform.position = mainCamera.transform.position;
		particleCamera.orthographicSize = mainCamera.orthographicSize;
		
		landCamera.transform.position = mainCamera.transform.position;
		landCamera.orthographicSize = mainCamera.orthographicSize;

		RenderTexture rt = new RenderTexture( (int)(GAMESPACE_WIDTH * zoom), (int)(GAMESPACE_HEIGHT * zoom), 24 );
		mainCamera.targetTexture = rt;
		backgroundCamera.targetTexture = rt;
		plasmaCamera.targetTexture = rt;
		rangeIndicatorCamera.targetTexture = rt;
		particleCamera.targetTexture = rt;
		landCamera.targetTexture = rt;

		ret = new Texture2D( (int)(GAMESPACE_WIDTH * zoom), (int)(GAMESPACE_HEIGHT * zoom), TextureFormat.RGB24, false );
		ret.wrapMode = TextureWrapMode.Clamp;
		ret.filterMode = FilterMode.Trilinear;
		
		backgroundCamera.Render();
		plasmaCamera.Render();
		landCamera.Render();
		mainCamera.Render();
		rangeIndicatorCamera.Render();
		particleCamera.Render();
		
		RenderTexture.active = rt;
		ret.ReadPixels(new Rect(0, 0, (int)(GAMESPACE_WIDTH * zoom), (int)(GAMESPACE_HEIGHT * zoom)), 0, 0);
		
		// Restore the main screen cameras here!
		mainCamera.targetTexture = null;
		backgroundCamera.targetTexture = null;
		plasmaCamera.targetTexture = null;
		rangeIndicatorCamera.targetTexture = null;
		particleCamera.targetTexture = null;
		landCamera.targetTexture = null;

		RenderTexture.active = null; // added to avoid errors 
		UnityEngine.Object.Destroy(rt);
		
		mainCamera.transform.position = savedMainScenePosition;
		mainCamera.orthographicSize = savedMainSceneOrtho;
		mainCamera.aspect = savedMainSceneAspect;
		mainCamera.ResetAspect();
		
		backgroundCamera.transform.position = savedBackScenePosition;
		backgroundCamera.orthographicSize = savedBackSceneOrtho;
		backgroundCamera.aspect = savedBackSceneAspect;
		backgroundCamera.ResetAspect();
		
		plasmaCamera.transform.position = savedMainScenePosition;
		plasmaCamera.orthographicSize = savedMainSceneOrtho;
		plasmaCamera.aspect = savedMainSceneAspect;
		plasmaCamera.ResetAspect();
		
		rangeIndicatorCamera.transform.position = savedMainScenePosition;
		rangeIndicatorCamera.orthographicSize = savedMainSceneOrtho;
		rangeIndicatorCamera.aspect = savedMainSceneAspect;
		rangeIndicatorCamera.ResetAspect();
		
		particleCamera.transform.position = savedMainScenePosition;
		particleCamera.orthographicSize = savedMainSceneOrtho;
		particleCamera.aspect = savedMainSceneAspect;
		particleCamera.ResetAspect();
		
		landCamera.transform.position = savedMainScenePosition;
		landCamera.orthographicSize = savedMainSceneOrtho;
		landCamera.aspect = savedMainSceneAspect;
		landCamera.ResetAspect();
		
		ret.Apply();
		return ret;
	}

	/// <summary>
	/// Overload that passes preview as false.
	/// </summary>
	public Texture2D GetScreenShotTexture( bool fullMap, float zoom = 1 ) {
		return GetScreenShotTexture( fullMap, zoom, false );
	}

	/// <summary>
	/// With fullMap false, copies the current screen at screen size. With fullMap true, it hides
	/// fields, points every layer camera at the map centre with half the map height as size,
	/// renders them in turn into one render texture of map size times zoom, reads that into a new
	/// RGB24 texture, and restores the cameras and fields. A 2000 x 2000 map at zoom 0.5 gives 1000
	/// x 1000. The caller must destroy the returned texture, as TakeScreenShot does.
	/// </summary>
	public Texture2D GetScreenShotTexture( bool fullMap, float zoom, bool preview ) {
		Texture2D ret = null;
		// ReadPixels copies from whatever render target is active at the moment of the call.
		if ( fullMap == false ) {
			int w = Screen.width;
			int h = Screen.height;
			ret = new Texture2D( w, h, TextureFormat.RGB24, false );
			ret.ReadPixels( new Rect(0, 0, w, h), 0, 0);
			ret.Apply();
		} else {
			// Fields are hidden for the render, and their previous visibility is restored at the
			// end.
			bool savedFieldsVisible = gameControls.fieldsVisible;
			if ( savedFieldsVisible )
				gameControls.fieldsVisible = false;

			// Set scene and camera correctly for full render
			Vector3 savedMainScenePosition = mainCamera.transform.position;
			float savedMainSceneOrtho = mainCamera.orthographicSize;
			float savedMainSceneAspect = mainCamera.aspect;
			Vector3 savedBackScenePosition = backgroundCamera.transform.position;
			float savedBackSceneOrtho = backgroundCamera.orthographicSize;
			float savedBackSceneAspect = backgroundCamera.aspect;
			
			float minGameDim = GAMESPACE_HEIGHT < GAMESPACE_WIDTH ? (float)GAMESPACE_HEIGHT : (float)GAMESPACE_WIDTH;
			
			mainCamera.transform.position = new Vector3( (float)(GAMESPACE_WIDTH/2), (float)(GAMESPACE_HEIGHT/2), savedMainScenePosition.z );
			mainCamera.orthographicSize = (float)(GAMESPACE_HEIGHT / 2);
			
			backgroundCamera.transform.position = new Vector3( 1024, 512, -1000);
			backgroundCamera.orthographicSize = 288;

			plasmaCamera.transform.position = mainCamera.transform.position;
			plasmaCamera.orthographicSize = mainCamera.orthographicSize;

			rangeIndicatorCamera.transform.position = mainCamera.transform.position;
			rangeIndicatorCamera.orthographicSize = mainCamera.orthographicSize;

			particleCamera.transform.position = mainCamera.transform.position;
			particleCamera.orthographicSize = mainCamera.orthographicSize;
			
			landCamera.transform.position = mainCamera.transform.position;
			landCamera.orthographicSize = mainCamera.orthographicSize;

			RenderTexture rt = new RenderTexture( (int)(GAMESPACE_WIDTH * zoom), (int)(GAMESPACE_HEIGHT * zoom), 24 );
			mainCamera.targetTexture = rt;
			backgroundCamera.targetTexture = rt;
			plasmaCamera.targetTexture = rt;
			rangeIndicatorCamera.targetTexture = rt;
			particleCamera.targetTexture = rt;
			landCamera.targetTexture = rt;

			ret = new Texture2D( (int)(GAMESPACE_WIDTH * zoom), (int)(GAMESPACE_HEIGHT * zoom), TextureFormat.RGB24, false );
			ret.wrapMode = TextureWrapMode.Clamp;
			ret.filterMode = FilterMode.Trilinear;
			
			backgroundCamera.Render();
			plasmaCamera.Render();
			landCamera.Render();
			// The particle renderer receives the output size and zoom before the particle camera
			// renders.
			particleCamera.GetComponent<ParticleRenderer>().SetData( (int)(GAMESPACE_WIDTH * zoom), (int)(GAMESPACE_HEIGHT * zoom), zoom );
			particleCamera.Render();
			mainCamera.Render();
			rangeIndicatorCamera.Render();
			
			RenderTexture.active = rt;
			ret.ReadPixels(new Rect(0, 0, (int)(GAMESPACE_WIDTH * zoom), (int)(GAMESPACE_HEIGHT * zoom)), 0, 0);
			
			// Restore the main screen cameras here!
			mainCamera.targetTexture = null;
			backgroundCamera.targetTexture = null;
			plasmaCamera.targetTexture = null;
			rangeIndicatorCamera.targetTexture = null;
			particleCamera.targetTexture = null;
			landCamera.targetTexture = null;

			RenderTexture.active = null; // added to avoid errors 
			UnityEngine.Object.Destroy(rt);
			
			mainCamera.transform.position = savedMainScenePosition;
			mainCamera.orthographicSize = savedMainSceneOrtho;
			mainCamera.aspect = savedMainSceneAspect;
			mainCamera.ResetAspect();
			
			backgroundCamera.transform.position = savedBackScenePosition;
			backgroundCamera.orthographicSize = savedBackSceneOrtho;
			backgroundCamera.aspect = savedBackSceneAspect;
			backgroundCamera.ResetAspect();
			
			// The layer cameras are put back to the main camera's saved position and size, not to
			// values saved for each of them.
			plasmaCamera.transform.position = savedMainScenePosition;
			plasmaCamera.orthographicSize = savedMainSceneOrtho;
			plasmaCamera.aspect = savedMainSceneAspect;
			plasmaCamera.ResetAspect();
			
			rangeIndicatorCamera.transform.position = savedMainScenePosition;
			rangeIndicatorCamera.orthographicSize = savedMainSceneOrtho;
			rangeIndicatorCamera.aspect = savedMainSceneAspect;
			rangeIndicatorCamera.ResetAspect();
			
			particleCamera.transform.position = savedMainScenePosition;
			particleCamera.orthographicSize = savedMainSceneOrtho;
			particleCamera.aspect = savedMainSceneAspect;
			particleCamera.ResetAspect();
			
			landCamera.transform.position = savedMainScenePosition;
			landCamera.orthographicSize = savedMainSceneOrtho;
			landCamera.aspect = savedMainSceneAspect;
			landCamera.ResetAspect();

			gameControls.fieldsVisible = savedFieldsVisible;
		}
		return ret;
	}

	/// <summary>
	/// Encodes the screen or full-map texture as a JPEG at quality 85, destroys the texture right
	/// after encoding, and writes the bytes to the file name FileManager provides. A null encoder
	/// result is only logged.
	/// </summary>
	public void TakeScreenShot( bool fullMap ) {
		Texture2D tscr = GetScreenShotTexture( fullMap );
		if ( tscr != null ) {
			JPGEncoder jpf = new JPGEncoder( tscr, 85 );
			byte[] bd = jpf.GetBytes();
			UnityEngine.Object.DestroyImmediate( tscr );
			if ( bd != null )
				File.WriteAllBytes(FileManager.GetScreenShotFileName(), bd);
			else
				Debug.Log( "Null Screenshot data" );
		}
	}

  /// <summary>
  ///  Increments and returns the currentUID.  This keeps UIDs on the
	///  same consecutive integer range during a given mission.  This is needed
	///  for deterministic replays.
  /// </summary>
  /// <returns>
  ///  Returns a unique and deterministic id
  /// </returns>
	public int GetNextGUID() {
		// For example, at int.MaxValue the counter jumps to 1000000000; this call returns
		// 1000000000 and the next returns 1000000001.
		if ( currentUID == int.MaxValue ) {
			// Reset UID pool to 1000000000
			currentUID = 1000000000;
		}
		return currentUID++;
	}
	
	/// <summary>
	/// Scales RandDouble to an int. With randSeed 1, the next call returns 16807.
	/// </summary>
	public int Rand() {
		return (int)(RandDouble()*2147483647);
	}

  /// <summary>
  /// Advances the seed and returns a value between 0 and 1.
	/// 
	/// Object calling Rand() must be deterministic, as the randSeed is embedded
	/// in the saved file.
  /// </summary>
  public double RandDouble() {
    // Multiplicative congruential step: multiply by 16807 and keep the remainder modulo
    // 2147483647. Seed 1 becomes 16807, and the result is 16807 / 2147483647, about 0.0000078,
    // plus the small constant offset.
    randSeed = ((randSeed * 16807) % 2147483647);
    return ((randSeed / 2147483647.0) + 0.000000000233);
  }

  /// <summary>
  /// Single-precision form of RandDouble; it advances randSeed in the same way.
  /// </summary>
  public float RandFloat()
  {
    return (float)this.RandDouble();
  }

  /// <summary>
  /// Applies the same step to a value the caller supplies. randSeed is neither read nor changed, so
  /// the result depends only on i; an input of 1 returns about 0.0000078.
  /// </summary>
  public double RandDoubleInput(double i)
  {
    i = ((i * 16807) % 2147483647);
    return ((i / 2147483647.0) + 0.000000000233);
  }

	/// <summary>
	/// Private UID-to-object tables, separate from the public unitUIDTable and moduleUIDTable. Each
	/// Clear method swaps in a new empty dictionary.
	/// </summary>
	private Dictionary<int, UnitManager>	unitUIDTableLoad = new Dictionary<int, UnitManager>();
	private Dictionary<int, Module>	moduleUIDTableLoad = new Dictionary<int, Module>();

	/// <summary>
	/// An unknown UID returns null rather than throwing.
	/// </summary>
	public UnitManager GetUnitByUID( int UID ) {
		UnitManager ret = null;
		unitUIDTableLoad.TryGetValue( UID, out ret );
		return ret;
	}
	/// <summary>
	/// Setting a UID that is already present overwrites the earlier entry.
	/// </summary>
	public void SetUnitByUID( int UID, UnitManager m ) {
		unitUIDTableLoad[UID] = m;
	}
	public void ClearUnitUIDTable() {
		unitUIDTableLoad = new Dictionary<int, UnitManager>();
	}
	public Module GetModuleByUID( int UID ) {
		Module ret = null;
		moduleUIDTableLoad.TryGetValue( UID, out ret );
		return ret;
	}
	public void SetModuleByUID( int UID, Module m ) {
		moduleUIDTableLoad[UID] = m;
	}
	public void ClearModuleUIDTable() {
		moduleUIDTableLoad = new Dictionary<int, Module>();
	}

  /// <summary>
  /// Clears the static instance, so code checking GameSpace.instance finds no active space once
  /// this component is disabled.
  /// </summary>
  public void OnDisable() {
    Debug.Log("GameSpace disabled");
    GameSpace.instance = null;
    return;
  }

	/// <summary>
	/// Mission launch categories. HEAP changes the save key (see GetGUIDForSave), and LeaveGame
	/// passes the value back to the main menu.
	/// </summary>
	public enum CATEGORY {
		STORY,
		INCEPTION,
		SIMULACRUM,
		HEAP,
		EDITOR,
		NONE
	}

	/// <summary>
	/// Win conditions evaluated in CheckForMissionCompletion; CUSTOM has no check there.
	/// </summary>
	public enum GAME_GOAL {
		DESTROY_ENEMIES,
		TOTAL_DESTRUCTION,
		PERCENT_MIRE,
		CUSTOM,
		COLLECT_ITEMS
	}
}
