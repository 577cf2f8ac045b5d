/*
 * Runs a collectible that fills with energy. Once full, it unlocks a ship build button, plays a
 * pickup effect and sound, and removes itself. Its type is a ship name limited by the pickupType
 * setter, which also picks the matching build icon. The base sprite turns red while covered land
 * is under it. The type is saved under "P".
 */
using NBT;
using System;
using UnityEngine;

public class Pickup : UnitManager
{
    public tk2dSprite obj;
    tk2dSprite baseSprite;
    /// <summary>
    /// Only the listed ship names are accepted. Any other value, including null, is ignored, and
    /// the previous type and icon stay.
    /// </summary>
    public string pickupType
    {
        get
        {
            return _pickupType;
        }
        set
        {
            if (value == "Ship0" || value == "Ship1" || value == "Ship2" || value == "Ship3" || value == "Ship4" || value == "Ship5" || value == "Ship6" || value == "Ship7" || value == "Ship9" || value == "Ship10")
            {
                _pickupType = value;
                SetIcon();
            }
        }
    }
    string _pickupType;
    /// <summary>
    /// Records the tint last applied: 0 for white and 1 for red. This avoids resetting the color on
    /// every update.
    /// </summary>
    int colorState = 0;

    public override void Awake()
    {
        BUILD_COST = 0;
        base.Awake();
        GameSpace.instance.pickups.Add(this);
        // Setting the default also shows the Ship0 icon, so obj must already be assigned when
        // Awake runs.
        pickupType = "Ship0";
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
        {
            return;
        }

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

        // Collection happens on the call that brings energy up to MAX_ENERGY or beyond.
        if (energyStore >= MAX_ENERGY)
        {
            Collected();
        }
    }

    void Collected()
    {
        // Every accepted type starts with "Ship", so collecting a pickup always adds its build
        // button.
        if (pickupType.StartsWith("Ship"))
        {
            GameSpace.instance.buildPanel.AddBuildButton(pickupType);
        }

        GameSpace.instance.TKpickupObjectPool.GetObject(transform.position);
        AudioController.Play("Pickup");
        // Passes true as editMode to the base DestroyUnit.
        DestroyUnit(true);
    }

    void SetIcon()
    {
        // A null or empty type hides the icon; the setter never stores such a value.
        if (pickupType == null || pickupType == string.Empty)
        {
            obj.gameObject.SetActive(false);
        }
        else
        {
            obj.gameObject.SetActive(true);
        }

        if (pickupType == "Ship0")
        {
            obj.SetSprite("Ship0BuildIcon");
        }
        else if (pickupType == "Ship1")
        {
            obj.SetSprite("Ship1BuildIcon");
        }
        else if (pickupType == "Ship2")
        {
            obj.SetSprite("Ship2BuildIcon");
        }
        else if (pickupType == "Ship3")
        {
            obj.SetSprite("Ship3BuildIcon");
        }
        else if (pickupType == "Ship4")
        {
            obj.SetSprite("Ship4BuildIcon");
        }
        else if (pickupType == "Ship5")
        {
            obj.SetSprite("Ship5BuildIcon");
        }
        else if (pickupType == "Ship6")
        {
            obj.SetSprite("Ship6BuildIcon");
        }
        else if (pickupType == "Ship7")
        {
            obj.SetSprite("Ship7BuildIcon");
        }
        else if (pickupType == "Ship9")
        {
            obj.SetSprite("Ship9BuildIcon");
        }
        else if (pickupType == "Ship10")
        {
            obj.SetSprite("Ship10BuildIcon");
        }
    }

    #region IO

    public override void DestroyUnit(bool editMode = false)
    {
        base.DestroyUnit(editMode);
        GameSpace.instance.pickups.Remove(this);
    }

    public override string GetDataName()
    {
        return "Pickup";
    }

    public override void ReadData(NBT.Tags.Tag tag)
    {
        base.ReadData(tag);

        // A saved name outside the setter's list is ignored, leaving the Ship0 default from Awake.
        pickupType = (string)tag["P"];
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();
    }

    public override NBT.Tags.TagCompound WriteData()
    {
        NBT.Tags.TagCompound tagCompound = base.WriteData();
        tagCompound.Add("P", new NBT.Tags.TagString(pickupType));

        return tagCompound;
    }

    #endregion
}
