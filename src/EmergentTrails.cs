/*
 * Keeps a pool of 8000 quads in one shared mesh for trails. CreateTrail takes a free quad index
 * from quadStack and reuses a pooled EmergentTrail or makes a new one, then passes it the shared
 * vertex, triangle, uv and color arrays. UpdateMesh copies those arrays back into the mesh.
 * GameUpdate walks the linked list that starts at trailHead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EmergentTrails:MonoBehaviour
{
	public static EmergentTrails instance;
	int updateCount;
	Camera mainCamera;
	Mesh lmesh;

	float uvwidth = 1;
	float uvheight = 1;
	float uvx;
	float uvy;
	
	Vector3[] vs;
	int[] ts;
	Vector2[] uv;
	Color32[] colors;

	[NonSerialized] public Stack<int> quadStack = new Stack<int>();
	[NonSerialized] public Stack<EmergentTrail> trailStack=new Stack<EmergentTrail>();
	[NonSerialized] public EmergentTrail trailHead;
	[NonSerialized] public EmergentTrail trailTail;

	void Awake()
	{
		instance=this;

		mainCamera=Camera.main;
		lmesh=new Mesh();

		CreateQuads(8000);
	}

	public EmergentTrail CreateTrail(Vector3 position,float rotation,int maxAge,bool enemy)
	{
		int quad=PopQuad();
		if (quad>=0)
		{
			EmergentTrail et=null;
			if (trailStack.Count>0)
			{
				et=trailStack.Pop();
			}
			else
			{
				et=new EmergentTrail();
			}
			et.Init(this,quad,position,rotation,maxAge,enemy,uv,ts,vs,colors);
			return et;
		}
		// Returns null once all 8000 quads are taken.
		return null;
	}

	public int PopQuad()
	{
		if (quadStack.Count>0)
		{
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
		uv=new Vector2[4*count];
		ts=new int[6*count];
		vs=new Vector3[4*count];
		colors=new Color32[4*count];
		for (int i=0;i<count;i++)
		{
			// Pushing count-1 down to 0 leaves index 0 on top, so quads pop in ascending order.
			quadStack.Push((count-i)-1);

			uv[i*4]=new Vector2(0.0f, 0.0f);
			uv[i*4+1]=new Vector2(1.0f, 0.0f);
			uv[i*4+2]=new Vector2(1.0f, 1.0f);
			uv[i*4+3]=new Vector2(0.0f, 1.0f);

			// Each quad is two triangles, 0-2-1 and 2-0-3, over its four vertices.
			ts[i*6+0]=i*4+0;
			ts[i*6+1]=i*4+2;
			ts[i*6+2]=i*4+1;

			ts[i*6+3]=i*4+2;
			ts[i*6+4]=i*4+0;
			ts[i*6+5]=i*4+3;
			
			// Unused quads sit near x = -10000, outside the bounds set below.
			vs[i*4]=new Vector3(-10000, 0);
			vs[i*4+1]=new Vector3(-9999, 0);
			vs[i*4+2]=new Vector3(-9999, 10);
			vs[i*4+3]=new Vector3(-10000, 10);
		}
		lmesh.vertices=vs;
		lmesh.uv=uv;
		lmesh.triangles=ts;
		lmesh.colors32=colors;
		// Fixed bounds cover the whole game space, so moving vertices never requires recalculating
		// them.
		lmesh.bounds=new Bounds(new Vector3(GameSpace.GAMESPACE_WIDTH/2, GameSpace.GAMESPACE_HEIGHT/2, 0), new Vector3(GameSpace.GAMESPACE_WIDTH, GameSpace.GAMESPACE_HEIGHT, 0));
		GetComponent<MeshFilter>().mesh=lmesh;

	}

	public void UpdateMesh()
	{
		lmesh.vertices=vs;
		lmesh.colors32=colors;
		lmesh.uv=uv;
	}

	public void GameUpdate()
	{
		EmergentTrail next;
		for (var et=trailHead;et!=null;et=next)
		{
			// Reading next first keeps the walk going if et's update changes its link.
			next=et.next;
			et.GameUpdate();
		}
	}
}
