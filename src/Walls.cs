/*
 * Owns the wall grid and one mesh holding a fixed pool of 16000 quads. Awake allocates both.
 * CreateWall pops a free quad index and builds a Wall, which writes its quad into the shared
 * arrays and enters itself in wallGrid, while Wall.DestroyWall pushes the index back. Changes to
 * vertices and colours reach the mesh only when UpdateMesh is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Walls : MonoBehaviour {
	public static Walls instance;

	[System.NonSerialized]
	public Wall[] wallGrid;

	[System.NonSerialized]
	public Stack<int> quadStack = new Stack<int>();

	private float uvwidth = 1;
	private float uvheight = 1;

	private int updateCount;

	private Camera mainCamera;
	private Mesh lmesh;

	public Color startColor = new Color(1, 1, 1);
	public Color endColor = new Color(1, 1, 1);

	private float uvx;
	private float uvy;

	private Vector3[] vs;
	private int[] ts;
	private Vector2[] uv;
	private Color32[] colors;

	void Awake() {
		instance = this;
		mainCamera = Camera.main;

		int gridSize = GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT;
		wallGrid = new Wall[gridSize];

		lmesh = new Mesh();

		CreateQuads(16000);
	}

	public void ClearWalls() {
		for (int i = 0; i < wallGrid.Length; i++) {
			Wall c = wallGrid[i];
			if (c != null) {
				c.DestroyWall();
			}
		}
	}

	/// <summary>
	/// Returns null when the cell already holds a wall or the pool is empty. The centre lies half a
	/// cell in from the cell's corner, so cell (2,3) is centred at (2.5, 3.5) in units of
	/// GRID_SIZE.
	/// </summary>
	public Wall CreateWall(int gx, int gy) {
		if (wallGrid[gx + gy * GameSpace.GRID_WIDTH] == null) {
			int num = PopQuad();
			if (num >= 0) {
				return new Wall(this, num, new Vector3(gx*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF, gy*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF, 0), uv, ts, vs, colors);
			}
		}
		return null;
	}

	public void DeleteWall(int gx, int gy) {
		Wall c = wallGrid[gx + gy * GameSpace.GRID_WIDTH];
		if (c != null) {
			c.DestroyWall();
		}
	}

	/// <summary>
	/// A return of -1 means the pool is empty.
	/// </summary>
	public int PopQuad() {
		if (quadStack.Count > 0) {
			return quadStack.Pop();
		}
		return -1;
	}

	public void PushQuad(int i) {
		quadStack.Push(i);
	}

	private void CreateQuads(int count) {
		uv = new Vector2[4*count];
		ts = new int[6*count];
		vs = new Vector3[4*count];
		colors = new Color32[4*count];

		for (int i = 0; i < count; i++) {
			// Pushing count-i-1 leaves index 0 on top, so quads are handed out in the order 0, 1,
			// 2 and so on.
			quadStack.Push(count-i-1);

			uv[i*4] = new Vector2(0, 0);
			uv[i*4+1] = new Vector2(1, 0);			
			uv[i*4+2] = new Vector2(1, 1);
			uv[i*4+3] = new Vector2(0, 1);

			ts[i*6] = i*4;
			ts[i*6+1] = i*4+2;
			ts[i*6+2] = i*4+1;

			ts[i*6+3] = i*4+2;
			ts[i*6+4] = i*4;
			ts[i*6+5] = i*4+3;

			// Unused quads sit as thin rectangles near x = -10000, outside the grid.
			vs[i*4] = new Vector3(-10000, 0, 0);
			vs[i*4+1] = new Vector3(-9999, 0, 0);
			vs[i*4+2] = new Vector3(-9999, 10, 0);
			vs[i*4+3] = new Vector3(-10000, 10, 0);
		}
		
		lmesh.vertices = vs;
		lmesh.uv = uv;
		lmesh.triangles = ts;
		lmesh.colors32 = colors;
		lmesh.RecalculateBounds();
		this.GetComponent<MeshFilter>().mesh = lmesh;
	}

	/// <summary>
	/// Only vertices and colours are reassigned here. The uv and triangle data are set once in
	/// CreateQuads, and Wall.Init writes the same values again.
	/// </summary>
	public void UpdateMesh() {
		lmesh.vertices = vs;
		lmesh.colors32 = colors;
		lmesh.RecalculateBounds();
	}
}
