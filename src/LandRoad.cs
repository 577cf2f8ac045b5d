/*
 * A one-cell road that does nothing per tick once built. When destroyed outside edit mode, it
 * clears the land coverage under itself if its own side holds that cell.
 */
using UnityEngine;
using UnityEngine.UI;
using NBT;
using NBT.Tags;

public class LandRoad : LandUnitManager
{
    public static new int UNIT_WIDTH = 1;
    public static new int UNIT_HEIGHT = 1;
    
    public override void Awake()
    {
        WIDTH = UNIT_WIDTH;
        HEIGHT = UNIT_HEIGHT;

        BUILD_COST = 2;
        MAX_ENERGY = 0;
        
        base.Awake();
    }

    public override void GameUpdate()
    {
        base.GameUpdate();

        if (dead) return;

        if (isBuilding) return;
    }

    public override void DestroyUnit(bool editMode = false)
    {
        base.DestroyUnit(editMode);

        if (!editMode && !isBuilding)
        {
            int active = Land.instance.GetCovered(gameSpaceX, gameSpaceY);
            // && binds tighter than ||, so enemy roads clear negative values and others clear
            // positive ones. A player road over a value of 3 resets it to 0, but over -2 it leaves
            // the value unchanged.
            if (enemy && active < 0 || !enemy && active > 0)
            {
                Land.instance.SetCovered(gameSpaceX, gameSpaceY, 0, true);
            }
        }
    }

    public override string GetDataName()
    {
        return "LandRoad";
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);
    }

    public override TagCompound WriteData()
    {
        TagCompound c = base.WriteData();

        return c;
    }
}
