/*
 * Draws a semi-transparent strip from a pack source to a ship ghost display as a four-vertex quad
 * mesh. Start builds the mesh once. Update moves its vertices only when an endpoint moves or the
 * ghost's invisibility changes, and it collapses the strip onto the start point while the ghost is
 * hidden. DestroyPath unhooks it from both ends and frees the mesh and game object, and any
 * exception in Update also ends there.
 */
using UnityEngine;

public class ShipGhostPath : MonoBehaviour {
	[System.NonSerialized]
	public Color startColor = new Color(1f, 1f, 1f, .3f);
	[System.NonSerialized]
	public Color endColor = new Color(1f, 1f, 1f, .3f);
	[System.NonSerialized]
	public float zBias = 0.01f;
	private const float WIDTH = 2.0f;

	[System.NonSerialized]
	public IPackSource startUnit;

	[System.NonSerialized]
	public ShipGhostDisplay endUnit;
	private Mesh lmesh;
	/// <summary>
	/// Endpoints last drawn; Update redraws only when the current positions differ.
	/// </summary>
	float lastStartUnitX = -1, lastStartUnitY = -1, lastEndUnitX = -1, lastEndUnitY = -1;
	bool lastGhostHidden = false;

	[System.NonSerialized]
	public bool visible = true;

	[System.NonSerialized]
	public bool dead = false;

	/// <summary>
	/// UV rectangle in the texture atlas: it starts one 128th in and spans 14/128 of the width and
	/// the full height.
	/// </summary>
	float uvx = 1f / 128f, uvy = 0, uvwidth = 14f/128f, uvheight = 1f;
	const float ATLAS_WIDTH = 128, ATLAS_HEIGHT = 11;

	Vector3 sup, eup;

	// Use this for initialization
	void Awake () {
	
	}

	void Start() {
		if(visible) {
			lmesh = new Mesh();
			
			var vertices = new Vector3[4];
			lmesh.vertices = vertices;
			
			var colors = new Color[4];
			colors[0] = startColor;
			colors[1] = startColor;
			colors[2] = endColor;
			colors[3] = endColor;
			lmesh.colors = colors;
			
			// Vertices 0 and 1 sit at the start and 2 and 3 at the end; triangles (0,1,2) and
			// (1,3,2) cover the quad.
			var uvs = new Vector2[4];
			uvs[0] = new Vector2(uvx, uvy + uvheight);
			uvs[1] = new Vector2(uvx, uvy);
			uvs[2] = new Vector2(uvx + uvwidth, uvy + uvheight);
			uvs[3] = new Vector2(uvx + uvwidth, uvy);
			
			lmesh.uv = uvs;
			
			var triangles = new int[6];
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

	// Update is called once per frame
	void Update () {
		try {
		if(visible && !dead) {
			
			if(startUnit != null && endUnit != null) {
				sup = startUnit.GetPosition();
				eup = endUnit.GetPosition();
			}

			bool ghostHidden = endUnit.GetInvisible();

			if(startUnit != null && endUnit != null) {
				if(ghostHidden != lastGhostHidden || // fort invisibility updates
					sup.x != lastStartUnitX || sup.y != lastStartUnitY ||
				   eup.x != lastEndUnitX || eup.y != lastEndUnitY) {
					lastStartUnitX = sup.x;
					lastStartUnitY = sup.y;
					lastEndUnitX = eup.x;
					lastEndUnitY = eup.y;
					lastGhostHidden = ghostHidden;

					// A hidden ghost gets both endpoints at the start, giving a zero-length strip.
					if(ghostHidden) {
						SetPositions(startUnit.GetPosition() + new Vector3(0, 0, zBias),
						             startUnit.GetPosition() + new Vector3(0, 0, zBias), WIDTH);
					} else {
						SetPositions(startUnit.GetPosition() + new Vector3(0, 0, zBias),
						             endUnit.GetPosition() + new Vector3(0, 0, zBias), WIDTH);
					}
				}
			}
		}
		} catch(System.Exception ex) {
			Debug.Log ("ex: " + lastStartUnitX + " " + lastStartUnitY + " " + lastEndUnitX + " " + lastEndUnitY + " " + ex.Message + " " + ex.StackTrace);
			DestroyPath();
		}
	}

	/// <summary>
	/// Offsets each end by half the width along the perpendicular (a.y, -a.x): s (0,0), e (10,0), w
	/// 2 gives (0,-1), (0,1), (10,-1), (10,1). A zero-length segment normalizes to zero, so all
	/// four vertices coincide. It adds its own 0.1 depth offset on top of the caller's zBias.
	/// </summary>
	void SetPositions(Vector3 s, Vector3 e, float w)
	{
		if(visible) {
			w /= 2;
			Vector3 a = new Vector3(e.x, e.y, 0) - new Vector3(s.x, s.y, 0);
			a.Normalize();
			var vertices = lmesh.vertices;
			float z_bias = 0.1f;
			vertices[0] = new Vector3(s.x + a.y * w, s.y - a.x * w, s.z + z_bias);
			vertices[1] = new Vector3(s.x - a.y * w, s.y + a.x * w, s.z + z_bias);
			
			vertices[2] = new Vector3(e.x + a.y * w, e.y - a.x * w, e.z + z_bias);
			vertices[3] = new Vector3(e.x - a.y * w, e.y + a.x * w, e.z + z_bias);
			lmesh.vertices = vertices;
			lmesh.RecalculateBounds();
		}
	}

	/// <summary>
	/// The dead flag allows repeated calls, e.g. from Update's exception handler and from the
	/// source. The mesh made in Start is a separate object, so it is destroyed on its own.
	/// </summary>
	public void DestroyPath() {
		if(!dead) {
			dead = true;
			startUnit.RemoveShipGhostPath(this);
			endUnit.RemoveShipGhostPath(this);
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			if(meshFilter != null) {
				Destroy (meshFilter.sharedMesh);
			}
			Destroy (gameObject);
		}
	}

	public override string ToString() {
		return string.Format("[ShipGhostPath] {0} -> {1}",
		                     startUnit,
		                     endUnit);
	}
}
