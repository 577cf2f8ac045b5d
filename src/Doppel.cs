/*
 * An AI-controlled ship unit sizes its health from a hull plan, flies using the base unit's
 * movement, regenerates health, and fires cannon volleys. GameUpdate runs in a fixed order: it
 * applies the design if needed, copies thrust, speed and turn settings into the base fields, runs
 * the base update, then regenerates health, ticks ShipBehaviors and fires. ShipBehaviors is built
 * around this instance, and the IBehaviorControllable members give it position, state, turning and
 * movement. The unit joins GameSpace.doppels in Awake and leaves it in DestroyUnit. Settings, the
 * design and behaviours are cloned and saved as NBT tags.
 */
using System.Collections.Generic;
using UnityEngine;
using NBT.Tags;

/// <summary>
/// An AI ship ("doppelganger") made after a stock ship model or a custom design. Its health is its
/// design's hull cell count (doubled with armour); it flies with thrust, top speed and turn rate,
/// heals from its intrinsic energy, fires cannon shots at the other side and is driven by
/// ShipBehaviors.
/// </summary>
public class Doppel : UnitManager, IBehaviorControllable {

	/// <summary>
	/// Cells within which the weapons find a target.
	/// </summary>
	public const int WEAPON_RANGE = 30;
	/// <summary>
	/// Cells from a target at which MOVE_TO_SHIP_SMART stops.
	/// </summary>
	public const int SMART_RANGE = 24;

	[System.NonSerialized]
	public bool createArmor = false;
	[System.NonSerialized]
	public float intrinsicEnergyProduction = 0.1f;
	[System.NonSerialized]
	public float thrust = 0.02f;
	[System.NonSerialized]
	public float maxVelocity = 0.5f;
	[System.NonSerialized]
	public float rotateSpeed = 0.3f;
	[System.NonSerialized]
	public int weaponRechargeTime = 10;
	[System.NonSerialized]
	public int weaponCount = 1;
	[System.NonSerialized]
	public ShipBehaviors shipBehaviors;
	/// <summary>
	/// A negative x means unset; the first GameUpdate that survives the base update stores the
	/// current cell here.
	/// </summary>
	[System.NonSerialized]
	public Vector2 homeCell = new Vector2(-1, -1);

	string _selectedModel = "LATHE";
	BuildShipData customData;
	/// <summary>
	/// Cleared by the selectedModel setter and SetCustomData, so the next GameUpdate recomputes
	/// maxHealth and refills health to it.
	/// </summary>
	bool designApplied = false;
	/// <summary>
	/// Set by every Damage call; apart from that, only ReadData changes it.
	/// </summary>
	bool beenAttacked = false;
	/// <summary>
	/// Ticks left before the next volley may fire; counts down only on updates where the ship is
	/// not stunned.
	/// </summary>
	int weaponRecharge = 0;

	/// <summary>
	/// A stock ship name from ShipBrowserPanel.shipNames. Setting it drops any custom design.
	/// </summary>
	public string selectedModel {
		get { return _selectedModel; }
		set {
			_selectedModel = value;
			customData = null;
			designApplied = false;
		}
	}

	public void SetCustomData(BuildShipData bsd) {
		customData = bsd;
		designApplied = false;
	}

	public void SetCustomData(byte[] shipBytes) {
		SetCustomData(new BuildShipData(shipBytes));
	}

	public override void Awake() {
		base.Awake();
		isBuilding = false;
		realisticMovement = true;
		shipBehaviors = new ShipBehaviors(this);
		GameSpace.instance.doppels.Add(this);
	}

	public override void GameUpdate() {
		if (dead) {
			return;
		}
		if (!designApplied) {
			ApplyDesign(true);
		}
		thrustRate = thrust;
		maxSpeed = maxVelocity;
		// rotateSpeed is in radians, so the default 0.3 gives a turnRate of about 17.2 degrees.
		turnRate = rotateSpeed * Mathf.Rad2Deg;

		base.GameUpdate();
		if (dead) {
			return;
		}

		if (homeCell.x < 0) {
			// Checked after the base update, so the home cell reflects this tick's movement.
			homeCell = new Vector2(gameSpaceX, gameSpaceY);
		}
		if (health < maxHealth) {
			// Regenerates intrinsicEnergyProduction / 30 per tick, capped at maxHealth; with the
			// default 0.1, one point takes 300 ticks.
			health = Mathf.Min(maxHealth, health + intrinsicEnergyProduction / 30f);
		}
		// While stunned, behaviours, targeting and the recharge countdown all pause.
		if (stunnedCount == 0) {
			shipBehaviors.GameUpdate();
			FireWeapons();
		}
	}

