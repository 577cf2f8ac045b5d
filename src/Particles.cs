/*
 * Owns every live particle and its rendering through one mesh of 8000 quads whose free slots sit
 * on quadStack. Creating a particle pops a slot and hands the shared vertex, colour, uv and
 * tangent arrays to the new Particle, and PushQuad returns a slot; UpdateMesh must then run for
 * changes in those arrays to appear. Per-cell lists for real and virtual particles cover the whole
 * grid, beside integer arrays sized to the large grid. UIDs come from a counter, and a separate
 * table maps UIDs to particles while a save is loaded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using NBT.Tags;


public class Particles : MonoBehaviour {
	public static Particles instance;

    [NonSerialized]
	public List<Particle> particles = new List<Particle>();
    [NonSerialized]
	public List<VirtualParticle> virtualParticles = new List<VirtualParticle>();
	
	[NonSerialized]
    public List<ParticleBase>[] particleGrid;
	[NonSerialized]
	public List<ParticleBase>[] virtualParticleGrid;
	[NonSerialized]
	public int[] particleLargeGrid;
	[NonSerialized]
	public int[] enemyParticleLargeGrid;
	[NonSerialized]
	public int[] virtualParticleLargeGrid;
	[NonSerialized]
	public int[] enemyVirtualParticleLargeGrid;
	
	[NonSerialized]
	public int currentUID;
	
	private int updateCount;
	
	
	private Camera mainCamera;

	private Mesh lmesh;
	private float uvx;
	private float uvy;
	private float uvwidth = 1.0f;
	private float uvheight = 1.0f;
    private Vector3[] normals;
    private Vector4[] tangents;

	//QUAD DATA
	private Vector3[] vs;
	private int[] ts;
	private Vector2[] uv;
	private Color32[] colors;
	public Color startColor = new Color(1f, 1f, 1f);
	public Color endColor = new Color(1f, 1f, 1f);
	public Stack<int> quadStack = new Stack<int>();
	
	private Dictionary<int, ParticleBase> particleUIDTable = new Dictionary<int, ParticleBase>();

	/// <summary>
	/// Hands out increasing UIDs; when the counter reaches int.MaxValue it restarts at 1000000000,
	/// so int.MaxValue itself is never returned.
	/// </summary>
	public int GetNextGUID()
	{
		if(currentUID == int.MaxValue)
		{
			currentUID = 1000000000;
		}
		return currentUID++;
	}

	void Awake () {
		instance = this;
		mainCamera = Camera.main;
		int gridSize = GameSpace.GRID_WIDTH*GameSpace.GRID_HEIGHT;
		particleGrid = new List<ParticleBase>[gridSize];
		virtualParticleGrid = new List<ParticleBase>[gridSize];
		particleLargeGrid = new int[GameSpace.LARGEGRID_WIDTH*GameSpace.LARGEGRID_HEIGHT];
		enemyParticleLargeGrid = new int[GameSpace.LARGEGRID_WIDTH*GameSpace.LARGEGRID_HEIGHT];
		virtualParticleLargeGrid = new int[GameSpace.LARGEGRID_WIDTH*GameSpace.LARGEGRID_HEIGHT];
		enemyVirtualParticleLargeGrid = new int[GameSpace.LARGEGRID_WIDTH*GameSpace.LARGEGRID_HEIGHT];
		// Every in-bounds cell gets a list up front, so GetParticlesFromGrid returns null only for
		// coordinates off the map.
		for(int i = 0; i < gridSize; i++)
		{
			particleGrid[i] = new List<ParticleBase>();
			virtualParticleGrid[i] = new List<ParticleBase>();
		}
		lmesh = new Mesh();
		CreateQuads(8000);
	}
	
	public void Reset()
	{
		// Walks a copy of the list so destroying particles cannot disturb the iteration.
		Particle[] list = particles.ToArray();
		
		foreach(Particle p in list)
		{
			p.DestroyParticle(false);
		}
	}
	
	public void ResetByType(Particle.ParticleType t)
	{
		Particle[] list = particles.ToArray();
		
		foreach(Particle p in list)
		{
			if(p.particleType == t)
				p.DestroyParticle(false);
		}
	}
	
	public List<ParticleBase> GetParticlesFromGrid(int cellX, int cellY)
	{
		if(cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
			return null;
		
		return particleGrid[cellX + cellY*GameSpace.GRID_WIDTH];
	}
	
	public Particle CreateParticle(float x, float y, Vector3 v, Particle.ParticleType t, bool enemy, UnitManager creator = null, bool suppressUID = false)
	{
		// Returns null when all 8000 quads are in use, and callers must handle that.
		int id = PopQuad();
		if(id < 0)
			return null;
		
		Vector3 pos = new Vector3(x, y, 0);
		// The initial velocity is stored as the gap between position and lastPosition: a particle
		// at (10, 20) with v (1, 0) starts with lastPosition (9, 20).
		return new Particle(this, id, pos, uv, ts, vs, colors, tangents, t, enemy, creator, suppressUID){lastPosition = pos-v};
	}
	
	public Particle CreateParticleGameSpaceCoords(int gx, int gy, Vector3 v, Particle.ParticleType t, bool enemy, UnitManager creator)
	{
		// Places the particle at the centre of grid cell (gx, gy).
		return CreateParticle(gx*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, gy*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, v, t, enemy, creator);
	}

	public Particle CreateParticleFromLoad(NBT.Tags.Tag tag)
	{
		Vector3 pos = (Vector3)tag["p"];
		Particle.ParticleType t = (Particle.ParticleType)((byte)tag["t"]);
		bool enemy = ((byte)tag["e"] == 0) ? false : true;
		UnitManager creator = null;
		if((tag as TagCompound).Contains("c")){
			creator = GameSpace.instance.GetUnitByUID((int)tag["c"]);
		}
		// Loaded particles get zero velocity and pass suppressUID as true; the creator is looked
		// up only when the tag holds a "c" entry.
		return CreateParticle(pos.x, pos.y, Vector3.zero, t, enemy, creator, true);
	}

	public int PopQuad()
	{
		if(quadStack.Count > 0)
		{
			return quadStack.Pop();
		}
		return -1;
	}
	
	public void PushQuad(int i)
	{
		quadStack.Push(i);
	}

	private void CreateQuads (int count) 
	{
		normals = new Vector3[count*4];
		tangents = new Vector4[count*4];
		uv = new Vector2[count*4];
		ts = new int[count*6];
		vs = new Vector3[count*4];
		colors = new Color32[count*4];
		
		for (int i = 0; i < count; i++) 
		{
			// Pushed in reverse so that quad 0 ends up on top and is popped first.
			quadStack.Push(count-i-1);
			
			normals[i * 4] = new Vector3(0f, 0f, -1f);
            normals[i * 4 + 1] = new Vector3(0f, 0f, -1f);
            normals[i * 4 + 2] = new Vector3(0f, 0f, -1f);
            normals[i * 4 + 3] = new Vector3(0f, 0f, -1f);
 
            tangents[i * 4] = new Vector4(1f, 0f, 0f, -1f);
            tangents[i * 4 + 1] = new Vector4(1f, 0f, 0f, -1f);
            tangents[i * 4 + 2] = new Vector4(1f, 0f, 0f, -1f);
            tangents[i * 4 + 3] = new Vector4(1f, 0f, 0f, -1f);
 
            uv[i * 4] = new Vector2(0f, 0f);
            uv[i * 4 + 1] = new Vector2(1f, 0f);
            uv[i * 4 + 2] = new Vector2(1f, 1f);
            uv[i * 4 + 3] = new Vector2(0f, 1f);
 				
 			// Each quad is drawn as two triangles over its four vertices, (0, 2, 1) and (2, 0, 3)
 			// relative to i*4.
 			ts[i*6] = i*4; ts[i*6+1] = i*4+2; ts[i*6+2] = i*4+1; 
            ts[i*6+3] = i*4+2; ts[i*6+4] = i*4; ts[i*6+5] = i*4+3;

			// Unused quads are parked as small rectangles near x -10000.
			vs[i*4] = new Vector3(-10000f, 0f, 0f);
			vs[i*4+1] = new Vector3(-9999f, 0f, 0f);
			vs[i*4+2] = new Vector3(-9999f, 10f, 0f);
			vs[i*4+3] = new Vector3(-10000f, 10f, 0f);
		}
		
		lmesh.vertices = vs;
		lmesh.uv = uv;
		lmesh.triangles = ts;
		lmesh.colors32 = colors;
		
        lmesh.normals = normals;
        lmesh.tangents = tangents;

		// The bounds cover the whole game space, so the mesh keeps rendering as vertices move
		// without its bounds being recalculated.
		lmesh.bounds = new Bounds(new Vector3(GameSpace.GAMESPACE_WIDTH/2, GameSpace.GAMESPACE_HEIGHT/2, 0), new Vector3(GameSpace.GAMESPACE_WIDTH, GameSpace.GAMESPACE_HEIGHT, 0));
		GetComponent<MeshFilter>().mesh = lmesh;
	}
	
	public void UpdateMesh()
	{
					// Unity meshes copy arrays on assignment, so edits to vs, colors, uv and
					// tangents show only after they are reassigned here.
					lmesh.vertices = vs;
			lmesh.colors32 = colors;
			lmesh.uv = uv;
			lmesh.tangents = tangents;
	}

	static public ParticleBase GetParticleByUID(int UID)
	{
		ParticleBase p = null;
		// Looks up GameSpace's UID table, not this class's load-time table, and returns null for
		// an unknown UID.
		GameSpace.instance.particleUIDTable.TryGetValue(UID, out p);
		return p;
	}

	public ParticleBase GetParticleByUIDLoad(int UID)
	{
		ParticleBase p = null;
		particleUIDTable.TryGetValue(UID, out p);
		return p;
	}

	public void SetParticleByUIDLoad(int UID, ParticleBase p)
	{
		particleUIDTable[UID] = p;
	}
	public void ClearParticleUIDTableLoad()
	{
		particleUIDTable = new Dictionary<int, ParticleBase>();
	}
	
}
