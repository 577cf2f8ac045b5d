/*
 * One cell of a ship's hull tracks build progress and health, colours its quad on the command
 * module's hull display by state, and once built owns a virtual particle through which hits
 * arrive. Each cycle, GetEnergyNeeded reports the energy wanted, and ApplyBuildEnergy or
 * ApplyHealthEnergy take it in and set flags. ShowHullBuildIndicator reads those flags to show or
 * remove a build effect, and ClearEnergyBits resets them. Hits pass through HitCallback, which
 * scales damage for shields before health drops. A destroyed section either returns to an unbuilt
 * state or dies for good, sometimes leaving a drifting hull debris particle.
 */
using UnityEngine;
using System.Linq;
using NBT.Tags;

public class HullSection {
	public enum HullType {
		NONE, HULL, HULL1, HULL2, HULL3, HULL4, HULL5, HULL6, HULL7, HULL8, UNUSED, ARMOR, ARMOR1, ARMOR2, ARMOR3, ARMOR4, ARMOR5, ARMOR6, ARMOR7, ARMOR8
	}

	/// <summary>
	/// Energy put into building so far, capped at BUILD_COST.
	/// </summary>
	private float builtAmt;

	public float health;
	
	public CommandModule commandModule;
	public ShipPlan shipPlan;
	
	public int bodyPlanX;
	public int bodyPlanY;
	
	public HullType hullType;

	public Module occupyingModule;

	public VirtualParticle virtualParticle;
	
	public bool dead = false;
	
	private bool _visible = false;
	public bool visible
	{
		get { return _visible; }
		set { _visible = value; }
	}
	
	public Vector3 lastPosition;
	
	public float rotation;
	
	public bool overRedPlasma;
	public bool overBluePlasma;
	
	private Vector3 _position;
	public Vector3 position
	{
		get { return _position;}
		set
		{
			_position = value;

			if (virtualParticle != null) {
				virtualParticle.SetPosition(_position);
			}

			// Plasma flags refresh only for built sections, and terrain values above 10 count as
			// red, 1 to 10 as blue, and 0 as neither.
			if (!isBuilding) {
				int cellX = (int)(position.x / GameSpace.GRID_SIZE);
				int cellY = (int)(position.y / GameSpace.GRID_SIZE);
				
				int plasmaType = Plasma.instance.GetTerrain(cellX, cellY);
				overRedPlasma = plasmaType > 10;
				overBluePlasma = plasmaType > 0 && plasmaType <= 10;
			}
		}
	}

	public float BUILD_COST = 1;
	public float MAX_HEALTH = 1;

	private bool _isBuilding;
	public bool isBuilding {
		get { return _isBuilding; }
		set {
			// Only the switch from building to built refills health to maximum; other changes
			// leave health alone.
			if (value != _isBuilding && value == false) health = MAX_HEALTH;

			_isBuilding = value;
		}
	}

	private HullBuildEffectManager hbem;

	private static Color32 TO_BUILD_COLOR = new Color32(255, 255, 64, 48);
	private static Color32 BUILDING_COLOR = new Color32(64, 255, 255, 48);
	private static Color32 BUILT_COLOR = new Color32(255, 255, 255, 255);
	private static Color32 REPAIRING_COLOR = new Color32(128, 128, 0, 255);

