using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof(MeshFilter))]
public class Lightning : MonoBehaviour {

	private MeshFilter meshFilter;
	private Mesh lmesh;
	private bool dirty;
	
	[System.NonSerialized] public float DISPLACEMENT=30;
	[System.NonSerialized] public float LINEWIDTH=1;
	
	public Color COLOR=Color.white;

			
	private List<Vector3> vertices = new List<Vector3> ();
	private List<Vector2> uvs = new List<Vector2> ();
	private List<int> triangles = new List<int> ();
	
	private void Awake(){
		meshFilter = GetComponent<MeshFilter>();
		lmesh = new Mesh();
	}
	
	void Update () {
		if(dirty){
			// Clearing first lets the new arrays be smaller, and triangles follow vertices so
			// their indices are checked against the new count.
			lmesh.Clear();
			lmesh.vertices = vertices.ToArray();
			lmesh.triangles = triangles.ToArray();
			lmesh.uv = uvs.ToArray();
			meshFilter.mesh = lmesh;
		}
	}
	
	/**
	* Clears all bolts
	* Call this just before drawing the bolt of lightning
	*/
	public void ClearBolts(){
		if(vertices.Count>0){
			vertices.Clear();
			uvs.Clear();
			triangles.Clear();
			dirty=true;
		}	
	}
	
	/**
	* Draws a bolt of lightning between two points
	* Any amount of bolts can be generated, although these bolts are only visible at Update(). 
	* ClearBolts() erases all old bolts. This is why multiple lightning bolts can be drawn at once.
	*/
	public void DrawBolt(float sx, float sy, float tx, float ty){
		List<float> results = new List<float>();
		CreateBolt(sx,sy,tx,ty, DISPLACEMENT, results);
		
		// The start point is never in results, so the walk begins here.
		float currentX = sx;
		float currentY = sy;
		for(int i = 0; i<results.Count; i+=2){
			float lastX = results[i];
			float lastY = results[i+1];
			SetVertices(currentX,currentY,lastX,lastY);
			currentX = lastX;
			currentY = lastY;
		}
		dirty=true;
	}
	
	/** 
	* Add vertices and triangles for a new quad.
	* LINEWIDTH defines the width of the bolt.
	*/
	private void SetVertices(float fx, float fy, float lx, float ly){

		float xdif = lx-fx;
		float ydif = ly-fy;
		float angle = Mathf.Atan2(ydif,xdif);
		
		int currentVertCount = vertices.Count;
		
		// Corners sit LINEWIDTH to each side, so the bolt is twice LINEWIDTH wide.
		Vector3 v1 = new Vector3(fx+Mathf.Cos(angle-Mathf.PI/2)*LINEWIDTH, fy+Mathf.Sin(angle-Mathf.PI/2)*LINEWIDTH, 0);
		Vector3 v2 = new Vector3(lx+Mathf.Cos(angle-Mathf.PI/2)*LINEWIDTH, ly+Mathf.Sin(angle-Mathf.PI/2)*LINEWIDTH, 0);
		Vector3 v3 = new Vector3(lx+Mathf.Cos(angle+Mathf.PI/2)*LINEWIDTH, ly+Mathf.Sin(angle+Mathf.PI/2)*LINEWIDTH, 0);
		Vector3 v4 = new Vector3(fx+Mathf.Cos(angle+Mathf.PI/2)*LINEWIDTH, fy+Mathf.Sin(angle+Mathf.PI/2)*LINEWIDTH, 0);
		
		vertices.Add(v1);	uvs.Add(new Vector2(0,0));
		vertices.Add(v2);	uvs.Add(new Vector2(1,0));
		vertices.Add(v3);	uvs.Add(new Vector2(1,1));
		vertices.Add(v4);	uvs.Add(new Vector2(0,1));
		triangles.Add(currentVertCount);	triangles.Add(currentVertCount+2);	triangles.Add(currentVertCount+1);
		triangles.Add(currentVertCount+2);	triangles.Add(currentVertCount);	triangles.Add(currentVertCount+3);
	}
	/**
	* Recursively define the points of the bolt
	*/
	private void CreateBolt(float sx, float sy, float tx, float ty, float displacement, List<float> result){
		// Each level halves the displacement, so 30 splits four times (30, 15, 7.5, 3.75) before
		// dropping below 2, giving 16 segments. Only end points are added, in path order.
		if(displacement<2){
			result.Add(tx);result.Add(ty);
		}else{
			float mx = sx+(tx-sx)/2;
			float my = sy+(ty-sy)/2;
			// Random.value lies in [0,1], so each axis shifts up to half the displacement either
			// way.
			mx+=(Random.value-.5f)*displacement;
			my+=(Random.value-.5f)*displacement;
			CreateBolt(sx,sy,mx,my, displacement/2, result);
			CreateBolt(mx,my,tx,ty, displacement/2, result);
		}
	}
}
