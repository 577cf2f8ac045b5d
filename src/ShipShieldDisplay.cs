/*
 * Builds one Unity mesh with a quad for every hull cell whose plan value is nonzero and whose
 * section exists, is not dead and is not still building. Init must run first: it creates the mesh
 * and calls CreateGeometry, which counts qualifying cells so CreateQuads can size its arrays and
 * fill them. Refresh only sets dirty, so any number of calls in a frame lead to one rebuild in
 * LateUpdate. SetQuadColor recolors a single quad, found through QuadIndex, which repeats the same
 * cell filter and row-major order.
 */
using UnityEngine;

public class ShipShieldDisplay : MonoBehaviour
{

    /// <summary>
    /// Outward padding, in the same units as GameSpace.GRID_SIZE, handed to GetCornersOfQuad as pad
    /// for every quad.
    /// </summary>
    public float SIZE = 2f;
    [System.NonSerialized]
    public ShipPlan shipPlan;
    /// <summary>
    /// Created in Init and reused on every rebuild; the arrays below are reallocated on each
    /// rebuild and then assigned to it.
    /// </summary>
    Mesh lmesh;
    Vector3[] vs = null;
    int[] ts = null;
    Vector2[] uv = null;
    Color32[] colors = null;
    /// <summary>
    /// Hull size copied in CreateQuads; QuadIndex walks this range, so before the first build it
    /// finds nothing and returns -1.
    /// </summary>
    [System.NonSerialized]
    public int width;
    [System.NonSerialized]
    public int height;
    /// <summary>
    /// Set by Refresh and cleared by LateUpdate after it rebuilds.
    /// </summary>
    [System.NonSerialized]
    public bool dirty;

    /// <summary>
    /// The int cast truncates toward zero, so a position half a cell left of the origin still gives
    /// cell 0.
    /// </summary>
    public int cellX
    {
        get { return (int)(transform.position.x / GameSpace.GRID_SIZE); }
    }
    public int cellY
    {
        get { return (int)(transform.position.y / GameSpace.GRID_SIZE); }
    }

    public void Init(ShipPlan shipPlan)
    {
        lmesh = new Mesh();

        this.shipPlan = shipPlan;

        CreateGeometry();
    }

    /// <summary>
    /// Counts cells with the same filter CreateQuads uses, so the arrays get exactly one group of
    /// slots per quad; if the two filters differed, CreateQuads would write past the arrays or
    /// leave zeroed quads.
    /// </summary>
    void CreateGeometry()
    {
        int quadCount = 0;
        for (int y = 0; y < shipPlan.GetHullHeight(); y++)
        {
            for (int x = 0; x < shipPlan.GetHullWidth(); x++)
            {
                HullSection h = shipPlan.GetHullSections()[x, y];
                if (shipPlan.hullPlan[x, y] != 0 && h != null && h.dead == false && h.isBuilding == false)
                {
                    quadCount++;
                }
            }
        }
        CreateQuads(quadCount);
    }

