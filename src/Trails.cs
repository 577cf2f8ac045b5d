using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The fading streams behind shots, missiles and fighters, all drawn as quads of one mesh. Each
/// GetTrailAsStream call adds a segment from the end of the stream's last segment to where its
/// source is now. Only used when GameSettings.trails is on.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class Trails : MonoBehaviour
{
	const int QUAD_COUNT = 4000;

	/// <summary>
	/// Style 0 is the thin stream of shots and missiles, style 1 the longer one of fighters.
	/// </summary>
	static readonly Color[] styleColors = new Color[] { new Color(1f, 0.9f, 0.6f, 0.8f), new Color(0.6f, 0.8f, 1f, 0.6f) };
	static readonly int[] styleAges = new int[] { 10, 20 };

	Mesh lmesh;

	Vector3[] vs;
	int[] ts;
	Vector2[] uv;
	Color32[] colors;

	[NonSerialized] public Stack<int> quadStack = new Stack<int>();
	[NonSerialized] public Stack<Trail> trailStack = new Stack<Trail>();
	[NonSerialized] public Trail trailHead;
	[NonSerialized] public Trail trailTail;

	void Awake()
	{
		lmesh = new Mesh();
		CreateQuads(QUAD_COUNT);
	}

	/// <summary>
	/// Adds one segment to the stream of source and returns it; pass it back as previous on the
	/// next call. A previous segment that has died or was recycled for another source starts a new
	/// stream at the source. Returns null when every quad is in use.
	/// </summary>
	public Trail GetTrailAsStream(Transform source, Trail previous, float width = 2f, int style = 0)
	{
		Vector3 end = source.position;
		Vector3 start = end;
		if (previous != null && !previous.dead && previous.source == source) {
			start = previous.end;
		}

		int quad = PopQuad();
		if (quad < 0) {
			return null;
		}
		Trail t;
		if (trailStack.Count > 0) {
			t = trailStack.Pop();
		} else {
			t = new Trail();
		}
		if (style < 0 || style >= styleColors.Length) {
			style = 0;
		}
		t.Init(this, quad, source, start, end, width, style, styleAges[style], styleColors[style], vs, colors);
		return t;
	}

	public int PopQuad()
	{
		if (quadStack.Count > 0) {
			return quadStack.Pop();
		}
		return -1;
	}

	public void PushQuad(int i)
	{
		quadStack.Push(i);
	}

	void CreateQuads(int count)
	{
		uv = new Vector2[4 * count];
		ts = new int[6 * count];
		vs = new Vector3[4 * count];
		colors = new Color32[4 * count];
		for (int i = 0; i < count; i++) {
			// Pushed from the top down so PopQuad hands out slots in ascending order.
			quadStack.Push((count - i) - 1);

			uv[i * 4] = new Vector2(0.0f, 0.0f);
			uv[i * 4 + 1] = new Vector2(0.0f, 1.0f);
			uv[i * 4 + 2] = new Vector2(1.0f, 1.0f);
			uv[i * 4 + 3] = new Vector2(1.0f, 0.0f);

			ts[i * 6 + 0] = i * 4 + 0;
			ts[i * 6 + 1] = i * 4 + 1;
			ts[i * 6 + 2] = i * 4 + 2;
			ts[i * 6 + 3] = i * 4 + 2;
			ts[i * 6 + 4] = i * 4 + 3;
			ts[i * 6 + 5] = i * 4 + 0;

			// Unused quads are parked off-screen.
			vs[i * 4] = new Vector3(-10000, 0);
			vs[i * 4 + 1] = new Vector3(-9999, 0);
			vs[i * 4 + 2] = new Vector3(-9999, 0);
			vs[i * 4 + 3] = new Vector3(-10000, 0);
		}
		lmesh.vertices = vs;
		lmesh.uv = uv;
		lmesh.triangles = ts;
		lmesh.colors32 = colors;
		// Bounds cover the whole game space, so the parked quads do not stretch them.
		lmesh.bounds = new Bounds(new Vector3(GameSpace.GAMESPACE_WIDTH / 2, GameSpace.GAMESPACE_HEIGHT / 2, 0), new Vector3(GameSpace.GAMESPACE_WIDTH, GameSpace.GAMESPACE_HEIGHT, 0));
		GetComponent<MeshFilter>().mesh = lmesh;
	}

	/// <summary>
	/// Pushes this frame's vertices and colours to the mesh.
	/// </summary>
	public void UpdateMesh()
	{
		lmesh.vertices = vs;
		lmesh.colors32 = colors;
	}

	/// <summary>
	/// Ages every live segment; segments past their age remove themselves.
	/// </summary>
	public void GameUpdate()
	{
		Trail next;
		for (Trail t = trailHead; t != null; t = next) {
			// Read next first, because GameUpdate may unlink this segment.
			next = t.next;
			t.GameUpdate();
		}
	}
}
