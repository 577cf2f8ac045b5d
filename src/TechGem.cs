/*
 * Runs a spinning collectible that registers itself in GameSpace.techGemsCollection on Awake and
 * fills up through ApplyEnergy. Once energyStore reaches MAX_ENERGY, it adds one to
 * GameSpace.techGems, spawns a pickup effect, plays a sound and removes itself. Its saved data is
 * the base unit data only.
 */
using UnityEngine;
using NBT;
using System.Collections.Generic;

public class TechGem : UnitManager {
    public override void Awake()
    {
        base.Awake();
        // Registration here is undone in DestroyUnit, which removes the gem from the same
        // collection.
        GameSpace.instance.techGemsCollection.Add(this);
        isBuilding = false;
    }

    public override void Start()
    {
        base.Start();
    }

    public override void GameUpdate()
    {
        base.GameUpdate();

        transform.Rotate(0, 0, 1);
    }

    public void ApplyEnergy(float amt)
    {
        energyStore += amt;
        // The comparison is >=, so an amount that overshoots the maximum also collects the gem.
        if (energyStore >= MAX_ENERGY)
        {
            Collected();
        }
    }

    void Collected()
    {
        GameSpace.instance.techGems += 1;
        GameSpace.instance.TKpickupObjectPool.GetObject(transform.position, false);
        AudioController.Play("Pickup");
        // Collection passes true, the same flag used for edit-mode removal. This override also
        // removes the gem from techGemsCollection.
        DestroyUnit(true);
    }

    public override void DestroyUnit(bool editMode = false)
    {
        base.DestroyUnit(editMode);
        GameSpace.instance.techGemsCollection.Remove(this);
    }

    public override string GetDataName()
    {
        return "TechGem";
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
