/*
 * Renders one textured quad as a line of a given width between two points, using a strip of a 128
 * by 11 atlas and colored from start to end. Awake builds the four-vertex mesh once; SetPositions
 * moves its corners and recolors it, skipping the work when nothing changed.
 */
using UnityEngine;

public class CollectorLineManager : MonoBehaviour {

    [System.NonSerialized]
    public Color startColor = new Color(0.9f, 1, 0.9f);
    [System.NonSerialized]
    public Color endColor = new Color(0.9f, 1, 0.9f);

    private const float ATLAS_WIDTH = 128;
    private const float ATLAS_HEIGHT = 11;

    /// <summary>
    /// The atlas strip runs from x 18 to 32 of 128 pixels, at the full 11-pixel height.
    /// </summary>
    private float uvx = (18f / ATLAS_WIDTH);
    private float uvy = 0 / ATLAS_HEIGHT;
    private float uvwidth = 14f / ATLAS_WIDTH;
    private float uvheight = 11f / ATLAS_HEIGHT;

    private Mesh lmesh;
    private int setCount = 0;
    private bool _enabled = false;

    /// <summary>
    /// Hides the inherited Behaviour.enabled: it toggles only the Renderer, and the component's own
    /// enabled flag is unchanged.
    /// </summary>
    public bool enabled
    {
        get { return _enabled; }
        set
        {
            GetComponent<Renderer>().enabled = value;
            _enabled = value;
        }
    }

    void Awake()
    {
        lmesh = new Mesh();

        Vector3[] vs = new Vector3[4];
        lmesh.vertices = vs;

        Color[] cs = new Color[4];
        lmesh.colors = cs;

        Vector2[] uv = new Vector2[4];
        uv[0] = new Vector2(uvx, uvy + uvheight);
        uv[1] = new Vector2(uvx, uvy);
        uv[2] = new Vector2(uvx + uvwidth, uvy + uvheight);
        uv[3] = new Vector2(uvx + uvwidth, uvy);
        lmesh.uv = uv;

        int[] ts = new int[6];
        ts[0] = 0;
        ts[1] = 1;
        ts[2] = 2;
        ts[3] = 1;
        ts[4] = 3;
        ts[5] = 2;
        lmesh.triangles = ts;

        GetComponent<MeshFilter>().sharedMesh = lmesh;
    }

    private Vector3 lastS;
    private Vector3 lastE;
    private float lastW = -1;

    public void SetPositions(Vector3 s, Vector3 e, float w)
    {
        // lastW starts at -1, so a first call with a non-negative width always builds the quad.
        if (w == lastW && s == lastS && e == lastE)
        {
            return;
        }
        lastW = w;
        lastS = s;
        lastE = e;

        // Corners sit half the width off each endpoint, perpendicular to the XY direction.
        // Example: s (0,0), e (10,0) and w 2 give (0,-1), (0,1), (10,-1), (10,1). If s and e
        // coincide in XY, the direction normalizes to zero and the quad collapses.
        w = w / 2;
        Vector3 tangent = new Vector3(e.x, e.y, 0f) - new Vector3(s.x, s.y, 0f);
        tangent.Normalize();

        // Mesh.vertices returns a copy, so the edited array must be assigned back.
        Vector3[] vs = lmesh.vertices;
        vs[0] = new Vector3(s.x + tangent.y * w, s.y - tangent.x * w, s.z);
        vs[1] = new Vector3(s.x - tangent.y * w, s.y + tangent.x * w, s.z);
        vs[2] = new Vector3(e.x + tangent.y * w, e.y - tangent.x * w, e.z);
        vs[3] = new Vector3(e.x - tangent.y * w, e.y + tangent.x * w, e.z);
        lmesh.vertices = vs;

        Color[] cs = lmesh.colors;
        cs[0] = startColor;
        cs[1] = startColor;
        cs[2] = endColor;
        cs[3] = endColor;
        lmesh.colors = cs;

        lmesh.RecalculateBounds();

        float test = (Mathf.Sin(setCount) + 1f) * 3f;

        setCount++;
    }
}
