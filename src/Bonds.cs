/*
 * Holds one shared mesh in which bonds are drawn as quads, preallocated in Awake with 8000 hidden
 * quads. Each Bond it creates receives the same vertex, triangle, UV and color arrays plus a quad
 * index popped from a free-index stack, or -1 when hidden or when no quad is free. UpdateMesh
 * copies the vertex and UV arrays back into the mesh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Bonds : MonoBehaviour {
    public static Bonds instance;

    [System.NonSerialized]
    public int currentUID;
    private int updateCount;
    private Camera mainCamera;

    private Mesh lmesh;

    private float uvwidth = 1f;
    private float uvheight = 1f;
    private float uvx = 0f;
    private float uvy = 0f;

    /// <summary>
    /// Quad k owns entries 4k to 4k+3 of vs, uv and colors and entries 6k to 6k+5 of ts.
    /// </summary>
    private Vector3[] vs;
    private int[] ts;
    private Vector2[] uv;
    private Color32[] colors;

    public Color startColor = new Color(1, 1, 1);
    public Color endColor = new Color(1, 1, 1);

    [System.NonSerialized]
    public List<Bond> bonds = new List<Bond>();

    public Stack<int> quadStack = new Stack<int>();

    /// <summary>
    /// Returns the value and then increments it. At int.MaxValue it first jumps back to 1000000000,
    /// so the increment never overflows and IDs from there upward are issued again.
    /// </summary>
    public int GetNextGUID()
    {
        if (currentUID == int.MaxValue)
        {
            currentUID = 1000000000;
        }
        return currentUID++;
    }

    void Awake()
    {
        instance = this;
        mainCamera = Camera.main;
        lmesh = new Mesh();
        CreateQuads(8000);
    }

    public void Reset()
    {
        // The array copy keeps the loop valid even if RemoveBond changes the bonds list.
        Bond[] bs = bonds.ToArray();
        foreach (Bond bond in bs)
        {
            bond.RemoveBond();
        }
    }

    public Bond CreateBondFromLoad(NBT.Tags.Tag tag)
    {
        // A negative n marks a hidden bond, 1 and 2 are particle UIDs and B is the bond distance;
        // a missing particle yields null instead of a bond.
        int i = tag["n"];
        Particle p1 = (Particle)Particles.instance.GetParticleByUIDLoad(tag["1"]);
        Particle p2 = (Particle)Particles.instance.GetParticleByUIDLoad(tag["2"]);
        if (p1 == null)
        {
            Debug.Log("Null particle 1 when creating bond: " + (int)tag["1"] + (p2 != null ? p2.position.ToString() : ""));
            return null;
        }
        else if (p2 == null)
        {
            Debug.Log("Null particle 2 when creating bond: " + (int)tag["2"]);
            return null;
        }
        else
        {
            bool show = i >= 0;
            float bondDistance = tag["B"];
            return CreateBond(p1, p2, show, bondDistance);
        }
    }

    public Bond CreateBond(Particle p1, Particle p2, bool show, float bondDistance)
    {
        int i = -1;
        if (show)
        {
            i = PopQuad();
        }
        Bond b = new Bond(i, this, p1, p2, uv, ts, vs, colors);
        b.BOND_DISTANCE = bondDistance;
        return b;
    }

    public int PopQuad()
    {
        if (quadStack.Count > 0)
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
        uv = new Vector2[count * 4];
        ts = new int[count * 6];
        vs = new Vector3[count * 4];
        colors = new Color32[count * 4];

        Color32 c = new Color32(255, 255, 255, 80);

        for (int i = 0; i < count; i++)
        {
            // Pushing count-1 down to 0 leaves 0 on top, so quads are handed out from 0 upward.
            quadStack.Push(((count - i) - 1));

            uv[i * 4] = new Vector2(0, 0);
            uv[i * 4 + 1] = new Vector2(1, 0);
            uv[i * 4 + 2] = new Vector2(1, 1);
            uv[i * 4 + 3] = new Vector2(0, 1);

            // Each quad is the triangles (0,2,1) and (2,0,3) of its four vertices.
            ts[i * 6] = i * 4;
            ts[i * 6 + 1] = i * 4 + 2;
            ts[i * 6 + 2] = i * 4 + 1;
            ts[i * 6 + 3] = i * 4 + 2;
            ts[i * 6 + 4] = i * 4;
            ts[i * 6 + 5] = i * 4 + 3;

            // Unused quads are parked at x -10000, outside the view.
            vs[i * 4] = new Vector3(-10000, 0, 0);
            vs[i * 4 + 1] = new Vector3(-9999, 0, 0);
            vs[i * 4 + 2] = new Vector3(-9999, 10, 0);
            vs[i * 4 + 3] = new Vector3(-10000, 10, 0);

            colors[i * 4] = c;
            colors[i * 4 + 1] = c;
            colors[i * 4 + 2] = c;
            colors[i * 4 + 3] = c;
        }

        lmesh.vertices = vs;
        lmesh.uv = uv;
        lmesh.triangles = ts;
        lmesh.colors32 = colors;

        // The bounds are fixed over the whole game space, so moved vertices need no bounds
        // recalculation.
        lmesh.bounds = new Bounds(new Vector3(GameSpace.GAMESPACE_WIDTH / 2, GameSpace.GAMESPACE_HEIGHT / 2, 0), new Vector3(GameSpace.GAMESPACE_WIDTH, GameSpace.GAMESPACE_HEIGHT, 0));

        GetComponent<MeshFilter>().mesh = lmesh;
    }

    /// <summary>
    /// Colors and triangles are not sent again here.
    /// </summary>
    public void UpdateMesh()
    {
        lmesh.vertices = vs;
        lmesh.uv = uv;
    }

    void Update()
    {
        updateCount++;
    }
}
