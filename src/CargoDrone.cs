/*
 * Drives a drone that shuttles energy between its owner module's command module and the nearest
 * usable energy mine, using a four-state machine run once per GameUpdate. While docked it rides on
 * the module and hands its store to the command module. Once it is empty, no miner is connected
 * and cargo mode is on, it flies out, orbits the mine while requesting packs, and returns when
 * full, when cargo mode turns off, or after a sustained energy shortage. SetState applies each
 * transition's side effects and AtDestination advances movement. State, owner and target are
 * saved, and owner and target are relinked by UID in ReadDataLate, which must follow ReadData.
 */
using UnityEngine;
using NBT.Tags;

public class CargoDrone : UnitManager
{
    [System.NonSerialized]
    public CargoDroneModule ownerModule;
    [System.NonSerialized]
    public STATE currentState;
    /// <summary>
    /// The mine the drone is heading for or orbiting. It is set only by FindNearestEnergyMine on
    /// entering FLYING_OUT, or from a save, and may be null.
    /// </summary>
    UnitManager targetMine;
    /// <summary>
    /// Counts consecutive harvesting updates with global energy below 5, and resets to 0 on any
    /// update at or above it.
    /// </summary>
    int panicCount;
    /// <summary>
    /// Orbit radius around the mine. GameUpdate compares it squared (2500) against the squared
    /// distance, and AngleMove places orbit points at this radius.
    /// </summary>
    float HARVEST_ORBIT_DIST = 50;

    public override void Awake()
    {
        MAX_ENERGY = 100;
        moveSpeed = 6.0f;
        energyBarX = -4;
        energyBarY = -6;
        energyBarWidth = 8;
        base.Awake();
        isBuilding = false;
        packReceiver = new UnitPackReceiver(this);
        // The receiver starts unconnectable; SetState re-enables it only for FLYING_OUT and
        // HARVESTING.
        packReceiver.connectable = false;
    }

    public override void Start()
    {
        base.Start();
        energyBar.sortingOrder = 5;
    }