    /// <summary>
    /// Returns the quad's four corners relative to the cell's lower-left point; corner i is paired
    /// with UV i in CreateQuads. Only types 1 and 11 use the neighbor flags; types 2–9 and 12–19
    /// have fixed corner sets padded outward, and any other value gets a full square padded on all
    /// sides.
    /// </summary>
    void GetCornersOfQuad(int cx, int cy, float pad, out float x0, out float y0, out float x1, out float y1, out float x2, out float y2, out float x3, out float y3)
    {
        int type = shipPlan.hullPlan[cx, cy];
        // A side counts as joined when the neighbor passes the same intact filter; a cell on the
        // hull edge has no neighbor there and stays unjoined.
        bool rDone = false;
        if (cx < shipPlan.GetHullWidth() - 1)
        {
            HullSection r = shipPlan.GetHullSections()[cx + 1, cy];
            rDone = shipPlan.hullPlan[cx + 1, cy] != 0 && r != null && r.dead == false && r.isBuilding == false;
        }
        bool lDone = false;
        if (cx > 0)
        {
            HullSection r = shipPlan.GetHullSections()[cx - 1, cy];
            lDone = shipPlan.hullPlan[cx - 1, cy] != 0 && r != null && r.dead == false && r.isBuilding == false;
        }
        bool tDone = false;
        if (cy < shipPlan.GetHullHeight() - 1)
        {
            HullSection r = shipPlan.GetHullSections()[cx, cy + 1];
            tDone = shipPlan.hullPlan[cx, cy + 1] != 0 && r != null && r.dead == false && r.isBuilding == false;
        }
        bool bDone = false;
        if (cy > 0)
        {
            HullSection r = shipPlan.GetHullSections()[cx, cy - 1];
            bDone = shipPlan.hullPlan[cx, cy - 1] != 0 && r != null && r.dead == false && r.isBuilding == false;
        }

        if (type == 1 || type == 11)
        {
            // Padding is dropped on joined sides so adjacent squares meet edge to edge. Example
            // with GRID_SIZE g and pad p, only the left neighbor intact: corners (0,-p), (g+p,-p),
            // (g+p,g+p), (0,g+p).
            float l = lDone ? 0 : pad;
            float r = rDone ? 0 : pad;
            float t = tDone ? 0 : pad;
            float b = bDone ? 0 : pad;
            x0 = 0 - l;
            y0 = 0 - b;
            x1 = 0 + GameSpace.GRID_SIZE + r;
            y1 = 0 - b;
            x2 = 0 + GameSpace.GRID_SIZE + r;
            y2 = 0 + GameSpace.GRID_SIZE + t;
            x3 = 0 - l;
            y3 = 0 + GameSpace.GRID_SIZE + t;
        }
        else if (type == 2 || type == 12)
        {
            x0 = 0;
            y0 = 0 - pad;
            x1 = 0 + GameSpace.GRID_SIZE + pad;
            y1 = 0;
            x2 = 0;
            y2 = 0 + GameSpace.GRID_SIZE + pad;
            x3 = 0 - pad;
            y3 = 0;
        }
        else if (type == 3 || type == 13)
        {
            x0 = 0 - pad;
            y0 = 0;
            x1 = 0 + GameSpace.GRID_SIZE;
            y1 = 0 - pad;
            x2 = 0 + GameSpace.GRID_SIZE + pad;
            y2 = 0;
            x3 = 0 + GameSpace.GRID_SIZE;
            y3 = 0 + GameSpace.GRID_SIZE + pad;
        }
        else if (type == 4 || type == 14)
        {
            x0 = 0 + GameSpace.GRID_SIZE;
            y0 = 0 - pad;
            x1 = 0 + GameSpace.GRID_SIZE + pad;
            y1 = 0 + GameSpace.GRID_SIZE;
            x2 = 0 + GameSpace.GRID_SIZE;
            y2 = 0 + GameSpace.GRID_SIZE + pad;
            x3 = 0 - pad;
            y3 = 0 + GameSpace.GRID_SIZE;
        }
        else if (type == 5 || type == 15)
        {
            x0 = 0;
            y0 = 0 - pad;
            x1 = 0 + GameSpace.GRID_SIZE + pad;
            y1 = 0 + GameSpace.GRID_SIZE;
            x2 = 0;
            y2 = 0 + GameSpace.GRID_SIZE + pad;
            x3 = 0 - pad;
            y3 = 0 + GameSpace.GRID_SIZE;
        }
        else if (type == 6 || type == 16)
        {
            x0 = 0 - pad;
            y0 = 0;
            x1 = 0 + GameSpace.GRID_SIZEHALF;
            y1 = 0 - pad;
            x2 = 0 + GameSpace.GRID_SIZE + pad;
            y2 = 0;
            x3 = 0 + GameSpace.GRID_SIZEHALF;
            y3 = 0 + GameSpace.GRID_SIZEHALF + pad;
        }
        else if (type == 7 || type == 17)
        {
            x0 = 0 + GameSpace.GRID_SIZEHALF - pad;
            y0 = 0 + GameSpace.GRID_SIZEHALF;
            x1 = 0 + GameSpace.GRID_SIZE;
            y1 = 0 - pad;
            x2 = 0 + GameSpace.GRID_SIZE + pad;
            y2 = 0 + GameSpace.GRID_SIZEHALF;
            x3 = 0 + GameSpace.GRID_SIZE;
            y3 = 0 + GameSpace.GRID_SIZE + pad;
        }
        else if (type == 8 || type == 18)
        {
            x0 = 0 + GameSpace.GRID_SIZEHALF;
            y0 = 0 + GameSpace.GRID_SIZEHALF - pad;
            x1 = 0 + GameSpace.GRID_SIZE + pad;
            y1 = 0 + GameSpace.GRID_SIZE;
            x2 = 0 + GameSpace.GRID_SIZEHALF;
            y2 = 0 + GameSpace.GRID_SIZE + pad;
            x3 = 0 - pad;
            y3 = 0 + GameSpace.GRID_SIZE;
        }
        else if (type == 9 || type == 19)
        {
            x0 = 0;
            y0 = 0 - pad;
            x1 = 0 + GameSpace.GRID_SIZEHALF + pad;
            y1 = 0 + GameSpace.GRID_SIZEHALF;
            x2 = 0;
            y2 = 0 + GameSpace.GRID_SIZE + pad;
            x3 = 0 - pad;
            y3 = 0 + GameSpace.GRID_SIZEHALF;
        }
        else
        {
            x0 = 0 - pad;
            y0 = 0 - pad;
            x1 = 0 + GameSpace.GRID_SIZE + pad;
            y1 = 0 - pad;
            x2 = 0 + GameSpace.GRID_SIZE + pad;
            y2 = 0 + GameSpace.GRID_SIZE + pad;
            x3 = 0 - pad;
            y3 = 0 + GameSpace.GRID_SIZE + pad;
        }
    }

