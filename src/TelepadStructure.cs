using UnityEngine;

/// <summary>
/// A mine-attached structure with an energy bar, charged from energy packets.
/// </summary>
public class TelepadStructure : StructureManager {
	public override void Start()
	{
		BUILD_COST = 50f;
		MAX_ENERGY = 20f;
		hasEnergyBar = true;
		base.Start();
		GameSpace.instance.telepads.Add(this);
	}

	public override void DestroyUnit(bool editMode = false)
	{
		GameSpace.instance.telepads.Remove(this);
		base.DestroyUnit(editMode);
	}

	public override string GetDataName()
	{
		return "TelepadStructure";
	}
}
