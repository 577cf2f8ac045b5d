using UnityEngine;
using System.Collections.Generic;
using NBT.Tags;

/// <summary>
/// The force-field grid, a sibling of Plasma, Land and Walls. forceVectorField is the field painted
/// in the editor (and by scripts) and is saved with the map; invisibleForceVectorField (emitters)
/// and the per-team module fields (ships and grabbers) are added to and taken from by their owners
/// while they are deployed, so they are not saved. Particle adds them all up each step.
/// </summary>
public class Fields : MonoBehaviour {
	public static Fields instance;

	[System.NonSerialized]
	public Vector3[] forceVectorField;
	[System.NonSerialized]
	public Vector3[] invisibleForceVectorField;
	[System.NonSerialized]
	public Vector3[] redModuleForceVectorField;
	[System.NonSerialized]
	public Vector3[] blueModuleForceVectorField;

	// The painted field as UpdateSubmeshes last copied it.
	private Vector3[] drawnField;

	void Awake() {
		instance = this;
		int gridSize = GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT;
		int moduleGridSize = GameSpace.GRID_MODULEGRIDWIDTH * GameSpace.GRID_MODULEGRIDHEIGHT;
		forceVectorField = new Vector3[gridSize];
		invisibleForceVectorField = new Vector3[gridSize];
		drawnField = new Vector3[gridSize];
		redModuleForceVectorField = new Vector3[moduleGridSize];
		blueModuleForceVectorField = new Vector3[moduleGridSize];
	}

	/// <summary>
	/// Copies into drawnField the cells whose painted vector changed since the last call. No arrows
	/// are drawn: the engine stand-in draws nothing.
	/// </summary>
	public void UpdateSubmeshes() {
		for (int i = 0; i < forceVectorField.Length; i++) {
			if (forceVectorField[i] != drawnField[i]) {
				drawnField[i] = forceVectorField[i];
			}
		}
	}

	/// <summary>Clears every painted field cell (the script command CLEARALLFIELDS).</summary>
	public void Reset() {
		for (int i = 0; i < forceVectorField.Length; i++) {
			forceVectorField[i] = Vector3.zero;
		}
	}

	public void WriteData(TagCompound baseTag) {
		TagCompound saveData = new TagCompound();
		saveData.Add("f", new TagVector3Array(forceVectorField));
		baseTag.Add("Fields", saveData);
	}

	public void ReadData(TagCompound baseTag) {
		// Maps saved without fields keep an empty field.
		if (!baseTag.Contains("Fields")) {
			Reset();
			return;
		}
		Vector3[] saved = (Vector3[])baseTag["Fields"]["f"];
		for (int i = 0; i < forceVectorField.Length && i < saved.Length; i++) {
			forceVectorField[i] = saved[i];
		}
	}
}