    public override void GameUpdate()
    {
        base.GameUpdate();
        if (dead) return;

        // A drone without a live owner module destroys itself, since every state reads the owner
        // or its command module.
        if (ownerModule == null || ownerModule.dead)
        {
            DestroyUnit();
            return;
        }

        if (currentState == STATE.DOCKED)
        {
            // Follow module position
            transform.position = ownerModule.transform.position + new Vector3(0, 0, -0.1f);
            transform.rotation = ownerModule.transform.rotation;

            CommandModule commandModule = ownerModule.commandModule;
            if (commandModule != null)
            {
                bool minerConnected = commandModule.IsConnectedToEnergyMine();
                // True when more than 2 units stay free after counting both stored energy and
                // packs already assigned. For example, MAX 50, store 40 and 7 assigned leave 3, so
                // it is true.
                bool commandHasSpace = commandModule.packReceiverModule.MAX_ENERGY - (commandModule.energyStore + commandModule.packReceiverModule.assignedPacks) > 2;

                // Potentially transfer energy to the command module
                if (!minerConnected || commandHasSpace)
                {
                    if (energyStore > 0)
                    {
                        float commandHasRoom = commandModule.packReceiverModule.MAX_ENERGY - commandModule.energyStore;
                        if (commandHasRoom > 0)
                        {
                            // At most 1 unit moves per update, and less when the command module
                            // has under 1 of room: room 0.4 moves 0.4.
                            float transferrableEnergy = commandHasRoom > 1 ? 1 : commandHasRoom;
                            if (commandHasRoom > energyStore)
                            {
                                commandHasRoom = energyStore;
                            }

                            commandModule.energyStore += transferrableEnergy;
                            energyStore -= transferrableEnergy;
                        }
                    }

                    // Emptied the drone out
                    if (energyStore <= 0 && !minerConnected && ownerModule.commandModule.cargoMode)
                    {
                        // Set it to zero in case it was off by a little fraction
                        energyStore = 0;
                        // Fly out to energy mine
                        SetState(STATE.FLYING_OUT);
                    }
                }
            }
        }
        else if (currentState == STATE.FLYING_OUT)
        {
            if (targetMine == null)
            {
                SetState(STATE.FLYING_IN);
            }
            else
            {
                float dx = targetMine.transform.position.x - transform.position.x;
                float dy = targetMine.transform.position.y - transform.position.y;
                // Distance is compared squared in the x/y plane. Offsets 30 and 40 give 2500,
                // exactly the 50-unit radius, which starts harvesting.
                float distSq = (dx * dx + dy * dy);

                if (distSq <= HARVEST_ORBIT_DIST * HARVEST_ORBIT_DIST)
                {
                    SetState(STATE.HARVESTING);
                }
                else
                {
                    MoveToPixel(targetMine.transform.position.x, targetMine.transform.position.y);
                }
            }

            // Packs are requested while flying out too, since entering this state made the
            // receiver connectable.
            if (packReceiver != null) packReceiver.RequestPack();

            // Can fly back home from energy mine
            if (!ownerModule.commandModule.cargoMode)
            {
                SetState(STATE.FLYING_IN);
            }
        }
        else if (currentState == STATE.HARVESTING)
        {
            if (!ownerModule.commandModule.cargoMode)
            {
                SetState(STATE.FLYING_IN);
            }
            else if (targetMine == null || targetMine.dead || targetMine.stunnedCount > 0 || GameSpace.instance.headquartersShips.Count == 0 || targetMine.enemy != enemy)
            {
                // Losing the mine (gone, dead, stunned or on the other side) or having no
                // headquarters ships re-enters FLYING_OUT. That searches for a new nearest mine or
                // falls back to FLYING_IN.
                SetState(STATE.FLYING_OUT);
            }
            else
            {
                // enter 'panic' mode, return back to command module with stored energy
                if (GameSpace.instance.energy < 5.0f)
                {
                    panicCount++;
                }
                else
                {
                    panicCount = 0;
                }

                // Going home early needs both more than 15 consecutive low-energy updates and over
                // 20 stored energy. For example, the 16th update with global energy under 5 and a
                // store of 25 sends the drone home.
                if (panicCount > 15 && energyStore > 20)
                {
                    SetState(STATE.FLYING_IN);
                }
                else
                {
                    if (packReceiver != null) packReceiver.RequestPack();
                }
            }
        }
        else if (currentState == STATE.FLYING_IN)
        {
            // The drone re-aims at the owner module each update, and AtDestination docks it on
            // arrival.
            MoveToPixel(ownerModule.transform.position.x, ownerModule.transform.position.y);
        }
    }


    /// <summary>
    /// Applies a state change and its entry side effects. The receiver is made unconnectable first
    /// and is re-enabled only for FLYING_OUT and HARVESTING.
    /// </summary>
    void SetState(STATE state)
    {
        STATE old = currentState;
        currentState = state;

        if (packReceiver != null) packReceiver.connectable = false;

        if (state == STATE.FLYING_OUT)
        {
            packReceiver.connectable = true;

            // Find new target
            float dist;
            targetMine = FindNearestEnergyMine(out dist);
            if (targetMine == null)
            {
                // With no mine available, a docked drone stays docked and an airborne one heads
                // home. The recursive call runs that state's entry side effects.
                if (old == STATE.DOCKED)
                {
                    SetState(STATE.DOCKED);
                }
                else
                {
                    SetState(STATE.FLYING_IN);
                }
            }
        }
        else if (state == STATE.FLYING_IN)
        {
            MoveToPixel(ownerModule.transform.position.x, ownerModule.transform.position.y);
        }
        else if (state == STATE.HARVESTING)
        {
            packReceiver.connectable = true;
            // Starts the orbit with a 0.1 radian step; later steps come from AtDestination.
            AngleMove(0.1f);
        }
    }

    public override void BuildComplete()
    {
        base.BuildComplete();
    }

    /// <summary>
    /// Once full, the drone cancels its current move and heads back to dock, from any state.
    /// </summary>
    public override void EnergyFilled()
    {
        base.EnergyFilled();
        CancelMove();
        SetState(STATE.FLYING_IN);
    }

    protected override void AtDestination()
    {
        base.AtDestination();

        if (currentState == STATE.FLYING_OUT)
        {
            // Never at_destination this state
        }
        else if (currentState == STATE.FLYING_IN)
        {
            SetState(STATE.DOCKED);
        }
        else if (currentState == STATE.HARVESTING)
        {
            // Each arrival advances the orbit by another 0.03 radians, so the drone keeps circling
            // while harvesting.
            AngleMove(0.03f);
        }
    }