	/// <summary>
	/// Health comes from the design's hull cells: one per cell, two with armour.
	/// </summary>
	void ApplyDesign(bool refill) {
		int[,] hullPlan = null;
		if (customData != null) {
			hullPlan = customData.hullPlan;
		} else {
			int cx, cy;
			ShipBrowserPanel.GetShipData(_selectedModel, out hullPlan, out cx, out cy);
		}
		// Counts only positive entries; for example, a plan with 5 positive cells gives maxHealth
		// 5, or 10 with createArmor.
		int cells = 0;
		if (hullPlan != null) {
			foreach (int cell in hullPlan) {
				if (cell > 0) {
					cells++;
				}
			}
		}
		if (cells == 0) {
			// A missing plan or one with no positive cells falls back to 9 cells.
			cells = 9;
		}
		maxHealth = cells * (createArmor ? 2f : 1f);
		if (refill) {
			health = maxHealth;
		}
		designApplied = true;
	}

	void FireWeapons() {
		// With weaponRechargeTime 10, the ten following ticks only count down, so volleys come
		// every 11 ticks. If no target is found, the counter stays 0 and targeting is retried
		// every tick.
		if (weaponRecharge > 0) {
			weaponRecharge--;
			return;
		}
		if (weaponCount <= 0) {
			return;
		}
		ParticleBase target = Ship.FindNearestEnemy(transform.position, WEAPON_RANGE, !enemy, true);
		if (target == null) {
			return;
		}
		Vector2 dir = new Vector2(target.position.x - transform.position.x, target.position.y - transform.position.y);
		float angle = Mathf.Atan2(dir.y, dir.x);
		for (int i = 0; i < weaponCount; i++) {
			// Shots leave from either side of the hull.
			float side = (i % 2 == 0) ? 1f : -1f;
			// Each shot starts 6 units ahead along the aim line and 3 units to one side. At angle
			// 0, even-indexed shots start at (+6, +3) and odd-indexed ones at (+6, -3), so shots
			// beyond the second reuse those two points.
			Vector3 shotPosition = new Vector3(
				transform.position.x + Mathf.Cos(angle) * 6 - Mathf.Sin(angle) * 3 * side,
				transform.position.y + Mathf.Sin(angle) * 6 + Mathf.Cos(angle) * 3 * side,
				transform.position.z);
			CannonShot cs = CannonShot.GetCannonShot(shotPosition, enemy);
			cs.Init(target);
			cs.maxHealth = 1;
			cs.health = 1;
		}
		// Plays one sound per volley, whatever weaponCount is.
		AudioController.Play("CannonShot");
		weaponRecharge = weaponRechargeTime;
	}

	public override bool Damage(float amt) {
		beenAttacked = true;
		return base.Damage(amt);
	}

	public override void DestroyUnit(bool editMode = false) {
		if (dead) {
			return;
		}
		// This runs only on the first call, because the dead check returns early on later calls.
		GameSpace.instance.doppels.Remove(this);
		base.DestroyUnit(editMode);
	}

	#region IBehaviorControllable Members

	public Transform GetAITransform() {
		return this.transform;
	}
	public Vector3 GetAIOffsetPosition() {
		return this.transform.position;
	}
	public int GetAIGameSpaceX() {
		return gameSpaceX;
	}
	public int GetAIGameSpaceY() {
		return gameSpaceY;
	}
	public bool GetAIEnemy() {
		return enemy;
	}
	public bool GetAIBeenAttacked() {
		return beenAttacked;
	}
	public bool GetAIBuildComplete() {
		return !isBuilding;
	}
	public float GetAIHealth() {
		return health;
	}
	public float GetAIMaxHealth() {
		return maxHealth;
	}
	public Vector2 GetAIHomeCell() {
		return homeCell;
	}

	/// <summary>
	/// Stops moving and turns toward the cell by at most the turn rate this tick.
	/// </summary>
	public void AIRotateTo(int gsx, int gsy) {
		CancelMove();
		vel *= drag;
		float tx = gsx * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
		float ty = gsy * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
		float wanted = Mathf.Atan2(ty - transform.position.y, tx - transform.position.x) * Mathf.Rad2Deg;
		float delta = Mathf.DeltaAngle(transform.eulerAngles.z, wanted);
		// turnRate caps the turn per call; for example, facing 0° with a target at 90° and
		// turnRate 17.2 rotates 17.2°.
		delta = Mathf.Clamp(delta, -turnRate, turnRate);
		transform.Rotate(0, 0, delta);
	}