    /// <summary>
    /// Fills four vertices, UVs and colors and six triangle indices per quad in the same row-major
    /// order as CreateGeometry and QuadIndex. Every rebuild resets all quads to opaque white,
    /// discarding earlier SetQuadColor changes.
    /// </summary>
    void CreateQuads(int quadCount)
    {
        width = shipPlan.GetHullWidth();
        height = shipPlan.GetHullHeight();
        int size = quadCount;
        uv = new Vector2[size * 4];
        ts = new int[6 * size];
        vs = new Vector3[size * 4];
        colors = new Color32[size * 4];
        Color c = (Color32)new Color32(255, 255, 255, 255);
        // Places the command module cell's center at the local origin: that cell's lower-left
        // corner lands at -GRID_SIZE/2 on each axis.
        float x_start = -shipPlan.commandModuleX * GameSpace.GRID_SIZE - GameSpace.GRID_SIZEHALF;
        float y_start = -shipPlan.commandModuleY * GameSpace.GRID_SIZE - GameSpace.GRID_SIZEHALF;
        int qi = 0;
        for (int cy = 0; cy < height; cy++)
        {
            for (int cx = 0; cx < width; cx++)
            {
                int type = shipPlan.hullPlan[cx, cy];
                HullSection h = shipPlan.GetHullSections()[cx, cy];
                if (type != 0 && h != null && h.dead == false && h.isBuilding == false)
                {
                    uv[qi * 4] = new Vector2(0, 0);
                    uv[qi * 4 + 1] = new Vector2(1, 0);
                    uv[qi * 4 + 2] = new Vector2(1, 1);
                    uv[qi * 4 + 3] = new Vector2(0, 1);
                    // The triangles (0,2,1) and (2,0,3) split the quad along the corner 0 to
                    // corner 2 diagonal and share one winding.
                    ts[qi * 6 + 0] = qi * 4 + 0;
                    ts[qi * 6 + 1] = qi * 4 + 2;
                    ts[qi * 6 + 2] = qi * 4 + 1;
                    ts[qi * 6 + 3] = qi * 4 + 2;
                    ts[qi * 6 + 4] = qi * 4 + 0;
                    ts[qi * 6 + 5] = qi * 4 + 3;
                    colors[qi * 4] = (Color32)c;
                    colors[qi * 4 + 1] = (Color32)c;
                    colors[qi * 4 + 2] = (Color32)c;
                    colors[qi * 4 + 3] = (Color32)c;

                    float x = x_start + cx * GameSpace.GRID_SIZE;
                    float y = y_start + cy * GameSpace.GRID_SIZE;
                    float x0, y0, x1, y1, x2, y2, x3, y3;
                    GetCornersOfQuad(cx, cy, SIZE, out x0, out y0, out x1, out y1, out x2, out y2, out x3, out y3);
                    vs[qi * 4] = new Vector3(x + x0, y + y0, 0);
                    vs[qi * 4 + 1] = new Vector3(x + x1, y + y1, 0);
                    vs[qi * 4 + 2] = new Vector3(x + x2, y + y2, 0);
                    vs[qi * 4 + 3] = new Vector3(x + x3, y + y3, 0);

                    qi++;
                }
            }
        }

        // Clearing first means the new, possibly shorter, vertex array is never checked against
        // the old triangle indices; vertices are likewise assigned before triangles.
        lmesh.Clear();
        lmesh.vertices = vs;
        lmesh.uv = uv;
        lmesh.triangles = ts;
        lmesh.colors32 = colors;
        // Bounds are set by hand to the whole hull grid, width*GRID_SIZE by height*GRID_SIZE,
        // centered on it, with zero depth.
        lmesh.bounds = new Bounds(new Vector3(x_start + width * GameSpace.GRID_SIZE / 2, y_start + height * GameSpace.GRID_SIZE / 2, 0), new Vector3(width * GameSpace.GRID_SIZE, height * GameSpace.GRID_SIZE, 0));
        GetComponent<MeshFilter>().mesh = lmesh;
    }

