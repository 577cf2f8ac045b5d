/*
 * Draws a particle beam as one tapered quad whose mesh is built once in Awake and reshaped by
 * SetPositions. The start of the beam is its full width and the end a quarter of it. Start
 * vertices pulse between light and full blue, and end vertices take endColor. The enabled property
 * also toggles the Renderer, so hiding the beam needs no other call.
 */
using UnityEngine;

public class ParticleBeamLineManager : MonoBehaviour
{
	private const float ATLAS_WIDTH = 128f;
	private const float ATLAS_HEIGHT = 11f;

	/// <summary>
	/// Texture region: atlas columns 18 to 32 out of 128 across the full height.
	/// </summary>
	private float uvx = 18f / ATLAS_WIDTH;
	private float uvy = 0f;
	private float uvwidth = 14f / ATLAS_WIDTH;
	private float uvheight = 1f;

	private Mesh lmesh;
	[System.NonSerialized]
	private Color startColor = new Color(0.5f, 0.5f, 1.0f);
	[System.NonSerialized]
	public Color endColor = Color.red;

	private int setCount;

	private float lastW = -1;


	private float colorChange = 0.5f;
	private float colorChangeDelta = 0.1f;

	private bool _enabled;
	
	private Vector3 lastS;
	private Vector3 lastE;
	public bool enabled {
		get {
			return _enabled;
		} set {
			GetComponent<Renderer>().enabled = value;
			_enabled = value;
		}
	}

	void Awake ()
	{
		lmesh = new Mesh ();

		Vector3[] meshVertices = new Vector3[4];
		lmesh.vertices = meshVertices;

		Color[] meshColors = new Color[4];
		lmesh.colors = meshColors;

		Vector2[] meshUVs = new Vector2[4];
		meshUVs [0] = new Vector2 (uvx, uvy + uvheight);
		meshUVs [1] = new Vector2 (uvx, uvy);
		meshUVs [2] = new Vector2 (uvx + uvwidth, uvy + uvheight);
		meshUVs [3] = new Vector2 (uvx + uvwidth, uvy);
		lmesh.uv = meshUVs;

		// Two triangles, (0,1,2) and (1,3,2), cover the quad formed by the start pair 0,1 and the
		// end pair 2,3.
		int[] meshTriangles = new int[6];

		meshTriangles [0] = 0;
		meshTriangles [1] = 1;
		meshTriangles [2] = 2;
		meshTriangles [3] = 1;
		meshTriangles [4] = 3;
		meshTriangles [5] = 2;
		lmesh.triangles = meshTriangles;

		GetComponent<MeshFilter> ().sharedMesh = lmesh;
	}

	public void SetPositions (Vector3 s, Vector3 e, float w)
	{
		// Unchanged inputs leave the mesh, and also the colour pulse, untouched, so the pulse
		// advances only on calls whose positions or width change.
		if (w == lastW && s == lastS && e == lastE) {
			return;
		}

		lastW = w;
		lastS = s;
		lastE = e;

		// The offsets (dy,-dx) and (-dy,dx) are perpendicular to the line in the XY plane. With
		// w=2 the half-width is 1, so the start is 2 units wide and the end 0.5.
		w /= 2.0f;

		Vector3 dirLine = new Vector3 (e.x, e.y, 0f) - new Vector3 (s.x, s.y, 0f);
		dirLine.Normalize ();

		Vector3[] verts = lmesh.vertices;
		verts [0] = new Vector3 (s.x + dirLine.y * w, s.y - dirLine.x * w, s.z);
		verts [1] = new Vector3 (s.x - dirLine.y * w, s.y + dirLine.x * w, s.z);
		verts [2] = new Vector3 (e.x + dirLine.y * (w / 4f), e.y - dirLine.x * (w / 4f), e.z);
		verts [3] = new Vector3 (e.x - dirLine.y * (w / 4f), e.y + dirLine.x * (w / 4f), e.z);
		lmesh.vertices = verts;

		Color[] meshColors = lmesh.colors;

		// Red and green step by 0.1 between 0.5 and 1, and the step flips sign at each bound.
		Color c = new Color (colorChange, colorChange, 1f);
		colorChange += colorChangeDelta;
		if (colorChange > 1f) {
			colorChange = 1f;
			colorChangeDelta = -colorChangeDelta;
		} else if (colorChange < 0.5f) {
			colorChange = 0.5f;
			colorChangeDelta = -colorChangeDelta;
		}

		meshColors [0] = c;
		meshColors [1] = c;
		meshColors [2] = endColor;
		meshColors [3] = endColor;
		lmesh.colors = meshColors;

		lmesh.RecalculateBounds ();

		setCount++;
	}
}
