/*
 * Runs a stationary mine that is active only while its energy store is full. When active and
 * unstunned with at least one headquarters ship present, it spins its barrel and releases a Phasic
 * every PRODUCTION_INTERVAL + 1 updates. For player mines with upgrade 5, it also keeps a ring of
 * structures growing around itself. Covered land under the mine empties its energy each update.
 * CheckIfActivated keeps the barrel and sprite in step with the energy level.
 */
using NBT;
using NBT.Tags;
using System;
using UnityEngine;

public class PhasicMine : UnitManager
{

    public GameObject barrel;
    int fireCounter;

    tk2dSprite sprite;
    [NonSerialized]
    public int PRODUCTION_INTERVAL = 90;

    /// <summary>
    /// Records the sprite last applied: -1 for none yet, 0 for active and 1 for unbuilt. This
    /// avoids calling SetSprite on every update.
    /// </summary>
    int setSprite = -1;

    public override void Awake()
    {
        base.Awake();

        GameSpace.instance.phasicMines.Add(this);
        isBuilding = false;

        sprite = GetComponent<tk2dSprite>();
    }

    public override void Start()
    {
        base.Start();
    }

    public override void GameUpdate()
    {
        base.GameUpdate();

        if (CheckCoveredLand())
        {
            // Damage here never lowers health; it empties the store and returns false.
            Damage(1);
        }

        if (energyStore >= MAX_ENERGY)
        {
            CheckCollisions();
            CheckStrucCollisions(true);
        }

        CheckIfActivated();

        if (energyStore >= MAX_ENERGY && stunnedCount <= 0 && GameSpace.instance.headquartersShips.Count > 0)
        {
            barrel.transform.Rotate(0, 0, -5);

            if (fireCounter <= 0)
            {
                float speedBonus = 0;
                // After a release the counter is 90 and is decremented to 0 over 90 updates, so
                // releases come every 91 updates.
                fireCounter = (int)(PRODUCTION_INTERVAL * (1 - speedBonus));
                Phasic phasic = Phasic.GetPhasic();
                phasic.transform.position = this.transform.position;
            }
            else
            {
                fireCounter--;
            }
        }

        if (energyStore >= MAX_ENERGY && stunnedCount <= 0 && GameSpace.instance.headquartersShips.Count > 0)
        {
            int bonus = GameSpace.instance.upgradeManager.GetLevel(5);

            if (enemy)
            {
                bonus = 0;
            }

            if (bonus > 0)
            {
                // Upgrade level 1 gives a ring radius of 8, and higher levels give 12.
                GameSpace.instance.gameControls.CreateCircleOfStrucs(this.gameSpaceX, this.gameSpaceY, bonus == 1 ? 8 : 12, this.enemy, 2, false);
            }
            growStruc = bonus > 0;
        }
        else
        {
            // Structure growth stops whenever the mine is not active.
            growStruc = false;
        }
    }

    public override bool Damage(float amt)
    {
        energyStore = 0;
        CheckIfActivated();

        return false;
    }

    public void ApplyEnergy(float amt)
    {
        energyStore += amt;
        CheckIfActivated();
    }

    void CheckIfActivated()
    {
        if (energyStore >= MAX_ENERGY)
        {
            if (!barrel.gameObject.activeSelf)
            {
                barrel.SetActive(true);
            }
            if (setSprite != 0)
            {
                sprite.SetSprite("PhasicMine");
                setSprite = 0;
            }
        }
        else
        {
            if (barrel.gameObject.activeSelf)
            {
                barrel.SetActive(false);
            }
            if (setSprite != 1)
            {
                sprite.SetSprite("PhasicMineUnbuilt");
                setSprite = 1;
            }
        }
    }

    public override void DestroyUnit(bool editMode = false)
    {
        base.DestroyUnit(editMode);
        GameSpace.instance.phasicMines.Remove(this);
    }

    #region IO

    public override string GetDataName()
    {
        return "PhasicMine";
    }

    public override void ReadData(NBT.Tags.Tag tag)
    {
        base.ReadData(tag);
        if (((TagCompound)tag).Contains("c"))
        {
            fireCounter = (int)tag["c"];
        }
        // Refreshes the barrel and sprite to match the loaded energy.
        CheckIfActivated();
    }

    public override NBT.Tags.TagCompound WriteData()
    {
        NBT.Tags.TagCompound tagCompound = base.WriteData();
        tagCompound["c"] = new TagInt(fireCounter);

        return tagCompound;
    }

    #endregion
}
