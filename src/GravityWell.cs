using UnityEngine;
using System.Collections.Generic;
using NBT;
using NBT.Tags;
using System;
using UnityEngine.UI;

public class GravityWell : UnitManager
{
	/// <summary>
	/// The point light is tinted to the emitter's side and turned on or off to follow
	/// GameSettings.pointLights.
	/// </summary>
	public Light light;
	public GameObject latheNoTargetGO; //indicator for being unable to be convered via lathe, usually because the the value attribute is not constant (more may be added as can targets becomes more complex)

	public GameObject latheFlipsGO; //lathe flips boolean indicator

	public EmitterController emitterController;

	private Text inGameText;

	[NonSerialized]
	public float terminationDistance;
	[NonSerialized]
	public int terminationTime;
	[NonSerialized]
	public int emitterTargetProbability;
	[NonSerialized]
	public int shipTargetProbability;
	[NonSerialized]
	public bool destroyAtEdge;
	[NonSerialized]
	public float createPlasmaProbability;

	#region INGAME PARTICLE ATTRIBUTES

	private int SCAN_COMMANDMODULE_DISTANCE = 50;

	[NonSerialized]
	public int R = 8; //field radius
	[NonSerialized]
	public float STRENGTH = 0.15f;
	/// <summary>
	/// Cell where the field was last deployed, or -1 when no field is present.
	/// </summary>
	private int fieldDeployedX = -1,
				 fieldDeployedY = -1;
	[NonSerialized]
	public float maxParticleSpeed = 0.75f; //max delta speed for a particle (speed change per frame at most), related to movement speed of particle

	[NonSerialized]
	public int targetProbability = 100, //percentage of particles created that are automatically targetted at the commandmodule
		recallRange = 25, //range from the command module to activate the "recall" behaviour for nearby particles
		stunnerWaveInitialDelay = 5400, //60*30 = 30 seconds
		stunnerWaveDelay = 60 * 60; //60*60 = 1 min

	[NonSerialized]
	public Particle.ParticleType particleType = Particle.ParticleType.FREE;
	[NonSerialized]
	public float particleHealth = 1; //health of particles created, not currently used
	[NonSerialized]
	public int minChainLength = 5, //minimum chain length of particles generated in a chain
		maxChainLength = 40; //maximum chain length of particles generated in a chain
    [NonSerialized]
    public float BOND_DISTANCE = 4, //bond distance of particles when chained, also used for multi-particle shapes
        BOND_STIFFNESS = 1, //stiffenss of bonds between chain particles, also used for multi-particle shapes
        SHAPE_SIZE = 4; //diameter of circles used in the BAR enemy type
    private int _productionInterval = 1;
    #endregion
	private bool deployed = false;
	private SimpleTKLoopAnimator animator;
	/// <summary>
	/// Assigning the enemy flag recolours the sprite at once. It is set in Awake, so the light must
	/// already be assigned by then.
	/// </summary>
	public override bool enemy { //overrides enemy boolean variable to update enemy state (color change etc.)
		get { return base.enemy; }
		set {
				base.enemy = value;
            SetColor();
        }
	}

	public int MAX_PARTICLE_COUNT = 700, //max number of particles created
				PARTICLE_RESERVE_COUNT = 100;

	/// <summary>
	/// The previous segment's particles, used to bond each new piece to the last one. The second is
	/// used only by the bottom rail of BAR.
	/// </summary>
	private Particle lastParticleCreated,
					lastParticleCreated2;//used to keep chain links chained to the previous one created
	private int currentChainLength, chainLengthCap;
	private bool _hot;
	private bool _hasField;
	private int _fieldType;

	[NonSerialized]
	public int stunnerWaveCount;

	[NonSerialized]
	public ENEMYPATTERN enemyPattern = ENEMYPATTERN.SINGLE;

	[NonSerialized]
	public string sMAX_PARTICLE_COUNT = "", //max particle count property for display
		sPRODUCTION_INTERVAL = "",//particle production interval as string
		sTERMINATION_DISTANCE = "",//particle termination distance as string
		sBOND_DISTANCE = "",//distance of the bonds created in linked emitter particles
		sBOND_STIFFNESS = "",//strength of the bonds created in linked emitter particles
		sMAX_CHAIN_LENGTH = "",//maximum length of chain that may be generated
		sMIN_CHAIN_LENGTH = "",//minimum length of chain that may be generated
		sSHAPE_SIZE = "";

	private bool fireStunnerWhenReady = false;

	public enum ENEMYPATTERN //the types of single particle enemy generation patterns available, if single is chosen, then the chain is generated as a chain of generators
	{
		SINGLE = 0, //single particle
		CHAIN = 1, //chain of particles
		BOX = 2,
		CENTI = 3,
		BAR = 4,
		WHEEL = 5,
		SEQUENCE = BOX
	}

	public bool hot {//hot emitters charge the particles up with an initial temperature boost
		get { return _hot; }
		set {
			_hot = value;
			SpriteRenderer sr = GetComponent<SpriteRenderer>();
			if (sr != null)
				sr.color = _hot ? new Color(255, 0, 0) : new Color(255, 255, 255);
		}
	}

	public bool hasField { 
		get { return _hasField; } 
		set { 
			_hasField = value; 
			DeployField (gameSpaceX, gameSpaceY, _hasField); 
        } 
	}

