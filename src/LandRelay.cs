/*
 * A land relay that receives packs and also acts as a pack source for others. The source is
 * offered for connection only while the connectable flag is set, building is finished and the unit
 * is landed. This rule is rechecked every game tick and whenever the flag changes. Each Unity
 * frame hooks up ghosts, while each game tick hooks up the source. The flag is saved and loaded as
 * byte C.
 */
using UnityEngine;
using UnityEngine.UI;
using NBT;
using NBT.Tags;

public class LandRelay : LandUnitManager
{
    public static new int UNIT_WIDTH = 5;
    public static new int UNIT_HEIGHT = 5;

    public GameObject glow;

    bool _connectable = true;
    /// <summary>
    /// The setter reapplies the connection rule at once, so it dereferences packSource, which Awake
    /// creates.
    /// </summary>
    public bool connectable
    {
        get
        {
            return _connectable;
        }
        set
        {
            _connectable = value;
            UpdatePackSourceConnectable();
        }
    }

    public override void Awake()
    {
        WIDTH = UNIT_WIDTH;
        HEIGHT = UNIT_HEIGHT;

        BUILD_COST = 80;
        MAX_ENERGY = 30;

        healthBarX = -6;
        healthBarY = -9;
        healthBarWidth = 12;

        energyBarX = -6;
        energyBarY = -7;
        energyBarWidth = 12;

        base.Awake();

        packSource = new PackSource(this);
        packReceiver = new UnitPackReceiver(this);

        GameSpace.instance.landRelays.Add(this);
    }

    /// <summary>
    /// Runs every Unity frame, separately from the GameUpdate tick.
    /// </summary>
    public void Update()
    {
        if (packSource != null)
        {
            packSource.HookupGhosts();
        }
    }

    void UpdateGlow()
    {
        if (currentLandUnitState == LAND_UNIT_STATE.LANDED)
        {
            if (glow.activeSelf)
            {
                glow.SetActive(false);
            }
        }
        else
        {
            if (!glow.activeSelf)
            {
                glow.SetActive(true);
            }
        }
    }

    void UpdatePackSourceConnectable()
    {
        if (_connectable && !isBuilding && currentLandUnitState == LAND_UNIT_STATE.LANDED)
        {
            packSource.connectable = true;
        }
        else
        {
            packSource.connectable = false;
        }
    }

    public override void GameUpdate()
    {
        base.GameUpdate();

        if (dead) return;

        if (packReceiver != null)
        {
            packReceiver.RequestPack();
        }

        if (isBuilding) return;

        UpdatePackSourceConnectable();

        if (packSource != null)
        {
            packSource.HookUp();
        }

        UpdateGlow();
    }

    public void ShowPaths()
    {
        packSource.ShowPaths();
    }

    /// <summary>
    /// Unregisters from landRelays and tears down the pack source before base destruction.
    /// </summary>
    public override void DestroyUnit(bool editMode = false)
    {
        GameSpace.instance.landRelays.Remove(this);

        if (packSource != null)
        {
            packSource.DestroyModule();
        }

        base.DestroyUnit(editMode);
    }

    public override string GetDataName()
    {
        return "LandRelay";
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);

        // Any nonzero byte reads as true, and the C key is read without a Contains check.
        // Assigning through the property updates packSource.connectable, and a relay that is
        // already built is hooked up at once.
        connectable = (byte)tag["C"] == 0 ? false : true;

        if (packSource != null)
        {
            if (!isBuilding)
                packSource.HookUp();
        }

        UpdateGlow();
    }

    public override TagCompound WriteData()
    {
        TagCompound c = base.WriteData();

        c.Add("C", new TagByte(connectable ? (byte)1 : (byte)0));

        return c;
    }
}
