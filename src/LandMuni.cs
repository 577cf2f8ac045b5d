/*
 * Runs a land muni unit that passes energy out as packets through its own LandMuniPackReceiver.
 * The receiver is created in Awake and asked for packs each tick once building is done.
 * PacketDispatched takes one unit of energy from energyStore per packet. DestroyUnit removes the
 * unit from the shared muni list and destroys the receiver.
 */
using UnityEngine;

public class LandMuni : LandUnitManager
{
	public GameObject glow;

	public static int UNIT_WIDTH = 5;
	public static int UNIT_HEIGHT = 5;

	private LandMuniPackReceiver lmPackReceiver;

	public override void Awake()
	{
		WIDTH = UNIT_WIDTH;
		HEIGHT = UNIT_HEIGHT;
		BUILD_COST = 120f;
		MAX_ENERGY = 100;
		healthBarX = -6f;
		healthBarY = -9f;
		healthBarWidth = 12f;
		energyBarX = -6f;
		energyBarY = -7f;
		energyBarWidth = 12f;
		base.Awake();
		GameSpace.instance.landMunis.Add(this);
		lmPackReceiver = new LandMuniPackReceiver(this);
	}

	private void UpdateGlow()
	{
		if (currentLandUnitState == LAND_UNIT_STATE.LANDED)
		{
			if(glow.activeSelf)
			{
				glow.SetActive(false);
			}
		}
		else
		{
			if(!glow.activeSelf)
			{
				glow.SetActive(true);
			}
		}
	}

	public override void GameUpdate()
	{
		base.GameUpdate();

		if (dead)
		{
			return;
		}

		// No packs are requested while building.
		if (isBuilding)
		{
			return;
		}

		lmPackReceiver.RequestPack();

		UpdateGlow();
	}

	public void PacketDispatched()
	{
		// Each dispatched packet costs exactly one energy.
		energyStore -= 1;
	}

	public override void DestroyUnit(bool editMode = false)
	{
		GameSpace.instance.landMunis.Remove(this);
		if (lmPackReceiver != null)
		{
			// The receiver is checked for null because it is created only in Awake.
			lmPackReceiver.DestroyModule();
		}
		base.DestroyUnit(editMode);
	}

	public override string GetDataName()
	{
		return "LandMuni";
	}

	public override void ReadData(NBT.Tags.Tag tag)
	{
		base.ReadData(tag);
		UpdateGlow();
	}

	public override NBT.Tags.TagCompound WriteData()
	{
		NBT.Tags.TagCompound tag = base.WriteData();
		return tag;
	}
}
