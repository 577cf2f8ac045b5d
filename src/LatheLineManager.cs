/*
 * Draws a beam as one four-vertex quad from a start point to an end point, tapering from a wide
 * start to a narrow end and shaded from startColor to endColor. A particle stream runs along the
 * beam, with a glow near its start. Awake builds the fixed quad layout, and each SetPositions call
 * rewrites vertices and colors and restarts both particle systems. Setting enabled to false hides
 * the renderer and stops and deactivates both systems, while only SetPositions activates them
 * again.
 */
using UnityEngine;
using System;

[RequireComponent (typeof(MeshFilter))]
public class LatheLineManager : MonoBehaviour {
	private const float ATLAS_WIDTH = 128f;
	private const float ATLAS_HEIGHT = 11f;
	private float uvy;
	float uvx = 9f / 64f;
	float uvwidth = 7f / 64f;
	float uvheight = 11f / 11f;
	
	[NonSerialized]
	public Vector3 startPosition;
	[NonSerialized]
	public Vector3 endPosition;
	[NonSerialized]
	public Color startColor = new Color(64f, 64f, 255f);
	[NonSerialized]
	public Color endColor = Color.red;
	
	Mesh lmesh;
	
    public ParticleSystem particleSystem;
	public ParticleSystem barrelGlowParticleSystem;
	int setCount;
	Renderer rend;
	
	private bool _enabled;
	public bool enabled {
		get {
			return _enabled;
		}
		set {
			// The renderer's enabled flag is written only when it differs from the new value.
			if ((rend.enabled && !value) || (!rend.enabled && value)) {
				rend.enabled = value;
			}
			if (!value) {
                particleSystem.Stop();
				particleSystem.gameObject.SetActive(false);
				barrelGlowParticleSystem.Stop();
				barrelGlowParticleSystem.gameObject.SetActive(false);
			}
			_enabled = value;
		}
	}
	
	public void SetSort(string layerName, int order) {
		Renderer[] renders = GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renders) {
			r.sortingLayerName = layerName;
			r.sortingOrder = order;
		}
		particleSystem.gameObject.GetComponent<ParticleSystemManager>().SetSort(layerName, order);
		barrelGlowParticleSystem.gameObject.GetComponent<ParticleSystemManager>().SetSort(layerName, order);
	}
	
	void Awake () {
		lmesh = new Mesh();
		rend = GetComponent<Renderer>();
		Vector3[] vertices = new Vector3[4];
		lmesh.vertices = vertices;
		
		Color[] colors = new Color[4];
		lmesh.colors = colors;
		
		Vector2[] uv = new Vector2[4];
		// Vertices 0 and 1 form the start edge and 2 and 3 the end edge. The triangles are (0,1,2)
		// and (1,3,2).
		uv[0] = new Vector2(0,1);
		uv[1] = new Vector2(0,0);
		uv[2] = new Vector2(1,1);
		uv[3] = new Vector2(1,0);
		lmesh.uv = uv;
		
		int[] tris = new int[6];
		tris[0] = 0;
		tris[1] = 1;
		tris[2] = 2;
		tris[3] = 1;
		tris[4] = 3;
		tris[5] = 2;
		lmesh.triangles = tris;

		GetComponent<MeshFilter>().sharedMesh = lmesh;
		
	}
	
	float lastStartWidth = -1;
	float lastW = -1;
	
	public void SetPositions(Vector3 s, Vector3 e, float startWidth, float w, float z) {
		// The start half-width is fixed at 1.5, and the end width is fixed at 0.01, which is
		// halved to 0.005 below.
		startWidth = 1.5f;
		w = 0.01f;

		startPosition = s;
		endPosition = e;
		
		lastStartWidth = startWidth;
		lastW = w;
		
		lastS = s;
		lastE = e;
		
		float angle = -Mathf.Atan2(endPosition.y - startPosition.y, endPosition.x - startPosition.x);
		particleSystem.transform.position = new Vector3(startPosition.x, startPosition.y, z);
		// The glow sits 7 units from the start along the beam direction and 0.06 nearer in z.
		barrelGlowParticleSystem.transform.position = new Vector3(startPosition.x, startPosition.y, z - .06f) + new Vector3(Mathf.Cos(-angle)*7, Mathf.Sin(-angle)*7, 0);
		particleSystem.transform.eulerAngles = new Vector3(angle * Mathf.Rad2Deg, 90, 0);
		float d = Mathf.Sqrt((endPosition.x - startPosition.x) * (endPosition.x - startPosition.x) + (endPosition.y - startPosition.y) * (endPosition.y - startPosition.y));
		// Particle lifetime grows with beam length; for example, a length of 250 gives 2.5.
		particleSystem.startLifetime = d / 100;
		// Calling Stop and then Play restarts emission on every call.
		particleSystem.Stop();
		particleSystem.Play();
		
		barrelGlowParticleSystem.Stop();
		barrelGlowParticleSystem.Play();
		if (!particleSystem.gameObject.activeSelf)
			particleSystem.gameObject.SetActive(true);
		if (!barrelGlowParticleSystem.gameObject.activeSelf)
			barrelGlowParticleSystem.gameObject.SetActive(true);
		
		w /= 2;
		
		Vector3 c = new Vector3(e.x, e.y, 0) - new Vector3(s.x, s.y, 0);
		c.Normalize();
		
		// Mesh.vertices returns a copy, so the edited array must be assigned back.
		Vector3[] vs = lmesh.vertices;
		// (c.y, -c.x) is perpendicular to the beam. For s=(0,0) and e=(10,0), the vertices are
		// (0,-1.5), (0,1.5), (10,-0.005) and (10,0.005).
		vs[0] = new Vector3(s.x + c.y * startWidth, s.y - c.x * startWidth, z);
		vs[1] = new Vector3(s.x - c.y * startWidth, s.y + c.x * startWidth, z);
		vs[2] = new Vector3(e.x + c.y * w, e.y - c.x * w, z); 
		vs[3] = new Vector3(e.x - c.y * w, e.y + c.x * w, z);
        
		lmesh.vertices = vs;
		
		// Set colors
		Color[] cs = lmesh.colors;
		cs[0] = startColor;
		cs[1] = startColor;
		cs[2] = endColor;
		cs[3] = endColor;
		lmesh.colors = cs;
		
		// Bounds are recalculated so that culling follows the new endpoints.
		lmesh.RecalculateBounds();
		
		setCount++;
	}
	
	Vector3 lastS;
	Vector3 lastE;
	
	public void DestroyLatheLine() {
		particleSystem.GetComponent<ParticleSystemManager>().DestroyParticleSystem();
		barrelGlowParticleSystem.GetComponent<ParticleSystemManager>().DestroyParticleSystem();
		Destroy(gameObject);
	}
}
