/*
 * Moves a pooled packet cell by cell along a list of grid cell indices toward a destination
 * LandUnitManager. The destination is told when a pack is assigned, when it arrives and when it is
 * removed. Factories take an object from the pool and Init it, which registers it in
 * GameSpace.landPacks. GameUpdate advances currentDistance by PACKET_SPEED per tick and steps
 * pathPosition each GRID_SIZE, and Render interpolates between cell centres. DestroyLandPack
 * returns the packet to the pool and unregisters it.
 */
using NBT.Tags;
using UnityEngine;
using System.Collections.Generic;

public class LandPack : Poolable {
    [System.NonSerialized]
    public PACKET_TYPE type;
    [System.NonSerialized]
    public float PACKET_SPEED = 2f;
    private float currentDistance = 0f;
    [System.NonSerialized]
    public bool destroyed;

    private LandUnitManager destination;

    private List<int> path;
    private int pathPosition = 0;

    public enum PACKET_TYPE
    {
        CONSTRUCTION,
        AMMO,
        OPERATE,
        NONE
    }

    /// <summary>
    /// Resets the packet but does not add it to landPacks; ReadData does that once the saved state
    /// is loaded.
    /// </summary>
    public static LandPack GetPackForLoad()
    {
        LandPack packet;
        packet = GameSpace.instance.landPackPool.GetObject(Vector3.zero, false) as LandPack;
        packet.Reset();
        packet.transform.localScale = new Vector3(0.4f, 0.4f, 1f);

        return packet;
    }

    public static LandPack GetLandPack(string type)
    {
        LandPack packet = null;
        packet = GameSpace.instance.landPackPool.GetObject(Vector3.zero, false) as LandPack;
        if (packet != null)
        {
            packet.Init();
        }

        return packet;
    }
    
    /// <summary>
    /// The parameterless Init resets and registers the packet, then the second Init sets its route
    /// and assigns it to the destination.
    /// </summary>
    public static LandPack GetLandPack(PACKET_TYPE type, LandUnitManager destination, List<int> path)
    {
        LandPack packet = GameSpace.instance.landPackPool.GetObject(Vector3.zero, false) as LandPack;
        if (packet != null)
        {
            packet.Init();
            packet.Init(type, destination, path);
        }

        packet.transform.localScale = new Vector3(0.4f, 0.4f, 1f);

        return packet;
    }

	public virtual void Awake ()
    {
    }

    private void Start()
    {
    }

    /// <summary>
    /// Clears the per-trip state, because pooled objects are reused.
    /// </summary>
    private void Reset()
    {
        GetComponent<Renderer>().enabled = true;
        path = null;
        currentDistance = 0f;
        pathPosition = 0;
        destroyed = false;
    }

    public void Init()
    {
        Reset();
        GameSpace.instance.landPacks.Add(this);
    }
    
    /// <summary>
    /// The AssignLandPack call here is paired with UnassignLandPack in DestroyLandPack.
    /// </summary>
    public void Init(PACKET_TYPE type, LandUnitManager destination, List<int> path)
    {
        this.type = type;
        this.destination = destination;
        this.path = path;

        destination.AssignLandPack();
        SetColor();

        if (!destroyed)
        {
            Render();
        }
    }

    /// <summary>
    /// AMMO packs are tinted red; every other type is green.
    /// </summary>
    private void SetColor()
    {
        Color color;
        if (type == PACKET_TYPE.OPERATE)
        {
            color = new Color(0.2f, 1f, 0.2f, 1f);
        }
        else if (type == PACKET_TYPE.AMMO)
        {
            color = new Color(1f, 0.5f, 0.5f, 1f);
        }
        else
        {
            color = new Color(0.2f, 1f, 0.2f, 1f);
        }

        GetComponent<SpriteRenderer>().color = color;
    }

    /// <summary>
    /// The pack is applied before it is destroyed, and destroying it then unassigns it from the
    /// destination.
    /// </summary>
    private void ReachGoal()
    {
        destination.ApplyLandPack();
        DestroyLandPack();
    }

