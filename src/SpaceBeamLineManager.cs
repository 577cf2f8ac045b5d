/*
 * Draws a beam as one textured quad that fades from startColor at the start point to endColor at
 * the end point. SetPositions rebuilds the corners from those two points and a width. Awake must
 * run first, because it creates the mesh and attaches it to the MeshFilter.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class SpaceBeamLineManager : MonoBehaviour
{
    private const float ATLAS_WIDTH = 128f;
    private const float ATLAS_HEIGHT = 11f;

    /// <summary>
    /// The UV rectangle takes a strip 14 texels wide, starting 18 texels in on the 128-wide atlas,
    /// over the atlas's full 11-texel height.
    /// </summary>
    private float uvx = 18f / ATLAS_WIDTH;
    private float uvy = 0f;
    private float uvwidth = 14f / ATLAS_WIDTH;
    private float uvheight = 11f / ATLAS_HEIGHT;

    [System.NonSerialized]
    public Color startColor = new Vector4(0.9f, 0.9f, 0.9f, 1f);
    [System.NonSerialized]
    public Color endColor = new Vector4(0.9f, 1f, 0.9f, 0.6f);

    private Mesh lmesh;
    private int setCount = 0;
    private float lastW = -1;
    private bool _enabled = false;

	void Awake()
    {
		lmesh = new Mesh();

        
        Vector3[] verts = new Vector3[4];
        lmesh.vertices = verts;

        Color[] colors = new Color[4];
        lmesh.colors = colors;

        Vector2[] uv = new Vector2[] {
            new Vector2(uvx, uvy + uvheight),
            new Vector2(uvx, uvy),
            new Vector2(uvx + uvwidth, uvy + uvheight),
            new Vector2(uvx + uvwidth, uvy),
        };
        lmesh.uv = uv;
        

        int[] tris = new int[] {
            0,1,2,  //face one
            1,3,2,  //face two
        };
        // Triangles are assigned after the vertices, so indices 0 to 3 already exist.
        lmesh.triangles = tris;
        

		GetComponent<MeshFilter>().sharedMesh = lmesh;
	}

    Vector3 lastS = new Vector3();
    Vector3 lastE = new Vector3();

    /// <summary>
    /// Hides MonoBehaviour.enabled and toggles only the Renderer, so the component itself keeps
    /// running.
    /// </summary>
    public bool enabled
    {
        get
        {
            return _enabled;
        }
        set
        {
            this.GetComponent<Renderer>().enabled = value;
            _enabled = value;
        }
    }
    
    public void SetPositions(Vector3 s, Vector3 e, float w)
    {
        // Skips the rebuild when nothing has changed since the last call; lastW starts at -1, so a
        // first call with a normal width goes through.
        if (w == lastW && s == lastS && e == lastE)
            return;
        lastW = w;
        lastS = s;
        lastE = e;

        w = w /2f;

        // This is the XY direction from s to e, and (perp.y, -perp.x) is perpendicular to it. For
        // s=(0,0), e=(10,0) and w=2, the half-width is 1 and the corners are (0,-1), (0,1),
        // (10,-1) and (10,1).
        Vector3 perp = new Vector3(e.x, e.y, 0) - new Vector3(s.x, s.y, 0);
        perp.Normalize();

        Vector3[] verts = lmesh.vertices;
		verts[0] = new Vector3(s.x + perp.y * w, s.y - perp.x * w, s.z);
        verts[1] = new Vector3(s.x - perp.y * w, s.y + perp.x * w, s.z);
        verts[2] = new Vector3(e.x + perp.y * w, e.y - perp.x * w, e.z);
        verts[3] = new Vector3(e.x - perp.y * w, e.y + perp.x * w, e.z);
        lmesh.vertices = verts;

        Color[] colors = lmesh.colors;
        colors[0] = startColor;
        colors[1] = startColor;
        colors[2] = endColor;
        colors[3] = endColor;
        lmesh.colors = colors;

        // Bounds must follow the moved vertices, or the quad may be culled at its old place.
        lmesh.RecalculateBounds();

        setCount++;
    }
}
