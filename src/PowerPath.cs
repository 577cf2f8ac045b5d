/*
 * Draws a flat, coloured quad mesh between two end points for a power link, in one of three modes:
 * NORMAL between two modules, HALF from a fixed start point to a module, and FULL between two
 * fixed points. Each frame, Update compares the end points and colours with cached values and
 * rebuilds the vertices only when they change. GetOtherEnd and GetDistance follow the same
 * three-way split by mode, and DestroyPath frees the mesh and the object.
 */
using UnityEngine;

public class PowerPath : MonoBehaviour
{
	[System.NonSerialized]
	public Module startUnit;

	[System.NonSerialized]
	public Module endUnit;

	[System.NonSerialized]
	public PowerPath.MODE mode = PowerPath.MODE.NORMAL;

	[System.NonSerialized]
	public float startX;

	[System.NonSerialized]
	public float startY;

	[System.NonSerialized]
	public float endX;

	[System.NonSerialized]
	public float endY;

	[System.NonSerialized]
	public bool destroyed;

	[System.NonSerialized]
	public Color startColor = Color.white;

	[System.NonSerialized]
	public Color endColor = Color.white;

	[System.NonSerialized]
	public float zBias = 0.01f;

	private Mesh lmesh;

	private Color lastStartColor = Color.white;

	private Color lastEndColor = Color.white;

	private const float WIDTH = 3f;

	/// <summary>
	/// The -1 caches make the first Update redraw, unless an end point lies exactly at -1.
	/// </summary>
	private float lastStartUnitX = -1;

	private float lastStartUnitY = -1;

	private float lastEndUnitX = -1;

	private float lastEndUnitY = -1;

	/// <summary>
	/// UV rectangle in the texture atlas: u runs from 1/128 to 15/128, and v spans the full height.
	/// </summary>
	private float uvx = 1f/128f;

	private float uvy;

	private float uvwidth = 14f/128f;

	private float uvheight = 1;

	/// <summary>
	/// Last read positions of the two units in NORMAL mode; they keep their old values while either
	/// unit is null.
	/// </summary>
	private Vector3 sup;

	private Vector3 eup;

	private const float ATLAS_WIDTH = 128;

	private const float ATLAS_HEIGHT = 11;

	/// <summary>
	/// Builds one mesh per path with four vertices: 0 and 1 at the start and 2 and 3 at the end,
	/// drawn as triangles 0-1-2 and 1-3-2. Positions and colours stay zeroed until SetPositions
	/// fills them.
	/// </summary>
	private void Awake()
	{
		this.lmesh = new Mesh();
		
		Vector3[] vertices = new Vector3[4];
		this.lmesh.vertices = vertices;
		
		Color[] colors = new Color[4];
		this.lmesh.colors = colors;
		
		Vector2[] uvs = new Vector2[4];
		uvs[0] = new Vector2(this.uvx, this.uvy + this.uvheight);
		uvs[1] = new Vector2(this.uvx, this.uvy);
		uvs[2] = new Vector2(this.uvx + this.uvwidth, this.uvy + this.uvheight);
		uvs[3] = new Vector2(this.uvx + this.uvwidth, this.uvy);

		this.lmesh.uv = uvs;

		int[] triangles = new int[6];
		triangles[0] = 0;
		triangles[1] = 1;
		triangles[2] = 2;
		triangles[3] = 1;
		triangles[4] = 3;
		triangles[5] = 2;

		this.lmesh.triangles = triangles;

		// This path owns the mesh, and DestroyPath destroys it.
		base.GetComponent<MeshFilter>().sharedMesh = this.lmesh;
	}
	
	private void Start()
	{
	}

