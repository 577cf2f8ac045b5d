/*
 * Draws the link a pack travels along as a quad mesh between two points, and measures its length.
 * In NORMAL mode both ends follow startUnit and endUnit. In HALF the start is the fixed
 * startX/startY and the end follows endUnit. In FULL both ends are fixed coordinates. Update
 * rebuilds the vertices only when an end point or a color has changed since the last rebuild.
 * GetDistance returns the straight-line length that Pack uses to decide arrival. Alpha comes from
 * visibleCounter, which ShowPath or movement sets and Update counts down.
 */
using UnityEngine;
using System;

public class PackPath : MonoBehaviour {

	private Mesh lmesh;

	[NonSerialized]
	public IPackSource startUnit;
	[NonSerialized]
	public IPackReceiver endUnit;

	[NonSerialized]
	public Color startColor = new Color(1f, 1f, 1f, 0.3f);
	Color lastStartColor = new Color(1f, 1f, 1f, 0.3f);
	[NonSerialized]
	public Color endColor = new Color(0.05f, 0.15f, 1f, 0.4f);
	/// <summary>
	/// Starts out different from endColor, so in HALF and FULL mode the first Update sees a color
	/// change and builds the mesh.
	/// </summary>
	Color lastEndColor = new Color(1f, 1f, 1f, 0.3f);

	private const float WIDTH = 3f;

	private const float ATLAS_WIDTH = 128f;
	private const float ATLAS_HEIGHT = 11f;
	/// <summary>
	/// UVs pick a strip 14 texels wide, starting at texel 1 of the 128-wide atlas, at full height.
	/// </summary>
	private float uvx = 1f / ATLAS_WIDTH;
	private float uvy = 0f;
	private float uvwidth = 14f/ATLAS_WIDTH;
	private float uvheight = 1f;

	[NonSerialized]
	public float zBias = 0.01f;

	[NonSerialized]
	public bool visible = true;

	[NonSerialized]
	public MODE mode = MODE.NORMAL;
	[NonSerialized]
	public float startX;
	[NonSerialized]
	public float startY;
	[NonSerialized]
	public float endX;
	[NonSerialized]
	public float endY;

	[NonSerialized]
	public bool dead = false;

	/// <summary>
	/// The cached coordinates start at -1, so the first comparison with real positions triggers a
	/// build unless an end sits exactly at -1.
	/// </summary>
	float lastStartUnitX = -1f;
	float lastStartUnitY = -1f;
	float lastEndUnitX = -1f;
	float lastEndUnitY = -1f;

	int visibleCounter = 0;

	/// <summary>
	/// Counted in Update calls, so a shown path fades from full alpha to zero over 30 updates.
	/// </summary>
	int MAX_VISIBLE_TIME = 30;

	[NonSerialized]
	public bool showOnMove = false;

	Vector3 sup;
	Vector3 eup;

	public enum MODE {NORMAL, HALF, FULL};

