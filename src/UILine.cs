/*
 * Builds a single quad mesh for a straight line segment. It samples a 14-pixel-wide column of a
 * 128×11 atlas and blends vertex colors from start to end.
 */
using System;
using UnityEngine;

public class UILine : MonoBehaviour {
	const float ATLAS_WIDTH = 128;
	const float ATLAS_HEIGHT = 11;
	
	private float uvx = 18.0f/ATLAS_WIDTH;
	private float uvy = 0;
	private float uvwidth = 14/ATLAS_WIDTH;
	private float uvheight = 1;
	
	[NonSerialized]
	public Color startColor = new Color(1,1,1,1);
	[NonSerialized]
	public Color endColor = new Color(1,1,1,1);
	
	Mesh lmesh;
	
	float lastW = -1;
	
	int setCount = 0;
	
	private bool _enabled;
	public bool enabled {
		get {
			return _enabled;
		}
		set {
			GetComponent<Renderer>().enabled = value;
			_enabled = value;
		}
	}
	
	Vector3 lastS, lastE;
	
	void Awake() {
		lmesh = new Mesh();
		
		Vector3[] v = new Vector3[4];
		lmesh.vertices = v;
		
		Color[] c = new Color[4];
		lmesh.colors = c;
		
		Vector2[] u = new Vector2[4];
		// Vertices 0 and 1 are the start edge and vertices 2 and 3 the end edge, matching
		// SetPositions.
		u[0] = new Vector2(uvx,			uvy+uvheight);
		u[1] = new Vector2(uvx,			uvy);
		u[2] = new Vector2(uvx+uvwidth,	uvy+uvheight);
		u[3] = new Vector2(uvx+uvwidth,	uvy);
		lmesh.uv = u;
		
		int[] t = new int[6];
		t[0] = 0;
		t[1] = 1;
		t[2] = 2;
		t[3] = 1;
		t[4] = 3;
		t[5] = 2;
		// Two triangles, (0,1,2) and (1,3,2), cover the quad.
		lmesh.triangles = t;
		
		GetComponent<MeshFilter>().sharedMesh = lmesh;
	}
	
	public void SetPositions(Vector3 s, Vector3 e, float w = 1.0f) {
		// Unchanged inputs return early, so color changes apply only on the next call with a
		// different position or width.
		if(w == lastW && s == lastS && e == lastE) return;
		lastW = w;
		lastS = s;
		lastE = e;
		w/=2;
		
		Vector3 d = new Vector3(e.x, e.y)-new Vector3(s.x, s.y);
		d.Normalize();
		
		Vector3[] v = lmesh.vertices;
		// Offsets run perpendicular to the direction in the XY plane. For s = (0,0), e = (10,0)
		// and w = 2, the corners are (0,-1), (0,1), (10,-1) and (10,1).
		v[0] = new Vector3(s.x + d.y*w, s.y - d.x*w, s.z);
		v[1] = new Vector3(s.x - d.y*w, s.y + d.x*w, s.z);
		v[2] = new Vector3(e.x + d.y*w, e.y - d.x*w, e.z);
		v[3] = new Vector3(e.x - d.y*w, e.y + d.x*w, e.z);
		
		lmesh.vertices = v;
		
		Color[] c = lmesh.colors;
		c[0] = startColor;
		c[1] = startColor;
		c[2] = endColor;
		c[3] = endColor;
		lmesh.colors = c;
		
		lmesh.RecalculateBounds();
	}
}
