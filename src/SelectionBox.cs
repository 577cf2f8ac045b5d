using UnityEngine;

/// <summary>
/// Represents the selection box that is drawn when the user drags in the scene. Note that
/// the name doesn't make much sense anymore - it originally described a box around a selected
/// unit and was using lines, but this is no longer.
/// </summary>
[RequireComponent (typeof (MeshFilter))]
[RequireComponent (typeof (MeshRenderer))]
[ExecuteInEditMode]
/// <summary>
/// Manages the selection 'box' which can be a set of lines or simply a rectangle, depending on
/// the sharedMaterial of the GameObject's MeshRenderer.
/// </summary>
public class SelectionBox : MonoBehaviour
{
    /// <summary>
    /// The the cached mesh
    /// </summary>
	private Mesh lmesh;
    
    /// <summary>
    /// The main camera (saved for efficiency)
    /// </summary>
    private Camera cam;

    /// <summary>
    /// The last known orthographic size of the mesh (useful for recomputing the constant size if
    /// the lines type is chosen.
    /// </summary>
    private float lastOrthographicSize;

    /// <summary>
    /// The starting location for the selection box/lines.
    /// </summary>
    private Vector2 _startLoc;

    /// <summary>
    /// The ending location for the selection boxes/lines.
    /// </summary>
    private Vector2 _endLoc;

    /// <summary>
    /// The color of the lines, when using the lines shader.
    /// </summary>
    [System.NonSerialized]
    public Color lineColor = Color.white;

    /// <summary>
    /// The line thickness to draw lines, when using the lines shader.
    /// </summary>
    [System.NonSerialized]
    public float lineThickness = 1.0f;

    /// <summary>
    /// The actual line thickness in Unity world-coordinate terms.
    /// </summary>
    private float actualLineThickness = 1.0f;

    /// <summary>
    /// A flag which indicates whether the thickness should be constant in terms of pixels.
    /// </summary>
    [System.NonSerialized]
    public bool constantThickness = true;

    /// <summary>
    /// The starting location.
    /// </summary>
    /// <value>The start loc.</value>
    public Vector2 startLoc
    {
        get
        {
            return _startLoc;
        }
        set
        {
            // Every assignment rebuilds the mesh, so setting both ends renders twice.
            _startLoc = value;
            RenderBox();
        }
    }
    
    /// <summary>
    /// The ending location.
    /// </summary>
    /// <value>The end loc.</value>
    public Vector2 endLoc
    { // actual location
        get
        {
            return _endLoc;
        }
        set
        {
            _endLoc = value;
            RenderBox();
        }
    }
    
    // Use this for initialization
    void Start()
    {
        // This renders before the camera is cached, using the default thickness. Camera.main needs
        // a camera tagged MainCamera, or LateUpdate throws while constantThickness is set.
        RenderBox();
        cam = Camera.main;
        // Later changes to lineThickness take effect only when the orthographic size changes.
        actualLineThickness = lineThickness;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (constantThickness)
        {
            // lastOrthographicSize starts at 0, so the first frame always recomputes unless the
            // size is 0.
            if (cam.orthographicSize != lastOrthographicSize)
            {
                lastOrthographicSize = cam.orthographicSize;
                // Thickness scales with zoom so it looks constant on screen. For example,
                // thickness 1 at size 96 gives 0.5 world units, and at size 192 gives 1.0.
                actualLineThickness = lineThickness * cam.orthographicSize / 192;
                RenderBox();
            }
        }
    }
    
    /// <summary>
    /// Renders the (lines, box) to create the selection box.
    /// </summary>
    public void RenderBox()
    {
        // The mesh is created lazily, because the setters can call this before Start.
        if (lmesh == null)
        {
            lmesh = new Mesh();
            gameObject.GetComponent<MeshFilter>().sharedMesh = lmesh;
        }

        lmesh.Clear();

        // Four strips of 4 vertices each make 16 vertices, and 6 indices each make 24 indices.
        Vector3[] vertices = new Vector3[16];
        Color[] colors = new Color[16];
        Vector2[] uv = new Vector2[16];
        int[] indices = new int[24];

        // Horizontal bottom flagbox
        float hat = actualLineThickness / 2;
        // Each strip runs along one edge and extends hat to either side of it. Every strip gets
        // full 0 to 1 UVs, so the texture stretches along each line.
        vertices[0] = new Vector3(startLoc.x, startLoc.y - hat, 0);
		vertices[1] = new Vector3(startLoc.x, startLoc.y + hat, 0);
		vertices[2] = new Vector3(endLoc.x, startLoc.y + hat, 0);
		vertices[3] = new Vector3(endLoc.x, startLoc.y - hat, 0);
        uv[0] = new Vector2(0, 0);
        uv[1] = new Vector2(0, 1);
        uv[2] = new Vector2(1, 1);
        uv[3] = new Vector2(1, 0);

        // Vertical bottom flagbox
        vertices[4] = new Vector3(startLoc.x - hat, startLoc.y, 0);
		vertices[5] = new Vector3(startLoc.x - hat, endLoc.y, 0);
		vertices[6] = new Vector3(startLoc.x + hat, endLoc.y, 0);
		vertices[7] = new Vector3(startLoc.x + hat, startLoc.y, 0);
        uv[4] = new Vector2(0, 0);
        uv[5] = new Vector2(0, 1);
        uv[6] = new Vector2(1, 1);
        uv[7] = new Vector2(1, 0);

        // Horizontal top flagbox
        vertices[8] = new Vector3(startLoc.x, endLoc.y - hat, 0);
		vertices[9] = new Vector3(startLoc.x, endLoc.y + hat, 0);
		vertices[10] = new Vector3(endLoc.x, endLoc.y + hat, 0);
		vertices[11] = new Vector3(endLoc.x, endLoc.y - hat, 0);
        uv[8] = new Vector2(0, 0);
        uv[9] = new Vector2(0, 1);
        uv[10] = new Vector2(1, 1);
        uv[11] = new Vector2(1, 0);

        // Vertical top flagbox
        vertices[12] = new Vector3(endLoc.x - hat, startLoc.y, 0);
		vertices[13] = new Vector3(endLoc.x - hat, endLoc.y, 0);
		vertices[14] = new Vector3(endLoc.x + hat, endLoc.y, 0);
		vertices[15] = new Vector3(endLoc.x + hat, startLoc.y, 0);
        uv[12] = new Vector2(0, 0);
        uv[13] = new Vector2(0, 1);
        uv[14] = new Vector2(1, 1);
        uv[15] = new Vector2(1, 0);

        for (int i = 0; i < 16; i++)
        {
            colors[i] = lineColor;
        }

        int n = 0;
        // i takes the values 0, 6, 12 and 18 while n takes 0, 4, 8 and 12. Each quad is the
        // triangles (n, n+1, n+2) and (n, n+2, n+3).
        for (int i = 0; i <= 18; i += 6)
        {
            indices[i] = n;
            indices[i + 1] = n + 1;
            indices[i + 2] = n + 2;
            indices[i + 3] = n;
            indices[i + 4] = n + 2;
            indices[i + 5] = n + 3;

            n += 4;
        }

        // Vertices must be assigned before triangles, because Unity checks the indices against the
        // vertex count at assignment.
        lmesh.vertices = vertices;
        lmesh.uv = uv;
        lmesh.triangles = indices;
        lmesh.colors = colors;
    }
}