	/// <summary>
	/// Armor costs and holds more than hull, and higher-numbered variants of each are cheaper, so
	/// ARMOR3 costs 2 with 4 health and HULL6 costs 0.25 with 0.5; NONE, HULL and UNUSED take the
	/// default of 1 and 2.
	/// </summary>
	public static void GetBuildCostAndHealth(HullType hullType, out float BUILD_COST, out float MAX_HEALTH) {
		if (hullType == HullType.ARMOR) {
			BUILD_COST = 4;
			MAX_HEALTH = 8;
			
		}
		else if (hullType == HullType.ARMOR1 || hullType == HullType.ARMOR2 || hullType == HullType.ARMOR3 || hullType == HullType.ARMOR4) {
			BUILD_COST = 2;
			MAX_HEALTH = 4;
		}
		else if (hullType == HullType.ARMOR5 || hullType == HullType.ARMOR6 || hullType == HullType.ARMOR7 || hullType == HullType.ARMOR8) {
			BUILD_COST = 1;
			MAX_HEALTH = 2;
		}
		else if (hullType == HullType.HULL1 || hullType == HullType.HULL2 || hullType == HullType.HULL3 || hullType == HullType.HULL4) {
			BUILD_COST = 0.5f;
			MAX_HEALTH = 1;
		}
		else if (hullType == HullType.HULL5 || hullType == HullType.HULL6 || hullType == HullType.HULL7 || hullType == HullType.HULL8) {
			BUILD_COST = 0.25f;
			MAX_HEALTH = 0.5f;
		}
		else {
			BUILD_COST = 1;
			MAX_HEALTH = 2;
		}
	}

	public HullSection (CommandModule cm, ShipPlan shipPlan, int bodyPlanX, int bodyPlanY, HullType hullType, Vector3 position)
	{
		this.commandModule = cm;
		this.shipPlan = shipPlan;
		this.bodyPlanX = bodyPlanX;
		this.bodyPlanY = bodyPlanY;
		this.hullType = hullType;
		// _isBuilding is still false here, so the setter also samples the plasma terrain once.
		this.position = position;

		// Going from false to true does not touch health, so a new section starts at 0 health.
		isBuilding = true;

		GetBuildCostAndHealth(hullType, out BUILD_COST, out MAX_HEALTH);


		if (hullType != HullType.NONE)
		{
			// NONE sections get no display quad.
			commandModule.hullSectionDisplay.SetQuadColor(bodyPlanX, bodyPlanY, isBuilding ? BUILDING_COLOR : BUILT_COLOR);
		}
	}
	
	public float GetEnergyNeeded()
	{
		if (isBuilding)
		{
			return GetBuildEnergyAmt();
		}
		else
		{
			return GetHealthEnergyAmt();
		}
	}
	
	private float GetHealthEnergyAmt()
	{
		float HEAL_NEEDED = (MAX_HEALTH - health);
		
		float nanoLevel = UpgradeManager.instance.GetLevel(10) * UpgradeManager.instance.GetEfficiency(10);

		// The heal rate grows by a tenth of the base rate per nano level and by hullRateMod/30,
		// and is clamped at zero.
		float maxHealRate = commandModule.HULL_HEAL_RATE + commandModule.HULL_HEAL_RATE / 10 * nanoLevel + GameSpace.instance.hullRateMod / 30f;
		if (maxHealRate < 0) maxHealRate = 0;

		// Each energy unit restores 2 health, so half the missing health is requested: with a
		// maximum of 4 and 1 health, that is 1.5, capped by the rate.
		float hullHeal = HEAL_NEEDED / 2;

		return hullHeal < maxHealRate ? hullHeal : maxHealRate;
	}
	
	public void ApplyHealthEnergy(float amt)
	{
		// Two health per energy unit matches the halving in GetHealthEnergyAmt.
		health += 2 * amt;
		appliedHealthEnergy = true;

		if (health >= MAX_HEALTH) {
			health = MAX_HEALTH;
			commandModule.hullSectionDisplay.SetQuadColor(bodyPlanX, bodyPlanY, BUILT_COLOR);
		}
		else {
			commandModule.hullSectionDisplay.SetQuadColor(bodyPlanX, bodyPlanY, REPAIRING_COLOR);
		}
	}
	
