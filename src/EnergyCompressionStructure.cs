/*
 * A structure that costs 50 to build and has no energy store or bar. It adds itself to GameSpace's
 * energyCompressionStructures list when it starts and removes itself when destroyed. All other
 * behaviour and saved data come from StructureManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnergyCompressionStructure : StructureManager {
	public override void Start()
	{
		// These settings are assigned before base.Start() runs.
		BUILD_COST = 50f;
		MAX_ENERGY = 0f;
		hasEnergyBar = false;
		base.Start();
		GameSpace.instance.energyCompressionStructures.Add(this);
	}
	
	public override void GameUpdate() {
		// Dont bother to update a dead unit.
		if(dead)
		{
			return;
		}
		base.GameUpdate();
	}
	
	public override void DestroyUnit(bool editMode = false)
	{
		// The list entry is removed before the base teardown runs.
		GameSpace.instance.energyCompressionStructures.Remove(this);
		base.DestroyUnit(editMode);
	}
	
	public override string GetDataName()
	{
		return "EnergyCompressionStructure";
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