	/// <summary>
	/// Heads for the cell (smart: for the point SMART_RANGE short of it) and returns true once
	/// within the arrival tolerance.
	/// </summary>
	public bool MoveToDestination(int gsx, int gsy, bool smart) {
		float tx = gsx * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
		float ty = gsy * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
		float dx = tx - transform.position.x;
		float dy = ty - transform.position.y;
		if (smart) {
			float range = SMART_RANGE * GameSpace.GRID_SIZE;
			// Already within SMART_RANGE cells of the target: the ship brakes and reports arrival.
			if (dx * dx + dy * dy <= range * range) {
				CancelMove();
				vel *= drag;
				return true;
			}
			// back points from the target toward the ship, so the goal moves range units toward
			// the ship. A target D units away becomes a goal D − range away along the same line.
			float back = Mathf.Atan2(-dy, -dx);
			tx += Mathf.Cos(back) * range;
			ty += Mathf.Sin(back) * range;
			dx = tx - transform.position.x;
			dy = ty - transform.position.y;
		}
		MoveToPixel(tx, ty);
		// Arrival is measured against the adjusted goal, not the original cell.
		return dx * dx + dy * dy <= destinationTolerance * destinationTolerance;
	}

	#endregion

	public override UnitManager CreateClonedUnit(int cellX, int cellY) {
		return GameSpace.instance.gameControls.CreateDoppel(cellX, cellY);
	}

	public override void CloneUnitSettings(UnitManager um) {
		base.CloneUnitSettings(um);
		Doppel d = um as Doppel;
		d.createArmor = createArmor;
		d.intrinsicEnergyProduction = intrinsicEnergyProduction;
		d.thrust = thrust;
		d.maxVelocity = maxVelocity;
		d.rotateSpeed = rotateSpeed;
		d.weaponRechargeTime = weaponRechargeTime;
		d.weaponCount = weaponCount;
		// This must come before SetCustomData, because the setter clears any custom design.
		d.selectedModel = _selectedModel;
		if (customData != null) {
			// Rebuilding from the saved bytes gives the clone a separate BuildShipData instance.
			d.SetCustomData(customData.SaveShip());
		}
		d.shipBehaviors.behaviorMode = shipBehaviors.behaviorMode;
		d.shipBehaviors.patrolCoordinates = shipBehaviors.patrolCoordinates;
		d.homeCell = homeCell;
	}

	public override string GetDataName() {
		return "Doppel";
	}

	public override void ReadData(Tag tag) {
		base.ReadData(tag);
		TagCompound c = tag as TagCompound;
		createArmor = (byte)tag["dp_A"] != 0;
		intrinsicEnergyProduction = (float)tag["dp_IEP"];
		thrust = (float)tag["dp_T"];
		maxVelocity = (float)tag["dp_MV"];
		rotateSpeed = (float)tag["dp_RS"];
		weaponRechargeTime = (int)tag["dp_WRT"];
		weaponCount = (int)tag["dp_WC"];
		weaponRecharge = (int)tag["dp_WR"];
		// Writes the field directly, so the setter does not clear the custom design read on the
		// next line.
		_selectedModel = (string)tag["dp_M"];
		customData = c.Contains("dp_C") ? new BuildShipData((byte[])tag["dp_C"]) : null;
		homeCell = (Vector2)tag["dp_H"];
		beenAttacked = (byte)tag["dp_BA"] != 0;
		// dp_C and d_SB are the only keys checked for presence; all the others are read
		// unconditionally.
		if (c.Contains("d_SB")) {
			shipBehaviors.ReadData((TagCompound)tag["d_SB"]);
		}
		// Health and max health were restored by the base.
		designApplied = true;
	}

	public override TagCompound WriteData() {
		TagCompound tag = base.WriteData();
		tag["dp_A"] = new TagByte(createArmor ? (byte)1 : (byte)0);
		tag["dp_IEP"] = new TagFloat(intrinsicEnergyProduction);
		tag["dp_T"] = new TagFloat(thrust);
		tag["dp_MV"] = new TagFloat(maxVelocity);
		tag["dp_RS"] = new TagFloat(rotateSpeed);
		tag["dp_WRT"] = new TagInt(weaponRechargeTime);
		tag["dp_WC"] = new TagInt(weaponCount);
		tag["dp_WR"] = new TagInt(weaponRecharge);
		tag["dp_M"] = new TagString(_selectedModel);
		// Written only when a custom design exists, which matches the Contains check in ReadData.
		if (customData != null) {
			tag["dp_C"] = new TagByteArray(customData.SaveShip());
		}
		tag["dp_H"] = new TagVector2(homeCell);
		tag["dp_BA"] = new TagByte(beenAttacked ? (byte)1 : (byte)0);
		tag["d_SB"] = shipBehaviors.WriteData();
		return tag;
	}
}
