/*
 * Runs a land lathe, a weapon unit that spends its own stored energy to fire. Each game tick it
 * requests energy packs, then fires its LatheWeapon only while it is enabled, built and landed.
 * Fire returns the energy left, which is written back to energyStore. It registers in the shared
 * lathe list and removes itself, and its weapon, in DestroyUnit.
 */
using UnityEngine;

public class LandLathe : LandUnitManager
{
	public GameObject glow;

	public static int UNIT_WIDTH = 5;
	public static int UNIT_HEIGHT = 5;

	private int RECHARGE_TIME = 30;
	private float AMMO_USE = 1f;

	private int recharge = 0;

	private LatheWeapon weapon;

	public override void Awake()
	{
		WIDTH = UNIT_WIDTH;
		HEIGHT = UNIT_HEIGHT;
		BUILD_COST = 80;
		MAX_ENERGY = 30;
		healthBarX = -6f;
		healthBarY = -9f;
		healthBarWidth = 12f;
		energyBarX = -6f;
		energyBarY = -7f;
		energyBarWidth = 12f;
		base.Awake();
		packReceiver = new UnitPackReceiver(this);
		GameSpace.instance.landLathes.Add(this);
		// The weapon component must be on the same GameObject and takes the unit's enemy flag.
		weapon = this.GetComponent<LatheWeapon>();
		weapon.enemy = enemy;
	}

	public override void Start()
	{
		base.Start();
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

		// Packs are requested every tick, during building and after it.
		if (packReceiver != null)
		{
			packReceiver.RequestPack();
		}

		if (isBuilding)
		{
			return;
		}

		bool fired;
		if (unitEnabled && !isBuilding && currentLandUnitState == LAND_UNIT_STATE.LANDED)
		{
			// The weapon works on the energy passed in and returns what remains, so energy use is
			// decided by the weapon.
			energyStore = weapon.Fire(energyStore, LatheWeapon.FIRE_MODE.ON, out fired);
		}
		else
		{
			// NotFire is called in every tick that does not fire, including when the unit is
			// disabled or not landed.
			weapon.NotFire();
		}

		UpdateGlow();
	}

	public override void DestroyUnit(bool editMode = false)
	{
		GameSpace.instance.landLathes.Remove(this);
		this.weapon.DestroyWeapon();
		base.DestroyUnit(editMode);
	}

	public override string GetDataName()
	{
		return "LandLathe";
	}

	public override void ReadData(NBT.Tags.Tag tag)
	{
		base.ReadData(tag);
		// Sets the glow to match the loaded landing state right away.
		UpdateGlow();
	}

	public override NBT.Tags.TagCompound WriteData()
	{
		NBT.Tags.TagCompound tag = base.WriteData();
		return tag;
	}
}
