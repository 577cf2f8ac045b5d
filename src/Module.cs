using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NBT.Tags;

public class Module : MonoBehaviour {
	//Unique ID of the module
	[System.NonSerialized]
	public int UID;
	
	//Cost to build a module
	[System.NonSerialized]
	public int BUILD_COST=3;
	//Rate module can be built
	[System.NonSerialized]
	public float BUILD_RATE=(float)1f/15f;
	
	// Sprite Renderer for module
	private SpriteRenderer spriteRenderer;
	private tk2dSprite tkSprite;
	
	// Hull Sections that this module occupies
	[System.NonSerialized]
	public HullSection[] footprintParticles;
	[System.NonSerialized]
	public int anchorCellX=0;
	[System.NonSerialized]
	public int anchorCellY=0;
	
	//Dimensions of module in hull sections
	[System.NonSerialized]
	public int footprintWidth=3;
	[System.NonSerialized]
	public int footprintHeight=3;
	
	//Number of game updates the module has run
	protected int updateCount = 0;
	
	//Whether module follows the position and rotation of its hull sections
	[System.NonSerialized]
	public bool followHull = true;
	
	//Amount of ammo a module charges per update
	[System.NonSerialized]
	public float AMMO_CHARGE_RATE=1;
	//Enemy Module?
	private bool _enemy = false;
	public virtual bool enemy { get { return _enemy; } set { _enemy=value; } }
	//Maximum capacity for ammo
	[System.NonSerialized]
	public float MAX_AMMO=3;
	//Destroyed module?
	[System.NonSerialized]
	public bool dead=false;
	
	//Amount of ammo module has
	[System.NonSerialized]
	public float ammo=0;
	//Module health
	[System.NonSerialized]
	public float health=1;
	//Module's full health value
	[System.NonSerialized]
	public float MAX_HEALTH = 1;
	
	//Temporary value for determining power networks
	[System.NonSerialized]
	public int tmpPowerNetworkID = 0;
	
	//Selection graphic appears when module is selected
	private GameObject selectionIndicator;
	
	//Ammo and build bars
	private Bar ammoBar;
	public bool hasAmmoBar=true;
	private Bar buildBar;
	public bool hasBuildBar=true;
	
	//Is the module still being built?
	public virtual bool isBuilding {
		get { return _isBuilding; }
		set {
			_isBuilding = value;
			if(!_isBuilding) {
				if(spriteRenderer != null) spriteRenderer.color = new Color(1,1,1,1);
				if(tkSprite != null) {
					tkSprite.color = new Color(1,1,1,1);
				}
			}
			else {
				// Half alpha marks a module still under construction.
				if(spriteRenderer != null) spriteRenderer.color = new Color(1,1,1,0.5f);
				if(tkSprite != null) {
					 tkSprite.color = new Color(1,1,1,0.5f);
				}
			}
		}
	}
	private bool _isBuilding=true;
	//Amount built so far
	[System.NonSerialized]
	public float builtAmt=0;
	//Controls whether the module is the selected module.
	public virtual bool selected { 
		get { return _selected; }
		set {
			_selected = value;
			if(_selected) {
				GameSpace.instance.gameControls.selectedModule = this;
			}
			else {
				// Only clear the shared selection if it still points here, so deselecting this
				// module never clears another's selection.
				if(GameSpace.instance.gameControls.selectedModule == this) {
					GameSpace.instance.gameControls.selectedModule = null;
				}
			}
		}
	}
	private bool _selected = false;
	//Command Module this belongs to
	[System.NonSerialized]
	public CommandModule commandModule = null;
	//Ship Plan
		[System.NonSerialized]
		public ShipPlan shipPlan;
	//Path connection distance for possible power connectors
	public static float POWER_PATH_CONNECT_DIST = 35 * GameSpace.GRID_SIZE;
		

	//Cell coords (hull section coords) of the module
	public int cellX {
		get {
			// The int cast truncates toward zero, so positions between -GRID_SIZE and 0 map to
			// cell 0, not -1.
			return (int) (transform.position.x / GameSpace.GRID_SIZE); 
		}
	}
	
	public int cellY {
		get {
			return (int) (transform.position.y / GameSpace.GRID_SIZE); 
		}
	}

