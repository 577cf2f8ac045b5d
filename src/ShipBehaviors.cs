using System.Collections.Generic;
using UnityEngine;
using NBT.Tags;

/// <summary>
/// The AI of a computer-run ship (a spawned CommandModule or a Doppel), run once per game tick
/// through the owner's IBehaviorControllable members. Nothing happens until the owner is built.
/// </summary>
public class ShipBehaviors {

	/// <summary>
	/// ROTATE spins in place. ROTATE_NEAREST_SHIP turns to face the nearest opposing ship.
	/// DEFEND holds the home cell and, once attacked, engages opposing ships near home. DEFEND_ROAM
	/// does the same but wanders around home while idle. MOVE_TO_SHIP drives onto the nearest
	/// opposing ship; MOVE_TO_SHIP_SMART stops at weapon range. PATROL visits the patrol
	/// coordinates in turn, looping.
	/// </summary>
	public enum BEHAVIOR {
		ROTATE, ROTATE_NEAREST_SHIP, DEFEND, DEFEND_ROAM, MOVE_TO_SHIP, MOVE_TO_SHIP_SMART, PATROL
	}

	/// <summary>
	/// Cells from home within which a defending ship engages.
	/// </summary>
	public const int DEFEND_RANGE = 60;
	/// <summary>
	/// Cells from home that a roaming ship wanders.
	/// </summary>
	public const int ROAM_RADIUS = 20;
	/// <summary>
	/// Degrees per tick that ROTATE turns its aim point.
	/// </summary>
	public const float ROTATE_STEP = 1f;

	public BEHAVIOR behaviorMode = BEHAVIOR.ROTATE;
	public List<IntPair> patrolCoordinates = new List<IntPair>();

	IBehaviorControllable owner;
	int updateCount;
	int patrolIndex;
	int roamX = -1;
	int roamY = -1;

	public ShipBehaviors(IBehaviorControllable owner) {
		this.owner = owner;
	}

	public void GameUpdate() {
		if (!owner.GetAIBuildComplete()) {
			return;
		}
		updateCount++;

		switch (behaviorMode) {
		case BEHAVIOR.ROTATE:
			Rotate();
			break;
		case BEHAVIOR.ROTATE_NEAREST_SHIP: {
			CommandModule target = FindNearestShip(-1, -1, -1);
			if (target != null) {
				owner.AIRotateTo(CellX(target), CellY(target));
			}
			break;
		}
		case BEHAVIOR.DEFEND:
			Defend(false);
			break;
		case BEHAVIOR.DEFEND_ROAM:
			Defend(true);
			break;
		case BEHAVIOR.MOVE_TO_SHIP:
		case BEHAVIOR.MOVE_TO_SHIP_SMART: {
			CommandModule target = FindNearestShip(-1, -1, -1);
			if (target != null) {
				owner.MoveToDestination(CellX(target), CellY(target), behaviorMode == BEHAVIOR.MOVE_TO_SHIP_SMART);
			}
			break;
		}
		case BEHAVIOR.PATROL:
			Patrol();
			break;
		}
	}

	void Rotate() {
		float angle = updateCount * ROTATE_STEP * Mathf.Deg2Rad;
		owner.AIRotateTo(owner.GetAIGameSpaceX() + Mathf.RoundToInt(Mathf.Cos(angle) * 20f),
			owner.GetAIGameSpaceY() + Mathf.RoundToInt(Mathf.Sin(angle) * 20f));
	}

	/// <summary>
	/// Before the first attack the ship stays home (or roams). Once attacked it goes for the nearest
	/// opposing ship within DEFEND_RANGE of home, standing off at weapon range, and goes back home
	/// when there is none or when it is down to half health.
	/// </summary>
	void Defend(bool roam) {
		int homeX, homeY;
		GetHome(out homeX, out homeY);

		if (owner.GetAIBeenAttacked() && owner.GetAIHealth() > owner.GetAIMaxHealth() / 2f) {
			CommandModule target = FindNearestShip(homeX, homeY, DEFEND_RANGE);
			if (target != null) {
				owner.MoveToDestination(CellX(target), CellY(target), true);
				return;
			}
		}

		if (!roam) {
			if (!AtCell(homeX, homeY)) {
				owner.MoveToDestination(homeX, homeY, false);
			}
			return;
		}

		if (roamX < 0) {
			PickRoamCell(homeX, homeY);
		}
		if (owner.MoveToDestination(roamX, roamY, false)) {
			PickRoamCell(homeX, homeY);
		}
	}