    /// <summary>
    /// Recolors the quad of hull cell (i, j) and reassigns colors32 so the mesh picks up the
    /// change; a cell with no quad is ignored. Each call rescans the grid through QuadIndex.
    /// </summary>
    public void SetQuadColor(int i, int j, Color32 c)
    {
        int qi = QuadIndex(i, j);
        if (qi < 0) return;
        colors[qi * 4] = c;
        colors[qi * 4 + 1] = c;
        colors[qi * 4 + 2] = c;
        colors[qi * 4 + 3] = c;
        lmesh.colors32 = colors;
    }

    /// <summary>
    /// Maps a hull cell to its quad index using the same filter and order as CreateQuads, or -1 if
    /// the cell has no quad.
    /// </summary>
    private int QuadIndex(int i, int j)
    {
        int qi = 0;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                HullSection h = shipPlan.GetHullSections()[x, y];
                bool intact = shipPlan.hullPlan[x, y] != 0 && h != null && h.dead == false && h.isBuilding == false;
                // Intact cells before the target add to qi. Example: in row 0 with cells 0 and 2
                // intact and cell 1 empty, QuadIndex(2,0) is 1 and QuadIndex(1,0) is -1.
                if (x == i && y == j) return intact ? qi : -1;
                if (intact) qi++;
            }
        }
        return -1;
    }

    public void Refresh()
    {
        dirty = true;
    }

    /// <summary>
    /// Rebuilds at most once per frame, after Update, and only after Refresh was called.
    /// </summary>
    void LateUpdate()
    {
        if (dirty)
        {
            CreateGeometry();
            dirty = false;
        }
    }

}