	public int moduleGridX {
		get {
			return (int) (transform.position.x / (GameSpace.GRID_SIZE * GameSpace.GRID_MODULECELLSIZE)); 
		}
	}
	
	public int moduleGridY {
		get {
			return (int) (transform.position.y / (GameSpace.GRID_SIZE * GameSpace.GRID_MODULECELLSIZE)); 
		}
	}

	public bool overLand {
		get {
			int cellx = cellX;
			int celly = cellY;
			// Cells outside the grid count as not over land. Inside it, the land data is indexed
			// row-major by GRID_WIDTH.
			if(cellx < 0 || celly < 0 || cellx >= GameSpace.GRID_WIDTH || celly >= GameSpace.GRID_HEIGHT) return false;
			return Land.instance.landData[cellx + (celly*GameSpace.GRID_WIDTH)] != 0;
		}
	}

	/// <summary>
	/// Creates an instance of a module GameObject and returns it.
	/// </summary>
	/// <returns>The module.</returns>
	/// <param name="type">Type.</param>
	public static GameObject CreateModule(string type) {
		GameObject obj = null;

		// Types are matched against the ModuleType names. An unknown type is logged and returns
		// null, so callers must handle null.
		if(type == ShipPlan.ModuleType.COMMAND.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleCommandPrefab);
			obj.name = "CommandModule";
		}
		else if(type == ShipPlan.ModuleType.CANNON.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleCannonPrefab);
			obj.name = "CannonModule";
		}
		else if(type == ShipPlan.ModuleType.PARTICLEBEAM.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleParticleBeamPrefab);
			obj.name = "ParticleBeamModule";
		}
		else if(type == ShipPlan.ModuleType.MISSILELAUNCHER.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleMissileLauncherPrefab);
			obj.name = "MissileLauncherModule";
		}
		else if(type == ShipPlan.ModuleType.SPACE.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleSpacePrefab);
			obj.name = "SpaceModule";
		}
		else if(type == ShipPlan.ModuleType.DISCHARGE.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleDischargePrefab);
			obj.name = "DischargeModule";
		}
		else if(type == ShipPlan.ModuleType.ENGINE.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleEnginePrefab);
			obj.name = "EngineModule";
		}
		else if(type == ShipPlan.ModuleType.TANK.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleTankPrefab);
			obj.name = "TankModule";
		}
		else if(type == ShipPlan.ModuleType.CARGODRONE.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleCargoDronePrefab);
			obj.name = "CargoDroneModule";
		}
		else if(type == ShipPlan.ModuleType.PORT.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.modulePortPrefab);
			obj.name = "PortModule";
		}
		else if(type == ShipPlan.ModuleType.LATHE.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleLathePrefab);
			obj.name = "LatheModule";
		}
		else if(type == ShipPlan.ModuleType.FIGHTERBASE.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleFighterBasePrefab);
			obj.name = "FighterBaseModule";
		}
		else if(type == ShipPlan.ModuleType.PARTICLEMAKER.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleParticleMakerPrefab);
			obj.name = "ParticleMakerModule";
		}
		else if(type == ShipPlan.ModuleType.SHIELD.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleShieldPrefab);
			obj.name = "ShieldModule";
		}
		else if(type == ShipPlan.ModuleType.INFECTOR.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleInfectorPrefab);
			obj.name = "InfectorModule";
		}
		else if(type == ShipPlan.ModuleType.REACTOR.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleReactorPrefab);
			obj.name = "ReactorModule";
		}
		else if(type == ShipPlan.ModuleType.HEADQUARTERS.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleHeadquartersPrefab);
			obj.name = "HeadquartersModule";
		}
		else if(type == ShipPlan.ModuleType.PARTICLEGRABBER.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleParticleGrabberPrefab);
			obj.name = "ParticleGrabberModule";
		}
		else if(type == ShipPlan.ModuleType.MK7.ToString()) {
			obj = (GameObject) GameObject.Instantiate(GameSpace.instance.moduleMK7Prefab);
			obj.name = "MK7Module";
		}
		else {
			obj=null;
			Debug.Log("UNKNOWN MODULE in Module.CreateModule!!! "+type);
		}
		return obj;		
	}
	
	/// <summary>
	/// Called on instantiation of module.
	/// </summary>	
	public virtual void Awake() {
		// Without a GameSpace the module keeps UID 0 and gets no sprite references, so isBuilding
		// changes no colour.
		if(GameSpace.instance == null) return;

		UID = GameSpace.instance.GetNextGUID();
        // An existing entry for this UID is kept rather than overwritten.
        if (!GameSpace.instance.moduleUIDTable.ContainsKey(UID)) {
            GameSpace.instance.moduleUIDTable[UID] = this;
        }
		spriteRenderer = GetComponent<SpriteRenderer> ();
		tkSprite = GetComponent<tk2dSprite>();
	}
	
	/// <summary>
	/// Common setup for modules. Sets hull sections, rotation.
	/// </summary>
	/// <param name="shipPlan">Ship plan.</param>
	/// <param name="anchorCellX">Anchor cell x.</param>
	/// <param name="anchorCellY">Anchor cell y.</param>
	public virtual void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY) {
		GameSpace.instance.modules.Add (this);
		this.anchorCellX = anchorCellX;
		this.anchorCellY = anchorCellY;
        isBuilding = true;
		this.shipPlan = shipPlan;

		// Row-major order, index = i + j*footprintWidth. For a 3x3 footprint, cell (2,1) is index
		// 5.
		footprintParticles = new HullSection[footprintWidth * footprintHeight];
		for(int j=0;j<footprintHeight;j++) {
			for(int i=0;i<footprintWidth;i++) {
				// The anchor plus the footprint must lie inside the hull section array. Empty
				// cells leave null entries, which CheckFootprint skips. If cell 0 is empty,
				// position and rotation fall back to the transform and to 0.
				HullSection particle = shipPlan.GetHullSections()[anchorCellX+i,anchorCellY+j];
				if(particle != null) {
					particle.occupyingModule = this;
					footprintParticles[i+(j*footprintWidth)] = particle;
				}
			}
		}
		if(followHull) {
			SetLocationAndRotation();
		}
		
		if(hasAmmoBar) {
			ammoBar = ((GameObject) GameObject.Instantiate(GameSpace.instance.barPrefab)).GetComponent<Bar>();
			// Integer arithmetic: a width of 3 gives a bar width of 6 and a local offset of
			// (-3,-3).
			ammoBar.width=footprintWidth*4/2;
			ammoBar.height=1;
			ammoBar.transform.parent=transform;
			ammoBar.transform.rotation=transform.rotation;
			ammoBar.transform.localPosition = new Vector3(-footprintWidth*4/2/2,-footprintWidth*4/2/2,-0.01f);
			ammoBar.GetComponent<SpriteRenderer>().color = new Color(1f,0,0);
		}
		if(hasBuildBar) {
			buildBar = ((GameObject) GameObject.Instantiate(GameSpace.instance.barPrefab)).GetComponent<Bar>();
			buildBar.width=footprintWidth*4/2;
			buildBar.height=1;
			buildBar.transform.parent=transform;
			buildBar.transform.rotation=transform.rotation;
			buildBar.transform.localPosition = new Vector3(-footprintWidth*4/2/2,-footprintWidth*4/2/2,-0.01f);
			buildBar.GetComponent<SpriteRenderer>().color = new Color(0,1f,0);
		}
	}
	
	/// <summary>
	/// Damages module by a specified amount.
	/// </summary>
	/// <returns><c>true</c> if the module was destroyed, <c>false</c> otherwise.</returns>
	/// <param name="amt">Amount.</param>
	public bool Damage(float amt) {
		health -= amt;
		// Health is clamped at 0. After death any further non-negative damage still returns true,
		// while DestroyModule does nothing.
		if(health <= 0) {
			health=0;
			DestroyModule();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Called every game update
	/// </summary>
	public virtual void GameUpdate() {
		if(dead) {
			return;
		}
		updateCount++;
		
		CheckFootprint();
		// CheckFootprint can call DestroyModule, which sets dead. Object.Destroy only takes effect
		// later, so return here to stop positioning and bar updates on a module that is already
		// torn down.
		if(dead) return;

		if(followHull) {
			SetLocationAndRotation();
		}
		if(buildBar != null) {
			// Once building ends the build bar is destroyed and nulled, so this branch runs only
			// once.
			if(isBuilding) {
				buildBar.SetValue(builtAmt,BUILD_COST);
			}
			else {
				Object.Destroy(buildBar.gameObject);
				buildBar=null;
			}
		}
		if(ammoBar != null) {
			// The ammo bar reads empty until the module is built.
			if(isBuilding) {
				ammoBar.SetValue(0,1);
			}
			else {
				ammoBar.SetValue(ammo,MAX_AMMO);
			}
		}
	}
	
	/// <summary>
	/// Sets the global position and rotation of the module to the hull
	/// </summary>
	public void SetLocationAndRotation() {
		transform.position = GetPosition();
		// GetRotation is in radians, and eulerAngles expects degrees.
		transform.eulerAngles=new Vector3(0,0,GetRotation()*Mathf.Rad2Deg);
	}
    
    /// <summary>
    /// This is relative to the command module's anchor, so commandModule must be set. A 3x3 module
    /// sharing that anchor gives (0,0), because 1.5 cells of half-width cancel the 1.5 offset.
    /// </summary>
    public Vector2 GetLocalPosition() {
        return new Vector2(
            (anchorCellX-commandModule.anchorCellX)*GameSpace.GRID_SIZE + footprintWidth*GameSpace.GRID_SIZE/2f - GameSpace.GRID_SIZE*1.5f,
            (anchorCellY-commandModule.anchorCellY)*GameSpace.GRID_SIZE + footprintHeight*GameSpace.GRID_SIZE/2f - GameSpace.GRID_SIZE*1.5f
        );
    }

	/// <summary>
	/// Monitors hull sections and manages module destruction if footprint damaged
	/// </summary>
	protected virtual void CheckFootprint() {
		if(footprintParticles == null) return;
		for(int i=0;i<footprintParticles.Length;i++) {
            HullSection particle = footprintParticles[i];
            if(particle != null) {
                // Losing any single occupied hull section destroys the whole module.
                if(particle.virtualParticle == null || particle.virtualParticle.dead) {
                    DestroyModule();
                    break;
                }
            }
        }
		
	}

	/// <summary>
	/// Gets the position of the module
	/// </summary>
	/// <returns>The position.</returns>
	public Vector3 GetPosition() {
		if(footprintParticles != null && footprintParticles.Length > 0) {
			// Hull section 0 is the footprint's corner cell. The centre is found by rotating the
			// corner-to-centre offset with the hull. For 3x3, dx = dy = GRID_SIZE, r =
			// √2·GRID_SIZE, and 45° is added to the hull rotation.
			float dx = (footprintWidth-1)/2f*GameSpace.GRID_SIZE;
			float dy = (footprintHeight-1)/2f*GameSpace.GRID_SIZE;
			float r = Mathf.Sqrt(dx*dx+dy*dy);
			float rot = GetRotation()+Mathf.Atan2(dy,dx);
			HullSection part = footprintParticles[0];
			if(part != null) {
				return new Vector3(part.position.x+Mathf.Cos(rot)*r,part.position.y+Mathf.Sin(rot)*r,part.commandModule.transform.position.z);
			}
			return transform.position;	
		}
		return transform.position;
	}

	/// <summary>
	/// Gets the rotation of the hull sections this module is associated with
	/// </summary>
	/// <returns>The rotation.</returns>
	private float GetRotation() {
		if(footprintParticles != null && footprintParticles.Length > 0) {
			HullSection notNullParticle = footprintParticles[0];
			if(notNullParticle != null) {
				return notNullParticle.rotation;
			}
			return 0;	
		}
		return 0;
	}
    
	/// <summary>
	/// Get amount of energy this module needs
	/// </summary>
	/// <returns>The power needed.</returns>
	public virtual float GetEnergyNeeded() {
		if(isBuilding) {
			return GetBuildEnergyAmt();
		}
		return GetAmmoEnergyAmt();
	}
	
	/// <summary>
	/// Gets the amount of ammo the module needs.
	/// </summary>
	/// <returns>The ammo energy amount.</returns>
	private float GetAmmoEnergyAmt() {
		// Charge at most AMMO_CHARGE_RATE, never more than the room left. With MAX_AMMO 3 and ammo
		// 2.5 this asks for 0.5.
		float spaceLeft = MAX_AMMO-ammo;
		return spaceLeft<AMMO_CHARGE_RATE?spaceLeft:AMMO_CHARGE_RATE;
	}

	/// <summary>
	/// Applies ammo energy.
	/// </summary>
	/// <param name="amt">Amount.</param>
	public virtual void ApplyAmmoEnergy(float amt) {
		ammo += amt;
		if(ammo >= MAX_AMMO) {
			ammo = MAX_AMMO;
		}
	}
	
	/// <summary>
	/// Gets amount of energy the module needs for building
	/// </summary>
	/// <returns>The build energy amount.</returns>
	private float GetBuildEnergyAmt() {
		// Example: BUILD_RATE is 1/15. With build upgrade level 2 and efficiency 0.5, the rate is
		// 1/15 + 1/30 = 0.1 per update, so BUILD_COST 3 takes 30 updates instead of 45. The final
		// step is cut to what is left.
		float spaceLeft = BUILD_COST-builtAmt;
		float basicBuildEfficiency = (UpgradeManager.instance.GetLevel(UpgradeManager.UpgradeType.BUILD) * UpgradeManager.instance.GetEfficiency(UpgradeManager.UpgradeType.BUILD));
		float buildRate = BUILD_RATE + basicBuildEfficiency/30f;
		return spaceLeft<buildRate?spaceLeft:buildRate;
	}

	/// <summary>
	/// Applies amount of energy for building
	/// </summary>
	/// <returns>True if finished building</returns>
	/// <param name="amt">Amount.</param>
	public bool ApplyBuildEnergy(float amt) {
		builtAmt += amt;
		// Clamp so the build bar never overshoots. Clearing isBuilding restores full opacity
		// before BuildComplete runs.
		if(builtAmt >= BUILD_COST) {
			builtAmt=BUILD_COST;
			isBuilding = false;
			BuildComplete();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Extra functionality for when a module is built
	/// </summary>
	public virtual void BuildComplete() {
		// The command module is excluded so it never reports to itself.
		if(commandModule != null && !(this is CommandModule)) {
			commandModule.ModuleBuilt(this);
		}
	}
	
	/// <summary>
	/// [Convenience Method] Gets the cell coords in the game world.
	/// </summary>
	/// <param name="cellX">Cell x coordinate</param>
	/// <param name="cellY">Cell y coordinate</param>
	public void GetGridCoords(out int cellX, out int cellY) {
		cellX = (int) (transform.position.x / GameSpace.GRID_SIZE);
		cellY = (int) (transform.position.y / GameSpace.GRID_SIZE);
	}
	
	/// <summary>
	/// Gets the grid cell of the module.
	/// </summary>
	/// <returns>The grid cell index.</returns>
	public int GetGridCell() {
		int cellx = (int) (transform.position.x / GameSpace.GRID_SIZE);
		int celly = (int) (transform.position.y / GameSpace.GRID_SIZE);
		int cellIndex = cellx + (celly*GameSpace.GRID_WIDTH);
		return cellIndex;
	}

	/// <summary>
	/// Destroy this module
	/// </summary>
	/// <param name="editMode">If true, does not spawn an explosion (debris animation).</param>
	public virtual void DestroyModule(bool editMode=false) {
        // Damage, CheckFootprint and outside callers can all reach this. The dead flag makes every
        // call after the first do nothing.
        if (dead) {
            return;
        }

		dead=true;
		// Routed through the property so gameControls drops its reference to this module.
		selected=false;
		// The command module is excluded so it never reports its own loss to itself.
		if(commandModule != null && !(this is CommandModule)) {
			commandModule.ModuleDestroyed(this);
		}
		GameSpace.instance.modules.Remove (this);
		if(!editMode) {
			// The explosion is taken from a pool at the module's position; edit-mode removal skips
			// it.
			GameSpace.instance.TKexplosionObjectPool.GetObject(transform.position,false);
		}
		if(footprintParticles != null) {
			for(int i=0;i<footprintParticles.Length;i++) {
				// Only release sections still pointing at this module, so another module that has
				// since taken a section keeps it.
				if(footprintParticles[i] != null && footprintParticles[i].occupyingModule == this) {
					footprintParticles[i].occupyingModule = null;
				}
			}
		}
        if (GameSpace.instance.moduleUIDTable.ContainsKey(UID)) {
            GameSpace.instance.moduleUIDTable.Remove(UID);
        }
		if(ammoBar != null) {
			Object.Destroy(ammoBar.gameObject);
		}
		if(buildBar != null) {
			Object.Destroy(buildBar.gameObject);
		}
		Object.Destroy(gameObject);
	}
	
	/// <summary>
	/// Gets the module by UID.
	/// </summary>
	/// <returns>The module by UID.</returns>
	/// <param name="UID">UID.</param>
	public static Module GetModuleByUID(int UID) {
		Module module=null;
		GameSpace.instance.moduleUIDTable.TryGetValue(UID,out module);
		return module;
	}
	
	/// <summary>
	/// Used when writing data
	/// </summary>
	/// <returns>The data name.</returns>
	public virtual string GetDataName() {
		return "Module";
	}
	
	/// <summary>
	/// Called when reading the module from a file
	/// </summary>
	/// <param name="tag">Tag.</param>
	public virtual void ReadData(Tag tag) {
        // Awake already registered this module under a fresh UID. Drop that entry before re-keying
        // under the saved UID. If another module already holds the saved UID, this one stays
        // unregistered.
        if (GameSpace.instance.moduleUIDTable.ContainsKey(UID)) {
            GameSpace.instance.moduleUIDTable.Remove(UID);
        }
		UID=tag["U"];
        if (!GameSpace.instance.moduleUIDTable.ContainsKey(UID)) {
            GameSpace.instance.moduleUIDTable[UID] = this;
        }
		updateCount=tag["uc"];

		health=tag["h"];
		// Any non-zero byte reads as true. Going through the property also sets the sprite alpha.
		isBuilding = tag["b"] == 0?false:true;
		transform.position=tag["p"];
		transform.rotation=tag["r"];
		enemy=tag["e"]==0?false:true;
		followHull = tag["fh"]==0?false:true;
		ammo = tag["a"];
		builtAmt = tag["ba"];
		// MAX_AMMO comes from the save, replacing the value the module type starts with.
		MAX_AMMO = tag["ma"];
		if(buildBar != null) {
			buildBar.SetValue(builtAmt,BUILD_COST);
		}
		if(ammoBar != null) {
			ammoBar.SetValue(ammo,MAX_AMMO);
		}
		if(((TagCompound)tag).Contains("cm")) {
			// The command module is looked up by its saved UID through GameSpace.
			commandModule = (CommandModule) GameSpace.instance.GetModuleByUID(tag["cm"]);
		}
		if(!(this is CommandModule)) {
			// footprintParticles may still be null at this point. GetPosition and GetRotation then
			// fall back to the position just loaded and rotation 0. ReadDataLate repeats this once
			// everything has been read.
			SetLocationAndRotation();
		}
	}

	/// <summary>
	/// Called when reading module after everything else is done reading.
	/// </summary>
	public virtual void ReadDataLate() {
		if(!(this is CommandModule)) {
			SetLocationAndRotation();
		}
	}
	
	/// <summary>
	/// Called when writing module to a file
	/// </summary>
	/// <returns>The data.</returns>
	public virtual TagCompound WriteData() {
		TagCompound tag = new TagCompound();
		// Keys are short and must match those read back in ReadData. The name comes from
		// GetDataName so subclasses can override it.
		tag.Add("n",new TagString(GetDataName()));
		tag.Add("U",new TagInt(UID));
		tag.Add("uc",new TagInt(updateCount));
		tag.Add("h",new TagFloat(health));
		tag.Add("b",new TagByte(isBuilding?(byte)1:(byte)0));
		tag.Add("p",new TagVector3(transform.position));
		tag.Add("r",new TagQuaternion(transform.rotation));
		tag.Add("e",new TagByte(enemy?(byte)1:(byte)0));
		tag.Add("fh",new TagByte(followHull?(byte)1:(byte)0));
		tag.Add("a",new TagFloat(ammo));
		tag.Add("ba",new TagFloat(builtAmt));
		tag.Add ("ax",new TagInt(anchorCellX));
		tag.Add ("ay",new TagInt(anchorCellY));
		tag.Add("ma",new TagFloat(MAX_AMMO));
		if(commandModule != null) {
			tag.Add ("cm",new TagInt(commandModule.UID));
		}
		else {
			// Only a command module is expected to lack "cm". Anything else is just logged and
			// saved without it.
			if(GetDataName() != ShipPlan.ModuleType.COMMAND.ToString())
				Debug.Log("Null command module in module: "+this);
		}
		return tag;
	}

}
