/*
 * A structure that costs 50 to build and has no energy store or bar. It keeps all of
 * StructureManager's behaviour and saved data. It only changes the data name used to identify its
 * type.
 */
using UnityEngine;

public class ProductionAmpStructure : StructureManager {
	public override void Start()
	{
		BUILD_COST = 50f;
		MAX_ENERGY = 0f;
		hasEnergyBar = false;
		base.Start();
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
		base.DestroyUnit(editMode);
	}
	
	public override string GetDataName()
	{
		// This name identifies this structure type in saved data.
		return "ProductionAmpStructure";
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