	private void Update()
	{
		if (this.mode == PowerPath.MODE.HALF)
		{
			if (this.endUnit != null && ((this.endUnit.transform.localPosition.x != lastEndUnitX || this.endUnit.transform.localPosition.y != lastEndUnitY ||
				this.startX != lastStartUnitX || this.startY != lastStartUnitY) || (lastStartColor != startColor || lastEndColor != endColor)))
			{
				lastStartColor = startColor;
				lastEndColor = endColor;
				lastStartUnitX = startX;
				lastStartUnitY = startY;
				lastEndUnitX = endUnit.transform.localPosition.x;
				lastEndUnitY = endUnit.transform.localPosition.y;
				
				// In HALF mode the start is a fixed point, and the end follows the end unit's
				// local position.
				this.SetPositions(new Vector3(this.startX,this.startY, this.zBias), this.endUnit.transform.localPosition + new Vector3(0, 0, this.zBias), WIDTH);
			}
		}
		else if (this.mode == PowerPath.MODE.FULL)
		{
			if (this.endX != lastEndUnitX || this.endY != lastEndUnitY || this.startX != lastStartUnitX || this.startY != lastStartUnitY
				|| lastStartColor != startColor || lastEndColor != endColor)
			{
				lastStartColor = startColor;
				lastEndColor = endColor;
				lastStartUnitX = startX;
				lastStartUnitY = startY;
				lastEndUnitX = endX;
				lastEndUnitY = endY;
				this.SetPositions(new Vector3(this.startX, this.startY, this.zBias), new Vector3(this.endX, this.endY, this.zBias), WIDTH);
			}
		}
		else
		{
			// Positions are read only when both units are set.
			if (this.startUnit != null && this.endUnit != null)
			{
				sup = this.startUnit.transform.localPosition;
				eup = this.endUnit.transform.localPosition;
			}

			if (this.startUnit != null && this.endUnit != null &&
				((sup.x != lastStartUnitX || sup.y != lastStartUnitY ||
				eup.x != lastEndUnitX || eup.y != lastEndUnitY)
				|| lastStartColor != startColor))
			{
				lastStartColor = startColor;
				lastEndColor = endColor;
				lastStartUnitX = sup.x;
				lastStartUnitY = sup.y;
				lastEndUnitX = eup.x;
				lastEndUnitY = eup.y;
				this.SetPositions(this.startUnit.transform.localPosition + new Vector3(0, 0, this.zBias), this.endUnit.transform.localPosition + new Vector3(0, 0, this.zBias), WIDTH);
			}

		}
	}

	/// <summary>
	/// Offsets each end by half the width along the perpendicular (dir.y, -dir.x). For s = (0, 0),
	/// e = (10, 0) and width 3, the direction is (1, 0), giving v0 = (0, -1.5), v1 = (0, 1.5), v2 =
	/// (10, -1.5) and v3 = (10, 1.5), all raised by 0.1 on z. If the two points coincide, the
	/// direction is zero and the quad collapses.
	/// </summary>
	private void SetPositions(Vector3 s, Vector3 e, float w)
	{
		w /= 2;

		Vector3 direction = new Vector3(e.x, e.y, 0) - new Vector3(s.x, s.y, 0);
		direction.Normalize();

		Vector3[] v = lmesh.vertices;
		float off = 0.1f;

		v[0] = new Vector3(s.x + direction.y*w, s.y - direction.x*w, s.z + off);
		v[1] = new Vector3(s.x - direction.y*w, s.y + direction.x*w, s.z + off);
		v[2] = new Vector3(e.x + direction.y*w, e.y - direction.x*w, e.z + off);
		v[3] = new Vector3(e.x - direction.y*w, e.y + direction.x*w, e.z + off);

		lmesh.vertices = v;

		// The start colour goes on the start vertices and the end colour on the end vertices, so
		// the line blends between them. Bounds are recalculated so culling uses the new extent.
		Color[] col = lmesh.colors;
		col[0] = startColor;
		col[1] = startColor;
		col[2] = endColor;
		col[3] = endColor;
		lmesh.colors = col;
		lmesh.RecalculateBounds();
	}

	/// <summary>
	/// HALF returns the end unit for any argument, and FULL has no unit ends so it returns null.
	/// NORMAL returns the opposite unit, giving startUnit for anything that is not startUnit.
	/// </summary>
	public Module GetOtherEnd(Module unit)
	{
		if (this.mode == PowerPath.MODE.HALF)
		{
			return this.endUnit;
		}

		if (this.mode == PowerPath.MODE.FULL)
		{
			return null;
		}

		if (unit == this.startUnit)
		{
			return this.endUnit;
		}
		return this.startUnit;
	}

	/// <summary>
	/// Straight-line length in the xy plane of local positions; ends 3 apart on x and 4 apart on y
	/// give 5.
	/// </summary>
	public float GetDistance()
	{
		float dx;
		float dy;

		if (this.mode == PowerPath.MODE.HALF)
		{
			dx = this.endUnit.transform.localPosition.x - this.startX;
			dy = this.endUnit.transform.localPosition.y - this.startY;
		}
		else if (this.mode == PowerPath.MODE.FULL)
		{
			dx = this.endX - this.startX;
			dy = this.endY - this.startY;
		}
		else
		{
			dx = this.endUnit.transform.localPosition.x - this.startUnit.transform.localPosition.x;
			dy = this.endUnit.transform.localPosition.y - this.startUnit.transform.localPosition.y;
		}

		return Mathf.Sqrt(dx*dx+dy*dy);
	}

	public float GetPathDistance()
	{
		float len = GetDistance();
		

		return len;
	}

	public void DestroyPath()
	{
		// Set first so that anything still holding this path can tell it is gone.
		this.destroyed = true;
		Object.Destroy(base.GetComponent<MeshFilter>().sharedMesh);
		Object.Destroy(base.gameObject);
	}

	public enum MODE
	{
		NORMAL,
		HALF,
		FULL
	}
}