    public void DestroyLandPack()
    {
        destroyed = true;

        GetComponent<Renderer>().enabled = false;
        GameSpace.instance.landPackPool.PoolObject(this);

        if (destination != null)
        {
            destination.UnassignLandPack();
        }

        GameSpace.instance.landPacks.Remove(this);
    }

    /// <summary>
    /// The pack is destroyed if its current cell is missing or dead, or is still building and is
    /// not the destination. After each GRID_SIZE of travel it moves to the next index. It arrives
    /// once pathPosition reaches Count - 2 and one more GRID_SIZE is covered, so a 3-cell path
    /// steps from 0 to 1 and then arrives.
    /// </summary>
    public void GameUpdate()
    {
        int cell0Index = path[pathPosition];
        int cell1Index = path[pathPosition];

        LandUnitManager cell0 = Land.instance.landUnits[cell0Index];
        LandUnitManager cell1 = Land.instance.landUnits[cell1Index];
        if (cell0 == null || cell0.dead
            || (cell0.isBuilding && cell0 != destination)
            || (cell1.isBuilding && cell1 != destination))
        {
            DestroyLandPack();
        }
        else
        {
            if (currentDistance >= GameSpace.GRID_SIZE)
            {
                currentDistance -= GameSpace.GRID_SIZE;
                
                if (pathPosition >= path.Count - 2){
                    ReachGoal();
                    return;
                }
                pathPosition++;
            }

            currentDistance += PACKET_SPEED;
            
            Render();
        }
    }
    
    private void Render()
    {
        // dont render if no path! (late-joiner's first update)
        if (path == null)
            return;
        // On the last index, cell1 equals cell0, so the pack stays still.
        int cell0Index = path[pathPosition];
        int cell1Index;
        if (pathPosition < path.Count - 1)
        {
            cell1Index = path[pathPosition + 1];
        }
        else
        {
            cell1Index = cell0Index;
        }

        // Decodes an index as column = index % GRID_WIDTH and row = index / GRID_WIDTH, then takes
        // the cell centre. For example, index 2 × GRID_WIDTH + 3 is column 3, row 2.
        float cell0X = (cell0Index % GameSpace.GRID_WIDTH) * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
        float cell0Y = (cell0Index / GameSpace.GRID_WIDTH) * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
        float cell1X = (cell1Index % GameSpace.GRID_WIDTH) * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
        float cell1Y = (cell1Index / GameSpace.GRID_WIDTH) * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;

        float dx = cell1X - cell0X;
        float dy = cell1Y - cell0Y;

        // Fraction of the way from cell0 to cell1; the pack is drawn at z = -3.
        float alpha = currentDistance / GameSpace.GRID_SIZE;

        transform.position = new Vector3(cell0X + dx * alpha, cell0Y + dy * alpha, -3f);
    }

    #region SaveLoad

    /// <summary>
    /// The destination is resolved by UID. The packet is re-registered and then re-Inited, which
    /// assigns it to the destination again and redraws it.
    /// </summary>
    public virtual void ReadData(Tag tag)
    {
        PACKET_SPEED = (float)tag["S"];
        type = (PACKET_TYPE)(int)tag["t"];
        currentDistance = (float)tag["c"];
        int destinationUID = (int)tag["d"];

        destination = (LandUnitManager)GameSpace.instance.GetUnitByUID(destinationUID);
        path = new List<int>((int[])tag["p"]);
        pathPosition = (int)tag["o"];

        GameSpace.instance.landPacks.Add(this);

        Init(type, destination, path);
    }

    /// <summary>
    /// Stores speed, type and progress, the destination by UID, and the path as an int array.
    /// </summary>
    public virtual TagCompound WriteData()
    {
        TagCompound data = new TagCompound()
        {
            {"S", new TagFloat(PACKET_SPEED)},

            {"t", new TagInt((int)type)},
            {"c", new TagFloat(currentDistance)},

            {"d", new TagInt(destination.UID)},

            {"p", new TagIntArray(path.ToArray())},
            {"o", new TagInt(pathPosition)}
        };

        return data;
    }
    #endregion
}
