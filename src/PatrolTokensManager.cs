using System.Collections.Generic;
using UnityEngine;
using NBT.Tags;

/// <summary>
/// Base of the spawners whose ships patrol: keeps the editable patrol route (handed by reference
/// to each spawned ship's ShipBehaviors) and shows it in the editor as numbered, linked tokens.
/// The route is saved and cloned with the unit.
/// </summary>
public class PatrolTokensManager : UnitManager {

	[System.NonSerialized]
	public List<IntPair> patrolCoordinates = new List<IntPair>();

	/// <summary>
	/// Token i shows patrolCoordinates[i].
	/// </summary>
	List<PatrolCoordinateToken> tokens = new List<PatrolCoordinateToken>();

	public override bool selected {
		get { return base.selected; }
		set {
			base.selected = value;
			if (!value) {
				ShowPatrolCoordinates(false);
			}
		}
	}

	/// <summary>
	/// Rebuilds the tokens (show) or removes them. A token that was destroyed from outside since the
	/// last show (the editor's remove key) takes its coordinate with it.
	/// </summary>
	public void ShowPatrolCoordinates(bool show = true) {
		for (int i = tokens.Count - 1; i >= 0; i--) {
			if (tokens[i] == null || !GameSpace.instance.patrolTokens.Contains(tokens[i])) {
				if (i < patrolCoordinates.Count) {
					patrolCoordinates.RemoveAt(i);
				}
			} else {
				tokens[i].DestroyToken();
			}
		}
		tokens.Clear();

		if (!show) {
			return;
		}
		for (int i = 0; i < patrolCoordinates.Count; i++) {
			GameObject obj = (GameObject)Instantiate(GameSpace.instance.patrolCoordinateTokenPrefab);
			PatrolCoordinateToken token = obj.GetComponent<PatrolCoordinateToken>();
			token.SetNumber(this, patrolCoordinates, i);
			tokens.Add(token);
		}
		RefreshLines();
	}

	public void AddPatrolCoordinate(int cellX, int cellY) {
		cellX = Mathf.Clamp(cellX, 0, GameSpace.GRID_WIDTH - 1);
		cellY = Mathf.Clamp(cellY, 0, GameSpace.GRID_HEIGHT - 1);
		patrolCoordinates.Add(new IntPair(cellX, cellY));
	}

	/// <summary>
	/// Redraws each token's line to the next point.
	/// </summary>
	public void RefreshLines() {
		foreach (PatrolCoordinateToken token in tokens) {
			if (token != null && GameSpace.instance.patrolTokens.Contains(token)) {
				token.UpdateLinkLine();
			}
		}
	}

	public override void CloneUnitSettings(UnitManager um) {
		base.CloneUnitSettings(um);
		PatrolTokensManager ptm = um as PatrolTokensManager;
		ptm.patrolCoordinates.Clear();
		foreach (IntPair p in patrolCoordinates) {
			ptm.patrolCoordinates.Add(new IntPair(p.x, p.y));
		}
	}

	public override void ReadData(Tag tag) {
		base.ReadData(tag);
		// Filled in place: spawned ships may hold this same list.
		patrolCoordinates.Clear();
		if ((tag as TagCompound).Contains("ptc")) {
			int[] pc = (int[])tag["ptc"];
			for (int i = 0; i + 1 < pc.Length; i += 2) {
				patrolCoordinates.Add(new IntPair(pc[i], pc[i + 1]));
			}
		}
	}

	public override TagCompound WriteData() {
		TagCompound tag = base.WriteData();
		int[] pc = new int[patrolCoordinates.Count * 2];
		for (int i = 0; i < patrolCoordinates.Count; i++) {
			pc[i * 2] = patrolCoordinates[i].x;
			pc[i * 2 + 1] = patrolCoordinates[i].y;
		}
		tag["ptc"] = new TagIntArray(pc);
		return tag;
	}
}