	public PackPath() {
	}

	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
		// No mesh is made when visible is false. SetPositions also checks visible, so lmesh is
		// never used in that case.
		if(visible) {
			lmesh = new Mesh();
			Vector3[] vertices = new Vector3[4];
			
			lmesh.vertices = vertices;
			
			Color[] colors = new Color[4];
			lmesh.colors = colors;
			
			Vector2[] uv = new Vector2[4];
			uv[0] = new Vector2(uvx, uvy + uvheight);
			uv[1] = new Vector2(uvx, uvy);
			uv[2] = new Vector2(uvx + uvwidth, uvy + uvheight);
			uv[3] = new Vector2(uvx + uvwidth, uvy);
			lmesh.uv = uv;

			// Two triangles, 0-1-2 and 1-3-2, cover the quad. Vertices 0 and 1 are on the start
			// side and 2 and 3 on the end side.
			int[] triangles = new int[6];
			triangles[0] = 0;
			triangles[1] = 1;
			triangles[2] = 2;
			triangles[3] = 1;
			triangles[4] = 3;
			triangles[5] = 2;
			
			lmesh.triangles = triangles;
			GetComponent<MeshFilter>().sharedMesh = lmesh;
		}
	}

	void Update() {
		try {
			if (visible && !dead) {
				if (mode == MODE.HALF) {
					if ((endUnit != null &&
						(endUnit.GetPosition ().x != lastEndUnitX || endUnit.GetPosition ().y != lastEndUnitY ||
						startX != lastStartUnitX || startY != lastStartUnitY)) ||
						(lastStartColor != startColor || lastEndColor != endColor)) {
						lastStartColor = startColor;
						lastEndColor = endColor;
						lastStartUnitX = startX;
						lastStartUnitY = startY;
						lastEndUnitX = endUnit.GetPosition ().x;
						lastEndUnitY = endUnit.GetPosition ().y;
						SetPositions (new Vector3 (startX, startY, zBias), endUnit.GetPosition () + new Vector3(0, 0, zBias), WIDTH);
					}
				} else if (mode == MODE.FULL) {
					if (endX != lastEndUnitX || endY != lastEndUnitY || startX != lastStartUnitX || startY != lastStartUnitY ||
						lastStartColor != startColor || lastEndColor != endColor) {
						lastStartColor = startColor;
						lastEndColor = endColor;
						lastStartUnitX = startX;
						lastStartUnitY = startY;
						lastEndUnitX = endX;
						lastEndUnitY = endY;
						SetPositions (new Vector3 (startX, startY, zBias), new Vector3 (endX, endY, zBias), WIDTH);
					}
				} else {
					// Positions are sampled only while both ends exist and the end isn't dead.
					// Otherwise sup and eup keep their last values, and movement causes no
					// rebuild.
					if (startUnit != null && endUnit != null && !endUnit.IsDead ()) {
						sup = startUnit.GetPosition ();
						eup = endUnit.GetPosition ();
					}
					// In NORMAL mode a moved end or a changed startColor triggers a rebuild; a
					// change to endColor alone does not.
					if ((startUnit != null && endUnit != null && (
						sup.x != lastStartUnitX || sup.y != lastStartUnitY || eup.x != lastEndUnitX || eup.y != lastEndUnitY)) ||
						lastStartColor != startColor) {

						lastStartColor = startColor;
						lastEndColor = endColor;
						lastStartUnitX = sup.x;
						lastStartUnitY = sup.y;
						lastEndUnitX = eup.x;
						lastEndUnitY = eup.y;

						// With showOnMove set, any movement of an end restores full visibility.
						if (showOnMove) {
							visibleCounter = MAX_VISIBLE_TIME;
						}
						SetPositions (startUnit.GetPosition () + new Vector3(0, 0, zBias), endUnit.GetPosition () + new Vector3(0, 0, zBias), WIDTH);
					}
				}
			}
		} catch(Exception e) {
			// Any exception during the update logs the cached coordinates and tears the path down.
			Debug.Log ("ex: " + lastStartUnitX + " " + lastStartUnitY + " " + lastEndUnitX + " " + lastEndUnitY + " " + e.Message + " " + e.StackTrace);
			DestroyPath ();
		}

		// Fading runs on every update while the counter is positive, even when the mesh wasn't
		// rebuilt. At zero the colors keep their last alpha.
		if(visibleCounter > 0) {
			visibleCounter --;
			UpdateColors ();
		}
	}

	public void ShowPath() {
		visibleCounter = MAX_VISIBLE_TIME;
	}

	private void SetPositions(Vector3 s, Vector3 e, float w) {
		if(visible) {
			// Each side is offset by half the width along the perpendicular (v.y, -v.x). For a
			// line from (0,0) to (10,0) with width 3, v is (1,0) and vertex 0 lands at (0,-1.5).
			// If the ends coincide, Unity's Normalize yields a zero vector and the quad collapses.
			w = w/2;
			Vector3 v = new Vector3(e.x, e.y, 0) - new Vector3(s.x, s.y, 0);
			v.Normalize ();
			Vector3[] vertices = lmesh.vertices;
		
			float bias = 0.1f;
			vertices [0] = new Vector3 (s.x + v.y * w, s.y - v.x * w, s.z + bias);
			vertices [1] = new Vector3 (s.x - v.y * w, s.y + v.x * w, s.z + bias);
			vertices [2] = new Vector3 (e.x + v.y * w, e.y - v.x * w, e.z + bias);
			vertices [3] = new Vector3 (e.x - v.y * w, e.y + v.x * w, e.z + bias);
			lmesh.vertices = vertices;
		
			UpdateColors ();
			lmesh.RecalculateBounds ();
		}
	}
	
	private void UpdateColors() {
		// A counter of 15 out of 30 gives alpha 0.5 at both ends.
		float alphaRatio = ((float)visibleCounter)/((float)MAX_VISIBLE_TIME);
		Color sc = new Color (startColor.r, startColor.g, startColor.b,  alphaRatio);
		Color ec = new Color (endColor.r, endColor.g, endColor.b,  alphaRatio);
		
		Color[] colors = lmesh.colors;
		colors[0] = sc;
		colors[1] = sc;
		colors[2] = ec;
		colors[3] = ec;
		lmesh.colors = colors;
	}
	
	public float GetDistance() {
		float dx, dy;

		// HALF and NORMAL read endUnit's position, so they need a non-null endUnit.
		if (mode == MODE.HALF) {
			dx = endUnit.GetPosition ().x - startX;
			dy = endUnit.GetPosition ().y - startY;
		} else if (mode == MODE.FULL) {
			dx = endX - startX;
			dy = endY - startY;
		} else {
			dx = endUnit.GetPosition ().x - startUnit.GetPosition ().x;
			dy = endUnit.GetPosition ().y - startUnit.GetPosition ().y;
		}

		return Mathf.Sqrt (dx * dx + dy * dy);
	}
	
	public float GetPathDistance() {
		float distance = GetDistance();
		return distance;
	}

	public void DestroyPath() {
		// The dead flag makes repeated calls do nothing and stops Update. Only NORMAL paths remove
		// themselves from their endpoints' lists, and the mesh from Start is destroyed along with
		// the object.
		if (!dead) {
			dead = true;
			if (mode == MODE.NORMAL) {
				startUnit.RemovePath (this);
				endUnit.RemovePath (this);
			}
			MeshFilter meshFilter = GetComponent<MeshFilter> ();
			if (meshFilter != null) {
				Destroy (meshFilter.sharedMesh);
			}
			Destroy (gameObject);
		}
	}

	public override string ToString ()
	{
		return string.Format ("[PackPath] {0} -> {1}", startUnit, endUnit);
	}
}
