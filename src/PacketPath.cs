/*
 * A path draws a textured quad between two points and serves as one link in the packet network. In
 * NORMAL mode both ends are receivers, HALF joins a fixed start point to an end receiver, and FULL
 * joins two fixed points. Update rebuilds the quad only when an endpoint or a color differs from
 * the values cached in the last* fields. GetOtherEnd and GetDistance give packets their next hop
 * and segment length. DestroyPath detaches the path from its receivers in NORMAL mode and frees
 * the mesh and the game object.
 */
using System;
using UnityEngine;

public class PacketPath : MonoBehaviour
{
	private const float WIDTH = 3f;
	
	/// <summary>
	/// The UV rectangle starts one pixel in, is 14 pixels wide and spans the full 11-pixel height
	/// of a 128 by 11 atlas, so uvx is 1/128 and uvwidth is 14/128; uvy is never assigned and stays
	/// 0.
	/// </summary>
	private const float ATLAS_WIDTH = 128f;
	private const float ATLAS_HEIGHT = 11f;
	private float uvx = 1f / ATLAS_WIDTH;
	private float uvy;
	private float uvwidth = 14f / ATLAS_WIDTH;
	private float uvheight = 11f / ATLAS_HEIGHT;
	
	private Mesh lmesh;
	
	[NonSerialized]
	public Color startColor = Color.white;
	[NonSerialized]
	public Color endColor = Color.white;
	[NonSerialized]
	public float zBias = 0.01f;
	
	[NonSerialized]
	public IPacketReceiver startUnit;
	[NonSerialized]
	public IPacketReceiver endUnit;
	[NonSerialized]
	public bool visible = true;
	
	private Color lastStartColor = Color.white;
	private Color lastEndColor = Color.white;
	/// <summary>
	/// The -1 starting values make the first Update rebuild the quad unless an endpoint lies
	/// exactly at -1.
	/// </summary>
	private float lastStartUnitX = -1f;
	private float lastStartUnitY = -1f;
	private float lastEndUnitX = -1f;
	private float lastEndUnitY = -1f;
	
	[NonSerialized]
	public MODE mode = MODE.NORMAL;
	[NonSerialized]
	public float startX, startY, endX, endY;
	
	[NonSerialized]
	public bool destroyed = false;
	
	private void Awake()
	{
	}
	
	private void Start()
	{
		if(visible) {
			lmesh = new Mesh();
			Vector3[] verts = new Vector3[4];
			lmesh.vertices = verts;
			Color[] cols = new Color[4];
			lmesh.colors = cols;
			Vector2[] uvs = new Vector2[4];
			uvs[0] = new Vector2(uvx, uvy + uvheight);
			uvs[1] = new Vector2(uvx, uvy);
			uvs[2] = new Vector2(uvx + uvwidth, uvy + uvheight);
			uvs[3] = new Vector2(uvx + uvwidth, uvy);
			lmesh.uv = uvs;
			// Triangles 0-1-2 and 1-3-2 form the quad, with vertices 0 and 1 at the start point
			// and 2 and 3 at the end point.
			int[] tris = new int[6] {0, 1, 2, 1, 3, 2};
			lmesh.triangles = tris;
			
			GetComponent<MeshFilter>().sharedMesh = lmesh;
		}
	}
	
	/// <summary>
	/// As fields, these keep the last read receiver positions, so a color-only redraw in NORMAL
	/// mode uses them when a unit is null.
	/// </summary>
	Vector3 sup, eup;
	private void Update()
	{
		if(visible) {
			if(mode == MODE.HALF) {
				if((endUnit != null && (endUnit.GetPosition().x != lastEndUnitX || endUnit.GetPosition().y != lastEndUnitY ||
				   startX != lastStartUnitX || startY != lastStartUnitY)) ||
				   lastStartColor != startColor || lastEndColor != endColor) {
					
					lastStartColor = startColor;
					lastEndColor = endColor;
					lastStartUnitX = startX;
					lastStartUnitY = startY;
					lastEndUnitX = endUnit.GetPosition().x;
					lastEndUnitY = endUnit.GetPosition().y;
					
					SetPositions(new Vector3(startX, startY, zBias), endUnit.GetPosition() + new Vector3(0f, 0f, zBias), WIDTH);
				}
			} else if(mode == MODE.FULL) {
				if(endX != lastEndUnitX || endY != lastEndUnitY ||
				   startX != lastStartUnitX || startY != lastStartUnitY || lastStartColor != startColor || lastEndColor != endColor) {
					
					lastStartColor = startColor;
					lastEndColor = endColor;
					lastStartUnitX = startX;
					lastStartUnitY = startY;
					lastEndUnitX = endX;
					lastEndUnitY = endY;
					
					SetPositions(new Vector3(startX, startY, zBias), new Vector3(endX, endY, zBias), WIDTH);
				}
			} else {
				if(startUnit != null && endUnit != null) {
					sup = startUnit.GetPosition();
					eup = endUnit.GetPosition();
				}
				// In NORMAL mode a change to endColor alone does not trigger a rebuild; it is
				// applied on the next position or startColor change.
				if((startUnit != null && endUnit != null && (sup.x != lastStartUnitX || sup.y != lastStartUnitY || eup.x != lastEndUnitX || eup.y != lastEndUnitY)) ||
					lastStartColor != startColor
				) {
					lastStartColor = startColor;
					lastEndColor = endColor;
					lastStartUnitX = sup.x;
					lastStartUnitY = sup.y;
					lastEndUnitX = eup.x;
					lastEndUnitY = eup.y;
					
					SetPositions(sup + new Vector3(0f, 0f, zBias), eup + new Vector3(0f, 0f, zBias), WIDTH);
				}
			}
		}
	}
	