	private float GetBuildEnergyAmt()
	{
		float BUILD_NEEDED = BUILD_COST - builtAmt;
		
		float nanoLevel = UpgradeManager.instance.GetLevel(10) * UpgradeManager.instance.GetEfficiency(10);

		float maxBuildRate = commandModule.HULL_BUILD_RATE + commandModule.HULL_BUILD_RATE / 10 * nanoLevel + GameSpace.instance.hullRateMod / 30f;
		if (maxBuildRate < 0) maxBuildRate = 0;

		// Requests the remaining cost, capped by the build rate.
		return BUILD_NEEDED < maxBuildRate ? BUILD_NEEDED : maxBuildRate;
	}

	private bool appliedBuildEnergy = false;
	private bool appliedHealthEnergy = false;

	public bool ApplyBuildEnergy(float amt)
	{
		builtAmt += amt;

		appliedBuildEnergy = true;
		
		// Overshoot is discarded, and BuildComplete adds a virtual particle only when none exists,
		// so repeated calls create no second one.
		if (builtAmt >= BUILD_COST)
		{
			builtAmt = BUILD_COST;
			
			BuildComplete();
			
			commandModule.hullSectionDisplay.SetQuadColor(bodyPlanX, bodyPlanY, BUILT_COLOR);

			return true;
		}
		else
		{
			commandModule.hullSectionDisplay.SetQuadColor(bodyPlanX, bodyPlanY, BUILDING_COLOR);

			return false;
		}
	}

	public void ClearEnergyBits()
	{
		appliedBuildEnergy = false;
		appliedHealthEnergy = false;
	}
	
	public void ShowHullBuildIndicator()
	{
		// The flags come from this cycle's energy: the effect appears on the first cycle with
		// energy and is removed on the first cycle without.
		bool ISbuilding = appliedBuildEnergy || appliedHealthEnergy;
		if (ISbuilding) {
			if (hbem == null) hbem = HullBuildEffectManager.GetHullBuildEffect(this.position);
		}
		else {
			if (hbem != null) {
				hbem.DestroyParticleSystem();
				hbem = null;
			}
		}

		if (hbem != null) {
			hbem.transform.position = this.position + new Vector3(0, 0, commandModule.transform.position.z - 0.02f);
		}
	}
	
	private void BuildComplete()
	{
		isBuilding = false;

		if (virtualParticle == null) {
			virtualParticle = new VirtualParticle();
			virtualParticle.Init(Particles.instance, commandModule, position, HitCallback);
			if (virtualParticle != null) {
				virtualParticle.holder = this;
				// Virtual particles of enemy ships also collide with the virtual particles of
				// other ships.
				if (commandModule.enemy) virtualParticle.collideWithOtherShipVirtualParticles = true;
			}
		}
	}
	
	private void SetHullSectionDisplay()
	{
		if (hullType != HullType.NONE)
		{
			commandModule.hullSectionDisplay.SetQuadColor(bodyPlanX, bodyPlanY, isBuilding ? BUILDING_COLOR : BUILT_COLOR);
		}
	}
	
	private void Damage(float amt)
	{
		// In GOD mode, sections of the player's ship take no damage.
		if (GameSpace.instance.GOD && !commandModule.enemy) return;
		
		health -= amt;
		
		// At zero health or below, the section returns to unbuilt rather than dying permanently.
		if (health <= 0)
		{
			DestroyHullSection(false);
		}
		else if (commandModule != null && health < MAX_HEALTH)
		{
			commandModule.hullSectionDisplay.SetQuadColor(bodyPlanX, bodyPlanY, REPAIRING_COLOR);
		}
	}

	public bool IsBuildingAtZero() {
		return isBuilding && builtAmt == 0;
	}
	
