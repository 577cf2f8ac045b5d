/*
 * Simulates one particle of a 2D particle field by position-based (Verlet) integration: velocity
 * is not stored but implied by position minus lastPosition, so any direct write to position also
 * changes speed. Each particle owns slot num in the owner's shared mesh arrays and rewrites its
 * quad's vertices, UVs, colours and tangents there. It also stays listed in the owner's fine
 * particle grid and counted in a per-side large grid. Integrate moves it under field, target,
 * timed and oscillating forces within a speed cap, and InteractNearby pushes it against neighbours
 * and trades health with opposing ones. Constrain handles marked removal, edges, land and
 * structures, then SetPosition redraws it and EvaluateTerrain sets the next speed penalty;
 * WriteData and ReadData save and restore it as NBT tags, with ReadDataLate resolving a reference
 * to another particle.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using NBT;
using NBT.Tags;

public class Particle : ParticleBase
{
    /// <summary>
    /// Half-width of the drawn quad in world units. Init lowers it to 2.2 for any type other than
    /// FREE, UpdateTypeBasedOnHealth resets it to 3, and SetPosition adds the size pulse on top.
    /// </summary>
    public float size = 3;
    /// <summary>
    /// Cap on the length of one update's displacement in Integrate, taken from GameSpace when the
    /// particle is built. BARRIER_DELTA_PENALTY is added to it, and WriteData saves it only when it
    /// differs from .75.
    /// </summary>
    public float MAX_DELTA = GameSpace.instance.DEFAULT_MAX_DELTA;

    /// <summary>
    /// Signal shape of the extra oscillating force; NONE skips the whole oscillation block in
    /// Integrate.
    /// </summary>
    public SignalGenerator.SignalType oscillationType;
    public float oscillationPhase;            // 0 to 1
    public int oscillationTime = 90;          // Number of updates for each oscillation cycle
    /// <summary>
    /// The signal value is mapped to a 0..1 fraction and used to blend from min to max, so with
    /// these defaults the force runs from -0.05 through 0 to 0.05 over a cycle.
    /// </summary>
    public float oscillationForceMax = 0.05f;
    public float oscillationForceMin = -0.05f;
    public float oscillationSpeedLimit = float.MaxValue;            // Stops oscillation when particle reaches speed

    /// <summary>
    /// Signal shape that sweeps the oscillation direction between the min and max angles; with NONE
    /// the direction stays fixed at oscillationDirectionMinAngle.
    /// </summary>
    public SignalGenerator.SignalType oscillationDirectionType;
    public float oscillationDirectionPhase;            // 0 to 1
    public int oscillationDirectionTime = 60;          // Number of updates for each oscillation cycle
    public float oscillationDirectionMaxAngle = 2 * Mathf.PI;
    public float oscillationDirectionMinAngle = 0;
    /// <summary>
    /// When set, the angle of the line from this particle to that one is added to the oscillation
    /// direction, so the push turns with their relative position. Integrate clears it once that
    /// particle is dead, and ReadDataLate restores it by UID.
    /// </summary>
    public Particle oscillationDirectionAngleRelativeParticle;

    /// <summary>
    /// Every force in Integrate is divided by inertialMass, so mass 2 halves each push;
    /// InteractNearby splits separation by inverse mass, so a heavier particle moves less.
    /// </summary>
    public float mass = 1;
    public float inertialMass { get { return mass; } }
    /// <summary>
    /// Multiplies the negative separation (a pull) between two particles farther apart than
    /// GRID_SIZE in InteractNearby; it applies only when this particle is NORMAL.
    /// </summary>
    public float ATTRACTION_FACTOR = 0.0005f;
    /// <summary>
    /// Fraction of the current step removed by Constrain each time it runs: 0.1 moves position back
    /// by a tenth of (position - lastPosition).
    /// </summary>
    public float dragAmt;

    /// <summary>
    /// When true, Integrate calls UpdateTypeBasedOnHealth each update so the drawn type follows
    /// health; WriteData saves it only when false.
    /// </summary>
    public bool updateTypeBasedOnHealth = true;
    /// <summary>
    /// Set by TeleportParticle and cleared at the start of every Integrate, so it is true only
    /// between a teleport and the next update.
    /// </summary>
    public bool teleported = false;
    public int metaInt1 = 0;
    /// <summary>
    /// TeleportParticle returns at once for such a particle, including when it is reached through a
    /// bond chain.
    /// </summary>
    public bool doppelOwned = false;
    /// <summary>
    /// NORMAL particles take module force fields, terrain penalties, attraction and heat colouring;
    /// SHATTERDHULL ones get none of these and are coloured by side and armour instead.
    /// </summary>
    public InteractionType interactionType = InteractionType.NORMAL;
    public enum InteractionType
    {
        NORMAL = 0,
        SHATTERDHULL = 1,
    }
    /// <summary>
    /// The values pick texture tiles in SetUVFromType and are saved as a byte. Z, RZ and SEQUENCE
    /// reuse the values of FREE, TRIANGLE and SQUARE, so they compare equal to those and draw the
    /// same tile.
    /// </summary>
    public enum ParticleType
    {
        NONE = 0,
        FREE = 1,
        HULL = 2,
        SQUARE = 3,
        SHIP_CORNER1 = 4,
        SHIP_CORNER2 = 5,
        SHIP_CORNER3 = 6,
        SHIP_CORNER4 = 7,
        SHIP_CAP1 = 8,
        SHIP_CAP2 = 9,
        SHIP_CAP3 = 10,
        SHIP_CAP4 = 11,
        SHIP_A_SQUARE = 12,
        SHIP_A_CORNER1 = 13,
        SHIP_A_CORNER2 = 14,
        SHIP_A_CORNER3 = 15,
        SHIP_A_CORNER4 = 16,
        SHIP_A_CAP1 = 17,
        SHIP_A_CAP2 = 18,
        SHIP_A_CAP3 = 19,
        SHIP_A_CAP4 = 20,
        TRIANGLE = 21,
        SHIP_SQUARE = 22,
        Z = FREE,
        RZ = TRIANGLE,
        SEQUENCE = SQUARE,
    }
    /// <summary>
    /// When true, EvaluateTerrain returns at once, so terrain never slows or decays under this
    /// particle.
    /// </summary>
    public bool ignorePlasma = false;
    /// <summary>
    /// Added to MAX_DELTA as the step cap; EvaluateTerrain sets it to zero or a negative value.
    /// With MAX_DELTA .75 and a speed percent of .6, it is -.75 * .4 = -.3, leaving a cap of .45.
    /// </summary>
    private float BARRIER_DELTA_PENALTY = 0;
    /// <summary>
    /// Tiles sit on a pitch of textureSize + textureBorder = 1/16 + 1/128 = 0.0703125, so column k
    /// starts at 1/128 + k * 0.0703125; column 2 starts at 0.1484375.
    /// </summary>
    const float textureBorder = 1f / 128f, textureSize = (float)1 / 16;   //texture border and tile size in texture space

    /// <summary>
    /// Set when the particle expires by age, distance or time, so DestroyParticle plays no
    /// explosion sound even when it still shows the small explosion.
    /// </summary>
    private bool suppressSound;

    /// <summary>
    /// Bonds keyed by the particle at the other end; only this side's entry is kept here, and
    /// GetAllConnected walks these keys to find a chain.
    /// </summary>
    Dictionary<Particle, Bond> bonds = new Dictionary<Particle, Bond>();
    private Bond firstBond;

    /// <summary>
    /// Random spin between -0.01 and 0.01 radians, added to rotation on each Constrain while the
    /// particle has no bonds.
    /// </summary>
    private float freeRotationSpeed = 0f;

    /// <summary>
    /// Unit that made the particle: Init raises its particleCreationCount and DestroyParticle
    /// lowers it and calls back. Integrate uses its position for terminationDistance and recall.
    /// </summary>
    public UnitManager creator;
    /// <summary>
    /// Integrate compares squared distances, so 100 marks the particle once it is 100 units or more
    /// from its creator; 0 turns the check off.
    /// </summary>
    public float terminationDistance = 0;
    /// <summary>
    /// Integrate tests updateCount - 1 against this, so 5 marks the particle on its sixth update,
    /// while maxAge 5 marks it on its fifth.
    /// </summary>
    public int terminationTime = 0;
    public bool terminateOnEmptyPlasma = false;
    public float createPlasmaProbability = 0;
    public int maxAge = 0;      // 0 if no maximum

    /// <summary>
    /// When true, Constrain destroys a particle that leaves the world, with effects suppressed;
    /// when false it is clamped to the edge with its velocity on that axis reversed.
    /// </summary>
    public bool destroyAtEdge = true;

    /// <summary>
    /// While above zero, InteractNearby applies no push between particles, though contact damage
    /// still happens; each InteractNearby call lowers it by one.
    /// </summary>
    public int interactWithSiblingsDelay;

    public Particles owner;
    /// <summary>
    /// Slot index in the shared mesh: the quad uses vertices 4*num to 4*num+3 and triangle indices
    /// 6*num to 6*num+5.
    /// </summary>
    public int num;
    /// <summary>
    /// Radians; exactly 0 takes the cheaper axis-aligned branch in SetPosition.
    /// </summary>
    public float rotation;
    /// <summary>
    /// Counts this particle's Integrate calls; maxAge, terminationTime and the target pull interval
    /// are measured against it.
    /// </summary>
    private int updateCount;
    /// <summary>
    /// While above zero, Integrate drops module and target forces and bleeds up to .05 off the
    /// speed each update, then lowers it by one.
    /// </summary>
    public short slowedCount;
    /// <summary>
    /// Set by MarkDestroyParticle; the next Constrain destroys the particle, and InteractNearby
    /// skips marked particles in the meantime.
    /// </summary>
    public bool shouldDestroy;

    /// <summary>
    /// References to the owner's shared mesh arrays, written in place at this particle's slot.
    /// </summary>
    private Vector2[] uv;
    private Vector3[] vs;
    private Color32[] colors;
    private Vector4[] tangents;

    /// <summary>
    /// Random 0 to 9 shade offsets, subtracted from colour channels in SetPosition so particles of
    /// one side are not all the same tint.
    /// </summary>
    private byte redOffset;
    private byte greenOffset;
    private byte blueOffset;

    public bool particleMakerChainScanned;

    /// <summary>
    /// Added once on the next Integrate and then zeroed; only x and y are checked, so a force with
    /// only z set is never applied.
    /// </summary>
    public Vector3 oneTimeForce;
    public int timedForceCounter;
    /// <summary>
    /// Added on each of the next timedForceCounter updates, via SetTimedForce.
    /// </summary>
    public Vector3 timedForce;

    /// <summary>
    /// When true and the creator's recallChildParticles is set, Integrate pulls toward the creator
    /// instead of toward a target.
    /// </summary>
    public bool returnWhenOwnerRecalls = false;

    /// <summary>
    /// -9999 means the particle is not listed in any fine or large grid cell; UpdateGrid and
    /// DestroyParticle skip the removal step for it.
    /// </summary>
    int lastGridCell = -9999, lastLargeGridCell = -9999;
    int lastPieceX = -1, lastPieceY = -1;
    bool hotPieceCell = true;

    /// <summary>
    /// Holds a CommandModule, GravityWell, EnergySource or LandEnergySource from FindTargetObject,
    /// or a unit or module set by UID. Integrate steers toward the transform of a unit or module
    /// and toward a random fixed point for any other kind.
    /// </summary>
    public object targetObject;
    /// <summary>
    /// With 8 and .04, Integrate adds a push of length .04 toward the target on updates 8, 16, 24
    /// and so on.
    /// </summary>
    public int targetObjectPullInterval = 8;
    public float targetObjectAttractionForce = .04f;
    public bool shouldHaveTarget = false;
    /// <summary>
    /// An x of float.MinValue means no random point has been picked yet; Integrate picks one the
    /// first time it needs it and then keeps it.
    /// </summary>
    private Vector3 randomTargetObjectPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);
    /// <summary>
    /// Global update count at creation; oscillation time is measured from it, so particles made at
    /// different times run their signals out of step.
    /// </summary>
    private int creationUpdateCount;
    /// <summary>
    /// Passed to SignalGenerator so each particle's oscillation signals use their own random seed;
    /// saved so a loaded particle continues the same way.
    /// </summary>
    private double signalGeneratorRandSeed;
    public bool hitLand = true;
    public bool hitStruc = true;
    /// <summary>
    /// When both particles of one side have this set, InteractNearby skips their push entirely.
    /// </summary>
    public bool homoInteractionIgnore = false;
    /// <summary>
    /// With terminateOnEmptyPlasma set, a value of 0 marks the particle for destruction on the next
    /// Integrate.
    /// </summary>
    public int plasma = 1;
    public bool destroyBogFromAbove = false;
    /// <summary>
    /// In a contact between opposing sides, health is traded when either particle has this set.
    /// </summary>
    public bool destroyOnContact = true;
    public float temperature;
    /// <summary>
    /// ShareHeat moves half the difference times this rate, so at 1 temperatures 10 and 4 both
    /// become 7.
    /// </summary>
    public const float HEAT_TRANSFER_RATE = 1f;
    /// <summary>
    /// Squared radius 8 beyond which InteractNearby ignores a neighbour.
    /// </summary>
    public const float INTERACTION_DISTANCE2 = 8 * 8;
    /// <summary>
    /// Kept so a new target can be picked with the same odds when the old one dies; saved by
    /// WriteData.
    /// </summary>
    private float followTargetProbability = 0;
    private float followShipProbability = 0;
    private float followEmitterProbability = 0;
    /// <summary>
    /// Forces EvaluateTerrain to read the cell again next time even if the particle has not changed
    /// cell, while it is still decaying opposing terrain.
    /// </summary>
    private bool recheckEachFrame;

    /// <summary>
    /// Tag kept from ReadData until ReadDataLate resolves references that need every particle
    /// loaded.
    /// </summary>
    protected Tag lateData;

    /// <summary>
    /// Setting the type rewrites this particle's UVs at once, so uv and num must already be
    /// assigned; Init assigns them before it sets the type.
    /// </summary>
    public override ParticleType particleType
    {
        get
        {
            return base.particleType;
        }
        set
        {
            base.particleType = value;
            SetUVFromType();
        }
    }

    /// <summary>
    /// Starts at -1 so the first UpdateTypeBasedOnHealth call runs for any real health value.
    /// </summary>
    float lastHealth = -1;
    /// <summary>
    /// Phase, per-redraw step and amplitude of the size pulse. SetPosition advances the phase by
    /// about .18 to .19 radians each call and grows the quad by between 0 and twice the amplitude.
    /// </summary>
    private float sizeOscillation = UnityEngine.Random.Range(0, Mathf.PI);
    private float sizeOscillationRate = UnityEngine.Random.Range(.18f, .19f);
    private float sizeOscillationMax = .5f;
    /// <summary>
    /// Added with the field forces in Integrate.
    /// </summary>
    private Vector3 strucForce = Vector3.zero;
    /// <summary>
    /// At 0, Integrate returns before any movement, so the particle stays where it is.
    /// </summary>
    public float deltaCoefficient = 0.5f;

    public Particle(Particles owner, int num, Vector3 position, Vector2[] uv, int[] ts, Vector3[] vs, Color32[] colors, Vector4[] tangents, ParticleType t, bool enemy, UnitManager creator, bool suppressUID = false)
    {
        Init(owner,  num,  position,  uv,  ts,  vs,  colors,  tangents,  t,  enemy, creator, suppressUID);
    }

    /// <summary>
    /// Order matters here: the UID is registered, the position is clamped into the world, and the
    /// particle joins the owner's list. Then the fields and type (which writes UVs) are set, the
    /// two triangles and the first quad are written, the particle goes into a grid cell, and
    /// SetPosition redraws it with pulse and colour.
    /// </summary>
    private void Init(Particles owner, int num, Vector3 position, Vector2[] uv, int[] ts, Vector3[] vs, Color32[] colors, Vector4[] tangents, ParticleType t, bool enemy, UnitManager creator, bool suppressUID)
    {
        // A suppressed UID is -1, which ReadData treats as nothing to unregister.
        if (suppressUID)
        {
            UID = -1;
        }
        else
        {
            UID = GameSpace.instance.particles.GetNextGUID();
        }
        creationUpdateCount = GameSpace.instance.updateCount;
        GameSpace.instance.particleUIDTable[UID] = this;

        signalGeneratorRandSeed = signalGeneratorRandSeed = GameSpace.instance.Rand();

        float x = position.x;
        float y = position.y;
        bool changed = false;
        // Clamps into the world: x -5 becomes 0 and x equal to GAMESPACE_WIDTH becomes
        // GAMESPACE_WIDTH - 1, so the grid index below stays in range.
        if (x < 0)
        {
            x = 0;
            changed = true;
        }
        if (y < 0)
        {
            y = 0;
            changed = true;
        }
        if (x >= GameSpace.GAMESPACE_WIDTH)
        {
            x = GameSpace.GAMESPACE_WIDTH - 1;
            changed = true;
        }
        if (y >= GameSpace.GAMESPACE_HEIGHT)
        {
            y = GameSpace.GAMESPACE_HEIGHT - 1;
            changed = true;
        }
        if (changed)
        {
            position = new Vector3(x, y, position.z);
        }

        owner.particles.Add(this);

        this.creator = creator;
        this.owner = owner;
        this.num = num;
        this.position = position;
        this.lastPosition = position;
        this.uv = uv;
        this.vs = vs;
        this.colors = colors;
        this.tangents = tangents;
        // Goes through the property setter, which fills this slot's UVs from the type.
        particleType = t;
        this.enemy = enemy;
        // Random spin in [-0.01, 0.01) radians per Constrain.
        freeRotationSpeed = (float)GameSpace.instance.RandDouble() * .02f - .01f;
        // HULL particles become shattered hull with particle2Health; other non-FREE types just
        // shrink to 2.2, and FREE keeps size 3.
        if (particleType == ParticleType.HULL)
        {
            interactionType = InteractionType.SHATTERDHULL;
            size = 2.2f;
            health = GameSpace.instance.particle2Health;
        }
        else if (particleType != ParticleType.FREE)
        {
            size = 2.2f;
        }

        if (creator != null)
        {
            creator.particleCreationCount++;
        }

        // Two triangles per quad: for num 0 these are (0, 2, 1) and (2, 0, 3) over the corners
        // written below in bottom-left, bottom-right, top-right, top-left order.
        ts[num * 6] = num * 4;
        ts[num * 6 + 1] = num * 4 + 2;
        ts[num * 6 + 2] = num * 4 + 1;
        ts[num * 6 + 3] = num * 4 + 2;
        ts[num * 6 + 4] = num * 4;
        ts[num * 6 + 5] = num * 4 + 3;
        vs[num * 4] = new Vector3(position.x - size, position.y - size, position.z);
        vs[num * 4 + 1] = new Vector3(position.x + size, position.y - size, position.z);
        vs[num * 4 + 2] = new Vector3(position.x + size, position.y + size, position.z);
        vs[num * 4 + 3] = new Vector3(position.x - size, position.y + size, position.z);
        tangents[num * 4] = new Vector4(1, 0, 0, -1);
        tangents[num * 4 + 1] = new Vector4(1, 0, 0, -1);
        tangents[num * 4 + 2] = new Vector4(1, 0, 0, -1);
        tangents[num * 4 + 3] = new Vector4(1, 0, 0, -1);

        // Integer Random.Range excludes the upper bound, so each offset is 0 to 9.
        redOffset = (byte)UnityEngine.Random.Range(0, 10);
        greenOffset = (byte)UnityEngine.Random.Range(0, 10);
        blueOffset = (byte)UnityEngine.Random.Range(0, 10);
        // The fine cell is set here so UpdateGrid sees no change; lastLargeGridCell is still
        // -9999, so the SetPosition below adds the large-grid count.
        lastGridCell = GetGridCell();
        owner.particleGrid[lastGridCell].Add(this);

		SetPosition(position);
    }

    /// <summary>
    /// Moves the particle and keeps its velocity by moving lastPosition by the same offset. With
    /// wholeChain, every bonded particle keeps its offset: moving this from (10,10) to (50,10)
    /// moves a partner at (12,10) to (52,10). Partners are moved with both flags off, so the chain
    /// is walked only once.
    /// </summary>
    public void TeleportParticle(Vector3 newPos, bool wholeChain, bool breakbonds)
    {
        if(doppelOwned)
        {
            return;
        }
        // Current step, reapplied at the new place so the teleport does not change speed.
        Vector3 deltaPos = position - lastPosition;
        Vector3 oldPos = position;
        position = newPos;
        lastPosition = newPos - deltaPos;
        if(wholeChain || breakbonds)
        {
            HashSet<Bond> bondsToBreak = new HashSet<Bond>();
            // The chain is collected before any bonds are removed, so breakbonds still moves the
            // whole chain when wholeChain is set.
            HashSet<Particle> connected = GetAllConnected(bondsToBreak);
            if(breakbonds)
            {
                RemoveAllBonds();
            }
            if(wholeChain)
            {
                foreach(Particle p in connected)
                {
                    if(p == this)
                    {
                        continue;
                    }
                    Vector3 movedPos = newPos - (oldPos - p.position);
                    p.TeleportParticle(movedPos, false, false);
                    if(breakbonds)
                    {
                        p.RemoveAllBonds();
                    }
                }
                // With bonds kept, each bond is repositioned only after every particle has moved,
                // so no bond reads a half-moved chain.
                if(!breakbonds)
                {
                    foreach(Particle p in connected)
                    {
                        p.SetPositionBonds();
                    }
                }
            }
        }
        SetPosition(position);
        teleported = true;
    }

    /// <summary>
    /// Once shouldHaveTarget is true, every later call picks a new target whatever
    /// followTargetProbability is. The chances are stored before they are normalised, so a re-pick
    /// uses the original values; a random draw then chooses an enemy ship, a gravity well or an
    /// energy source.
    /// </summary>
    public void FindTargetObject(float followTargetProbability, float followShipProbability, float followEmitterProbability)
    {
        if (shouldHaveTarget || GameSpace.instance.RandDouble() < followTargetProbability)
        {
            shouldHaveTarget = true;
            this.followTargetProbability = followTargetProbability;
            this.followShipProbability = followShipProbability;
            this.followEmitterProbability = followEmitterProbability;
            double rand = GameSpace.instance.RandDouble();
            float totalProb = followShipProbability + followEmitterProbability;
            // When the two chances sum above 1 they are scaled down: .6 and .8 become about .43
            // and .57, leaving no chance for energy sources.
            if (totalProb > 1)
            {
                followShipProbability /= totalProb;
                followEmitterProbability /= totalProb;
            }
            if (rand < followShipProbability)
            {   // Follow a ship
                // Counts live opposing command modules that are built or being built with some
                // progress; the same filter in the second pass picks the chosen one by index, so
                // each counts equally.
                int numCurrentEnemyShips = 0;
                foreach (CommandModule cm in GameSpace.instance.commandModules)
                {
                    if (cm != null && !cm.dead && cm.enemy != this.enemy)
                    {
                        if (cm.builtAmt > 0 || !cm.isBuilding)
                        {
                            numCurrentEnemyShips++;
                        }
                    }
                }
                int tryThisShip = (int)(GameSpace.instance.RandDouble() * numCurrentEnemyShips);
                // Guards against a draw that lands exactly on the count. With no matching ships
                // the index is 0, nothing matches, and targetObject stays as it was.
                if (tryThisShip == numCurrentEnemyShips)
                {
                    tryThisShip--;
                }
                int counter = 0;
                foreach (CommandModule cm in GameSpace.instance.commandModules)
                {
                    if (cm != null && !cm.dead && cm.enemy != this.enemy)
                    {
                        if (cm.builtAmt > 0 || !cm.isBuilding)
                        {
                            if (counter == tryThisShip)
                            {
                                targetObject = cm;
                                break;
                            }
                            counter++;
                        }
                    }
                }
            }
            else if (rand < followShipProbability + followEmitterProbability)
            {   // Follow a gravity well
                int numGravityWells = GameSpace.instance.emitters.Count;
                if (numGravityWells > 0)
                {
                    int tryThisEmitter = (int)(GameSpace.instance.RandDouble() * numGravityWells);
                    if (tryThisEmitter == numGravityWells)
                    {
                        tryThisEmitter--;
                    }
                    int counter = 0;
                    foreach (GravityWell gw in GameSpace.instance.emitters)
                    {
                        if (counter == tryThisEmitter)
                        {
                            targetObject = gw;
                            break;
                        }
                        counter++;
                    }
                }
            }
            else
            {   // Follow an energy source
                // Both source lists are treated as one range: with 3 energy sources and 2 land
                // ones, index 4 picks the second land source.
                int rand_numEnergySources = GameSpace.instance.energySources.Count + GameSpace.instance.landEnergySources.Count;
                if (rand_numEnergySources > 0)
                {
                    int tryThisSource = (int)(GameSpace.instance.RandDouble() * rand_numEnergySources);
                    if (tryThisSource == rand_numEnergySources)
                    {
                        tryThisSource--;
                    }
                    int counter = 0;
                    foreach (EnergySource es in GameSpace.instance.energySources)
                    {
                        if (counter == tryThisSource)
                        {
                            targetObject = es;
                            return;
                        }
                        counter++;
                    }
                    foreach (LandEnergySource les in GameSpace.instance.landEnergySources)
                    {
                        if (counter == tryThisSource)
                        {
                            targetObject = les;
                            return;
                        }
                        counter++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps health to a type by midpoints between the three health levels. With levels 0, 2 and 4,
    /// health up to 1 is FREE, up to 3 is TRIANGLE and anything higher is SQUARE. It runs only when
    /// health has changed since the last call.
    /// </summary>
    private void UpdateTypeBasedOnHealth()
    {
        if (health != lastHealth)
        {
            lastHealth = health;
            ParticleType newType;
            if (health <= GameSpace.instance.particle0Health + (GameSpace.instance.particle1Health - GameSpace.instance.particle0Health) / 2)
            {
                newType = ParticleType.FREE;
            }
            else if (health <= GameSpace.instance.particle1Health + (GameSpace.instance.particle2Health - GameSpace.instance.particle1Health) / 2)
            {
                newType = ParticleType.TRIANGLE;
            }
            else
            {
                newType = ParticleType.SQUARE;
            }
            UpdateSizeOscillationMax();
            if (newType != particleType)
            {
                particleType = newType;
                if (particleType == ParticleType.HULL)
                {
                    size = 2.2f;
                }
                else
                {
                    size = 3;
                }
                SetUVFromType();
            }
        }
    }

    /// <summary>
    /// Amplitude of the size pulse per type: FREE 1, TRIANGLE .9, SQUARE .8 and anything else .3.
    /// </summary>
    private void UpdateSizeOscillationMax()
    {
        if (particleType == ParticleType.FREE)
        {
            sizeOscillationMax = 1;
        }
        else if (particleType == ParticleType.TRIANGLE)
        {
            sizeOscillationMax = .9f;
        }
        else if (particleType == ParticleType.SQUARE)
        {
            sizeOscillationMax = .8f;
        }
        else
        {
            sizeOscillationMax = .3f;
        }
    }

    private void SetUVFromType()
    {
        SetUVFromType(particleType, uv, num);
    }

    /// <summary>
    /// Picks a tile origin from the type and writes the four UVs of slot num. Row 0 holds FREE,
    /// then HULL and SQUARE on one tile, then TRIANGLE; row 1 holds SHIP_SQUARE, corners 1 to 4 and
    /// caps 1 to 4; row 2 holds the SHIP_A versions in the same order.
    /// </summary>
    public static void SetUVFromType(ParticleType particleType, Vector2[] uv, int num)
    {
        // Each UV is pulled .001 inside the tile so filtering does not sample neighbouring tiles.
        const float halfPixel = .001f;
        float prtX = 0, prtY = 0;
        if (particleType == ParticleType.FREE)
        {
            prtX = textureBorder;
            prtY = textureBorder;
        }
        else if (particleType == ParticleType.HULL)
        {
            prtX = textureBorder + textureSize + textureBorder;
            prtY = textureBorder;
        }
        else if (particleType == ParticleType.SQUARE)
        {
            prtX = textureBorder + textureSize + textureBorder;
            prtY = textureBorder;
        }
        else if (particleType == ParticleType.TRIANGLE)
        {
            prtX = textureBorder + 2 * (textureSize + textureBorder);
            prtY = textureBorder;
        }
        else if (particleType == ParticleType.SHIP_SQUARE)
        {
            prtX = textureBorder;
            prtY = textureBorder + textureSize + textureBorder;
        }
        else if (particleType == ParticleType.SHIP_CORNER1)
        {
            prtX = textureBorder + textureSize + textureBorder;
            prtY = textureBorder + textureSize + textureBorder;
        }
        else if (particleType == ParticleType.SHIP_CORNER2)
        {
            prtX = textureBorder + 2 * (textureSize + textureBorder);
            prtY = textureBorder + textureSize + textureBorder;
        }
        else if (particleType == ParticleType.SHIP_CORNER3)
        {
            prtX = textureBorder + 3 * (textureSize + textureBorder);
            prtY = textureBorder + textureSize + textureBorder;
        }
        else if (particleType == ParticleType.SHIP_CORNER4)
        {
            prtX = textureBorder + 4 * (textureSize + textureBorder);
            prtY = textureBorder + textureSize + textureBorder;
        }
        else if (particleType == ParticleType.SHIP_CAP1)
        {
            prtX = textureBorder + 5 * (textureSize + textureBorder);
            prtY = textureBorder + textureSize + textureBorder;
        }
        else if (particleType == ParticleType.SHIP_CAP2)
        {
            prtX = textureBorder + 6 * (textureSize + textureBorder);
            prtY = textureBorder + textureSize + textureBorder;
        }
        else if (particleType == ParticleType.SHIP_CAP3)
        {
            prtX = textureBorder + 7 * (textureSize + textureBorder);
            prtY = textureBorder + textureSize + textureBorder;
        }
        else if (particleType == ParticleType.SHIP_CAP4)
        {
            prtX = textureBorder + 8 * (textureSize + textureBorder);
            prtY = textureBorder + textureSize + textureBorder;
        }
        else if (particleType == ParticleType.SHIP_A_SQUARE)
        {
            prtX = textureBorder;
            prtY = textureBorder + 2 * (textureSize + textureBorder);
        }
        else if (particleType == ParticleType.SHIP_A_CORNER1)
        {
            prtX = textureBorder + textureSize + textureBorder;
            prtY = textureBorder + 2 * (textureSize + textureBorder);
        }
        else if (particleType == ParticleType.SHIP_A_CORNER2)
        {
            prtX = textureBorder + 2 * (textureSize + textureBorder);
            prtY = textureBorder + 2 * (textureSize + textureBorder);
        }
        else if (particleType == ParticleType.SHIP_A_CORNER3)
        {
            prtX = textureBorder + 3 * (textureSize + textureBorder);
            prtY = textureBorder + 2 * (textureSize + textureBorder);
        }
        else if (particleType == ParticleType.SHIP_A_CORNER4)
        {
            prtX = textureBorder + 4 * (textureSize + textureBorder);
            prtY = textureBorder + 2 * (textureSize + textureBorder);
        }
        else if (particleType == ParticleType.SHIP_A_CAP1)
        {
            prtX = textureBorder + 5 * (textureSize + textureBorder);
            prtY = textureBorder + 2 * (textureSize + textureBorder);
        }
        else if (particleType == ParticleType.SHIP_A_CAP2)
        {
            prtX = textureBorder + 6 * (textureSize + textureBorder);
            prtY = textureBorder + 2 * (textureSize + textureBorder);
        }
        else if (particleType == ParticleType.SHIP_A_CAP3)
        {
            prtX = textureBorder + 7 * (textureSize + textureBorder);
            prtY = textureBorder + 2 * (textureSize + textureBorder);
        }
        else if (particleType == ParticleType.SHIP_A_CAP4)
        {
            prtX = textureBorder + 8 * (textureSize + textureBorder);
            prtY = textureBorder + 2 * (textureSize + textureBorder);
        }
        else if (particleType == ParticleType.NONE)
        {
            prtX = .9296875f;
            prtY = .9296875f;
        }

        // UV corners follow the same order as the vertices in SetPosition: low x low y, high x low
        // y, high x high y, low x high y.
        uv[num * 4] = new Vector2(prtX + halfPixel, prtY + halfPixel);
        uv[num * 4 + 1] = new Vector2(prtX + textureSize - halfPixel, prtY + halfPixel);
        uv[num * 4 + 2] = new Vector2(prtX + textureSize - halfPixel, prtY + textureSize - halfPixel);
        uv[num * 4 + 3] = new Vector2(prtX + halfPixel, prtY + textureSize - halfPixel);
    }

    /// <summary>
    /// Breadth-first walk over bonds starting at this particle. The result always contains this
    /// particle, and with no bonds it contains only this one. connectedBonds receives only the bond
    /// used to reach each new particle, so extra bonds that close a loop are left out.
    /// </summary>
    public HashSet<Particle> GetAllConnected(HashSet<Bond> connectedBonds = null)
    {
        HashSet<Particle> connected = new HashSet<Particle>();
        connected.Add(this);
        Queue<Particle> toCheck = new Queue<Particle>();
        toCheck.Enqueue(this);
        int safetyCount = 0;
        Particle p;
        do
        {
            p = toCheck.Dequeue();
            var neighbors = p.GetNeighborsByBond();
            if (neighbors.Count > 0)
            {
                foreach (Particle next in neighbors)
                {
                    if (!connected.Contains(next))
                    {
                        if (connectedBonds != null)
                        {
                            connectedBonds.Add(p.bonds[next]);
                        }
                        connected.Add(next);
                        toCheck.Enqueue(next);
                    }
                }
            }
            safetyCount++;
            // Stops after 8000 dequeued particles and returns the part found so far, so a larger
            // chain comes back incomplete.
            if (safetyCount >= 8000)
            {
                Debug.Log("Safety Count violation in Particle.GetAllConnected.");
                break;
            }
        } while (toCheck.Count > 0);
        return connected;
    }

    /// <summary>
    /// Replaces any timed force still running rather than adding to it.
    /// </summary>
    public void SetTimedForce(Vector3 timedForce, int time)
    {
        timedForceCounter = time;
        this.timedForce = timedForce;
    }

    public void SlowDown(short delay)
    {
        slowedCount = delay;
    }

    /// <summary>
    /// Compares squared lengths: threshold 0 reports any movement, and .5 needs a step longer than
    /// .5.
    /// </summary>
    public bool IsMoving(float threshold = 0)
    {
        return (position - lastPosition).sqrMagnitude > threshold * threshold;
    }

    /// <summary>
    /// Stores only this side of the bond; a later bond to the same particle replaces the earlier
    /// one.
    /// </summary>
    public void AddBond(Particle p, Bond b)
    {
        bonds[p] = b;
    }

    public void RemoveBond(Particle p)
    {
        Bond bond = null;
        bonds.TryGetValue(p, out bond);
        bonds.Remove(p);
    }

    /// <summary>
    /// Iterates a snapshot of the bonds, so any change Bond.RemoveBond makes to this dictionary
    /// does not disturb the loop; dead bonds are skipped.
    /// </summary>
    public void RemoveAllBonds()
    {
        if (bonds == null)
        {
            return;
        }
        Bond[] removeBonds = new Bond[bonds.Count];
        bonds.Values.CopyTo(removeBonds, 0);
        foreach (Bond bond in removeBonds)
        {
            if (!bond.dead)
            {
                bond.RemoveBond();
            }
        }
    }

    /// <summary>
    /// Same snapshot pattern as RemoveAllBonds, asking each live bond to update its position.
    /// </summary>
    public void SetPositionBonds()
    {
        if (bonds == null)
        {
            return;
        }
        Bond[] bondsArray = new Bond[bonds.Count];
        bonds.Values.CopyTo(bondsArray, 0);
        foreach (Bond bond in bondsArray)
        {
            if (!bond.dead)
            {
                bond.SetPosition();
            }
        }
    }

    public bool ContainsBond(Particle p)
    {
        return bonds.ContainsKey(p);
    }

    /// <summary>
    /// Returns the live key collection, so it changes as bonds are added or removed.
    /// </summary>
    public Dictionary<Particle, Bond>.KeyCollection GetNeighborsByBond()
    {
        return bonds.Keys;
    }

    public void GetGridCoords(out int cellX, out int cellY)
    {
        // Casting to int truncates toward zero, so positions from -GRID_SIZE up to 0 still give
        // cell 0.
        cellX = (int)(position.x / GameSpace.GRID_SIZE);
        cellY = (int)(position.y / GameSpace.GRID_SIZE);
    }

    /// <summary>
    /// Row-major index, cellX + cellY * GRID_WIDTH. An index past the grid is only logged and is
    /// still returned.
    /// </summary>
    public int GetGridCell()
    {
        int cellX = (int)(position.x / GameSpace.GRID_SIZE);
        int cellY = (int)(position.y / GameSpace.GRID_SIZE);
        int lastCell = cellX + cellY * GameSpace.GRID_WIDTH;
        if (lastCell >= owner.particleGrid.Length)
        {
            Debug.Log(owner.particleGrid.Length + " " + position.x + " " + position.y + " " + cellX + " " + cellY + " " + lastCell);
        }
        return lastCell;
    }

    /// <summary>
    /// Fine cell now and at the previous SetPosition; EvaluateTerrain reads terrain only when these
    /// differ or a recheck is pending.
    /// </summary>
    int currentGridCellX = -1, currentGridCellY = -1;
    int lastGridCellX = -1, lastGridCellY = -1;

    /// <summary>
    /// Redraws the quad and updates the grid after a move; it does nothing for a dead particle. The
    /// quad grows with the size pulse: osc = size + (1 + cos(phase)) * sizeOscillationMax, so size
    /// 3 with amplitude .8 ranges from 3 to 4.6.
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        if(dead)
        {
            return;
        }
        this.position = position;
        lastGridCellX = currentGridCellX;
        lastGridCellY = currentGridCellY;
        GetGridCoords(out currentGridCellX, out currentGridCellY);

        float osc = size;
        osc += (float)(1 + Math.Cos(sizeOscillation)) * sizeOscillationMax;
        sizeOscillation += sizeOscillationRate;
        if (rotation == 0)
        {
            vs[num * 4] = new Vector3(position.x - osc, position.y - osc, position.z);
            vs[num * 4 + 1] = new Vector3(position.x + osc, position.y - osc, position.z);
            vs[num * 4 + 2] = new Vector3(position.x + osc, position.y + osc, position.z);
            vs[num * 4 + 3] = new Vector3(position.x - osc, position.y + osc, position.z);
            Vector4 tangent = new Vector4(1, 0, 0, -1);
            tangents[num * 4] = tangent;
            tangents[num * 4 + 1] = tangent;
            tangents[num * 4 + 2] = tangent;
            tangents[num * 4 + 3] = tangent;
        }
        else
        {
            float cosRotation = Mathf.Cos(rotation);
            float sinRotation = Mathf.Sin(rotation);
            // Corners sit at radius osc * sqrt(2) at rotation ±45° and ±135°, so rotation 0 would
            // give the same square as the axis-aligned branch.
            float r = osc * 1.414214f;            // hypotenuse of the triangle to the point
            vs[num * 4] = new Vector3(position.x + Mathf.Cos(rotation + Mathf.PI * -.75f) * r, position.y + Mathf.Sin(rotation + Mathf.PI * -.75f) * r, position.z);
            vs[num * 4 + 1] = new Vector3(position.x + Mathf.Cos(rotation + Mathf.PI * -.25f) * r, position.y + Mathf.Sin(rotation + Mathf.PI * -.25f) * r, position.z);
            vs[num * 4 + 2] = new Vector3(position.x + Mathf.Cos(rotation + Mathf.PI * .25f) * r, position.y + Mathf.Sin(rotation + Mathf.PI * .25f) * r, position.z);
            vs[num * 4 + 3] = new Vector3(position.x + Mathf.Cos(rotation + Mathf.PI * .75f) * r, position.y + Mathf.Sin(rotation + Mathf.PI * .75f) * r, position.z);
            Vector4 tangent = new Vector4(cosRotation, sinRotation, 0, -1);
            tangents[num * 4] = tangent;
            tangents[num * 4 + 1] = tangent;
            tangents[num * 4 + 2] = tangent;
            tangents[num * 4 + 3] = tangent;
        }
        Color32 color;
        if(interactionType == InteractionType.NORMAL)
        {
            // Heat whitens the colour. With healthColoring it is (health - 1) * 65, floored at 0;
            // otherwise it is speed * 120, so a step of .5 gives 60. Either way it is capped at
            // 150.
            float heat = 0;
            if (GameSettings.healthColoring)
            {
                heat = (health - 1) * 65;
                if (heat < 0)
                {
                    heat = 0;
                }
            }
            else
            {
                heat = Vector3.Distance(position, lastPosition) * 120;
            }
            if (heat > 150)
            {
                heat = 150;
            }

            // The fixed channel marks the side: enemies keep red at 255, others keep blue at 255.
            // At most 9 + 150 is taken from 160, so the other channels stay between 1 and 160.
            if (enemy)
            {
                color = new Color32(255, (byte)(160 - greenOffset - heat), (byte)(160 - blueOffset - heat), 255);
            }
            else
            {
                color = new Color32((byte)(160 - redOffset - heat), (byte)(160 - greenOffset - heat), 255, 255);
            }
        }
        else
        {
            if (enemy)
            {
                color = Color.red;
            }
            else if (armorValue > 0)
            {
                // Armour tints toward blue: armorValue 1 gives 111 and 4 gives 255.
                color = new Color32(192, 192, (byte)(63 + armorValue * 48), 255);
            }
            else
            {
                color = new Color32((byte)(200 - redOffset), (byte)(200 - greenOffset), (byte)(200 - blueOffset), 255);
            }
        }
        colors[num * 4] = color;
        colors[num * 4 + 1] = color;
        colors[num * 4 + 2] = color;
        colors[num * 4 + 3] = color;
        // Keeps the grid in step with the new position; if it lies outside the grid, UpdateGrid
        // calls Constrain(false), which may destroy the particle.
        UpdateGrid();
    }

    /// <summary>
    /// Keeps the particle listed in one fine-grid cell and counted in one large-grid cell for its
    /// side, moving it only when the cell changes. Constrain is called here with setPos false, so
    /// it does not call SetPosition and loop back.
    /// </summary>
    private void UpdateGrid()
    {
        if (dead)
        {
            return;
        }
        int cellX = (int)(position.x / GameSpace.GRID_SIZE);
        int cellY = (int)(position.y / GameSpace.GRID_SIZE);
        int largeCellX = cellX / GameSpace.LARGEGRID_CELLSIZE;
        int largeCellY = cellY / GameSpace.LARGEGRID_CELLSIZE;
        if (cellX < 0 || cellX >= GameSpace.GRID_WIDTH || cellY < 0 || cellY >= GameSpace.GRID_HEIGHT)
        {
            // Pulls the particle back inside or, with destroyAtEdge, destroys it, in which case
            // nothing more is done here.
            Constrain(false);
            if(dead)
            {
                return;
            }
            cellX = (int)(position.x / GameSpace.GRID_SIZE);
            cellY = (int)(position.y / GameSpace.GRID_SIZE);
        }
        int newGridCell = cellX + cellY * GameSpace.GRID_WIDTH;
        if (newGridCell != lastGridCell)
        {
            if (lastGridCell != -9999)
            {
                owner.particleGrid[lastGridCell].Remove(this);
            }
            // A position still outside the grid leaves the particle unlisted, with the -9999
            // marker, rather than indexing outside the array.
            if (cellX >= 0 && cellX < GameSpace.GRID_WIDTH && cellY >= 0 && cellY < GameSpace.GRID_HEIGHT)
            {
                owner.particleGrid[newGridCell].Add(this);
                lastGridCell = newGridCell;
            }
            else
            {
                lastGridCell = -9999;
            }
        }
        int newLargeGridCell = largeCellX + largeCellY * GameSpace.LARGEGRID_WIDTH;
        if (newLargeGridCell != lastLargeGridCell)
        {
            if (lastLargeGridCell != -9999)
            {
                if (enemy)
                {
                    // Counts are floored at zero so a missed increment cannot leave a cell
                    // negative.
                    int count = owner.enemyParticleLargeGrid[lastLargeGridCell];
                    count--;
                    if (count < 0)
                    {
                        count = 0;
                        Debug.Log("Negative enemyParticleLargeGrid[" + lastLargeGridCell + "] =" + count);
                    }
                    owner.enemyParticleLargeGrid[lastLargeGridCell] = count;
                }
                else
                {
                    int count = owner.particleLargeGrid[lastLargeGridCell];
                    count--;
                    if (count < 0)
                    {
                        count = 0;
                        Debug.Log("Negative particleLargeGrid[" + lastLargeGridCell + "] =" + count);
                    }
                    owner.particleLargeGrid[lastLargeGridCell] = count;
                }
            }
            if (largeCellX >= 0 && largeCellX < GameSpace.LARGEGRID_WIDTH && largeCellY >= 0 && largeCellY < GameSpace.LARGEGRID_HEIGHT)
            {
                if (enemy)
                {
                    owner.enemyParticleLargeGrid[newLargeGridCell]++;
                }
                else
                {
                    owner.particleLargeGrid[newLargeGridCell]++;
                }
                lastLargeGridCell = newLargeGridCell;
            }
            else
            {
                lastLargeGridCell = -9999;
            }
        }
    }

    /// <summary>
    /// Sets BARRIER_DELTA_PENALTY from the plasma terrain under the particle. It runs only for
    /// NORMAL particles that do not ignore plasma, and only on a cell change or a pending recheck.
    /// Terrain above 10 opposes non-enemy particles and terrain from 1 to 10 opposes enemies; empty
    /// or own terrain clears the penalty.
    /// </summary>
    private void EvaluateTerrain()
    {
        if(dead)
        {
            return;
        }
        if (interactionType != InteractionType.NORMAL)
        {
            return;
        }
        if (ignorePlasma)
        {
            return;
        }
        if (recheckEachFrame || currentGridCellX != lastGridCellX || currentGridCellY != lastGridCellY)
        {
            recheckEachFrame = false;
            int terrainValue = Plasma.instance.GetTerrain(currentGridCellX, currentGridCellY);
            // Empty terrain may be claimed for this side, 11 for enemies and 1 otherwise, with
            // probability createPlasmaProbability.
            if (terrainValue == 0)
            {
                BARRIER_DELTA_PENALTY = 0;
                if (createPlasmaProbability > 0 && GameSpace.instance.RandDouble() <= createPlasmaProbability)
                {
                    Plasma.instance.SetTerrain(currentGridCellX, currentGridCellY, enemy ? 11 : 1);
                }
                return;
            }
            int decayCounter = Plasma.instance.GetTerrainDecay(currentGridCellX, currentGridCellY);
            if (terrainValue > 10 && !enemy)
            {
                if (Plasma.instance.REDCANDECAY)
                {
                    // With decay on, each update in the opposing cell slows the particle and adds
                    // 1 to that cell's decay counter, and the cell is read again every update.
                    // Once the counter reaches the maximum the slowdown stops.
                    if (decayCounter < Plasma.instance.RED_DECAY_MAX)
                    {
                        BARRIER_DELTA_PENALTY = -MAX_DELTA * (1 - Plasma.instance.REDSPEEDPERCENT);
                        Plasma.instance.SetTerrainDecay(currentGridCellX, currentGridCellY, decayCounter + 1);
                        recheckEachFrame = true;
                    }
                    else
                    {
                        BARRIER_DELTA_PENALTY = 0;
                    }
                }
                else
                {
                    // Without decay the penalty stays until the particle reaches another cell.
                    BARRIER_DELTA_PENALTY = -MAX_DELTA * (1 - Plasma.instance.REDSPEEDPERCENT);
                }
            }
            else if (terrainValue <= 10 && enemy)
            {
                if (Plasma.instance.BLUECANDECAY)
                {
                    if (decayCounter < Plasma.instance.BLUE_DECAY_MAX)
                    {
                        BARRIER_DELTA_PENALTY = -MAX_DELTA * (1 - Plasma.instance.BLUESPEEDPERCENT);
                        Plasma.instance.SetTerrainDecay(currentGridCellX, currentGridCellY, decayCounter + 1);
                        recheckEachFrame = true;
                    }
                    else
                    {
                        BARRIER_DELTA_PENALTY = 0;
                    }
                }
                else
                {
                    BARRIER_DELTA_PENALTY = -MAX_DELTA * (1 - Plasma.instance.BLUESPEEDPERCENT);
                }
            }
            else
            {
                BARRIER_DELTA_PENALTY = 0;
            }
        }
    }

    /// <summary>
    /// Damage applies its effect at once: reaching 0 destroys the particle immediately with
    /// effects, not through the shouldDestroy mark.
    /// </summary>
    public override void Damage(float amt)
    {
        base.Damage(amt);
        health -= amt;
        if (health <= 0)
        {
            health = 0;
            DestroyParticle(false);
        }
    }

    /// <summary>
    /// Returns -1 for no target and for any target that is neither a unit nor a module, such as a
    /// gravity well or energy source.
    /// </summary>
    public int GetTargetObjectUID()
    {
        if (targetObject == null)
        {
            return -1;
        }
        if (targetObject is UnitManager)
        {
            return ((UnitManager)targetObject).UID;
        }
        if (targetObject is Module)
        {
            return ((Module)targetObject).UID;
        }
        return -1;
    }

    /// <summary>
    /// A unit with this UID takes precedence over a module; when neither exists the current target
    /// is left unchanged.
    /// </summary>
    public void SetTargetObjectByUID(int UID)
    {
        UnitManager unit = UnitManager.GetUnitByUID(UID);
        if (unit != null)
        {
            targetObject = unit;
        }
        else
        {
            Module module = Module.GetModuleByUID(UID);
            if (module != null)
            {
                targetObject = module;
            }
        }
    }

    /// <summary>
    /// Compares with default(T): null for reference types, zero or all-default fields for value
    /// types.
    /// </summary>
    public static bool IsNull<T>(T obj) { return EqualityComparer<T>.Default.Equals(obj, default(T)); }

    /// <summary>
    /// One physics step. The new step is the old step (position - lastPosition) plus field, module,
    /// target, one-time, timed and oscillating forces divided by inertialMass, capped at MAX_DELTA
    /// plus the terrain penalty. Expiry checks come first and only mark the particle; the actual
    /// removal happens in Constrain.
    /// </summary>
    public void Integrate()
    {
        updateCount++;
        particleMakerChainScanned = false;
        teleported = false;
        if (dead)
        {
            Debug.Log("Dead Particle");
            return;
        }
        if (maxAge > 0 && updateCount >= maxAge)
        {
            suppressSound = true;
            MarkDestroyParticle();
            return;
        }
        if (terminateOnEmptyPlasma && plasma == 0)
        {
            MarkDestroyParticle();
            return;
        }
        if (terminationDistance > 0 && creator != null)
        {
            float diff = Vector3.SqrMagnitude(position - creator.transform.position);
            if (diff >= terminationDistance * terminationDistance)
            {
                suppressSound = true;
                MarkDestroyParticle();
                return;
            }
        }
        if (terminationTime > 0 && (updateCount - 1) >= terminationTime)
        {
            suppressSound = true;
            MarkDestroyParticle();
            return;
        }

        // Fine cell for the force fields and a coarser module cell GRID_MODULECELLSIZE fine cells
        // wide for the module fields.
        int cellX = (int)(position.x / GameSpace.GRID_SIZE);
        int cellY = (int)(position.y / GameSpace.GRID_SIZE);
        int cellX2 = (int)(position.x / (GameSpace.GRID_SIZE * GameSpace.GRID_MODULECELLSIZE));
        int cellY2 = (int)(position.y / (GameSpace.GRID_SIZE * GameSpace.GRID_MODULECELLSIZE));
        // Out-of-grid particles skip the whole update, so they stay still until something else
        // moves them.
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
        {
            Debug.Log("Out of bounds particle: " + cellX + "," + cellY);
            return;
        }

        if (deltaCoefficient == 0)
        {
            return;
        }

        Vector3 deltaModule;
        if (interactionType == InteractionType.NORMAL)
        {
            // Enemy particles read the blue module field and others the red one.
            if (enemy)
            {
                deltaModule = Fields.instance.blueModuleForceVectorField[cellX2 + cellY2 * GameSpace.GRID_MODULEGRIDWIDTH];
            }
            else
            {
                deltaModule = Fields.instance.redModuleForceVectorField[cellX2 + cellY2 * GameSpace.GRID_MODULEGRIDWIDTH];
            }
        }
        else
        {
            deltaModule = Vector3.zero;
        }

        if (creator != null && creator.recallChildParticles && returnWhenOwnerRecalls)
        {
            // Recall replaces target steering with a steady pull of .002 toward the creator.
            deltaModule += (creator.transform.position - position).normalized * .002f;
        }
        else if (shouldHaveTarget && updateCount % targetObjectPullInterval == 0)
        {
            // A missing or dead target is replaced before pulling. If FindTargetObject finds
            // nothing, there is no pull this time and it tries again at the next interval.
            if (targetObject == null || ((targetObject is CommandModule) && ((CommandModule)targetObject).dead) || ((targetObject is UnitManager) && ((UnitManager)targetObject).dead))
            {
                targetObject = null;
                FindTargetObject(followTargetProbability, followShipProbability, followEmitterProbability);
            }
            if (targetObject != null)
            {
                // (-1,-1,-1) means no position; a dead unit or module gives no pull.
                Vector3 targetPos = new Vector3(-1, -1, -1);
                if (targetObject is UnitManager)
                {
                    if (!((UnitManager)targetObject).dead)
                    {
                        targetPos = ((UnitManager)targetObject).transform.position;
                    }
                }
                else if (targetObject is Module)
                {
                    if (!((Module)targetObject).dead)
                    {
                        targetPos = ((Module)targetObject).transform.position;
                    }
                }
                else
                {
                    // Targets other than units and modules are steered toward one random point in
                    // the world, picked once and then kept.
                    if (randomTargetObjectPos.x == float.MinValue)
                    {
                        randomTargetObjectPos = new Vector3((float)(GameSpace.instance.RandDouble() * GameSpace.GAMESPACE_WIDTH), (float)(GameSpace.instance.RandDouble() * GameSpace.GAMESPACE_HEIGHT), 0);
                    }
                    targetPos = randomTargetObjectPos;
                }
                if (targetPos.x != -1)
                {
                    deltaModule += (targetPos - position).normalized * targetObjectAttractionForce;
                }
            }
        }
        float gravTowardCenter;
        if (slowedCount > 0)
        {
            deltaModule = Vector3.zero;
            gravTowardCenter = 0;
            float slowDownPercentage = .05f;
            Vector3 movement = position - lastPosition;
            float movementMagnitude = movement.magnitude;
            if (movementMagnitude > 0)
            {
                // Cuts the speed by up to .05 by moving lastPosition forward: a step of .2 becomes
                // .15, and a step of .03 becomes 0.
                if (slowDownPercentage > movementMagnitude)
                {
                    slowDownPercentage = movementMagnitude;
                }
                lastPosition = lastPosition + (position - lastPosition) * slowDownPercentage / movementMagnitude;
            }
        }
        else
        {
            gravTowardCenter = 0;
        }
        // Verlet step: the implied velocity plus all forces scaled by inverse mass.
        Vector3 deltaPos = position - lastPosition + (Fields.instance.forceVectorField[cellX + cellY * GameSpace.GRID_WIDTH] + Fields.instance.invisibleForceVectorField[cellX + cellY * GameSpace.GRID_WIDTH] + strucForce + deltaModule) / inertialMass;
        if (oneTimeForce.x != 0 || oneTimeForce.y != 0)
        {
            deltaPos += oneTimeForce / inertialMass;
            oneTimeForce = Vector3.zero;
        }
        if (timedForceCounter > 0)
        {
            deltaPos += timedForce / inertialMass;
            timedForceCounter--;
        }
        if (oscillationType != SignalGenerator.SignalType.NONE)
        {
            // t counts in units of 30 updates and the frequency is 30 / oscillationTime cycles per
            // unit, so one cycle takes oscillationTime updates: 90 gives 1/3 cycle per unit and 90
            // updates per cycle.
            float t = (GameSpace.instance.updateCount - creationUpdateCount) / 30f;
            // The signal value is shifted and halved, so -1 gives the min force and 1 the max.
            float a = (SignalGenerator.GetValue(t, (30 / (float)oscillationTime), oscillationPhase, false, signalGeneratorRandSeed, oscillationType) + 1) / 2;
            float oscForce = oscillationForceMin + (oscillationForceMax - oscillationForceMin) * a;
            if (oscillationDirectionAngleRelativeParticle != null && oscillationDirectionAngleRelativeParticle.dead)
            {
                oscillationDirectionAngleRelativeParticle = null;
            }
            Vector3 oscillationVec;
            // Angle of the line from the reference particle to this one, added to the direction; 0
            // when there is no reference.
            float relativeAngle = oscillationDirectionAngleRelativeParticle != null ? Mathf.Atan2(position.y - oscillationDirectionAngleRelativeParticle.position.y, position.x - oscillationDirectionAngleRelativeParticle.position.x) : 0;

            if (oscillationDirectionType == SignalGenerator.SignalType.NONE)
            {
                oscillationVec = new Vector3(Mathf.Cos(oscillationDirectionMinAngle + relativeAngle) * oscForce, Mathf.Sin(oscillationDirectionMinAngle + relativeAngle) * oscForce, 0);
            }
            else
            {
                // Direction sweeps from min to max angle; the defaults 0 to 2π give a full circle.
                float a2 = (SignalGenerator.GetValue(t, (30 / (float)oscillationDirectionTime), oscillationDirectionPhase, false, signalGeneratorRandSeed, oscillationDirectionType) + 1) / 2;
                float da = oscillationDirectionMaxAngle - oscillationDirectionMinAngle;
                float oscillationDirection = oscillationDirectionMinAngle + relativeAngle + da * a2;
                oscillationVec = new Vector3(Mathf.Cos(oscillationDirection) * oscForce, Mathf.Sin(oscillationDirection) * oscForce, 0);
            }

            // With a speed limit, the oscillation is added only while the step is below it, and
            // the result is trimmed back to the limit; a particle already at the limit gets no
            // oscillation push.
            if (oscillationSpeedLimit < float.MaxValue)
            {
                float magBefore = Vector3.Distance(deltaPos, Vector3.zero);
                if (magBefore < oscillationSpeedLimit)
                {
                    deltaPos += oscillationVec / inertialMass;
                    float magAfter = Vector3.Distance(deltaPos, Vector3.zero);
                    if (magAfter > oscillationSpeedLimit)
                    {
                        // Gotta slow it down:
                        deltaPos = deltaPos.normalized * oscillationSpeedLimit;
                    }
                }
            }
            else
            {
                deltaPos += oscillationVec / inertialMass;
            }
        }
        float dist = Vector3.Distance(deltaPos, Vector3.zero);
        // With MAX_DELTA .75 and a penalty of -.3, a step of length 1 is shortened to .45 along
        // the same direction.
        if (dist > MAX_DELTA + BARRIER_DELTA_PENALTY + gravTowardCenter)
        {
            deltaPos = deltaPos.normalized * (MAX_DELTA + BARRIER_DELTA_PENALTY + gravTowardCenter);
        }

        // lastPosition must take the old position before the move, so the next Integrate sees this
        // step as velocity.
        lastPosition = position;
        position += deltaPos;
        // First update only: sets the pulse amplitude for the type the particle was created with.
        if (updateCount == 1)
        {
            UpdateSizeOscillationMax();
        }
        if (updateTypeBasedOnHealth)
        {
            UpdateTypeBasedOnHealth();
        }
        UpdateGrid();
        // Lowered after the step, so SlowDown(n) affects exactly n updates.
        if (slowedCount > 0)
        {
            slowedCount--;
        }
    }

    /// <summary>
    /// Checks the 3×3 block of fine cells around the particle, first for real particles and then
    /// for virtual ones; a particle marked for destruction does nothing here.
    /// </summary>
    public void InteractNearby()
    {
        if (shouldDestroy)
        {
            return;
        }
        int cellX = (int)(position.x / GameSpace.GRID_SIZE);
        int cellY = (int)(position.y / GameSpace.GRID_SIZE);
        InteractNearby(cellX, cellY);
        InteractNearby(cellX + 1, cellY);
        InteractNearby(cellX - 1, cellY + 1);
        InteractNearby(cellX, cellY + 1);
        InteractNearby(cellX + 1, cellY + 1);
        InteractNearby(cellX - 1, cellY);
        InteractNearby(cellX - 1, cellY - 1);
        InteractNearby(cellX, cellY - 1);
        InteractNearby(cellX + 1, cellY - 1);
        InteractVirtualNearby(cellX, cellY);
        InteractVirtualNearby(cellX + 1, cellY);
        InteractVirtualNearby(cellX - 1, cellY + 1);
        InteractVirtualNearby(cellX, cellY + 1);
        InteractVirtualNearby(cellX + 1, cellY + 1);
        InteractVirtualNearby(cellX - 1, cellY);
        InteractVirtualNearby(cellX - 1, cellY - 1);
        InteractVirtualNearby(cellX, cellY - 1);
        InteractVirtualNearby(cellX + 1, cellY - 1);
        if (interactWithSiblingsDelay > 0)
        {
            interactWithSiblingsDelay--;
        }
    }

    /// <summary>
    /// Handles the first opposing virtual particle in the cell that lies within GRID_SIZE, then
    /// stops. An impervious command module shoves this particle outward by 4 * (GRID_SIZE -
    /// distance); otherwise the virtual particle is told it was hit. Only position changes, so the
    /// shove also adds velocity.
    /// </summary>
    private void InteractVirtualNearby(int gx, int gy)
    {
        if (gx < 0 || gy < 0 || gx >= GameSpace.GRID_WIDTH || gy >= GameSpace.GRID_HEIGHT)
        {
            return;
        }
        List<ParticleBase> list = owner.virtualParticleGrid[gx + gy * GameSpace.GRID_WIDTH];
        if (list.Count > 0)
        {
            for (int n = list.Count, i = 0; i < n; i++)
            {
                VirtualParticle vp = list[i] as VirtualParticle;
                if (vp != null && (enemy != vp.enemy))
                {
                    float diffX = position.x - vp.position.x;
                    float diffY = position.y - vp.position.y;
                    float distance2 = diffX * diffX + diffY * diffY;
                    if (distance2 <= GameSpace.GRID_SIZE * GameSpace.GRID_SIZE)
                    {
                        if (vp.commandModule != null && vp.commandModule.impervious)
                        {
                            float distance = (float)Math.Sqrt(distance2);
                            float separation;
                            // At distance 0 the difference is zero, so the particle does not move
                            // whatever separation is.
                            if (distance == 0)
                            {
                                separation = GameSpace.GRID_SIZE;
                            }
                            else
                            {
                                separation = (GameSpace.GRID_SIZE - distance) / distance;
                            }
                            position = new Vector3(position.x + diffX * 4 * separation, position.y + diffY * 4 * separation);
                        }
                        else
                        {
                            vp.HitByParticle(this);
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pushes or pulls this particle and the first three particles listed in the cell, keeping the
    /// cost per cell fixed. A pair interacts when either is NORMAL or they are on opposite sides,
    /// unless both share homoInteractionIgnore on one side.
    /// </summary>
    private void InteractNearby(int gx, int gy)
    {
        if (gx < 0 || gy < 0 || gx >= GameSpace.GRID_WIDTH || gy >= GameSpace.GRID_HEIGHT)
        {
            return;
        }
        List<ParticleBase> list = owner.particleGrid[gx + gy * GameSpace.GRID_WIDTH];
        if (list.Count > 0)
        {
            int listCount = list.Count;
            if (listCount > 3)
            {
                listCount = 3;
            }
            for (int c = 0; c < listCount; c++)
            {
                Particle p = list[c] as Particle;
                if (p != null && this != p)
                {
                    if (p.shouldDestroy)
                    {
                        continue;
                    }
                    if (interactionType == InteractionType.NORMAL || p.interactionType == InteractionType.NORMAL || enemy != p.enemy)
                    {
                        if (homoInteractionIgnore && p.homoInteractionIgnore && enemy == p.enemy)
                        {
                            continue;
                        }

                        float diffX = position.x - p.position.x;
                        float diffY = position.y - p.position.y;
                        float distance2 = diffX * diffX + diffY * diffY;
                        if (distance2 > INTERACTION_DISTANCE2)
                        {
                            continue;
                        }
                        float distance = (float)Math.Sqrt(distance2);
                        float separation;
                        if (distance == 0)
                        {
                            separation = GameSpace.GRID_SIZE;
                        }
                        else
                        {
                            // Relative overlap: (GRID_SIZE - d) / d is positive when closer than
                            // GRID_SIZE. At d = GRID_SIZE / 2 it is 1 and is capped at .2 below,
                            // so each moves up to a fifth of the gap.
                            separation = (GameSpace.GRID_SIZE - distance) / distance;
                        }
                        if (separation > .2f)
                        {
                            separation = .2f;
                        }
                        if (separation < 0)
                        {
                            // A negative value means the particles are apart: NORMAL particles get
                            // a weak pull scaled by ATTRACTION_FACTOR, and others get none.
                            if (interactionType == InteractionType.NORMAL)
                            {
                                separation *= ATTRACTION_FACTOR;
                            }
                            else
                            {
                                separation = 0;
                            }
                        }
                        else if (enemy != p.enemy)
                        {
                            // Contact between opposing sides. Armour absorbs one contact per
                            // point; otherwise the weaker particle, or both when equal, is marked
                            // and the stronger loses the other's health. pHealth keeps this
                            // particle's health from before the trade: 3 against 2 leaves this at
                            // 1 and marks the other.
                            if (p.destroyOnContact || destroyOnContact)
                            {
                                float pHealth = health;
                                if (armorValue > 0)
                                {
                                    armorValue--;
                                }
                                else
                                {
                                    if (health <= p.health)
                                    {
                                        MarkDestroyParticle();
                                    }
                                    else
                                    {
                                        health -= p.health;
                                    }
                                }
                                if (p.armorValue > 0)
                                {
                                    p.armorValue--;
                                }
                                else
                                {
                                    if (p.health <= pHealth)
                                    {
                                        p.MarkDestroyParticle();
                                    }
                                    else
                                    {
                                        p.health -= pHealth;
                                    }
                                }
                            }
                        }
                        if (interactWithSiblingsDelay > 0)
                        {
                            separation = 0;
                        }
                        // Push is shared by inverse mass: masses 1 and 3 give weights .75 and .25,
                        // so the lighter particle moves three times as far.
                        float unifiedWeight = 1 / inertialMass;
                        float pUnifiedWeight = 1 / p.inertialMass;
                        float weightThis = unifiedWeight / (unifiedWeight + pUnifiedWeight);
                        float weightOther = 1 - weightThis;
                        position = new Vector3(position.x + diffX * weightThis * separation, position.y + diffY * weightThis * separation);
                        p.position = new Vector3(p.position.x - diffX * weightOther * separation, p.position.y - diffY * weightOther * separation);
                    }
                }
            }
            // The pushes may have carried this particle into another cell, so its grid entry is
            // refreshed after each cell.
            UpdateGrid();
        }
    }

    /// <summary>
    /// Moves half the temperature difference, times HEAT_TRANSFER_RATE, from the warmer particle to
    /// the cooler.
    /// </summary>
    private void ShareHeat(Particle p)
    {
        float diff = (temperature - p.temperature) / 2 * HEAT_TRANSFER_RATE;
        temperature -= diff;
        p.temperature += diff;
    }

    /// <summary>
    /// Scans only rows cellY - 1 and cellY across three columns, using a fixed rest distance of 8,
    /// separation clamped to ±2 and an even split of the push.
    /// </summary>
    public void InteractNearbyOld()
    {
        int cellX = (int)(position.x / GameSpace.GRID_SIZE);
        int cellY = (int)(position.y / GameSpace.GRID_SIZE);
        for (int y = -1; y < 1; y++)
        {
            for (int x = -1; x < 2; x++)
            {
                int gx = cellX + x;
                int gy = cellY + y;
                if (gx < 0 || gy < 0 || gx >= GameSpace.GRID_WIDTH || gy >= GameSpace.GRID_HEIGHT)
                {
                    continue;
                }
                List<ParticleBase> list = owner.particleGrid[gx + gy * GameSpace.GRID_WIDTH];
                if (list.Count > 0)
                {
                    for (int n = list.Count, i = 0; i < n; i++)
                    {
                        Particle p = list[i] as Particle;
                        if (p != null && this != p)
                        {
                            float diffX = position.x - p.position.x;
                            float diffY = position.y - p.position.y;
                            float distance = (float)Math.Sqrt(diffX * diffX + diffY * diffY);
                            float separation = (8 - distance) / distance;
                            if (separation > 2)
                            {
                                separation = 2;
                            }
                            else if (separation < -2)
                            {
                                separation = -2;
                            }
                            if (separation < 0)
                            {
                                separation *= ATTRACTION_FACTOR;
                            }
                            position = new Vector3(position.x + diffX * .5f * separation, position.y + diffY * .5f * separation);
                            p.position = new Vector3(p.position.x - diffX * .5f * separation, p.position.y - diffY * .5f * separation);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies drag, edges, land, structures and bog, bounces off land, clamps again, spins,
    /// redraws and re-reads terrain. A particle marked by MarkDestroyParticle is destroyed here
    /// with effects and nothing else runs.
    /// </summary>
    public void Constrain(bool setPos = true)
    {
        if (shouldDestroy)
        {
            DestroyParticle(false);
            return;
        }
        // Apply dragging
        if(dragAmt > 0)
        {
            position = position - (position - lastPosition) * dragAmt;
        }

        if (position.x < 0)
        {
            if (destroyAtEdge)
            {
                DestroyParticle(true);
                return;
            }
            else
            {
                // Clamping mirrors the x velocity: at x -0.3 with lastPosition.x 0.2 (step -.5),
                // position.x becomes 0 and lastPosition.x -.5, giving a step of +.5.
                lastPosition = new Vector3(position.x - lastPosition.x, lastPosition.y, 0);
                position = new Vector3(0, position.y, 0);
            }
        }
        else if (position.x > GameSpace.GAMESPACE_WIDTH - 1)
        {
            if (destroyAtEdge)
            {
                DestroyParticle(true);
                return;
            }
            else
            {
                lastPosition = new Vector3((GameSpace.GAMESPACE_WIDTH - 1) + position.x - lastPosition.x, lastPosition.y, 0);
                position = new Vector3(GameSpace.GAMESPACE_WIDTH - 1, position.y, 0);
            }
        }
        if (position.y < 0)
        {
            if (destroyAtEdge)
            {
                DestroyParticle(true);
                return;
            }
            else
            {
                lastPosition = new Vector3(lastPosition.x, 0 + position.y - lastPosition.y, 0);
                position = new Vector3(position.x, 0, 0);
            }

        }
        else if (position.y > GameSpace.GAMESPACE_HEIGHT - 1)
        {
            if (destroyAtEdge)
            {
                DestroyParticle(true);
                return;
            }
            else
            {
                lastPosition = new Vector3(lastPosition.x, (GameSpace.GAMESPACE_HEIGHT - 1) + position.y - lastPosition.y, 0);
                position = new Vector3(position.x, GameSpace.GAMESPACE_HEIGHT - 1, 0);
            }
        }

        int x = (int)(position.x / GameSpace.GRID_SIZE);
        int y = (int)(position.y / GameSpace.GRID_SIZE);
        bool hit = false;
        int landData = 0;
        
        if (hitLand)
        {
            landData = Land.instance.landData[x + y * GameSpace.GRID_WIDTH];
            // Any nonzero land value counts as a hit; Land decides the damage, and damage at or
            // above health destroys the particle with the hitLand flag and no effects.
            hit = !(landData == 0);
	    }
        if (hit)
        {
            int hitDamage = Land.instance.ParticleHitLand(this, x, y, landData);
            if (hitDamage >= health)
            {
                DestroyParticle(true, true);
                return;
            }
            Damage(hitDamage);
            // Over non-metallic land with particlesOverMiredLand on, the particle takes the damage
            // but does not bounce.
            if(GameSpace.instance.particlesOverMiredLand && !Land.instance.metallicTerrain[landData])
            {
                hit = false;
            }
        }
        if(hitStruc)
        {
            int strucData;
            if (enemy)
            {
                strucData = GameSpace.instance.blueStruc.GetStruc(x, y);
            }
            else
            {
                strucData = GameSpace.instance.redStruc.GetStruc(x, y);
            }
            // Own-side structure cells above 1000 are damaged by this particle's health, and the
            // particle takes back whatever damage DamageStruc returns.
            if (enemy && strucData > 1000)
            {
                float dmg = GameSpace.instance.blueStruc.DamageStruc(x, y, health);
                Damage(dmg);
            }
            else if (!enemy && strucData > 1000)
            {
                float dmg = GameSpace.instance.redStruc.DamageStruc(x, y, health);
                Damage(dmg);
            }
        }

        if(destroyBogFromAbove)
        {
            int covered = Land.instance.GetCovered(x, y);
            // Cover on the particle's own side (negative for enemies, positive otherwise) is
            // cleared at the cost of .2 health.
            if((enemy && covered < 0) || (!enemy && covered > 0))
            {
                Damage(.2f);
                Land.instance.SetCovered(x, y, 0, true);
            }
        }

        while (hit)
        {
            // hit is cleared at the top and never set again, so the body runs once and each
            // continue just leaves the loop after a reflection.
            hit = false;
            Vector2 lastPos = new Vector2(lastPosition.x, lastPosition.y);
            Vector2 pos = new Vector2(position.x, position.y);
            Vector2 left_bottom = new Vector2(x * GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE);
            Vector2 right_bottom = new Vector2(x * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE);
            Vector2 right_top = new Vector2(x * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE);
            Vector2 left_top = new Vector2(x * GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE);
            Vector2 again_left_bottom = new Vector2(x * GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE + 2 * GameSpace.GRID_SIZE);
            Vector2 again_right_bottom = new Vector2(x * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE + 2 * GameSpace.GRID_SIZE);
			Vector2 diagonal_right_middle = new Vector2(x * GameSpace.GRID_SIZE + 2 * GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE);
			Vector2 diagonal_right_top = new Vector2(x * GameSpace.GRID_SIZE + 2 * GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE);
			Vector2 diagonal_top_middle = new Vector2(x * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE - GameSpace.GRID_SIZE);
			Vector2 diagonal_left_top = new Vector2(x * GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE - GameSpace.GRID_SIZE);
			Vector2 diagonal_left_middle = new Vector2(x * GameSpace.GRID_SIZE - GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE);
			Vector2 diagonal_left_bottom = new Vector2(x * GameSpace.GRID_SIZE - GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE);

			// A face with land, or the world edge, beyond it cannot be crossed, so only open faces
			// are tested; a face next to land is extended diagonally to catch paths that cut the
			// corner.
			bool found_landdata_below = y == GameSpace.GRID_HEIGHT - 1 || (y < GameSpace.GRID_HEIGHT - 1 && Land.instance.landData[x + (y + 1) * GameSpace.GRID_WIDTH] != 0);
			bool found_landdata_up = y == 0 || (y > 0 && Land.instance.landData[x + (y - 1) * GameSpace.GRID_WIDTH] != 0);
			bool found_landdata_left = x == 0 || (x > 0 && Land.instance.landData[x - 1 + y * GameSpace.GRID_WIDTH] != 0);
			bool found_landdata_right = x == GameSpace.GRID_WIDTH - 1 || (x < GameSpace.GRID_WIDTH - 1 && Land.instance.landData[x + 1 + y * GameSpace.GRID_WIDTH] != 0);
			
			float separationCoefficient = .9f;

			if (!found_landdata_below)
            {
	            if (LinesIntersect(lastPos, pos, found_landdata_left ? diagonal_left_bottom : left_bottom, found_landdata_right ? diagonal_right_middle : right_bottom))
                {
                    Vector3 position_ = position;
                    // Reflection off a horizontal face: the move continues in x while y goes back
                    // to lastPosition.y, and lastPosition is set so the new step keeps x, reverses
                    // y and keeps 90% of the speed.
                    position = new Vector3(2 * position.x - lastPosition.x, lastPosition.y, 0);
                    lastPosition = position - separationCoefficient * (position - position_);
                    continue;
                }
            }

            if (!found_landdata_up)
            {
	            if (LinesIntersect(lastPos, pos, found_landdata_left ? diagonal_left_middle : left_top, found_landdata_right ? diagonal_right_top : right_top))
                {
                    Vector3 position_ = position;
                    position = new Vector3(2 * position.x - lastPosition.x, lastPosition.y, 0);
                    lastPosition = position - separationCoefficient * (position - position_);
                    continue;
                }
            }

            if (!found_landdata_right)
            {
	            if (LinesIntersect(lastPos, pos, found_landdata_below ? again_right_bottom : right_bottom, found_landdata_up ? diagonal_top_middle : right_top))
                {
                    Vector3 position_ = position;
                    // Same reflection for a vertical face, with x reversed and y kept.
                    position = new Vector3(lastPosition.x, 2 * position.y - lastPosition.y, 0);
                    lastPosition = position - separationCoefficient * (position - position_);
                    continue;
                }
            }

            if (!found_landdata_left)
            {
	            if (LinesIntersect(lastPos, pos, found_landdata_below ? again_left_bottom : left_bottom, found_landdata_up ? diagonal_left_top : left_top))
                {
                    Vector3 position_ = position;
                    position = new Vector3(lastPosition.x, 2 * position.y - lastPosition.y, 0);
                    lastPosition = position - separationCoefficient * (position - position_);
                    continue;
                }
            }

            // When no open face was crossed, such as a particle that started inside land, it snaps
            // to the corner of the cell nearest lastPosition with zero velocity.
            Vector3 middle = new Vector3(x * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, y * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, 0);
            
            Vector3 diff = lastPosition - middle;
            if (diff.x > 0)
            {
                if (diff.y > 0)
                {
                    position = lastPosition = new Vector3(x * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE, 0);
                }
                else
                {

                    position = lastPosition = new Vector3(x * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE, 0);
                }
            }
            else
            {
                if (diff.y > 0)
                {
                    position = lastPosition = new Vector3(x * GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE, 0);
                }
                else
                {
                    position = lastPosition = new Vector3(x * GameSpace.GRID_SIZE, y * GameSpace.GRID_SIZE, 0);
                }
            }
        }
        // The bounce can push the particle past the world edge, so it is clamped again the same
        // mirroring way, this time with no destroy option.
        if (position.x < 0)
        {
            lastPosition = new Vector3(position.x - lastPosition.x, lastPosition.y, 0);
            position = new Vector3(0, position.y, 0);
        }
        else if (position.x > GameSpace.GAMESPACE_WIDTH - 1)
        {
            lastPosition = new Vector3((GameSpace.GAMESPACE_WIDTH - 1) + position.x - lastPosition.x, lastPosition.y, 0);
            position = new Vector3((GameSpace.GAMESPACE_WIDTH - 1), position.y, 0);
        }
        if (position.y < 0)
        {
            lastPosition = new Vector3(lastPosition.x, 0 + position.y - lastPosition.y, 0);
            position = new Vector3(position.x, 0, 0);
        }
        else if (position.y > GameSpace.GAMESPACE_HEIGHT - 1)
        {
            lastPosition = new Vector3(lastPosition.x, (GameSpace.GAMESPACE_HEIGHT - 1) + position.y - lastPosition.y, 0);
            position = new Vector3(position.x, GameSpace.GAMESPACE_HEIGHT - 1, 0);
        }
        if (freeRotationSpeed != 0 && bonds.Count == 0)
        {
            rotation += freeRotationSpeed;
        }
        if (setPos)
        {
            SetPosition(position);
        }
        EvaluateTerrain();
    }

    /// <summary>
    /// Deferred removal, so the grids and lists being iterated are not changed during an update;
    /// Constrain performs the destruction.
    /// </summary>
    public void MarkDestroyParticle()
    {
        shouldDestroy = true;
    }

    /// <summary>
    /// A second call only logs. Otherwise it updates mission stats (not for HULL), notifies the
    /// creator, moves the quad to a degenerate spot off-screen, returns slot num to the owner,
    /// leaves both grids and the particle list, and drops its UID.
    /// </summary>
    public void DestroyParticle(bool suppressEffects, bool hitLand = false)
    {
        if (dead)
        {
            Debug.Log("REDUNDANT Destroyed particle " + num);
            return;
        }
        if (particleType != ParticleType.HULL)
        {
            GameSpace.instance.missionStats.ParticleDestroyed(enemy);
        }
        if (creator != null)
        {
            creator.particleCreationCount--;
            creator.ParticleDestroyedCallback(this, hitLand);
        }
        // All four vertices have y 0 and x -10000 or -9999, so the triangles have no area and draw
        // nothing.
        vs[num * 4] = new Vector3(-10000, 0, 0);
        vs[num * 4 + 1] = new Vector3(-9999, 0, 0);
        vs[num * 4 + 2] = new Vector3(-9999, 0, 0);
        vs[num * 4 + 3] = new Vector3(-10000, 0, 0);
        owner.PushQuad(num);
        dead = true;
        targeting.Clear();
        if (lastGridCell != -9999)
        {
            owner.particleGrid[lastGridCell].Remove(this);
        }
        if (lastLargeGridCell != -9999)
        {
            if (enemy)
            {
                int count = owner.enemyParticleLargeGrid[lastLargeGridCell];
                count--;
                if (count < 0)
                {
                    count = 0;
                    Debug.Log("Negative enemyParticleLargeGrid[" + lastLargeGridCell + "] =" + count);
                }
                owner.enemyParticleLargeGrid[lastLargeGridCell] = count;
            }
            else
            {
                int count = owner.particleLargeGrid[lastLargeGridCell];
                count--;
                if (count < 0)
                {
                    count = 0;
                    Debug.Log("Negative particleLargeGrid[" + lastLargeGridCell + "] =" + count);
                }
                owner.particleLargeGrid[lastLargeGridCell] = count;
            }
            lastLargeGridCell = -9999;
        }
        owner.particles.Remove(this);
        if (!suppressEffects)
        {
            if (GameSettings.smallExplosions)
            {
                GameSpace.instance.TKexplosionObjectPool.GetObject(position, false);
            }
            if (!suppressSound)
            {
                AudioController.Play("ParticleExplosion");
            }
        }
        GameSpace.instance.particleUIDTable.Remove(UID);
    }

    /// <summary>
    /// Nulls this particle's entries in its fine cell rather than removing them, so the indexes of
    /// the other entries stay the same.
    /// </summary>
    void RemoveFromList()
    {
        List<ParticleBase> list = owner.particleGrid[lastGridCell];
        for (int n = list.Count, i = 0; i < n; i++)
        {
            if (list[i] == this)
            {
                list[i] = null;
            }
        }
    }

    // Returns true if the end of line1 passes across the line2
    public static bool LinesIntersect(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
    {
        // Parametric test of two segments: lnB is the shared denominator, and lnA / lnB and lnC /
        // lnB are the positions along each segment. Both must lie in [0, 1], checked without
        // dividing by comparing the numerators with 0 and lnB, with the signs swapped when lnB is
        // negative. Parallel segments count as not crossing, and touching at an end counts as
        // crossing.
        Vector2 va = (p2 - p1), vb = p3 - p4, cb = p1 - p3;
        float lnA = vb.y * cb.x - vb.x * cb.y, lnB = va.y * vb.x - va.x * vb.y, lnC = va.x * cb.y - va.y * cb.x;
        float lnRB = lnB;
        bool res = true;//whether an intersection was found
        if (lnB == 0 || lnRB == 0)//lines are parallel or same
            res = false;
        else
        {
            if (lnB > 0)
            {
                if (lnA < 0 || lnA > lnB)//this means that there was no intersection
                    res = false;
            }
            else
            {
                if (lnA > 0 || lnA < lnB)//this means that there was no intersection
                    res = false;
            }
            if (res && lnRB > 0)
            {
                if (lnC < 0 || lnC > lnRB)
                    res = false;
            }
            else if (res)
            {
                if (lnC > 0 || lnC < lnRB)
                    res = false;
            }
        }
        return res;
    }

    /// <summary>
    /// Restores saved state onto this particle and moves its UID registration to the saved UID.
    /// Keys tested with Contains are optional and leave the current value when absent, matching
    /// WriteData, which skips default values. Keys read directly are always written by WriteData.
    /// "p", "t", "e" and "c" are not read here.
    /// </summary>
    public virtual void ReadData(Tag tag)
    {
        if (UID != -1)
        {
            GameSpace.instance.particleUIDTable.Remove(UID);
        }
        UID = (int)tag["U"];
        GameSpace.instance.particleUIDTable[UID] = this;
        if (((TagCompound)tag).Contains("u"))
        {
            creationUpdateCount = (int)tag["u"];
        }
        if (((TagCompound)tag).Contains("s"))
        {
            signalGeneratorRandSeed = (double)tag["s"];
        }
        if (((TagCompound)tag).Contains("mi1"))
        {
            metaInt1 = (int)tag["mi1"];
        }
        if (((TagCompound)tag).Contains("doO"))
        {
            // Flags like this are written only when they differ from their defaults, so a missing
            // key keeps the field's own value.
            doppelOwned = (byte)tag["doO"] == 0 ? false : true;
        }
        if (((TagCompound)tag).Contains("hl"))
        {
            hitLand = (byte)tag["hl"] == 0 ? false : true;
        }
        if (((TagCompound)tag).Contains("hs"))
        {
            hitStruc = (byte)tag["hs"] == 0 ? false : true;
        }
        if (((TagCompound)tag).Contains("hi"))
        {
            homoInteractionIgnore = (byte)tag["hi"] == 0 ? false : true;
        }
        if (((TagCompound)tag).Contains("iP"))
        {
            ignorePlasma = (byte)tag["iP"] == 0 ? false : true;
        }
        if (((TagCompound)tag).Contains("uT"))
        {
            updateTypeBasedOnHealth = (byte)tag["uT"] == 0 ? false : true;
        }
        mass = (float)tag["m"];
        ATTRACTION_FACTOR = (float)tag["F"];
        BARRIER_DELTA_PENALTY = (float)tag["P"];
        if (((TagCompound)tag).Contains("h"))
        {
            // Health is saved only when it is not 1, so a missing key keeps the constructed
            // health.
            health = (float)tag["h"];
        }
        if (((TagCompound)tag).Contains("Td"))
        {
            terminationDistance = (float)tag["Td"];
        }
        if (((TagCompound)tag).Contains("Tt"))
        {
            terminationTime = (int)tag["Tt"];
        }
        terminateOnEmptyPlasma = (byte)tag["tP"] == 0 ? false : true;
        destroyAtEdge = (byte)tag["dE"] == 0 ? false : true;
        if (((TagCompound)tag).Contains("cP"))
        {
            createPlasmaProbability = (float)tag["cP"];
        }
        maxAge = (int)tag["mA"];
        lastPosition = (Vector3)tag["lp"];
        rotation = (float)tag["r"];
        updateCount = (int)tag["uc"];
        shouldDestroy = (byte)tag["sd"] == 0 ? false : true;
        if (((TagCompound)tag).Contains("MD"))
        {
            MAX_DELTA = (float)tag["MD"];
        }
        // Targeting units are found by UID; any UID with no unit is dropped.
        if (((TagCompound)tag).Contains("T"))
        {
            TagList list = (TagList)tag["T"];
            foreach (Tag t in list)
            {
                UnitManager unit = GameSpace.instance.GetUnitByUID((int)t);
                if (unit != null)
                {
                    targeting.Add(unit);
                }
            }
        }
        if (((TagCompound)tag).Contains("to"))
        {
            // "tt" tells how to resolve "to": 0 looks up a module, anything else a unit.
            byte objectType = (byte)tag["tt"];
            if (objectType == 0)
            {
                targetObject = GameSpace.instance.GetModuleByUID((int)tag["to"]);
            }
            else
            {
                targetObject = GameSpace.instance.GetUnitByUID((int)tag["to"]);
            }
        }
        if (((TagCompound)tag).Contains("st"))
        {
            shouldHaveTarget = (byte)tag["st"] == 0 ? false : true;
        }


        plasma = (int)tag["l"];
        temperature = (float)tag["te"];
        destroyOnContact = (byte)tag["d"] == 0 ? false : true;
        if (((TagCompound)tag).Contains("sc"))
        {
            slowedCount = (short)tag["sc"];
        }

        if (((TagCompound)tag).Contains("Ot"))
        {
            // Signal types are stored as their int values.
            oscillationType = (SignalGenerator.SignalType)(int)tag["Ot"];
        }
        if (((TagCompound)tag).Contains("Oi"))
        {
            oscillationTime = (int)tag["Oi"];
        }
        if (((TagCompound)tag).Contains("Op"))
        {
            oscillationPhase = (float)tag["Op"];
        }
        if (((TagCompound)tag).Contains("Om"))
        {
            oscillationForceMax = (float)tag["Om"];
        }
        if (((TagCompound)tag).Contains("On"))
        {
            oscillationForceMin = (float)tag["On"];
        }
        if (((TagCompound)tag).Contains("Os"))
        {
            oscillationSpeedLimit = (float)tag["Os"];
        }

        if (((TagCompound)tag).Contains("Dt"))
        {
            oscillationDirectionType = (SignalGenerator.SignalType)(int)tag["Dt"];
        }
        if (((TagCompound)tag).Contains("Di"))
        {
            oscillationDirectionTime = (int)tag["Di"];
        }
        if (((TagCompound)tag).Contains("Dp"))
        {
            oscillationDirectionPhase = (float)tag["Dp"];
        }
        if (((TagCompound)tag).Contains("Dm"))
        {
            oscillationDirectionMaxAngle = (float)tag["Dm"];
        }
        if (((TagCompound)tag).Contains("Dn"))
        {
            oscillationDirectionMinAngle = (float)tag["Dn"];
        }

        if (((TagCompound)tag).Contains("tOP"))
        {
            targetObjectPullInterval = (int)tag["tOP"];
        }
        if (((TagCompound)tag).Contains("tOA"))
        {
            targetObjectAttractionForce = (float)tag["tOA"];
        }
        if (((TagCompound)tag).Contains("R"))
        {
            returnWhenOwnerRecalls = (byte)tag["R"] == 0 ? false : true;
        }
        if(((TagCompound)tag).Contains("D"))
        {
            dragAmt = (float)tag["D"];
        }

        if (((TagCompound)tag).Contains("iS"))
        {
            interactWithSiblingsDelay = (int)tag["iS"];
        }

        if (((TagCompound)tag).Contains("tfc"))
        {
            timedForceCounter = (int)tag["tfc"];
        }
        if (((TagCompound)tag).Contains("tf"))
        {
            timedForce = (Vector3)tag["tf"];
        }
        if (((TagCompound)tag).Contains("ft"))
        {
            followTargetProbability = (float)tag["ft"];
        }
        if (((TagCompound)tag).Contains("fs"))
        {
            followShipProbability = (float)tag["fs"];
        }
        if (((TagCompound)tag).Contains("fe"))
        {
            followEmitterProbability = (float)tag["fe"];
        }
        // The pulse amplitude and the drawn quad are rebuilt from the loaded type and position,
        // and the tag is kept for ReadDataLate.
        UpdateSizeOscillationMax();
        
        SetPosition(position);
        lateData = tag;
    }

    /// <summary>
    /// Call after ReadData and once every particle has been loaded, so the UID lookup can find the
    /// reference particle; the kept tag is released afterwards.
    /// </summary>
    public virtual void ReadDataLate()
    {
        if (((TagCompound)lateData).Contains("Dr"))
        {
            oscillationDirectionAngleRelativeParticle = (Particle)Particles.GetParticleByUID((int)lateData["Dr"]);
        }
        lateData = null;
    }

    /// <summary>
    /// Builds a compound tag for this particle. Many fields are written only when they differ from
    /// their defaults so that tags stay small, and ReadData leaves such fields unchanged when their
    /// key is absent. The creator's UID is saved only while it is alive.
    /// </summary>
    public virtual TagCompound WriteData()
    {
        TagCompound tag = new TagCompound();
        tag.Add("U", new TagInt(UID));
        tag.Add("u", new TagInt(creationUpdateCount));
        tag.Add("p", new TagVector3(position));
        tag.Add("t", new TagByte((byte)particleType));
        tag.Add("e", new TagByte(enemy ? (byte)1 : (byte)0));
        if (creator != null && !creator.dead)
        {
            tag.Add("c", new TagInt(creator.UID));
        }
        tag.Add("s", new TagDouble(signalGeneratorRandSeed));

        if (metaInt1 != 0)
        {
            tag.Add("mi1", new TagInt(metaInt1));
        }
        if (doppelOwned)
        {
            tag.Add("doO", new TagByte(doppelOwned ? (byte)1 : (byte)0));
        }
        if (!hitLand)
        {
            tag.Add("hl", new TagByte(hitLand ? (byte)1 : (byte)0));
        }
        if (!hitStruc)
        {
            tag.Add("hs", new TagByte(hitStruc ? (byte)1 : (byte)0));
        }
        if (homoInteractionIgnore)
        {
            tag.Add("hi", new TagByte(homoInteractionIgnore ? (byte)1 : (byte)0));
        }
        if (ignorePlasma)
        {
            tag.Add("iP", new TagByte(ignorePlasma ? (byte)1 : (byte)0));
        }
        if (!updateTypeBasedOnHealth)
        {
            tag.Add("uT", new TagByte(updateTypeBasedOnHealth ? (byte)1 : (byte)0));
        }

        tag.Add("m", new TagFloat(mass));
        tag.Add("F", new TagFloat(ATTRACTION_FACTOR));
        tag.Add("P", new TagFloat(BARRIER_DELTA_PENALTY));
        tag.Add("Td", new TagFloat(terminationDistance));
        tag.Add("Tt", new TagInt(terminationTime));
        tag.Add("tP", new TagByte(terminateOnEmptyPlasma ? (byte)1 : (byte)0));
        tag.Add("dE", new TagByte(destroyAtEdge ? (byte)1 : (byte)0));
        if (createPlasmaProbability > 0)
        {
            tag.Add("cP", new TagFloat(createPlasmaProbability));
        }
        tag.Add("mA", new TagInt(maxAge));
        tag.Add("lp", new TagVector3(lastPosition));
        tag.Add("r", new TagFloat(rotation));
        tag.Add("uc", new TagInt(updateCount));
        if (health != 1)
        {
            tag.Add("h", new TagFloat(health));
        }
        tag.Add("sd", new TagByte(shouldDestroy ? (byte)1 : (byte)0));
        if (MAX_DELTA != .75f)
        {
            tag.Add("MD", new TagFloat(MAX_DELTA));
        }
        if (slowedCount != 0)
        {
            tag.Add("sc", new TagShort(slowedCount));
        }
        if (targetObject != null)
        {
            int objectType;
            // "tt" 1 marks a unit target and 0 anything else, and ReadData resolves the UID in
            // "to" accordingly.
            if (targetObject is UnitManager)
            {
                objectType = ((UnitManager)targetObject).UID;
                tag.Add("tt", new TagByte(1));
            }
            else
            {
                objectType = ((Module)targetObject).UID;
                tag.Add("tt", new TagByte(0));
            }
            tag.Add("to", new TagInt(objectType));
        }
        if (shouldHaveTarget)
        {
            tag.Add("st", new TagByte(shouldHaveTarget ? (byte)1 : (byte)0));
        }

        // Targeting units are saved by UID and resolved back to units in ReadData.
        TagList targetingList = new TagList(1);
        foreach (UnitManager p in targeting)
        {
            targetingList.Add(new TagInt(p.UID));
        }
        tag.Add("T", targetingList);

        tag.Add("l", new TagInt(plasma));
        tag.Add("te", new TagFloat(temperature));
        tag.Add("d", new TagByte(destroyOnContact ? (byte)1 : (byte)0));
        if (oscillationType != SignalGenerator.SignalType.NONE)
        {
            tag.Add("Ot", new TagInt((int)oscillationType));
        }
        if (oscillationTime != 90)
        {
            tag.Add("Oi", new TagInt(oscillationTime));
        }
        if (oscillationPhase != 0)
        {
            tag.Add("Op", new TagFloat(oscillationPhase));
        }
        if (oscillationForceMax != .05f)
        {
            tag.Add("Om", new TagFloat(oscillationForceMax));
        }
        if (oscillationForceMin != -.05f)
        {
            tag.Add("On", new TagFloat(oscillationForceMin));
        }
        if (oscillationSpeedLimit != float.MaxValue)
        {
            tag.Add("Os", new TagFloat(oscillationSpeedLimit));
        }

        if (oscillationDirectionType != SignalGenerator.SignalType.NONE)
        {
            tag.Add("Dt", new TagInt((int)oscillationDirectionType));
        }
        if (oscillationDirectionTime != 60)
        {
            tag.Add("Di", new TagInt(oscillationDirectionTime));
        }
        if (oscillationDirectionPhase != 0)
        {
            tag.Add("Dp", new TagFloat(oscillationDirectionPhase));
        }
        if (oscillationDirectionMaxAngle != Mathf.PI * 2)
        {
            tag.Add("Dm", new TagFloat(oscillationDirectionMaxAngle));
        }
        if (oscillationDirectionMinAngle != 0)
        {
            tag.Add("Dn", new TagFloat(oscillationDirectionMinAngle));
        }
        if (oscillationDirectionAngleRelativeParticle != null)
        {
            tag.Add("Dr", new TagFloat(oscillationDirectionAngleRelativeParticle.UID));
        }
        if (targetObjectPullInterval != 8)
        {
            tag.Add("tOP", new TagInt(targetObjectPullInterval));
        }
        if (targetObjectAttractionForce != .04f)
        {
            tag.Add("tOA", new TagFloat(targetObjectAttractionForce));
        }
        if (returnWhenOwnerRecalls)
        {
            tag.Add("R", new TagByte((byte)1));
        }
        if (dragAmt != 0)
        {
            tag.Add("D", new TagFloat(dragAmt));
        }
        if (interactWithSiblingsDelay != 0)
        {
            tag.Add("iS", new TagInt(interactWithSiblingsDelay));
        }
        if (timedForceCounter > 0)
        {
            tag.Add("tfc", new TagInt(timedForceCounter));
        }
        if (timedForce.x != 0 || timedForce.y != 0)
        {
            tag.Add("tf", new TagVector3(timedForce));
        }
        if(followTargetProbability > 0)
        {
            tag.Add("ft", new TagFloat(followTargetProbability));
        }
        if(followShipProbability > 0)
        {
            tag.Add("fs", new TagFloat(followShipProbability));
        }
        if(followEmitterProbability > 0)
        {
            tag.Add("fe", new TagFloat(followEmitterProbability));
        }

        return tag;
    }
}
