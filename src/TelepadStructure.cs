using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mine-attached structure that teleports a unit. It charges from energy packets; once full,
/// TelepadDeployer.DeployPayload sends the friendly movable unit standing on it (its payload) to
/// a chosen cell, which empties the charge.
/// </summary>
public class TelepadStructure : StructureManager {
	/// <summary>
	/// Cells from the telepad's centre within which a unit counts as standing on it.
	/// </summary>
	public const int PAYLOAD_RANGE = 2;

	public override void Start()
	{
		BUILD_COST = 50f;
		MAX_ENERGY = 20f;
		hasEnergyBar = true;
		base.Start();
		GameSpace.instance.telepads.Add(this);
	}

	public override void GameUpdate() {
		// Dont bother to update a dead unit.
		if(dead)
		{
			return;
		}

		base.GameUpdate();
	}

	public bool IsCharged()
	{
		return !dead && !isBuilding && energyStore >= MAX_ENERGY;
	}

	/// <summary>
	/// The nearest friendly, movable, non-structure unit standing on the telepad, or null.
	/// </summary>
	public UnitManager GetPayload()
	{
		UnitManager best = null;
		int bestDist = int.MaxValue;
		foreach (UnitManager um in GameSpace.instance.units)
		{
			if (um == this || um == null || um.dead || !um.moveable || um.enemy != enemy || um is StructureManager)
			{
				continue;
			}
			int dx = um.gameSpaceX - gameSpaceX;
			int dy = um.gameSpaceY - gameSpaceY;
			if (Mathf.Abs(dx) <= PAYLOAD_RANGE && Mathf.Abs(dy) <= PAYLOAD_RANGE && dx * dx + dy * dy < bestDist)
			{
				bestDist = dx * dx + dy * dy;
				best = um;
			}
		}
		return best;
	}

	/// <summary>
	/// Sends the payload to the cell when charged. Returns true if a unit was sent.
	/// </summary>
	public bool Teleport(int cellX, int cellY)
	{
		if (!IsCharged())
		{
			return false;
		}
		UnitManager payload = GetPayload();
		if (payload == null)
		{
			return false;
		}
		cellX = Mathf.Clamp(cellX, 0, GameSpace.GRID_WIDTH - 1);
		cellY = Mathf.Clamp(cellY, 0, GameSpace.GRID_HEIGHT - 1);
		payload.CancelMove();
		payload.transform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, payload.transform.position.z);
		payload.lastPosition = payload.transform.position;
		energyStore = 0;
		return true;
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
