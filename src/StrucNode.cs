/*
 * Unit that spends stored energy to grow its team's struc from its own grid cell, using redStruc
 * for enemy units and blueStruc otherwise. Each tick it requests a resource pack. While not
 * building, it tries a Grow whenever recharge has reached zero, the unit is enabled and at least
 * one energy is stored.
 */
using UnityEngine;

public class StrucNode : UnitManager {

    public static int UNIT_WIDTH = 5;
    public static int UNIT_HEIGHT = 5;


    /// <summary>
    /// WriteData does not save recharge, so it restarts at zero after loading.
    /// </summary>
    int recharge = 0;

    int RECHARGE_TIME = 15;

    public override void Awake()
    {
        base.Awake();

        packReceiver = new UnitPackReceiver(this);
    }

	// Use this for initialization
	public override void Start () {
        base.Start();
	}

    
    // in game space
    public override void GameUpdate()
    {
        base.GameUpdate();


        // request resources every so often
        if(packReceiver != null)
        {
            packReceiver.RequestPack();
        }

        if (isBuilding)
            return;
            
        if (recharge == 0)
        {
            if (unitEnabled && energyStore >= 1)
            {
                int result;

                if (enemy)
                {
                    result = GameSpace.instance.redStruc.Grow(gameSpaceX, gameSpaceY);
                }
                else
                {
                    result = GameSpace.instance.blueStruc.Grow(gameSpaceX, gameSpaceY);
                }

                // A zero result costs nothing and retries next tick. 1002 costs 3 energy and a
                // 45-tick wait (3 × RECHARGE_TIME of 15), and any other nonzero result costs 1
                // energy and 15 ticks.
                if (result != 0)
                {
                    if(result == 1002)
                    {
                        energyStore -= 3;
                        recharge = RECHARGE_TIME * 3;
                    }
                    else
                    {
                        energyStore--;
                        recharge = RECHARGE_TIME;
                    }
                }
            }                        
        }
        else
        {
            recharge--;
        }
    }

    
    public override void DestroyUnit(bool editMode = false)
    {
        base.DestroyUnit(editMode);
    }

    public override string GetDataName()
    {
        return "StrucNode";
    }

    public override void ReadData(NBT.Tags.Tag tag)
    {
        base.ReadData(tag);
    }

    public override NBT.Tags.TagCompound WriteData()
    {
        NBT.Tags.TagCompound tag = base.WriteData();

        return tag;
    }
}