	void Patrol() {
		if (patrolCoordinates == null || patrolCoordinates.Count == 0) {
			return;
		}
		if (patrolIndex >= patrolCoordinates.Count) {
			patrolIndex = 0;
		}
		IntPair p = patrolCoordinates[patrolIndex];
		if (owner.MoveToDestination(p.x, p.y, false)) {
			patrolIndex = (patrolIndex + 1) % patrolCoordinates.Count;
		}
	}

	/// <summary>
	/// The home cell, or the current cell while the owner has none.
	/// </summary>
	void GetHome(out int homeX, out int homeY) {
		Vector2 home = owner.GetAIHomeCell();
		if (home.x < 0) {
			homeX = owner.GetAIGameSpaceX();
			homeY = owner.GetAIGameSpaceY();
		} else {
			homeX = (int)home.x;
			homeY = (int)home.y;
		}
	}

	bool AtCell(int cellX, int cellY) {
		return Mathf.Abs(owner.GetAIGameSpaceX() - cellX) <= 1 && Mathf.Abs(owner.GetAIGameSpaceY() - cellY) <= 1;
	}

	/// <summary>
	/// A cell within ROAM_RADIUS of home, drawn from the game's saved random sequence so replays
	/// repeat.
	/// </summary>
	void PickRoamCell(int homeX, int homeY) {
		double a = GameSpace.instance.RandDouble() * 2.0 * System.Math.PI;
		double r = GameSpace.instance.RandDouble() * ROAM_RADIUS;
		roamX = Mathf.Clamp(homeX + (int)(System.Math.Cos(a) * r), 0, GameSpace.GRID_WIDTH - 1);
		roamY = Mathf.Clamp(homeY + (int)(System.Math.Sin(a) * r), 0, GameSpace.GRID_HEIGHT - 1);
	}

	/// <summary>
	/// The nearest live ship of the other side. With range >= 0 only ships within range cells of
	/// (fromX, fromY) count.
	/// </summary>
	CommandModule FindNearestShip(int fromX, int fromY, int range) {
		bool enemy = owner.GetAIEnemy();
		Vector3 pos = owner.GetAIOffsetPosition();
		float rangePx = range * GameSpace.GRID_SIZE;
		Vector3 from = new Vector3(fromX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, fromY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, 0);
		CommandModule best = null;
		float bestDistSq = float.MaxValue;
		foreach (CommandModule cm in GameSpace.instance.commandModules) {
			if (cm == null || cm.dead || cm.enemy == enemy) {
				continue;
			}
			Vector3 p = cm.offsetTransform.position;
			if (range >= 0) {
				float rx = p.x - from.x;
				float ry = p.y - from.y;
				if (rx * rx + ry * ry > rangePx * rangePx) {
					continue;
				}
			}
			float dx = p.x - pos.x;
			float dy = p.y - pos.y;
			float d = dx * dx + dy * dy;
			if (d < bestDistSq) {
				bestDistSq = d;
				best = cm;
			}
		}
		return best;
	}

	static int CellX(CommandModule cm) {
		return (int)(cm.offsetTransform.position.x / GameSpace.GRID_SIZE);
	}

	static int CellY(CommandModule cm) {
		return (int)(cm.offsetTransform.position.y / GameSpace.GRID_SIZE);
	}

	public void ReadData(TagCompound tag) {
		if (tag.Contains("m")) {
			behaviorMode = (BEHAVIOR)(int)tag["m"];
		}
		if (tag.Contains("uc")) {
			updateCount = (int)tag["uc"];
		}
		if (tag.Contains("pi")) {
			patrolIndex = (int)tag["pi"];
		}
		if (tag.Contains("rx")) {
			roamX = (int)tag["rx"];
			roamY = (int)tag["ry"];
		}
		patrolCoordinates = new List<IntPair>();
		if (tag.Contains("pc")) {
			int[] pc = (int[])tag["pc"];
			for (int i = 0; i + 1 < pc.Length; i += 2) {
				patrolCoordinates.Add(new IntPair(pc[i], pc[i + 1]));
			}
		}
	}

	public TagCompound WriteData() {
		TagCompound tag = new TagCompound();
		tag.Add("m", new TagInt((int)behaviorMode));
		tag.Add("uc", new TagInt(updateCount));
		tag.Add("pi", new TagInt(patrolIndex));
		tag.Add("rx", new TagInt(roamX));
		tag.Add("ry", new TagInt(roamY));
		int count = (patrolCoordinates == null) ? 0 : patrolCoordinates.Count;
		int[] pc = new int[count * 2];
		for (int i = 0; i < count; i++) {
			pc[i * 2] = patrolCoordinates[i].x;
			pc[i * 2 + 1] = patrolCoordinates[i].y;
		}
		tag.Add("pc", new TagIntArray(pc));
		return tag;
	}
}
