/*
 * Draws one textured beam as a four-vertex quad mesh. Awake builds the mesh once with fixed UVs
 * and two triangles and gives it to the MeshFilter. Each SetPositions call then moves the vertices
 * so the quad runs from a start point to an end point, with a width that pulses from call to call.
 */
using UnityEngine;
using System;

public class TotemBeamLineManager : MonoBehaviour {
	private const float ATLAS_WIDTH = 128;
	private const float ATLAS_HEIGHT = 11;
	[NonSerialized] public Color startColor = new Color(1.1f, 1f, 1f, 1f);
	[NonSerialized] public Color endColor = new Color(1f, 1f, 0.5f, 1f);

	private float uvx = 72f / 512;
	private float uvy;
	private float uvwidth = 56f / 512;
	private float uvheight = 1;

	private Mesh lmesh;
	private int setCount = 0;
	private float pulseCounter;

	private bool _enabled = false;
	public bool enabled {
		get { return _enabled; }
		set {
			GetComponent<Renderer>().enabled = value;
			_enabled = value;
		}
	}

	void Awake () {
		lmesh = new Mesh();

		// Allocate arrays
		Vector3[] vertices = new Vector3[4];
		lmesh.vertices = vertices;

		Color[] vColor = new Color[4]; // colors, for vertex lighting
		lmesh.colors = vColor;

		Vector2[] uv = new Vector2[4]; 
		uv[0] = new Vector2(uvx, uvy + uvheight);
		uv[1] = new Vector2(uvx, uvy);
		uv[2] = new Vector2(uvx + uvwidth, uvy + uvheight);
		uv[3] = new Vector2(uvx + uvwidth, uvy);
		lmesh.uv = uv;

		// Vertices 0 and 1 sit at the start point and 2 and 3 at the end, so triangles 0-1-2 and
		// 1-3-2 cover the whole strip.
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

	private float lastW = -1;
	private Vector3 lastS;
	private Vector3 lastE;
	public void SetPositions(Vector3 s, Vector3 e, float width) {
		// Width pulses between 20% and 100% of the given width as pulseCounter advances one radian
		// per call; with width 4 and a sine of 0 it is 0.8 + 1.6 = 2.4.
		float w = (width * 0.2f) + width * 0.8f * 0.5f * (Mathf.Sin(pulseCounter) + 1);
		pulseCounter++;
		if (w == lastW && s == lastS && e == lastE) {
			return;
		} else {
			lastW = w;
			lastS = s;
			lastE = e;
		}

		w /= 2;
		Vector3 delta = new Vector3(e.x, e.y, 0) - new Vector3(s.x, s.y, 0);
		delta.Normalize();
		Vector3[] vertices = lmesh.vertices;
		// Each end is pushed half the width to either side along (delta.y, -delta.x), which is at
		// right angles to the beam in the xy plane; z stays that of each endpoint.
		vertices[0] = new Vector3(s.x + (delta.y * w), s.y - (delta.x * w), s.z);
		vertices[1] = new Vector3(s.x - (delta.y * w), s.y + (delta.x * w), s.z);
		vertices[2] = new Vector3(e.x + (delta.y * w), e.y - (delta.x * w), e.z);
		vertices[3] = new Vector3(e.x - (delta.y * w), e.y + (delta.x * w), e.z);
		lmesh.vertices = vertices;
		Color[] colors = lmesh.colors;
		colors[0] = startColor;
		colors[1] = startColor;
		colors[2] = endColor;
		colors[3] = endColor;
		lmesh.colors = colors;
		lmesh.RecalculateBounds();
	}
}
