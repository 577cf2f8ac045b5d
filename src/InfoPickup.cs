/*
 * A collectible grid unit that the player gathers by feeding it energy. Awake adds it to the
 * shared infoPickups list and DestroyUnit removes it, so the list holds only pickups that have not
 * been torn down. GameUpdate tints it red while CheckCoveredLand reports true. Once ApplyEnergy
 * brings the stored energy to MAX_ENERGY, Collected plays effects, optionally starts a
 * conversation and destroys the unit. The conversation key is copied to clones and saved under
 * "cAp".
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NBT.Tags;

public class InfoPickup : UnitManager
{
    public GameObject sprite;

    private tk2dSprite baseSprite;
    [NonSerialized]
    public string conversationAtPickup;

    /// <summary>
    /// Last colour applied: 0 for white, 1 for red. The sprite colour is assigned only when this
    /// state changes, not on every update.
    /// </summary>
    private int colorState = 0;

    public InfoPickup() :
        base() { }

    public override void Awake()
    {
        BUILD_COST = 0;
        base.Awake();
        GameSpace.instance.infoPickups.Add(this);

        isBuilding = false;
        baseSprite = GetComponent<tk2dSprite>();
        hasLathe = false;
        isPlayerGoal = true;
    }

    public override void Start()
    {
        base.Start();
        // Set again after base.Start so the pickup ends up without a lathe, whatever the base
        // start-up does.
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
        // Energy adds up across calls. A call that brings the total to MAX_ENERGY or more triggers
        // collection.
        energyStore += amt;
        if (energyStore >= MAX_ENERGY)
            Collected();
    }

    private void Collected()
    {
        if (conversationAtPickup != null)
            GameSpace.instance.conversationsManager.ShowConversation(conversationAtPickup, false, 2f, 8f);

        GameSpace.instance.TKpickupObjectPool.GetObject(transform.position, false);
        AudioController.Play("Pickup");
        GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "INFO CACHE COLLECTED", transform.position);
        DestroyUnit(true);
    }

    public override void DestroyUnit(bool editMode = false)
    {
        // Returns early on an already dead unit, so the base teardown and the list removal run
        // once.
        if (dead)
            return;
        base.DestroyUnit(editMode);
        GameSpace.instance.infoPickups.Remove(this);
    }

    public override UnitManager CreateClonedUnit(int cellX, int cellY)
    {
        return GameSpace.instance.gameControls.CreateInfoPickup(cellX, cellY);
    }

    public override void CloneUnitSettings(UnitManager um)
    {
        base.CloneUnitSettings(um);
        InfoPickup op = um as InfoPickup;
        if (conversationAtPickup != null)
            op.conversationAtPickup = conversationAtPickup;
    }

    public override string GetDataName()
    {
        return "InfoPickup";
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

        // Null or empty keys are not written. On loading, ReadData then leaves
        // conversationAtPickup at its default.
        if (conversationAtPickup != null && conversationAtPickup != string.Empty)
            tc.Add("cAp", new TagString(conversationAtPickup));
        return tc;
    }
}