	/// <summary>
	/// Setting the interval also refreshes its display string.
	/// </summary>
	public int productionInterval {//the interval of particle generation
		get { return _productionInterval; }
		set {
			_productionInterval = value;
			float productionIntervalX;
			if (_productionInterval == 0)
				productionIntervalX = 0.35f; //do max speed
			else
				productionIntervalX = 1.25f - _productionInterval * 0.05f;

			if (productionIntervalX < 0.35f)
				productionIntervalX = 0.35f; //max speed
			sPRODUCTION_INTERVAL = _productionInterval.ToString();
		}
	}

	public int fieldType {
		get { return _fieldType; }
		set { _fieldType = value; }
	}

	public override bool latheCanTarget {
		get { return base.latheCanTarget; }
		set {
			base.latheCanTarget = value;
			if (latheCanTarget)
				latheNoTargetGO.SetActive(false);
			else
				latheNoTargetGO.SetActive(true);
		}
	}

	bool _latheFlips;

	public bool latheFlips { //update indicator "lathe flips" when latheFlips variable is changed via editor
		get { return _latheFlips; }
		set {
			_latheFlips = value;
			if (latheFlips)
				latheFlipsGO.SetActive(true);
			else
				latheFlipsGO.SetActive(false);
		}
	}

	/// <summary>
	/// maxHealth is set before base.Awake so the base setup sees a value of 1.
	/// </summary>
	public override void Awake()//emitter unit awake method)
	{
		maxHealth = 1; //max health low - only need to flip once
		base.Awake(); //invoke super awake

		moveable = false; //emitters should stay still for the moment.

		sMAX_PARTICLE_COUNT = MAX_PARTICLE_COUNT.ToString();

		sPRODUCTION_INTERVAL = productionInterval.ToString();
		sTERMINATION_DISTANCE = terminationDistance.ToString();
		sBOND_DISTANCE = BOND_DISTANCE.ToString();
		sBOND_STIFFNESS = BOND_STIFFNESS.ToString();
		sMAX_CHAIN_LENGTH = maxChainLength.ToString();
		sMIN_CHAIN_LENGTH = minChainLength.ToString();
		sSHAPE_SIZE = SHAPE_SIZE.ToString();

		GameSpace.instance.emitters.Add(this); //add to the gamespace emitters list

		latheCanTarget = true;
		maxParticleSpeed = GameSpace.instance.DEFAULT_MAX_DELTA;
		enemy = true; //look more like an enemy

		animator = GetComponent<SimpleTKLoopAnimator>();

		if (latheWeapon != null)
			latheWeapon.STRUC_BUILD_RATE = 1.0f / 15.0f;

		isBuilding = false; //emitters hidden from placing ship ability, nukes
		// isGoal is set only here, so an emitter that starts as the player's side is not marked as
		// a goal.
		if (enemy) //emitters count as enemy goals, set isGoal if they are enemy units
			isGoal = true;
	}

	public override void Start()
	{
		base.Start();

		SetColor();

		latheFireMode = LatheWeapon.FIRE_MODE.OTHER;
	}

	private void SetInGameText(string val)
	{
		if (inGameText == null)
		{
			inGameText = Instantiate(GameSpace.instance.inGameTextPrefab);
			inGameText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);

			inGameText.text = string.Empty;
			inGameText.color = Color.white;
		}

