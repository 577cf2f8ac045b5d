/*
 * Draws one tinted quad between two points as an aim line. Awake builds a four-vertex,
 * two-triangle mesh and gives it to the MeshFilter. SetPositions then rewrites the corners and
 * colours, and it needs that mesh to exist. Analyzer sizes a coarse grid from the game grid,
 * rounding partial cells up.
 */
using UnityEngine;

public class AimLineManager : MonoBehaviour{

	const float ATLAS_WIDTH =128;
	const float ATLAS_HEIGHT = 11;
	float uvx = 0.140625F;
	float uvwidth = 0.109375F;
	float uvy = 0;
	float uvheight = 1;

	Mesh lmesh;
	bool _enabled = true;
	/// <summary>
	/// Switches the renderer as well as storing the flag, so turning it off stops drawing and keeps
	/// the mesh.
	/// </summary>
	public bool enabled{
		get{
			return _enabled;
		}
		set{
			GetComponent<Renderer>().enabled = value;
			_enabled = value;
		}
	}

	[System.NonSerialized]
	public Color startColor = new Color(0.6F,1F,1F,0.5F);
	[System.NonSerialized]
	public Color endColor = new Color(0.6F,1F,1F,0.2F);

	void Awake(){

		lmesh = new Mesh();
		Vector3[] vs = new Vector3[]{
			new Vector3(0,0,0),
			new Vector3(0,0,0),
			new Vector3(0,0,0),
			new Vector3(0,0,0)
		};

		lmesh.vertices = vs;
		Color[] colors = new Color[4];

		lmesh.colors = colors;

		// All corners sample one fixed texture column; vertices 0 and 2 take its top edge, 1 and 3
		// its bottom.
		Vector2[] uv = new Vector2[4];
		uv[0] = new Vector2(uvx,uvy+uvheight);
		uv[1] = new Vector2(uvx,uvy);
		uv[2] = new Vector2(uvx+uvwidth,uvy+uvheight);
		uv[3] = new Vector2(uvx+uvwidth,uvy);
		lmesh.uv = uv;

		int[] ts = new int[]{
			0,1,2,
			1,3,2
		};
		
		lmesh.triangles = ts;
		GetComponent<MeshFilter>().sharedMesh = lmesh;

	}

	float lastW = -1;

	Vector3 lastS;
	Vector3 lastE;
	[System.NonSerialized]
	public ShipPlan.ModulePlan modulePlan;

	public void SetPositions(Vector3 s,Vector3 e,float w){
		// Skips the rebuild when width and endpoints are unchanged; lastW starts at -1, so the
		// first call with a real width always rebuilds.
		if(w == this.lastW && s == this.lastS && e == this.lastE){
			return;
		}
		this.lastW = w;
		this.lastS = s;
		this.lastE = e;
		w /= 2;

		Vector3 nml = new Vector3(e.x,e.y,0) - new Vector3(s.x,s.y,0);
		nml.Normalize();

		Vector3[] vs = lmesh.vertices;
		// Offsets each endpoint by half the width along the perpendicular of the 2D direction:
		// s=(0,0,0), e=(4,0,0), w=2 gives corners (0,-1), (0,1), (4,-1), (4,1).
		vs[0] = new Vector3(s.x + nml.y*w, s.y - nml.x*w,s.z);
		vs[1] = new Vector3(s.x - nml.y*w, s.y + nml.x*w,s.z);
		vs[2] = new Vector3(e.x + nml.y*w, e.y - nml.x*w,e.z);
		vs[3] = new Vector3(e.x - nml.y*w, e.y + nml.x*w,e.z);

		lmesh.vertices = vs;

		Color[] colors = lmesh.colors;
		colors[0] = startColor;
		colors[1] = startColor;
		colors[2] = endColor;
		colors[3] = endColor;
		lmesh.colors = colors;

		lmesh.RecalculateBounds();

		
		float fbv = (Mathf.Sin(this.setCount) + 1)*3;

		setCount++;
	}

	int setCount = 0;


}

public class Analyzer
{
	private int[] threatGrid;
	private int threatGridWidth;
	private int threatGridHeight;
	private const int THREAT_GRID_CELL_SIZE = 5;

	public Analyzer()
	{
		// Ceiling division: a width of 102 would give 20 cells plus one for the remaining 2.
		threatGridWidth = GameSpace.GRID_WIDTH / THREAT_GRID_CELL_SIZE;
		if(GameSpace.GRID_WIDTH % THREAT_GRID_CELL_SIZE != 0)
		{
			threatGridWidth++;
		}
		threatGridHeight = GameSpace.GRID_HEIGHT / THREAT_GRID_CELL_SIZE;
		if(GameSpace.GRID_HEIGHT % THREAT_GRID_CELL_SIZE != 0)
		{
			threatGridHeight++;
		}
		threatGrid = new int[threatGridWidth * threatGridHeight];
	}

	public void GameUpdate()
	{

	}
}