	public void DestroyHullSection(bool permanent, bool editMode=false)
	{
		if (dead) return;
		
		health = 0;
		builtAmt = 0;
		
		if (virtualParticle != null)
		{
			virtualParticle.DestroyVirtualParticle();
		}

		virtualParticle = null;
		
		// A non-permanent destruction restarts building from zero progress, and setting isBuilding
		// to true does not refill health.
		if (!permanent)
		{
			isBuilding = true;
			
			commandModule.hullSectionDisplay.SetQuadColor(bodyPlanX, bodyPlanY, TO_BUILD_COLOR);
		}
		else
		{
			this.dead = true;
		}

		// Since a non-permanent destruction has just set isBuilding, only the permanent
		// destruction of a built section reaches the debris step.
		if (!isBuilding && !editMode)
		{
			// Both the current and the last position must lie more than 1 unit inside the left and
			// bottom edges and more than 2 units inside the right and top edges.
			if (position.x > 1 && position.y > 1 &&
				position.x < GameSpace.GAMESPACE_WIDTH - 2 &&
				position.y < GameSpace.GAMESPACE_HEIGHT - 2 &&
				lastPosition.x > 1 && lastPosition.y > 1 &&
				lastPosition.x < GameSpace.GAMESPACE_WIDTH - 2 &&
				lastPosition.y < GameSpace.GAMESPACE_HEIGHT - 2)
			{
				// Direction from the command module cell, scaled to 0.05 to 0.5, so the debris's
				// previous position sits that far back along it.
				Vector3 bpv = new Vector3(bodyPlanX - shipPlan.commandModuleX, bodyPlanY - shipPlan.commandModuleY, 0);
				
				bpv = bpv.normalized * Random.Range(0.05f, 0.5f);
				
				Particle p = Particles.instance.CreateParticle(position.x, position.y, Vector3.zero, Particle.ParticleType.HULL, commandModule.enemy);
				if (p != null)
				{
					// Lifetime is 1800 plus the remainder of Rand() divided by 300.
					p.maxAge = 1800 + GameSpace.instance.Rand() % 300;
					if (!commandModule.enemy) p.plasma = 0;
					p.rotation = rotation;
					p.lastPosition = lastPosition - bpv;
					p.lastPosition.z = 0;
				}
			}
		}

		if (commandModule.shipShieldDisplay != null) commandModule.shipShieldDisplay.Refresh();

		if (hbem != null) {
			hbem.DestroyParticleSystem();
			hbem = null;
		}
	}
	
	public float HitCallback(VirtualParticle vp, float damageAmt)
	{
		// Returns the damage before shield reduction, capped at current health: 3 damage into 2
		// health returns 2.
		float returnAmount = damageAmt < health ? damageAmt : health;

		if (commandModule != null && commandModule.shieldIsActive)
		{
			float AMPGEM = commandModule.IsAmpGemInstalled() ? 0.2f : 0;
			// Damage is divided by the shield count plus 1, plus 0.2 with an amp gem: 2 shields
			// and a gem give 3.2, so 6 damage becomes 1.875.
			float c = (commandModule.totalShieldCount + 1 + AMPGEM);
			
			damageAmt /= c;
		}

		Damage(damageAmt);
		if (commandModule != null) commandModule.HullDamagedCallback();

		return returnAmount;
	}

	//write and read from tag
	public virtual void ReadData(Tag tag)
	{
		builtAmt = (float) tag["b"];
		// The section is still building from its constructor, so setting false here refills
		// health, which is why health is read afterwards.
		isBuilding = (byte) tag["i"] == 0 ? false : true;
		if (!isBuilding) builtAmt = BUILD_COST;

		health = (float) tag["h"];
		// A built section gets its virtual particle back.
		if (!isBuilding) BuildComplete();

		// Zero-energy calls repaint the quad for the loaded state, and clearing the flags they set
		// keeps the build effect from showing.
		ApplyHealthEnergy(0);
		ApplyBuildEnergy(0);
		ClearEnergyBits();
	}
	
	public virtual TagCompound WriteData()
	{
		return new TagCompound(){
			{ "b", new TagFloat(builtAmt) },
			{ "h", new TagFloat(health) }, 
			{ "i", new TagByte(isBuilding ? (byte)1 : (byte)0) },
			{ "x", new TagInt(bodyPlanX) }, 
			{"y", new TagInt(bodyPlanY)}
        };
	}
}