		inGameText.text = val;
	}

	public override void Update()
	{
		base.Update();

		if (inGameText != null)
			inGameText.rectTransform.localPosition = transform.position + new Vector3(0, 15, 0);
	}

	/// <summary>
	/// With latheFlips set, the unit is never destroyed by damage. When the base call returns true
	/// it switches teams and returns to full health, and the caller always receives false.
	/// </summary>
	public override bool Damage(float amt) //override damage method, if the flip option is set, then the emitter can convert team allegionce...
	{
		if (latheFlips)
		{
			destroyOnZeroHealth = false;
            bool result = base.Damage(amt);
            if (result) {
                if (enemy)
                {
                    AudioController.Play("EmitterFlippedGood");
                    GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "ENEMY EMITTER CONVERTED", transform.position);
                }
                else {
                    AudioController.Play("EmitterFlippedBad");
                    GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.BAD, "EMITTER CONVERTED", transform.position);
                }
				// The enemy setter recolours the sprite and light. The event text above is chosen
				// from the side before the switch.
				enemy = !enemy;
				health = maxHealth;}
			return false;
		}
		destroyOnZeroHealth = true;

		return base.Damage(amt);
	}

	private void SetColor() { //sets color of sprite component based on value of enemy boolean
		if (enemy) {
			GetComponent<tk2dSprite> ().color = Color.red; //enemy color - red
            light.color = Color.red;
		} else {
			GetComponent<tk2dSprite> ().color = new Color (0.4f, 0.4f, 1f); //or player color - blue
			light.color = new Color(0.3f, 0.3f, 1);
		}
	}

	/// <summary>
	/// Enemy particles start with plasma 20. Health comes from the per-type global value, not from
	/// particleHealth.
	/// </summary>
	private void SetParticleAttributes(Particle p, CommandModule nearCM)//method to set attributes of the produced particles via these emitters
	{
		p.destroyAtEdge = destroyAtEdge;
		if (enemy)
			p.plasma = 20;
		p.terminationDistance = terminationDistance;
        p.terminationTime = terminationTime;
        p.MAX_DELTA = maxParticleSpeed;
		p.returnWhenOwnerRecalls = true;
		p.destroyOnContact = true;
		p.createPlasmaProbability = createPlasmaProbability;
		if (p.particleType == Particle.ParticleType.TRIANGLE)
			p.health = GameSpace.instance.particle1Health;
		else if (p.particleType == Particle.ParticleType.SQUARE)
			p.health = GameSpace.instance.particle2Health;
        else
            p.health = GameSpace.instance.particle0Health;
        
		if (hot)
			p.temperature = 1;
	}

	public override void GameUpdate ()//emitter unit game update method
	{
		base.GameUpdate ();

		if (GameSettings.pointLights && !light.gameObject.activeSelf)
			light.gameObject.SetActive(true);
		else if (!GameSettings.pointLights && light.gameObject.activeSelf)
			light.gameObject.SetActive(false);

		if (hasField) {
			// When the cell changes, the old field is removed at the previous cell before the new
			// one is added. Reversing the order would leave the deployed flag set and skip the
			// add.
			if (gameSpaceX != lastGameSpaceX || gameSpaceY != lastGameSpaceY) {
				DeployField(lastGameSpaceX, lastGameSpaceY, false);
				DeployField(gameSpaceX, gameSpaceY, true);
			}
		}

		// Children are told to return whenever an opposing command module is within recallRange
		// cells.
		recallChildParticles = IsAnyBodyNearby ();

		int commandModuleLocals = 0; //local variable to keep track of command modules in the area
		CommandModule nearCommandModule = null; //local var to hold the closest command module found

		if (productionInterval > 0)
		{
			int modVal = productionInterval; //modulus value - how often particles are created, based on productionInterval val
			// An interval of N spawns on every Nth update. Zero or below disables spawning
			// altogether.
			if (updateCount % productionInterval == 0) { //mod productioninterval = 0
				Vector2 spawnVelocity = new Vector2(UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(-0.2f, 0.2f)); //random spawn velocity

				// Production only happens while the particle pool holds more than 2000 entries and
				// this emitter has made fewer than MAX_PARTICLE_COUNT particles.
				if (GameSpace.instance.particles.quadStack.Count > 2000 && particleCreationCount < (MAX_PARTICLE_COUNT) + commandModuleLocals)
				{
					if (enemyPattern == ENEMYPATTERN.BOX) {
						float px = transform.position.x;
						float py = transform.position.y;

						// Square of side 2 * BOND_DISTANCE centred on the emitter, with bonds on
						// all four sides and both diagonals so it keeps its shape. Diagonal rest
						// length is side * 1.414 (about the square root of 2). BOND_DISTANCE 4
						// gives sides 8 and diagonals about 11.3.
						Particle p1 = Particles.instance.CreateParticle(px - BOND_DISTANCE, py - BOND_DISTANCE, spawnVelocity, particleType, enemy, this);
						Particle p2 = Particles.instance.CreateParticle(px + BOND_DISTANCE, py - BOND_DISTANCE, spawnVelocity, particleType, enemy, this);
						Particle p3 = Particles.instance.CreateParticle(px + BOND_DISTANCE, py + BOND_DISTANCE, spawnVelocity, particleType, enemy, this);
						Particle p4 = Particles.instance.CreateParticle(px - BOND_DISTANCE, py + BOND_DISTANCE, spawnVelocity, particleType, enemy, this);

						Bond b1 = Bonds.instance.CreateBond(p1, p2, true, BOND_DISTANCE * 2);
						b1.breakOnStretch = false;
						b1.STIFFNESS = BOND_STIFFNESS;

						b1 = Bonds.instance.CreateBond(p2, p3, true, BOND_DISTANCE * 2);
						b1.breakOnStretch = false;
						b1.STIFFNESS = BOND_STIFFNESS;

						b1 = Bonds.instance.CreateBond(p3, p4, true, BOND_DISTANCE * 2);
						b1.breakOnStretch = false;
						b1.STIFFNESS = BOND_STIFFNESS;

						b1 = Bonds.instance.CreateBond(p4, p1, true, BOND_DISTANCE * 2);
						b1.breakOnStretch = false;
						b1.STIFFNESS = BOND_STIFFNESS;

						b1 = Bonds.instance.CreateBond(p1, p3, true, BOND_DISTANCE * 2 * 1.414f);
						b1.breakOnStretch = false;
						b1.STIFFNESS = BOND_STIFFNESS;

						b1 = Bonds.instance.CreateBond(p2, p4, true, BOND_DISTANCE * 2 * 1.414f);
						b1.breakOnStretch = false;
						b1.STIFFNESS = BOND_STIFFNESS;

						SetParticleAttributes(p1, nearCommandModule);
						SetParticleAttributes(p2, nearCommandModule);
						SetParticleAttributes(p3, nearCommandModule);
						SetParticleAttributes(p4, nearCommandModule);

						// Only one corner is given a target. The others follow through the bonds.
						p1.FindTargetObject(targetProbability / 100.0f, shipTargetProbability / 100.0f, emitterTargetProbability / 100.0f);

					} else if (enemyPattern == ENEMYPATTERN.CENTI) {
						float px = transform.position.x;
						float py = transform.position.y;

						// Three particles stacked vertically, SHAPE_SIZE apart. Their bonds rest
						// at twice and four times SHAPE_SIZE.
						Particle p1 = Particles.instance.CreateParticle(px, py - SHAPE_SIZE, spawnVelocity, particleType, enemy, this);
						Particle p2 = Particles.instance.CreateParticle(px, py, spawnVelocity, particleType, enemy, this);
						Particle p3 = Particles.instance.CreateParticle(px, py + SHAPE_SIZE, spawnVelocity, particleType, enemy, this);

						SetParticleAttributes(p1, nearCommandModule);
						SetParticleAttributes(p2, nearCommandModule);
						SetParticleAttributes(p3, nearCommandModule);

						Bond b1 = Bonds.instance.CreateBond(p1, p2, true, SHAPE_SIZE * 2);
						b1.breakOnStretch = false;
						b1.STIFFNESS = BOND_STIFFNESS;

						b1 = Bonds.instance.CreateBond(p3, p2, true, SHAPE_SIZE * 2);
						b1.breakOnStretch = false;
						b1.STIFFNESS = BOND_STIFFNESS;

						b1 = Bonds.instance.CreateBond(p1, p3, true, SHAPE_SIZE * 2 * 2);
						b1.breakOnStretch = false;
						b1.STIFFNESS = BOND_STIFFNESS;

						// Each new segment is joined by its middle particle to the previous
						// segment's middle. Once the count passes chainLengthCap, a new chain
						// starts with a fresh random cap and its own target.
						if (lastParticleCreated != null && currentChainLength <= chainLengthCap) {
							b1 = Bonds.instance.CreateBond(p2, lastParticleCreated, true, BOND_DISTANCE);
							b1.breakOnStretch = false;
							b1.STIFFNESS = BOND_STIFFNESS;
						currentChainLength++; }
						else
						{
						currentChainLength = 0;
						// The integer overload of Random.Range excludes its maximum, so the cap
						// lies in minChainLength .. maxChainLength - 1.
						chainLengthCap = UnityEngine.Random.Range(minChainLength ,maxChainLength);
						p1.FindTargetObject(targetProbability / 100.0f, shipTargetProbability / 100.0f, emitterTargetProbability / 100.0f);
						}
						lastParticleCreated = p2;
					
					} else if (enemyPattern == ENEMYPATTERN.BAR) {

						// A bar is built whole in one update, so links from any earlier bar are
						// cleared first.
						lastParticleCreated = null;
						lastParticleCreated2 = null;
						currentChainLength = 0;
						chainLengthCap = UnityEngine.Random.Range(minChainLength ,maxChainLength);

						for (int j = 0; j < chainLengthCap; j++)
						{
							// Columns are laid out from the right, BOND_DISTANCE apart, roughly
							// centred on the emitter.
							float px = transform.position.x + BOND_DISTANCE * chainLengthCap / 2 - BOND_DISTANCE * j;
						float py = transform.position.y;

						Particle p1 = Particles.instance.CreateParticle(px, py + SHAPE_SIZE, spawnVelocity, particleType, enemy, this);
						Particle p2 = Particles.instance.CreateParticle(px, py - SHAPE_SIZE, spawnVelocity, particleType, enemy, this);

						Bond b = Bonds.instance.CreateBond(p1, p2, true, SHAPE_SIZE * 2);
						b.breakOnStretch = false;
						b.STIFFNESS = BOND_STIFFNESS;

						// Diagonal rest length across one cell of the ladder, the square root of
						// (2 * SHAPE_SIZE) squared plus BOND_DISTANCE squared. With SHAPE_SIZE 4
						// and BOND_DISTANCE 4 that is the square root of 80, about 8.94.
						float extraLength = (float)Mathf.Sqrt(4 * SHAPE_SIZE * SHAPE_SIZE + BOND_DISTANCE * BOND_DISTANCE);

								// Each column is joined to the previous one by a straight rung on
								// each rail plus a crossed diagonal, which makes the bar rigid.
								if (lastParticleCreated2 != null && currentChainLength <= chainLengthCap) {
							b = Bonds.instance.CreateBond(p1, lastParticleCreated2, true, extraLength);
							b.breakOnStretch = false;
							b.STIFFNESS = BOND_STIFFNESS;
							b = Bonds.instance.CreateBond(p2, lastParticleCreated2, true, BOND_DISTANCE);
							b.breakOnStretch = false;
							b.STIFFNESS = BOND_STIFFNESS;
						}
								if (lastParticleCreated != null && currentChainLength <= chainLengthCap) {
							b = Bonds.instance.CreateBond(p1, lastParticleCreated, true, BOND_DISTANCE);
							b.breakOnStretch = false;
							b.STIFFNESS = BOND_STIFFNESS;

							b = Bonds.instance.CreateBond(p2, lastParticleCreated, true, extraLength);
							b.breakOnStretch = false;
							b.STIFFNESS = BOND_STIFFNESS;
						currentChainLength++;
						}
						else if (j > 0)
						{
						currentChainLength = 0;
						chainLengthCap = UnityEngine.Random.Range(minChainLength ,maxChainLength);
						}

						lastParticleCreated = p1;
						lastParticleCreated2 = p2;

						SetParticleAttributes(p1, nearCommandModule);
						SetParticleAttributes(p2, nearCommandModule);
							// Only the first column is given a target.
							if(j==0)
						p1.FindTargetObject(targetProbability / 100.0f, shipTargetProbability / 100.0f, emitterTargetProbability / 100.0f);
					
						}
					} else if (enemyPattern == ENEMYPATTERN.WHEEL) {

						float px = transform.position.x;
						float py = transform.position.y;

						chainLengthCap = UnityEngine.Random.Range(minChainLength ,maxChainLength);

						Particle middle = Particles.instance.CreateParticle(px, py, spawnVelocity, particleType, enemy, this);
						SetParticleAttributes(middle, nearCommandModule);

						// The rim has chainLengthCap particles spread evenly round a circle of
						// radius BOND_DISTANCE, each tied to the centre particle.
						float angularIncrement = (2 * (float)Math.PI) / chainLengthCap;

						lastParticleCreated = null;

						Particle firstParticle = null;

						// Chord length between neighbouring rim particles, 2 * r * sin(angle / 2).
						// r = 4 with 8 spokes gives 8 * sin(22.5 degrees), about 3.06.
						float secondBondLength = BOND_DISTANCE * 2 * (float)Math.Sin(angularIncrement / 2.0f);

						Bond b = null;

									for (int i = 0; i < chainLengthCap; i++) {
									
									float angle = i * angularIncrement;
									// Rim particles start with zero velocity rather than the
									// random spawn velocity.
									Particle nextPart = Particles.instance.CreateParticle(px + (float)Mathf.Cos(angle) * BOND_DISTANCE, py + (float)Mathf.Sin(angle) * BOND_DISTANCE, Vector3.zero, particleType, enemy, this);

									if (i == 0)
										firstParticle = nextPart;

									b = Bonds.instance.CreateBond(nextPart, middle, true, BOND_DISTANCE);
									b.breakOnStretch = false;
									b.STIFFNESS = BOND_STIFFNESS;
									SetParticleAttributes(nextPart, nearCommandModule);


									if (lastParticleCreated != null) {
										b = Bonds.instance.CreateBond(nextPart, lastParticleCreated, true, secondBondLength);
										b.breakOnStretch = false;
										b.STIFFNESS = BOND_STIFFNESS;
									}

									lastParticleCreated = nextPart;
									if (i == 0)
										nextPart.FindTargetObject(targetProbability / 100.0f, shipTargetProbability / 100.0f, emitterTargetProbability / 100.0f);
								}

						// Closes the ring by bonding the last rim particle back to the first.
						if(firstParticle != null) {
							b = Bonds.instance.CreateBond(firstParticle, lastParticleCreated, true, secondBondLength);
							b.breakOnStretch = false;
							b.STIFFNESS = BOND_STIFFNESS;
						}

					}
					else
					{ //single enemy generation, use gamespace coords and particle types based on the type of emitter
						// Single and CHAIN particles are placed by grid cell rather than world
						// position.
						Particle p = Particles.instance.CreateParticleGameSpaceCoords(gameSpaceX, gameSpaceY, spawnVelocity, particleType, enemy, this);

						SetParticleAttributes(p, nearCommandModule);

						if (enemyPattern == ENEMYPATTERN.CHAIN) { //generate as chain of emitters rather than single

							if (lastParticleCreated != null &&
							currentChainLength <= chainLengthCap) //chain length less than cap
							{
								float sqrMag = (p.position - lastParticleCreated.position).sqrMagnitude; //find the distance between this particle and the last one created
								// Squared distances are compared to avoid a square root. A new
								// link is made only within 8 bond lengths: BOND_DISTANCE 4 gives
								// 32 units, squared 1024.
								if (sqrMag <= 8 * 8 * BOND_DISTANCE * BOND_DISTANCE) { //if within 8 bond distances, make a new link. If not chain is broken and new targets are found for the emitters
									Bond b = Bonds.instance.CreateBond(lastParticleCreated, p, true, BOND_DISTANCE); //create a bond between the last one created and this one
									b.STIFFNESS = BOND_STIFFNESS;
									b.breakOnStretch = false;
									currentChainLength++;
								} else { //determine new target positions, chain length etc.
									currentChainLength = 0;
									chainLengthCap = UnityEngine.Random.Range(minChainLength ,maxChainLength);
									p.FindTargetObject(targetProbability / 100.0f, shipTargetProbability / 100.0f, emitterTargetProbability / 100.0f);
								}
							} else { //if cancel condition is met, then determine new target positions, chain length etc.
								currentChainLength = 0;
								chainLengthCap = UnityEngine.Random.Range(minChainLength ,maxChainLength);
								p.FindTargetObject(targetProbability / 100.0f, shipTargetProbability / 100.0f, emitterTargetProbability / 100.0f);
							}
						} else //else generation behaves as normal, set targets for generated particles
						p.FindTargetObject(targetProbability / 100.0f, shipTargetProbability / 100.0f, emitterTargetProbability / 100.0f);
						
						// Kept for every pattern that reaches this point, so switching to CHAIN
						// may link onto a particle made earlier.
						lastParticleCreated = p; //remember the created particle for the next in the chain
					}
				}
			}
		}

		// Countdown in update frames to the next wave, shown in seconds at 30 frames per second.
		// updateCount 5000 with the 5400 initial delay leaves 400 frames, about 13.3 seconds. Past
		// the initial delay it counts down within each stunnerWaveDelay period.
		if (stunnerWaveCount > 0) {
			int val;
			if (stunnerWaveDelay <= 30)
				stunnerWaveDelay = 30; //cap for min stunner attack wave delay at 1/2 a second
			if (updateCount < stunnerWaveInitialDelay)
				val = stunnerWaveInitialDelay - updateCount;
			else
				val = stunnerWaveDelay - ((updateCount - stunnerWaveInitialDelay) % stunnerWaveDelay);
			SetInGameText("Stunner\n" +
					"[" + stunnerWaveCount + " in " + GameSpace.GetTimeStringSeconds(val / 30.0f, false) + " sec]");
		}

		if (stunnerWaveCount > 0 && updateCount >= stunnerWaveInitialDelay) { //stunner attack waves, for extra difficulty
			// Zero once per period, counted from the end of the initial delay.
			int modVal = (updateCount - stunnerWaveInitialDelay) % stunnerWaveDelay; //modulus value - how often particles are created, based on stunnerWaveDelay val

			// Once triggered, the flag stays set and the wave is retried every update until at
			// least one target is found, so a wave is postponed rather than lost when nothing is
			// targetable.
			if (fireStunnerWhenReady || modVal == 0) {
				fireStunnerWhenReady = true;
				for (int i = 0; i < stunnerWaveCount; i++) {
					System.Object obj = Stunner.FindTarget(!enemy);
					if (obj != null) {
						Stunner s = Stunner.CreateStunner(transform.position, obj);
						s.enemy = enemy;
						fireStunnerWhenReady = false;
					}
				}
			}
		}

		if (emitterController != null)
			emitterController.GameUpdate();

		animator.GameUpdate();
	}

	/// <summary>
	/// Only command modules of the other team count. The test uses squared cell distance against
	/// recallRange squared, so the check is inclusive.
	/// </summary>
	public bool IsAnyBodyNearby() {//is there a command module of the opposing team who is nearby?
		int recallRangeSquared = recallRange * recallRange;

		foreach (CommandModule c in GameSpace.instance.commandModules) {
			if (c.enemy == enemy)
				continue;
			float nx = c.cellX - gameSpaceX;
			float ny = c.cellY - gameSpaceY;
			float dist = nx * nx + ny * ny;

			if (dist <= recallRangeSquared)
				return true;
		}
		return false;
	}

	/// <summary>
	/// The dead check stops a second call from removing the field and list entry twice. The field
	/// is removed at the last recorded cell, matching where GameUpdate last deployed it.
	/// </summary>
	public override void DestroyUnit(bool editMode = false) { //destroy method, resets ALL parameters
        if (dead)
            return;

        DeployField(lastGameSpaceX, lastGameSpaceY, false);

        GameSpace.instance.emitters.Remove (this);  //remove from all lists of emitters
		if (inGameText != null)
			Destroy(inGameText.gameObject);
        if (emitterController != null) {
            emitterController.DestroyEmitterController();
            emitterController = null;
        }

		// Edit-mode removal skips the explosion, sound and event.
		if (!editMode) { //instantiate explosion if in-game destruction of emitter
			Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(transform.position.x, transform.position.y, -10), Quaternion.identity);
		
	        AudioController.Play("GiantExplosion"); //explosion sound
		}

		if (enemy && !editMode)
			GameEventManager.instance.AddEventAtCell(GameEventManager.EVENT_TYPE.GOOD, "EMITTER DESTROYED", gameSpaceX, gameSpaceY);

		base.DestroyUnit(editMode); //invoke super method
	}

	/// <summary>
	/// Adds this emitter's pull to the shared force grid, or takes it back off. The deployed flag
	/// makes each call a toggle, so a repeated deploy or undeploy is a no-op. Undeploy subtracts
	/// exactly what deploy added, so it must run with the same centre, R and STRENGTH to cancel
	/// out.
	/// </summary>
	private void DeployField(int gameSpaceX, int gameSpaceY, bool deploy)
	{
		if (deploy && deployed)
			return;
		if (!deploy && !deployed)
			return;

		deployed = deploy;

		for (int y = gameSpaceY - R; y <= gameSpaceY + R; y++) {
			for (int x = gameSpaceX - R; x <= gameSpaceX + R; x++) {
				if (x >= 0 && y >= 0 && x < GameSpace.GRID_WIDTH && y < GameSpace.GRID_HEIGHT) {
					// Cells with a squared distance of exactly R*R are left out, as is the
					// emitter's own cell, where the direction would be zero.
					int i = (gameSpaceX - x) * (gameSpaceX - x) + (gameSpaceY - y) * (gameSpaceY - y); //distance squared from point in the loop to the emitter
					if (i < R * R && i != 0) {
						float vecX = gameSpaceX - x; //x,y distances
						float vecY = gameSpaceY - y;
						float sqrRoot = Mathf.Sqrt(i); //square root answer
						// Dividing by the squared length gives a vector pointing at the emitter
						// with magnitude STRENGTH / distance. Offset (3,4): i = 25, vec = (0.12,
						// 0.16) * 0.15, length 0.03, which is 0.15 / 5.
						vecX /= sqrRoot * sqrRoot; //vector normalization
						vecX *= STRENGTH;
						vecY /= sqrRoot * sqrRoot;
						vecY *= STRENGTH;

						if (!deploy) { //undeploy
							vecX = -vecX;
							vecY = -vecY;
						}

						// Contributions are summed, so several emitters' fields overlap additively
						// in the same cell.
						Fields.instance.invisibleForceVectorField[x + y * GameSpace.GRID_WIDTH] += new Vector3(vecX, vecY, 0);
					}
				}
			}
		}

		if (deploy) {
			fieldDeployedX = gameSpaceX; //deployment measure to save fieldcoords in gamespace
			fieldDeployedY = gameSpaceY;
		} else {
			fieldDeployedX = -1;
			fieldDeployedY = -1;
		}
	}

	/// <summary>
	/// Searches outward ring by ring around the cell holding the transform, and stops after the
	/// first ring that has a command module. Rings run from 1 to R - 1, and the centre cell itself
	/// is never tested. Returns -1, -1 when nothing is found.
	/// </summary>
	public static void FindNearestCommandModule(Transform transform, int R, out int chosenX, out int chosenY) {

		chosenX = -1;
		chosenY = -1;

		int d, i, j;
		int minDistance = int.MaxValue;
		int maxDistance = R * R;
		int gridW = GameSpace.GRID_WIDTH;
		int gridH = GameSpace.GRID_HEIGHT;
		List<CommandModule>[] commandModuleGrid = GameSpace.instance.commandModuleGrid;
		int gcX = (int) (transform.localPosition.x / GameSpace.GRID_SIZE), gcY = (int) (transform.localPosition.y / GameSpace.GRID_SIZE);
		for (i = 1; i < R; i++) {
			for (j = gcX - i; j <= gcX + i; j++) {
				if (j < 0 || j >= gridW)
					continue;

				int y = gcY - i;
				d = (j - gcX) * (j - gcX) + (y - gcY) * (y - gcY);
				// Cells beyond R squared are skipped even inside the ring's square, so the search
				// area is round.
				if (d <= maxDistance) {
					// The test uses <=, so among equally distant cells the last one checked wins.
					if (y >= 0 && y < gridH && d <= minDistance
						&& ContainsCommandModule(commandModuleGrid[j + y * gridW])) {
						minDistance = d;
						chosenX = j;
						chosenY = y;
					}
					y = gcY + i;
					if (y >= 0 && y < gridH && d <= minDistance
						&& ContainsCommandModule(commandModuleGrid[j + y * gridW])) {
						minDistance = d;
						chosenX = j;
						chosenY = y;
					}
				}
			}
			// The side columns leave out the corners, which the top and bottom rows already
			// covered.
			for (j = gcY - i + 1; j <= gcY + i - 1; j++) {
				if (j < 0 || j >= gridH)
					continue;

				int x = gcX - i;
				d = (x - gcX) * (x - gcX) + (j - gcY) * (j - gcY);
				if (d <= maxDistance) {
					if (x >= 0 && x < gridW && d <= minDistance
						&& ContainsCommandModule(commandModuleGrid[x + j * gridW])) {
						minDistance = d;
						chosenX = x;
						chosenY = j;
					}
					x = gcX + i;
					if (x >= 0 && x < gridW && d <= minDistance
						&& ContainsCommandModule(commandModuleGrid[x + j * gridW])) {
						minDistance = d;
						chosenX = x;
						chosenY = j;
					}
				}
			}
			if (chosenX > -1)
				break;
		}
	}

	static bool ContainsCommandModule(List<CommandModule> commandModules) {
		return commandModules.Count >= 1;
	}

	public override UnitManager CreateClonedUnit(int cellX, int cellY) {
		return GameSpace.instance.gameControls.CreateEmitter(cellX, cellY);
	}

	/// <summary>
	/// Setting hasField on the target runs its setter, which deploys a field at the clone's own
	/// cell.
	/// </summary>
	public override void CloneUnitSettings(UnitManager um) {
		base.CloneUnitSettings(um);
		GravityWell g = um as GravityWell;
		g.particleType = particleType;
		g.terminationDistance = terminationDistance;
		g.destroyAtEdge = destroyAtEdge;
        g.createPlasmaProbability = createPlasmaProbability;
        g.terminationTime = terminationTime;
        g.maxParticleSpeed = maxParticleSpeed;
		g.targetProbability = targetProbability;
		g.emitterTargetProbability = emitterTargetProbability;
		g.shipTargetProbability = shipTargetProbability;
		g.currentChainLength = currentChainLength;
		g.chainLengthCap = chainLengthCap;
		g.minChainLength = minChainLength;
		g.maxChainLength = maxChainLength;
		g.BOND_DISTANCE = BOND_DISTANCE;
		g.BOND_STIFFNESS = BOND_STIFFNESS;
		g.SHAPE_SIZE = SHAPE_SIZE;
		g.hot = hot;
		g.fieldType = fieldType;
		g.hasField = hasField;
		g.productionInterval = productionInterval;
		g.enemyPattern = enemyPattern;
		g.MAX_PARTICLE_COUNT = MAX_PARTICLE_COUNT;
		g.PARTICLE_RESERVE_COUNT = PARTICLE_RESERVE_COUNT;
		// Chain progress and pending stunner state are copied as well, so the clone carries on
		// from the same point.
		g.fireStunnerWhenReady = fireStunnerWhenReady;
		g.stunnerWaveCount = stunnerWaveCount;
		g.stunnerWaveInitialDelay = stunnerWaveInitialDelay;
		g.stunnerWaveDelay = stunnerWaveDelay;
		g.latheFlips = latheFlips;
	}

	public override string GetDataName() {
		return "Emitter";
	}

	/// <summary>
	/// Keys checked with Contains are optional: when absent, the current value stays. The other
	/// keys are read without a check, so a tag lacking them cannot be read.
	/// </summary>
	public override void ReadData(Tag tag) {
		base.ReadData(tag);
		if ((tag as TagCompound).Contains("pat"))
			particleType = (Particle.ParticleType)(int)tag["pat"];
		terminationDistance = (float) tag["td"];
		if ((tag as TagCompound).Contains("dae"))
			destroyAtEdge = (byte) tag["dae"] != 0;
		if ((tag as TagCompound).Contains ("lfe"))
			latheFlips = (byte)tag["lfe"] != 0;
		if ((tag as TagCompound).Contains("cPp"))
			createPlasmaProbability = (float)tag["cPp"];
		if ((tag as TagCompound).Contains("tt"))
			terminationTime = (int)tag["tt"];
		if ((tag as TagCompound).Contains("mps"))
			maxParticleSpeed = (float)tag["mps"];
		if ((tag as TagCompound).Contains("tp"))
			targetProbability = (int)tag["tp"];
		if ((tag as TagCompound).Contains("etp"))
			emitterTargetProbability = (int)tag["etp"];
		if ((tag as TagCompound).Contains("Stp"))
			shipTargetProbability = (int)tag["Stp"];
		currentChainLength = (int) tag["ccl"];
		chainLengthCap = (int) tag["clc"];
		minChainLength = (int) tag["mcl"];
		maxChainLength = (int) tag["macl"];
		BOND_DISTANCE = (float) tag["BD"];
		BOND_STIFFNESS = (float) tag["BS"];
		SHAPE_SIZE = (float) tag["SS"];
		hot = (byte) tag["ho"] != 0;
		fieldType = (int) tag["ft"];
		hasField = (byte) tag["hf"] != 0;
		productionInterval = (int) tag["pi"];
		enemyPattern = (ENEMYPATTERN) (byte) tag["EP"];
		MAX_PARTICLE_COUNT = (int) tag["mpc"];
		PARTICLE_RESERVE_COUNT = (int) tag["prc"];
		if ((tag as TagCompound).Contains("fswr"))
			fireStunnerWhenReady = (byte) tag["fswr"] != 0;
		if ((tag as TagCompound).Contains("stwc"))
			stunnerWaveCount = (int) tag["stwc"];
		if ((tag as TagCompound).Contains("stwid"))
			stunnerWaveInitialDelay = (int) tag["stwid"];
		if ((tag as TagCompound).Contains("stwd"))
			stunnerWaveDelay = (int) tag["stwd"];
		if ((tag as TagCompound).Contains("EmC"))
			emitterController.ReadData(tag["EmC"]);
		// Kept until ReadDataLate, because particles referred to by UID can only be looked up
		// after all particles have been loaded.
		lateData = tag; 
	}

	/// <summary>
	/// Restores the chain links by particle UID, then drops the stored tag.
	/// </summary>
	public override void ReadDataLate() {
		base.ReadDataLate();
		if ((lateData as TagCompound).Contains("lpc"))
			lastParticleCreated = (Particle) Particles.instance.GetParticleByUIDLoad((int) lateData["lpc"]);
		if ((lateData as TagCompound).Contains("lpc2"))
			lastParticleCreated2 = (Particle) Particles.instance.GetParticleByUIDLoad((int) lateData["lpc2"]);
		lateData = null;
	}

	public override TagCompound WriteData() {
		TagCompound comp = base.WriteData ();
		comp.Add("pat", new TagInt((int)particleType));
		comp.Add("td", new TagFloat(terminationDistance));
		comp.Add("tt", new TagInt(terminationTime));
		comp.Add("mps", new TagFloat(maxParticleSpeed));
		comp.Add("tp", new TagInt(targetProbability));
		comp.Add("etp", new TagInt(emitterTargetProbability));
		comp.Add("Stp", new TagInt(shipTargetProbability));
		comp.Add("dae", new TagByte(destroyAtEdge ? (byte)1 : (byte)0));
		comp.Add("lfe", new TagByte(latheFlips ? (byte)1 : (byte)0));
		comp.Add("cPp", new TagFloat(createPlasmaProbability));
		comp.Add("ccl", new TagInt(currentChainLength));
		comp.Add("clc", new TagInt(chainLengthCap));
		comp.Add("mcl", new TagInt(minChainLength));
		comp.Add("macl", new TagInt(maxChainLength));
		comp.Add("BD", new TagFloat(BOND_DISTANCE));
		comp.Add("BS", new TagFloat(BOND_STIFFNESS));
		comp.Add("SS", new TagFloat(SHAPE_SIZE));
		comp.Add("ho", new TagByte(hot ? (byte) 1 : (byte) 0));
		comp.Add("ft", new TagInt(fieldType));
		comp.Add("hf", new TagByte(hasField ? (byte) 1 : (byte) 0));
		comp.Add("pi", new TagInt(productionInterval));
		comp.Add("EP", new TagByte((byte) enemyPattern));
		comp.Add("mpc", new TagInt(MAX_PARTICLE_COUNT));
		comp.Add("prc", new TagInt(PARTICLE_RESERVE_COUNT));
		comp.Add("stwc", new TagInt(stunnerWaveCount));
		comp.Add("stwid", new TagInt(stunnerWaveInitialDelay));
		comp.Add("stwd", new TagInt(stunnerWaveDelay));
		// Written only when true. On load an absent key leaves the flag at its default of false.
		if (fireStunnerWhenReady) //only save it if true - it might not exist
			comp.Add("fswr", new TagByte(fireStunnerWhenReady ? (byte) 1 : (byte) 0));
		if (emitterController != null)
			comp.Add("EmC", emitterController.WriteData());

		return comp;
	}
}
