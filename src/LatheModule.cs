/*
 * A weapon module that drives the LatheWeapon component on the same object. Each GameUpdate copies
 * the enemy flag to the weapon. It fires when the module is not building, not over land, the lathe
 * mode is not OFF and the command module is not stunned; otherwise it calls NotFire. Setting
 * isBuilding hides the barrel during construction.
 */
using UnityEngine;
using NBT.Tags;

public class LatheModule : Module {
	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.TANK);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.TANK);
	
	private LatheWeapon weapon;
    private int AMP_GEM_INCREASE = 3;
	
	/// <summary>
	/// The range is 20 by default, or 23 with an amp gem installed.
	/// </summary>
	public int ACTUAL_FIRE_RANGE {
		get {
			int range = 20;
			if (commandModule.IsAmpGemInstalled()) {
				range += AMP_GEM_INCREASE;
			}
			return range;
		}
	}
	
	public override bool isBuilding {
		get {
			return base.isBuilding;
		}
		set {
			base.isBuilding = value;
			// The weapon is fetched here when still null, so the setter works even if Init hasn't
			// stored it yet.
			if (weapon == null) {
				weapon = GetComponent<LatheWeapon>();
			}
			weapon.barrel.SetActive(!isBuilding);
		}
	}
	
	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY) {
		this.footprintWidth = WIDTH;
		this.footprintHeight = HEIGHT;
		
		MAX_AMMO = 1;
		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.LATHE];
		
		base.Init(shipPlan, anchorCellX, anchorCellY);
		
		weapon = GetComponent<LatheWeapon>();
		weapon.enemy = this.enemy;
	}
	
	public override void GameUpdate() {
		base.GameUpdate();
		
		if (dead) {
			return;
		}
		weapon.enemy = this.enemy;
		
		if (!isBuilding && !overLand && commandModule.latheMode != LatheWeapon.FIRE_MODE.OFF
			&& commandModule.stunnedCount == 0) {
            if (commandModule.IsAmpGemInstalled())
            {
                weapon.FIRE_DIST_MOD = AMP_GEM_INCREASE;
            }
            else
            {
                weapon.FIRE_DIST_MOD = 0;
            }
			
			bool transferDamage;
			// Fire returns the remaining ammo, which replaces the module's own value.
			ammo = weapon.Fire(ammo, commandModule.latheMode, out transferDamage);
		} else {
			weapon.NotFire();
		}
	}
	
	public override void DestroyModule(bool editMode = false) {
		if (weapon != null) {
			weapon.DestroyWeapon();
		}
		base.DestroyModule(editMode);
	}
	
    public override string GetDataName()
    {
		return ShipPlan.ModuleType.LATHE.ToString();
	}
	
	public override void ReadData(Tag tag) {
		base.ReadData(tag);
	}
	
	public override TagCompound WriteData() {
		TagCompound compound = base.WriteData();
		
		return compound;
	}
}