	private void SetPositions(Vector3 s, Vector3 e, float w)
	{
		if(visible) {
			// The width is halved and applied along the perpendicular (diff.y, -diff.x) of the
			// flattened direction. For s=(0,0), e=(10,0) and width 3 the corners are (0,-1.5),
			// (0,1.5), (10,-1.5) and (10,1.5).
			w /= 2f;
			Vector3 diff = new Vector3(e.x, e.y, 0f) - new Vector3(s.x, s.y, 0f);
			diff.Normalize();
			Vector3[] verts = lmesh.vertices;
			// This extra z offset is added on top of zBias for every vertex.
			float offset = 0.1f;
			verts[0] = new Vector3(s.x + diff.y * w, s.y - diff.x * w, s.z + offset);
			verts[1] = new Vector3(s.x - diff.y * w, s.y + diff.x * w, s.z + offset);
			verts[2] = new Vector3(e.x + diff.y * w, e.y - diff.x * w, e.z + offset);
			verts[3] = new Vector3(e.x - diff.y * w, e.y + diff.x * w, e.z + offset);
			lmesh.vertices = verts;
			Color[] cols = lmesh.colors;
			cols[0] = startColor;
			cols[1] = startColor;
			cols[2] = endColor;
			cols[3] = endColor;
			lmesh.colors = cols;
			lmesh.RecalculateBounds();
		}
	}
	
	/// <summary>
	/// HALF returns endUnit whatever unit is passed, and FULL returns null. NORMAL returns endUnit
	/// for startUnit and startUnit for any other unit, including one not on this path.
	/// </summary>
	public IPacketReceiver GetOtherEnd(IPacketReceiver unit)
	{
		if(mode == MODE.HALF)
			return endUnit;
		else if(mode == MODE.FULL)
			return null;
		
		if(unit == startUnit)
			return endUnit;
		return startUnit;
	}
	
	/// <summary>
	/// Gives the planar length with z ignored, read live, so it changes as units move; ends at
	/// (0,0) and (3,4) give 5.
	/// </summary>
	public float GetDistance()
	{
		float x, y;
		if(mode == MODE.HALF)
		{
			x = endUnit.GetPosition().x - startX;
			y = endUnit.GetPosition().y - startY;
		} else if(mode == MODE.FULL) {
			x = endX - startX;
			y = endY - startY;
		} else {
			x = endUnit.GetPosition().x - startUnit.GetPosition().x;
			y = endUnit.GetPosition().y - startUnit.GetPosition().y;
		}
		return Mathf.Sqrt(x * x + y * y);
	}
	
	public float GetPathDistance()
	{
		float xx = GetDistance();
		return xx;
	}
	
	public void DestroyPath()
	{
		// Set first, so packets on this path see it in their GameUpdate and destroy themselves.
		destroyed = true;
		
		if(mode == MODE.NORMAL) {
			startUnit.RemovePath(this);
			endUnit.RemovePath(this);
		}
		MeshFilter mf = GetComponent<MeshFilter>();
		// The mesh built in Start is destroyed explicitly, because destroying the game object does
		// not free a Mesh created in code.
		if(mf != null)
			UnityEngine.Object.Destroy(mf.sharedMesh);
		UnityEngine.Object.Destroy(this.gameObject);
	}
	
	public override string ToString()
	{
		return string.Format ("[PacketPath] {0} -> {1}", startUnit, endUnit);
	}
	
	public enum MODE
	{
		NORMAL, HALF, FULL
	};
}
