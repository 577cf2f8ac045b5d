/*
 * Runs a land harvester that collects energy through a drone and passes it to the shared harvester
 * energy pool. BuildComplete creates the drone and links it to this unit. The drone then unloads
 * its cargo through TransferRemnant into energyStore, and each game tick after building the stored
 * energy is moved into GameSpace.harvesterEnergy while the unit is enabled. levelsToHarvest is the
 * per-level filter that the drone reads, and it is saved as a byte array.
 */
using UnityEngine;

public class LandHarvester : LandUnitManager
{
	public GameObject glow;

	public static int UNIT_WIDTH = 5;
	public static int UNIT_HEIGHT = 5;

	private LandHarvesterDrone drone;

	/// <summary>
	/// Ten flags; Awake sets indices 2 to 9 to true and leaves 0 and 1 false.
	/// </summary>
	public bool[] levelsToHarvest = new bool[10];

	public override void Awake()
	{
		WIDTH = UNIT_WIDTH;
		HEIGHT = UNIT_HEIGHT;
		BUILD_COST = 80;
		MAX_ENERGY = 250;
		healthBarX = -6f;
		healthBarY = -9f;
		healthBarWidth = 12f;
		energyBarX = -6f;
		energyBarY = -9f;
		energyBarWidth = 12f;
		base.Awake();
		packReceiver = new UnitPackReceiver(this);
		GameSpace.instance.landHarvesters.Add(this);

		for(int i=2; i<levelsToHarvest.Length; i++)
		{
			levelsToHarvest[i] = true;
		}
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

	public override void BuildComplete()
	{
		base.BuildComplete();
		// The drone starts at this unit's position and rotation and takes its enemy flag.
		GameObject obj = GameObject.Instantiate(GameSpace.instance.landHarvesterDronePrefab);
		drone = obj.GetComponent<LandHarvesterDrone>();
		drone.owner = this;
		drone.transform.position = this.transform.position;
		drone.transform.rotation = this.transform.rotation;
		drone.enemy = enemy;
	}

	public override void GameUpdate()
	{
		base.GameUpdate();

		if (dead)
		{
			return;
		}

		// Packs are requested only while the unit is still being built.
		if (packReceiver != null && isBuilding)
		{
			packReceiver.RequestPack();
		}

		if (isBuilding)
		{
			return;
		}

		if (unitEnabled)
		{
			// The whole store is moved each tick, so energyStore acts as a buffer between drone
			// unloads and the shared pool.
			GameSpace.instance.harvesterEnergy += energyStore;
			energyStore = 0;
		}

		UpdateGlow();
	}

	public float TransferRemnant(float amt)
	{
		// Accepts only what fits, e.g. with a max of 250, a store of 240 and amt 30 it takes 10
		// and returns 10, and the caller keeps the other 20.
		float room = MAX_ENERGY - energyStore;
		float take = room > amt ? amt : room;
		energyStore += take;
		return take;
	}

	public override void DestroyUnit(bool editMode = false)
	{
		GameSpace.instance.landHarvesters.Remove(this);

		base.DestroyUnit(editMode);
	}

	public override string GetDataName()
	{
		return "LandHarvester";
	}

	public override void ReadData(NBT.Tags.Tag tag)
	{
		base.ReadData(tag);
		if ((tag as NBT.Tags.TagCompound).Contains("LTH"))
		{
			byte[] levels = (byte[])tag["LTH"];
			for(int i=0; i<levelsToHarvest.Length; i++)
			{
				if (i < levels.Length)
				{
					// Any nonzero byte reads as true.
					levelsToHarvest[i] = levels[i]==0 ? false : true;
				}
				else
				{
					// A saved array shorter than ten flags pads the missing levels with true.
					levelsToHarvest[i] = true;
				}
			}
		}
		UpdateGlow();
	}

	public override NBT.Tags.TagCompound WriteData()
	{
		NBT.Tags.TagCompound tag = base.WriteData();
		byte[] levels = new byte[levelsToHarvest.Length];
		for(int i=0; i<levelsToHarvest.Length; i++)
		{
			levels[i] = levelsToHarvest[i] ? (byte)1 : (byte)0;
		}
		tag["LTH"] = new NBT.Tags.TagByteArray(levels);
		return tag;
	}
}
