/*
 * A land structure that, once built, adds a fixed amount of energy to the shared GameSpace pool
 * every tick while primaryLandEnergyMine is set. While it is not set, the sprite is tinted red. It
 * saves nothing beyond what the base class writes.
 */
using UnityEngine;
using UnityEngine.UI;
using NBT;
using NBT.Tags;

public class LandReactor : LandUnitManager
{
    public static new int UNIT_WIDTH = 5;
    public static new int UNIT_HEIGHT = 5;

    /// <summary>
    /// Energy added per tick; both production totals grow by 30 times this value.
    /// </summary>
    float PRODUCTION_RATE = 0.0066676666f;
    
    /// <summary>
    /// Remembers the current tint so the sprite colour is set only when the mine link changes.
    /// </summary>
    bool setRed;

    public override void Awake()
    {
        WIDTH = UNIT_WIDTH;
        HEIGHT = UNIT_HEIGHT;

        BUILD_COST = 10;
        MAX_ENERGY = 0;

        healthBarY = -9;
        energyBarY = -7;

        base.Awake();
    }

    public override void GameUpdate()
    {
        base.GameUpdate();

        if (dead) return;
        
        if (isBuilding) return;

        if (primaryLandEnergyMine != null)
        {
            GameSpace.instance.energy += PRODUCTION_RATE;
            GameSpace.instance.energyProduction += PRODUCTION_RATE * 30;
            GameSpace.instance.mineEnergyProduction += PRODUCTION_RATE * 30;
            if (setRed)
            {
                tkSprite.color = Color.white;
                setRed = false;
            }
        }
        else
        {
            if (!setRed)
            {
                tkSprite.color = Color.red;
                setRed = true;
            }
        }
    }

    public override void DestroyUnit(bool editMode = false)
    {
      
        base.DestroyUnit(editMode);
    }

    public override string GetDataName()
    {
        return "LandReactor";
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
