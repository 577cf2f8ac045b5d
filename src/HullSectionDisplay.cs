/*
 * Builds and keeps one mesh with a quad for each hull grid cell of the command module's ship plan.
 * Each quad's shape comes from the cell's hull type, and the mesh takes the plan's custom texture
 * and bump map. Init reads the grid size, applies the textures, then CreateQuadsOLD fills the
 * vertex, uv, triangle, color, normal and tangent arrays held in fields. SetQuadColor edits those
 * color arrays in place and sets dirty, and LateUpdate pushes uv and colors to the mesh once per
 * frame, only while dirty. CreateQuadsOLD must run before SetQuadColor or GetQuadColor, since they
 * index its arrays using the width it stores.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent (typeof(MeshFilter))]
public class HullSectionDisplay : MonoBehaviour {
	public CommandModule commandModule;
	
	Mesh lmesh;
	
	// Don't allocate these arrays each time
	Vector3[] vs;
	int[] ts;
	Vector2[] uv;
	Color32[] colors;
	Vector3[] normals;
	Vector4[] tangents;
	
	[NonSerialized]
	public int width;
	[NonSerialized]
	public int height;
	
	[NonSerialized]
	public bool dirty;

	void Awake () {
		// Created in Awake so that Init can fill it. A rebuild clears and reuses the same mesh.
		lmesh = new Mesh();
	}
	
	public void Init() {
		// These locals shadow the fields; CreateQuadsOLD copies them into the fields of the same
		// name.
		int width = commandModule.shipPlan.GetHullWidth();
		int height = commandModule.shipPlan.GetHullHeight();

		SetCustomTexture(commandModule.shipPlan.customTexture);
		SetCustomBumpMapTexture(commandModule.shipPlan.customBumpMapTexture);
		
		CreateQuadsOLD(width, height);
	}
	
	/// <summary>
	/// Returns false for null or empty data, when the cache gives no texture, or when an exception
	/// is caught and its stack trace logged. It returns true only after the main texture is
	/// assigned.
	/// </summary>
	private bool SetCustomTexture(byte[] data) {
		if (null == data) {
			return false;		
		}
		if (data.Length == 0) {
			return false;
		}
		
		try {
			Texture2D texture = TextureCache.GetCachedCustomTexture(data);
			if (null != texture) {
				GetComponent<Renderer>().material.mainTexture = texture;
			} else {
				return false;
			}

			return true;
		} catch (Exception e) {
			Debug.Log(e.StackTrace);
		}
		
		return false;
	}

	/// <summary>
	/// Same flow as SetCustomTexture, but the cached texture goes to the "_BumpMap" material
	/// property.
	/// </summary>
	private bool SetCustomBumpMapTexture(byte[] data) {
		if (null == data) {
			return false;		
		}
		if (data.Length == 0) {
			return false;
		}
		
		try {
			Texture2D texture = TextureCache.GetCachedCustomTexture(data);
			if (null != texture) {
				GetComponent<Renderer>().material.SetTexture("_BumpMap", texture);
			} else {
				return false;
			}

			return true;
		} catch (Exception e) {
			Debug.Log(e.StackTrace);
		}
		
		return false;
	}
	
	/// <summary>
	/// LateUpdate runs after every Update in a frame, so several SetQuadColor calls in one frame
	/// lead to a single mesh upload.
	/// </summary>
	void LateUpdate() {
		UpdateMesh();
	}
	
	/// <summary>
	/// Edges are checked only for hull types 1 and 11, and each exposed side adds its two endpoints
	/// in grid units. The border test comes first in each ||, so a neighbor lookup never indexes
	/// outside the grid.
	/// </summary>
	void GetExposedEdges(int cx, int cy, int hullType, List<Vector2> edges) {
		int gs = GameSpace.GRID_SIZE;
		
		edges = new List<Vector2>();
	
		//Add edges
		if (hullType == 1 || hullType == 11) {
			// top
			if (cy <= 0 || !HasTopEdge(commandModule.shipPlan.hullPlan[cx, cy - 1])) {
				edges.Add(new Vector2(cx * gs, cy * gs));
				edges.Add(new Vector2((cx + 1) * gs, cy * gs));
			}
			
			// right
			if (cx >= width - 1 || !HasLeftEdge(commandModule.shipPlan.hullPlan[cx + 1, cy])) {
				edges.Add(new Vector2((cx + 1) * gs, cy * gs));
				edges.Add(new Vector2((cx + 1) * gs, (cy + 1) * gs));
			}
			
			// bottom
			if (cy >= height - 1 || !HasBottomEdge(commandModule.shipPlan.hullPlan[cx, cy + 1])) {
				edges.Add(new Vector2(cx * gs, (cy + 1) * gs));
				edges.Add(new Vector2((cx + 1) * gs, (cy + 1) * gs));
			}
			// left
			if (cx <= 0 ||!HasRightEdge(commandModule.shipPlan.hullPlan[cx - 1, cy])) {
				edges.Add(new Vector2(cx * gs, cy * gs));
				edges.Add(new Vector2(cx * gs, (cy + 1) * gs));
			}
		}
	}
	
	/// <summary>
	/// Hull types 1 and 11 appear in all four edge predicates, and each other listed value over 10
	/// pairs with the value ten lower.
	/// </summary>
	bool HasTopEdge(int h) {
		return h == 1 || 
			h == 4 ||
			h == 5 ||
			h == 8 ||
			h == 11 ||
			h == 14 ||
			h == 15 ||
			h == 18;
	}
	
	bool HasBottomEdge(int h) {
		return h == 1 || 
			h == 2 ||
			h == 3 ||
			h == 6 ||
			h == 11 ||
			h == 12 ||
			h == 13 ||
			h == 16;
	}
	
	bool HasRightEdge(int h) {
		return h == 1 || 
			h == 3 ||
			h == 4 ||
			h == 7 ||
			h == 11 ||
			h == 13 ||
			h == 14 ||
			h == 17;
	}
	
	bool HasLeftEdge(int h) {
		return h == 1 || 
			h == 2 ||
			h == 5 ||
			h == 9 ||
			h == 11 ||
			h == 12 ||
			h == 15 ||
			h == 19;
	}
	
	/// <summary>
	/// Allocates four vertices and six triangle indices per cell; for example, a 5x3 grid gives 15
	/// quads, 60 vertices and 90 indices. Quad i maps to cell (i % width, i / width), so with width
	/// 5, i = 7 is cell (2, 1).
	/// </summary>
	void CreateQuadsOLD (int width, int height) {
		this.width = width;
		this.height = height;
		
		int quadCount = width * height;
		
		uv = new Vector2[4 * quadCount];
		ts = new int[6 * quadCount];
		vs = new Vector3[4 * quadCount];
		colors = new Color32[4 * quadCount];
		normals = new Vector3[4 * quadCount];
		tangents = new Vector4[4 * quadCount];
		
		// Default tint for every quad. The Color32 with alpha 64 passes through Color and is
		// stored back as Color32.
		Color c = new Color32(255, 255, 80, 64);
		// Places the command module's cell at -GRID_SIZEHALF on each axis, so the whole grid is
		// laid out relative to that cell.
		float startX = -commandModule.shipPlan.commandModuleX * GameSpace.GRID_SIZE - GameSpace.GRID_SIZEHALF;
		float startY = -commandModule.shipPlan.commandModuleY * GameSpace.GRID_SIZE - GameSpace.GRID_SIZEHALF;
		
		for (int i = 0; i < quadCount; i++) {
			int cellX = i % width;
			int cellY = i / width;
			int hullType = commandModule.shipPlan.hullPlan[cellX, cellY];
			
			uv[i * 4] = new Vector2(0,0);
			uv[i * 4 + 1] = new Vector2(0,0);
			uv[i * 4 + 2] = new Vector2(0,0);
			uv[i * 4 + 3] = new Vector2(0,0);

			// These four hull types split the quad along the corner 1 to 3 diagonal, with
			// triangles (1,0,3) and (3,2,1). Every other type splits along corners 0 to 2, with
			// triangles (0,2,1) and (2,0,3).
			if (hullType == 4 || hullType == 14 || 
				hullType == 2 || hullType == 12) {
				ts[i * 6] = i * 4 + 1;
				ts[i * 6 + 1] = i * 4;	
				ts[i * 6 + 2] = i * 4 + 3;
				
				ts[i * 6 + 3] = i * 4 + 3;
				ts[i * 6 + 4] = i * 4 + 2;
				ts[i * 6 + 5] = i * 4 + 1;
			} else {
				ts[i * 6] = i * 4;
				ts[i * 6 + 1] = i * 4 + 2;	
				ts[i * 6 + 2] = i * 4 + 1;
				
				ts[i * 6 + 3] = i * 4 + 2;
				ts[i * 6 + 4] = i * 4;
				ts[i * 6 + 5] = i * 4 + 3;
			}
			
			colors[i * 4] = c;
			colors[i * 4 + 1] = c;
			colors[i * 4 + 2] = c;
			colors[i * 4 + 3] = c;
			
			float cellPosX = startX + cellX * GameSpace.GRID_SIZE;
			float cellPosY = startY + cellY * GameSpace.GRID_SIZE;
			
			float tlx, tly, trx, tlt, brx, bry, blx, bly;
			// Corner offsets inside the cell depend on the hull type and fill vertices 0 to 3 in
			// the order returned.
			ShipGhostDisplay.GetCornersOfQuad(hullType, out tlx, out tly, 
										out trx, out tlt, 
										out brx, out bry, 
										out blx, out bly);

			float allWidth = width * GameSpace.GRID_SIZE;
			// The texture spans twice the grid height, and yFix moves types above 10 into the
			// upper half. For example, with height 4 and a cell at row 1 with tly 0, v is 1/8, or
			// 0.625 for a type above 10.
			float allHeight = height * GameSpace.GRID_SIZE * 2;

			float thisCellX = cellX * GameSpace.GRID_SIZE;
			float thisCellY = cellY * GameSpace.GRID_SIZE;
			
			float yFix = 0;
            if (hullType > 10)
            {
                yFix = 0.5f;
            }
			
			// Every vertex gets the same flat frame: the normal points to -z and the tangent runs
			// along +x with w = -1.
			normals[i * 4] = new Vector3(0, 0, -1);
			normals[i * 4 + 1] = new Vector3(0, 0, -1);
			normals[i * 4 + 2] = new Vector3(0, 0, -1);
			normals[i * 4 + 3] = new Vector3(0, 0, -1);
				
			tangents[i * 4] = new Vector4(1, 0, 0, -1);
			tangents[i * 4 + 1] = new Vector4(1, 0, 0, -1);
			tangents[i * 4 + 2] = new Vector4(1, 0, 0, -1);
			tangents[i * 4 + 3] = new Vector4(1, 0, 0, -1);
			
			uv[i * 4] = new Vector2((thisCellX + tlx) / allWidth, (thisCellY + tly) / allHeight + yFix);
			uv[i * 4 + 1] = new Vector2((thisCellX + trx) / allWidth, (thisCellY + tlt) / allHeight + yFix);
			uv[i * 4 + 2] = new Vector2((thisCellX + brx) / allWidth, (thisCellY + bry) / allHeight + yFix);
			uv[i * 4 + 3] = new Vector2((thisCellX + blx) / allWidth, (thisCellY + bly) / allHeight + yFix);
			
			vs[i * 4] = new Vector3(cellPosX + tlx, cellPosY + tly, 0);
			vs[i * 4 + 1] = new Vector3(cellPosX + trx, cellPosY + tlt, 0);
			vs[i * 4 + 2] = new Vector3(cellPosX + brx, cellPosY + bry, 0);
			vs[i * 4 + 3] = new Vector3(cellPosX + blx, cellPosY + bly, 0);
		}

		lmesh.Clear();
		lmesh.vertices = vs;
		lmesh.uv = uv;
		lmesh.triangles = ts;
		lmesh.colors32 = colors;
		lmesh.normals = normals;
		lmesh.tangents = tangents;
		// Bounds are set directly. The center is the middle of the grid, and each axis is padded
		// by one cell, with a z size of 0.
		lmesh.bounds = new Bounds(new Vector3(startX + (width * GameSpace.GRID_SIZE)/2, startY + (height * GameSpace.GRID_SIZE)/2, 0), new Vector3((width + 1) * GameSpace.GRID_SIZE, (height + 1) * GameSpace.GRID_SIZE, 0));
		
		GetComponent<MeshFilter>().mesh = lmesh;
	}
	
	/// <summary>
	/// i is the column and j the row. All four vertices get the same color, and the change shows
	/// only after the next UpdateMesh.
	/// </summary>
	public void SetQuadColor(int i, int j, Color32 c) {
		dirty = true;
		int index = i + j * width;
		
		colors[index * 4] = c;
		colors[index * 4 + 1] = c;
		colors[index * 4 + 2] = c;
		colors[index * 4 + 3] = c;		
	}
	
	/// <summary>
	/// Reads only the first vertex, because both writers keep all four vertex colors of a quad
	/// equal.
	/// </summary>
	public Color32 GetQuadColor(int i, int j) {
		int index = i + j * width;		
		return colors[index * 4];
	}
	
	public void UpdateMesh() {
		if (dirty) {
			lmesh.uv = uv;
			lmesh.colors32 = colors;
		}
		
		// Cleared even when nothing was pushed, so the next upload waits for another SetQuadColor.
		dirty = false;
	}
}