    /// <summary>
    /// Takes the drone's current angle around the mine, adds a radians, and targets the point
    /// HARVEST_ORBIT_DIST away at that angle. For example, a drone due east of the mine with a =
    /// 0.03 heads for about (mine.x + 49.98, mine.y + 1.5).
    /// </summary>
    void AngleMove(float a)
    {
        if (targetMine == null || targetMine.dead)
        {
            SetState(STATE.FLYING_OUT);
        }
        else
        {
            float theta = Mathf.Atan2(transform.position.y - targetMine.transform.position.y, transform.position.x - targetMine.transform.position.x);
            theta += a;
            MoveToPixel(targetMine.transform.position.x + Mathf.Cos(theta) * HARVEST_ORBIT_DIST, targetMine.transform.position.y + Mathf.Sin(theta) * HARVEST_ORBIT_DIST);
        }
    }

    /// <summary>
    /// Scans both mine lists for the nearest usable mine by squared distance. It skips mines still
    /// being built, stunned mines, and all mines when there are no headquarters ships; ordinary
    /// mines must also share the drone's enemy flag. With no match it returns null and a distance
    /// of float.MaxValue.
    /// </summary>
    UnitManager FindNearestEnergyMine(out float distance)
    {
        UnitManager resultMine = null;
        float closestSqDistance = float.MaxValue;
        float sqDistance = 0;
        foreach (EnergyMine energyMine in GameSpace.instance.energyMines)
        {
            if (energyMine.isBuilding || energyMine.stunnedCount > 0 || GameSpace.instance.headquartersShips.Count == 0 || energyMine.enemy != enemy) continue;

            sqDistance = (energyMine.transform.position - transform.position).sqrMagnitude;
            if (sqDistance < closestSqDistance)
            {
                resultMine = energyMine;
                closestSqDistance = sqDistance;
            }
        }
        foreach (LandEnergyMine landEnergyMine in GameSpace.instance.landEnergyMines)
        {
            if (landEnergyMine.isBuilding || landEnergyMine.stunnedCount > 0 || GameSpace.instance.headquartersShips.Count == 0) continue;

            sqDistance = (landEnergyMine.transform.position - transform.position).sqrMagnitude;
            if (sqDistance < closestSqDistance)
            {
                resultMine = landEnergyMine;
                closestSqDistance = sqDistance;
            }
        }


        if (resultMine != null)
        {
            distance = Mathf.Sqrt(closestSqDistance);
        }
        else
        {
            distance = float.MaxValue;
        }

        return resultMine;
    }

    public override void DestroyUnit(bool editMode = false)
    {
        if (packReceiver != null) packReceiver.DestroyModule();
        base.DestroyUnit(editMode);
    }

    public override string GetDataName()
    {
        return "CargoDrone";
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);
        // State is stored as its enum integer, so the STATE numbers are part of the save format.
        currentState = (STATE)(int)tag["C"];
        packReceiver.connectable = (byte)tag["P"] != 0;

        // The tag is kept so that ReadDataLate can resolve the owner and target UIDs in the later
        // pass.
        lateData = tag;
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();
        ownerModule = (CargoDroneModule)GameSpace.instance.GetModuleByUID((int)lateData["O"]);
        // T is written only when a target existed, so a drone saved without one reloads with a
        // null target.
        if (lateData.Contains("T")) targetMine = GameSpace.instance.GetUnitByUID((int)lateData["T"]);
        lateData = null;
    }

    public override TagCompound WriteData()
    {
        TagCompound tag = base.WriteData();
        tag.Add("C", new TagInt((int)currentState));
        tag.Add("O", new TagInt(ownerModule.UID));
        if (targetMine != null) tag.Add("T", new TagInt(targetMine.UID));
        tag.Add("P", new TagByte((byte)(packReceiver.connectable ? 1 : 0)));
        return tag;
    }

    public enum STATE
    {
        DOCKED = 0,
        FLYING_OUT = 1,
        HARVESTING = 2,
        FLYING_IN = 3,
    }
}
