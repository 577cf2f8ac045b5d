using UnityEngine;
using System;

/// <summary>
/// Draws one 126x126 block of the plasma (terrain) grid as a single mesh of one quad per cell.
/// Plasma keeps 16 of these as children PlasmaSubmesh0..15 and places each at its block's origin,
/// so quad positions are local to the block.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class PlasmaSubmesh : MonoBehaviour {
	public const int width = 126;
	public const int height = 126;

	/// <summary>
	/// The texture holds two cell tiles side by side: whole plasma on the left half, cracked
	/// (decaying) plasma on the right half.
	/// </summary>
	const float tileU = 0.5f;

	static readonly Color32 blueColor = new Color32(64, 140, 255, 255);
	static readonly Color32 redColor = new Color32(255, 80, 50, 255);

	Mesh lmesh;
	Vector3[] vs;
	int[] ts;
	Vector2[] uv;
	Color32[] colors;

	[NonSerialized]
	public bool dirty = false;

	void Awake() {
		lmesh = new Mesh();
		CreateQuads(width * height);
	}

	/// <summary>
	/// Every quad starts parked off-screen, so cells without plasma draw nothing.
	/// </summary>
	void CreateQuads(int count) {
		uv = new Vector2[4 * count];
		ts = new int[6 * count];
		vs = new Vector3[4 * count];
		colors = new Color32[4 * count];

		for (int i = 0; i < count; i++) {
			ts[i * 6] = i * 4;
			ts[i * 6 + 1] = i * 4 + 2;
			ts[i * 6 + 2] = i * 4 + 1;
			ts[i * 6 + 3] = i * 4 + 2;
			ts[i * 6 + 4] = i * 4;
			ts[i * 6 + 5] = i * 4 + 3;
			ParkQuad(i);
		}

		lmesh.vertices = vs;
		lmesh.uv = uv;
		lmesh.triangles = ts;
		lmesh.colors32 = colors;
		// Explicit bounds over the whole block, as the parked quads would stretch computed ones.
		lmesh.bounds = new Bounds(new Vector3((float)(width * GameSpace.GRID_SIZE / 2), (float)(height * GameSpace.GRID_SIZE / 2), 0f),
							 new Vector3((float)(width * GameSpace.GRID_SIZE), (float)(height * GameSpace.GRID_SIZE), 0f));

		GetComponent<MeshFilter>().mesh = lmesh;
	}

	void ParkQuad(int cell) {
		vs[cell * 4] = new Vector3(-10000, 0, 0);
		vs[cell * 4 + 1] = new Vector3(-9999, 0, 0);
		vs[cell * 4 + 2] = new Vector3(-9999, 10, 0);
		vs[cell * 4 + 3] = new Vector3(-10000, 10, 0);
	}

	/// <summary>
	/// Writes one cell into the arrays; UpdateMesh pushes them to the mesh. terrain 0 is no
	/// plasma, 1..10 the player's (blue), above 10 the enemy's (red). terrainDecay counts up to the
	/// side's decay maximum: the cell fades and shows the cracked tile as it decays.
	/// </summary>
	public void SetQuadNEW(int localX, int localY, int terrain, int terrainDecay) {
		dirty = true;
		int cell = localX + localY * width;

		if (terrain == 0) {
			ParkQuad(cell);
			return;
		}

		float x = localX * GameSpace.GRID_SIZE;
		float y = localY * GameSpace.GRID_SIZE;
		vs[cell * 4] = new Vector3(x, y);
		vs[cell * 4 + 1] = new Vector3(x + GameSpace.GRID_SIZE, y);
		vs[cell * 4 + 2] = new Vector3(x + GameSpace.GRID_SIZE, y + GameSpace.GRID_SIZE);
		vs[cell * 4 + 3] = new Vector3(x, y + GameSpace.GRID_SIZE);

		bool red = terrain > 10;
		int decayMax = 120;
		if (Plasma.instance != null) {
			decayMax = red ? Plasma.instance.RED_DECAY_MAX : Plasma.instance.BLUE_DECAY_MAX;
		}

		float u = terrainDecay > 0 ? tileU : 0f;
		uv[cell * 4] = new Vector2(u, 0);
		uv[cell * 4 + 1] = new Vector2(u + tileU, 0);
		uv[cell * 4 + 2] = new Vector2(u + tileU, 1);
		uv[cell * 4 + 3] = new Vector2(u, 1);

		// Alpha goes from 255 when whole down to a quarter at the decay maximum, so fully decayed
		// plasma still shows faintly.
		Color32 c = red ? redColor : blueColor;
		float decayed = decayMax > 0 ? Mathf.Clamp01((float)terrainDecay / (float)decayMax) : 0f;
		c.a = (byte)(255 - (int)(decayed * 191));
		colors[cell * 4] = c;
		colors[cell * 4 + 1] = c;
		colors[cell * 4 + 2] = c;
		colors[cell * 4 + 3] = c;
	}

	/// <summary>
	/// Older form: plasma is the terrain value of the cell; power and barrier are not drawn.
	/// </summary>
	public void SetQuad(int localX, int localY, int plasma, int power, int barrier) {
		SetQuadNEW(localX, localY, plasma, 0);
	}

	/// <summary>
	/// Copies the arrays to the mesh only after a change; the quad layout never changes.
	/// </summary>
	public void UpdateMesh() {
		if (dirty) {
			lmesh.vertices = vs;
			lmesh.uv = uv;
			lmesh.colors32 = colors;
		}
		dirty = false;
	}
}
