/*
 * Base for structures tied to an EnergyMine. It registers with the mine in Start and unregisters
 * in DestroyUnit. Each update it destroys itself if the mine is missing or dead, and otherwise
 * asks its pack receiver for a pack. Saves record the mine's UID, and loading resolves that UID
 * back to the unit and registers with it.
 */
using UnityEngine;

public class StructureManager : UnitManager {
	[System.NonSerialized]
	public EnergyMine energyMine;
	
	public override void Awake()
	{
		base.Awake();
		packReceiver = new UnitPackReceiver(this);
	}
	
	public override void Start()
	{
		base.Start();
		
		// energyMine must be set before Start; without it the structure only logs and is destroyed
		// on its next update.
		if(energyMine != null)
		{
			energyMine.AddToStructures(this);
		}
		else
		{
			Debug.Log("Structure Start without an energyMine set: " + this);
		}
	}
	
	public override void GameUpdate() {
		// Dont bother to update a dead unit.
		if(dead)
		{
			return;
		}
		
		base.GameUpdate();
		
		// This check runs before any pack request, so a structure never requests a pack for a dead
		// mine.
		if(energyMine == null || energyMine.dead)
		{
			DestroyUnit();
			return;
		}
		
		if(packReceiver != null)
		{
			packReceiver.RequestPack();
		}
	}
	
	public override void DestroyUnit(bool editMode = false)
	{
		if(energyMine != null)
		{
			energyMine.RemoveFromStructures(this);
		}
		base.DestroyUnit(editMode);
	}
	
	
	public override string GetDataName()
	{
		return "StructureManager";
	}
	
	public override void ReadData(NBT.Tags.Tag tag)
	{
		base.ReadData(tag);
		// The "eM" UID is looked up through GameSpace.
		int eM = (int)tag["eM"];
		energyMine = (EnergyMine)GameSpace.instance.GetUnitByUID(eM);
		if(energyMine != null)
		{
			energyMine.AddToStructures(this);
		}
		
	}
	
	public override void ReadDataLate()
	{
		
	}
	
	public override NBT.Tags.TagCompound WriteData()
	{
		NBT.Tags.TagCompound tag = base.WriteData();
		// energyMine is dereferenced here, so it must be set when saving.
		tag.Add("eM", new NBT.Tags.TagInt(energyMine.UID));
		return tag;
	}
}
