/*
 * A collectible that adds one module of its pickupType to the build panel inventory once it has
 * absorbed enough energy. Awake adds it to modulePickups and sets the type to ENGINE. Setting
 * pickupType always refreshes the icon sprite. GameUpdate tints the base sprite red while
 * CheckCoveredLand reports true. The type is saved as an int under "P" and restored through the
 * property, so the icon follows the loaded value.
 */
using UnityEngine;
using System.Collections.Generic;
using NBT.Tags;

public class ModulePickup : UnitManager
{
    public tk2dSprite obj;

    private tk2dSprite baseSprite;

    private ShipPlan.ModuleType _pickupType;
    public ShipPlan.ModuleType pickupType
    {
        get
        {
            return _pickupType;
        }
        set
        {
            _pickupType = value;
            SetIcon();
        }
    }

    /// <summary>
    /// 0 means white and 1 means red. The colour is reassigned only when this state changes.
    /// </summary>
    private int colorState = 0;

    public override void Awake()
    {
        BUILD_COST = 0;
        base.Awake();
        GameSpace.instance.modulePickups.Add(this);
        // Assigned through the property, so the engine icon is shown from the start.
        pickupType = ShipPlan.ModuleType.ENGINE;
        isBuilding = false;
        baseSprite = GetComponent<tk2dSprite>();
    }

    public override void Start()
    {
        base.Start();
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
        // Once the accumulated energy reaches MAX_ENERGY, the module is added to the inventory and
        // the pickup is removed.
        if (energyStore >= MAX_ENERGY)
            Collected();
    }

    private void Collected()
    {
        // One module of the current pickupType is counted, then the pickup is destroyed with
        // editMode set to true.
        GameSpace.instance.buildPanel.IncrementModuleInventory(pickupType);
        GameSpace.instance.TKpickupObjectPool.GetObject(transform.position, false);
        AudioController.Play("Pickup");
        DestroyUnit(true);
    }

    private void SetIcon()
    {
        // BLANK hides the icon object. A type that matches none of the branches below keeps
        // whatever sprite was set before.
        if (pickupType == ShipPlan.ModuleType.BLANK)
            obj.gameObject.SetActive(false);
        else
            obj.gameObject.SetActive(true);

        if (pickupType == ShipPlan.ModuleType.ENGINE)
            obj.SetSprite("engine");
        else if (pickupType == ShipPlan.ModuleType.CANNON)
            obj.SetSprite("cannon");
        else if (pickupType == ShipPlan.ModuleType.PARTICLEBEAM)
            obj.SetSprite("laser");
        else if (pickupType == ShipPlan.ModuleType.MISSILELAUNCHER)
            obj.SetSprite("missilelauncher");
        else if (pickupType == ShipPlan.ModuleType.SPACE)
            obj.SetSprite("particlebeam");
        else if (pickupType == ShipPlan.ModuleType.TANK)
            obj.SetSprite("tank");
        else if (pickupType == ShipPlan.ModuleType.CARGODRONE)
            obj.SetSprite("guppy");
        else if (pickupType == ShipPlan.ModuleType.PORT)
            obj.SetSprite("port");
        else if (pickupType == ShipPlan.ModuleType.LATHE)
            obj.SetSprite("lathe");
        else if (pickupType == ShipPlan.ModuleType.FIGHTERBASE)
            obj.SetSprite("fighterbase");
        else if (pickupType == ShipPlan.ModuleType.SHIELD)
            obj.SetSprite("shield");
        else if (pickupType == ShipPlan.ModuleType.PARTICLEGRABBER)
            obj.SetSprite("particlegrabber");
        else if (pickupType == ShipPlan.ModuleType.MK7)
            obj.SetSprite("mk7");
    }

    public override void DestroyUnit(bool editMode = false)
    {
        base.DestroyUnit(editMode);
        GameSpace.instance.modulePickups.Remove(this);
    }

    public override string GetDataName()
    {
        return "ModulePickup";
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);
        // Stored as an int. It is cast back to the enum and assigned through the property, which
        // runs SetIcon again.
        pickupType = (ShipPlan.ModuleType)(int)tag["P"];
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();
    }

    public override TagCompound WriteData()
    {
        TagCompound tc = base.WriteData();

        tc.Add("P", new TagInt((int)pickupType));

        return tc;
    }
}
