/*
 * A collectible that, once it has absorbed MAX_ENERGY, raises GameSpace's maxOmnis by one, plays
 * pickup effects and optionally starts a conversation before destroying itself. It stays in the
 * shared omniPickups list from Awake until DestroyUnit. It is tinted red while CheckCoveredLand
 * reports true. Its optional conversation key is copied to clones and saved under "cAp".
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NBT.Tags;

public class OmniPickup : UnitManager
{
    public GameObject sprite;

    private tk2dSprite baseSprite;
    [NonSerialized]
    public string conversationAtPickup;

    /// <summary>
    /// 0 means white and 1 means red. This avoids reassigning the colour on every update.
    /// </summary>
    private int colorState = 0;

    public override void Awake()
    {
        BUILD_COST = 0;
        base.Awake();
        GameSpace.instance.omniPickups.Add(this);

        isBuilding = false;
        baseSprite = GetComponent<tk2dSprite>();
        hasLathe = false;
        isPlayerGoal = true;
    }

    public override void Start()
    {
        base.Start();
        // Set again after base.Start so the pickup ends up without a lathe, whatever the base
        // start-up sets.
        hasLathe = false;
    }

    public override void GameUpdate()
    {
        base.GameUpdate();
        if (dead)
            return;

        if (CheckCoveredLand())
        {
            if (colorState != 1)
            {
                baseSprite.color = Color.red;
                colorState = 1;
            }
        }
        else
        {
            if (colorState != 0)
            {
                baseSprite.color = Color.white;
                colorState = 0;
            }
        }
    }

    public void ApplyEnergy(float amt)
    {
        energyStore += amt;
        if (energyStore >= MAX_ENERGY)
            Collected();
    }

    private void Collected()
    {
        // A null key means no conversation. When a key is set, the conversation is shown before
        // the unit is destroyed.
        if (conversationAtPickup != null)
            GameSpace.instance.conversationsManager.ShowConversation(conversationAtPickup, false, 2f, 8f);

        GameSpace.instance.maxOmnis++;
        GameSpace.instance.TKpickupObjectPool.GetObject(transform.position, false);
        AudioController.Play("Pickup");
        GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "OMNI COLLECTED", transform.position);
        DestroyUnit(true);
    }

    public override void DestroyUnit(bool editMode = false)
    {
        // Returns early if the unit is already dead, so the base teardown and the removal from
        // omniPickups happen once.
        if (dead)
            return;
        base.DestroyUnit(editMode);
        GameSpace.instance.omniPickups.Remove(this);
    }

    public override UnitManager CreateClonedUnit(int cellX, int cellY)
    {
        return GameSpace.instance.gameControls.CreateOmniPickup(cellX, cellY);
    }

    public override void CloneUnitSettings(UnitManager um)
    {
        base.CloneUnitSettings(um);
        OmniPickup op = um as OmniPickup;
        // A null key on the source leaves the clone's key unchanged.
        if (conversationAtPickup != null)
            op.conversationAtPickup = conversationAtPickup;
    }

    public override string GetDataName()
    {
        return "OmniPickup";
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);

        if ((tag as TagCompound).Contains("cAp"))
            conversationAtPickup = (string)tag["cAp"];
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();
    }

    public override TagCompound WriteData()
    {
        TagCompound tc = base.WriteData();

        // Empty keys are not saved. On loading, ReadData then leaves the field at its default.
        if (conversationAtPickup != null && conversationAtPickup != string.Empty)
            tc.Add("cAp", new TagString(conversationAtPickup));
        return tc;
    }

}
