/*
 * A collectible ship plan placed on the map. It registers in GameSpace.shipPickups, turns red
 * while CheckCoveredLand reports true and white otherwise, and is collected once ApplyEnergy
 * brings energyStore to MAX_ENERGY. Collecting adds the plan held in bsc to the build panel, shows
 * an optional conversation, plays effects and destroys the unit, which also unregisters it. The
 * plan and conversation are saved under S and cAp.
 */
using NBT.Tags;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShipPickup : UnitManager
{
    public GameObject sprite;
    private tk2dSprite baseSprite;

    [NonSerialized]
    public string conversationAtPickup = null;

    public BuildShipContainer bsc;
    
    /// <summary>
    /// Last colour applied, as a CoveredLand value, so the sprite colour is assigned only when it
    /// changes.
    /// </summary>
    private int colorState = 0;

    public override void Awake()
    {
        BUILD_COST = 0f;
        base.Awake();
        GameSpace.instance.shipPickups.Add(this);
        isBuilding = false;
        baseSprite = GetComponent<tk2dSprite>();
        hasLathe = false;
        isPlayerGoal = true;
    }
    public override void Start()
    {
        base.Start();
        hasLathe = false;
        // A pickup without a loaded hull plan falls back to the embedded ship_lathe plan.
        if (bsc.hullPlan == null)
        {
            bsc.LoadShip(SaveGameManager.ReadDataEmbedded("ship_lathe"));
            SetIcon();
        }
    }

    public override void GameUpdate()
    {
        base.GameUpdate();
        if(dead)
        {
            return;
        }

        bool onLand = CheckCoveredLand();
        if(onLand)
        {
            if (colorState != (int)CoveredLand.RED_LAND)
            {
                baseSprite.color = Color.red;
                colorState = (int)CoveredLand.RED_LAND;
            }
        }
        else
        {
            if (colorState != (int)CoveredLand.WHITE_LAND)
            {
                baseSprite.color = Color.white;
                colorState = (int)CoveredLand.WHITE_LAND;
            }
        }
    }

    public void ApplyEnergy(float amt)
    {
        energyStore += amt;
        // Collected runs on the call that reaches or passes MAX_ENERGY.
        if (energyStore >= MAX_ENERGY)
        {
            Collected();
        }
    }

    void Collected()
    {
        if (conversationAtPickup != null)
            GameSpace.instance.conversationsManager.ShowConversation(conversationAtPickup, false, 2f, 8f, false);
        GameSpace.instance.buildPanel.AddBuildButton(bsc);
        GameSpace.instance.TKpickupObjectPool.GetObject(transform.position, false);
        AudioController.Play("Pickup");
        GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD,
            "[" + bsc.shipName + "] SHIP PLAN COLLECTED", transform.position);
        // This calls the override below, so the pickup also leaves shipPickups.
        DestroyUnit(true);
    }

    public void SetIcon()
    {
        if (bsc.hullPlan != null)
        {
            int w, h;
            Texture2D texture = BuildShipData.CreateTexture(bsc.hullPlan, out w, out h);
            Sprite sp = Sprite.Create(texture,
                new Rect(0.0f, 0.0f, w, h), new Vector2(0.5f, 0.5f));
            SpriteRenderer sr = sprite.GetComponent<SpriteRenderer>();
            sr.sprite = sp;
        }
    }
    public override void DestroyUnit(bool editMode = false)
    {
        base.DestroyUnit(editMode);
        GameSpace.instance.shipPickups.Remove(this);
    }

    public override UnitManager CreateClonedUnit(int cellX, int cellY)
    {
        return GameSpace.instance.gameControls.CreateShipPickup(cellX, cellY);
    }

    public override void CloneUnitSettings(UnitManager um)
    {
        base.CloneUnitSettings(um);
        ShipPickup m = um as ShipPickup;
        // The clone's container is passed to GetCopy before the clone's icon is rebuilt from its
        // plan.
        bsc.GetCopy(m.bsc);
        m.SetIcon();

        // A null conversation is not copied, so the clone keeps its own value.
        if (conversationAtPickup != null)
            m.conversationAtPickup = conversationAtPickup;
    }

    public override string GetDataName()
    {
        return "ShipPickup";
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);
        // S must be present, while cAp is optional.
        bsc.LoadShip((byte[])tag["S"]);

        if (((TagCompound)tag).Contains("cAp"))
        {
            conversationAtPickup = (string)tag["cAp"];
        }

        SetIcon();
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();

    }

    public override TagCompound WriteData()
    {
        TagCompound base_tag = base.WriteData();

        base_tag.Add("S", new TagByteArray(bsc.GetBuildShipData().SaveShip()));

        // An empty conversation is not written, so it loads back as null.
        if (conversationAtPickup != null && conversationAtPickup != String.Empty)
        {
            base_tag.Add("cAp", new TagString(conversationAtPickup));
        }

        return base_tag;
    }
}
