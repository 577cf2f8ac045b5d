/*
 * Launches a single missile at the nearest enemy in range whenever the command module has missiles
 * enabled, the launcher is recharged and loaded, it is not over land and the ship is not stunned.
 * The loaded-missile model on the barrel shows while the launcher waits for a target and is hidden
 * after launch and during recharge. Only the recharge counter is added to the NBT tag.
 */
using UnityEngine;
using NBT;
using NBT.Tags;

public class MissileLauncherModule : Module
{
	/// <summary>
	/// Base range; ACTUAL_FIRE_RANGE adds 10 with an amp gem, giving 55.
	/// </summary>
	public const int FIRE_RANGE = 45;
	public const int RECHARGE_TIME = 60;
	private const float AMMO_USE = 1;
	
	public GameObject barrel;
	public GameObject barrelMissile;
	
	private int recharge;
	
	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.MISSILELAUNCHER);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.MISSILELAUNCHER);
	
	public int ACTUAL_FIRE_RANGE
	{
		get
		{
			int fr = FIRE_RANGE;
			if (commandModule.IsAmpGemInstalled()) fr += 10;
			return fr;
		}
	}
	
	public override bool isBuilding
	{
		set
		{
			base.isBuilding = value;
			barrel.SetActive(!isBuilding);
		}
		get
		{
			return base.isBuilding;
		}
	}

	public override void Init (ShipPlan shipPlan, int anchorCellX, int anchorCellY)
	{
		footprintWidth = WIDTH;
		footprintHeight = HEIGHT;
		// Capacity equals one launch, so the launcher holds a single missile.
		MAX_AMMO = AMMO_USE;
		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.MISSILELAUNCHER];
		base.Init (shipPlan, anchorCellX, anchorCellY);
	}

	public override void GameUpdate() {
		base.GameUpdate();
		
		if (dead)
		{
			return;
		}

		// recharge counts down only in the else branch, and every cooling update lands there
		// because recharge > 0 fails this test. When the launcher is ready but finds no target,
		// the counter stays put and the loaded missile is shown.
		if (commandModule.missilesMode && recharge <= 0 && ammo >= AMMO_USE && !overLand && commandModule.stunnedCount == 0) {
			int FR = ACTUAL_FIRE_RANGE;
			ParticleBase target = Ship.FindNearestEnemy(this.transform, FR, !enemy, true, false);
			if (target != null) {
				// The recharge is 60, or 42 with an amp gem, and is then divided by
				// WEAPON_FIRE_MULTIPLE unless it is exactly 1.
				int rechargeTime = RECHARGE_TIME;
				if (commandModule.IsAmpGemInstalled()) rechargeTime -= 18;
				recharge = rechargeTime;
				if (recharge != 1) recharge = (int) (recharge / commandModule.WEAPON_FIRE_MULTIPLE);
				ammo -= AMMO_USE;
				Missile m = Missile.GetMissile(transform.position, enemy);
				Vector3 distance = target.position - transform.position;
				// The angle in degrees toward the target's position at launch turns the missile,
				// the barrel and the barrel's missile model alike.
				float angle = Mathf.Atan2(distance.y, distance.x) * Mathf.Rad2Deg;
				m.Init(target);
				
				m.transform.eulerAngles = new Vector3(0,0,angle);
				barrel.transform.eulerAngles = new Vector3(0,0,angle);
				barrelMissile.transform.eulerAngles = new Vector3(0,0,angle);
				m.maxHealth = AMMO_USE;
				m.health = AMMO_USE;
				AudioController.Play("MissileLaunch");
				if (barrelMissile.activeSelf) barrelMissile.SetActive(false);
			} else
			{
				if (!barrelMissile.activeSelf) barrelMissile.SetActive(true);
			}
		} else {
			if (recharge > 0) recharge--;
			if (barrelMissile.activeSelf) barrelMissile.SetActive(false);
		}
	}
	
	public override string GetDataName()
	{
		return ShipPlan.ModuleType.MISSILELAUNCHER.ToString();
	}
	
	public override void ReadData(Tag tag)
	{
		base.ReadData(tag);
		recharge = tag["R"];
		// After loading, shows the loaded-missile model when the launcher is ready and holds ammo,
		// as GameUpdate does while waiting for a target.
		if (recharge <= 0 && ammo >= AMMO_USE)
		{
			barrelMissile.SetActive(true);
		}
	}
	
	public override TagCompound WriteData()
	{
		TagCompound tag = base.WriteData();
		tag.Add("R", new TagInt(recharge));
		return tag;
	}
}
