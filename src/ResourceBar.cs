using UnityEngine;

/// <summary>
/// A ResourceBar is a simple rectangle which is designed to visually represent the value of a 
/// variable. The ResourceBar will stretch to fill the maximum area it has reserved horizontally
/// (the vertical measurement stays constant). This area is the 'WIDTH' which can be controlled from
/// the inspector.  If the ResourceBar component is a descendant of a GameObject with a RectTransform
/// component, the scale of that object will determine the pixel size of the bar.  So, for example, to 
/// make a health bar that will be 50 pixels wide, try putting the ResourceBar component on an empty
/// child object of the unit, set the WIDTH property to 50, move the object to be above the unit
/// and then set the object's scale to be 0.5 (ResourceBar automatically does the scaling).
/// </summary>
public class ResourceBar : MonoBehaviour
{
    /// <summary>
    /// The height.
    /// </summary>
	private const float HEIGHT = 1;
    /// <summary>
    /// The width of the atlas
    /// </summary>
    private const float ATLAS_WIDTH = 128;
    /// <summary>
    /// The height of the atlas
    /// </summary>
    private const float ATLAS_HEIGHT = 11;
    /// <summary>
    /// The border z offset
    /// </summary>
	private const float BORDER_Z = 0;
    /// <summary>
    /// The number of segments which make up the fill bar
    /// </summary>
	private const int SEGMENTS = 10;

    /// <summary>
    /// The cached mesh
    /// </summary>
	private Mesh lmesh;
    /// <summary>
    /// The current position
    /// </summary>
	private Vector3 position;

    /// <summary>
    /// The width, which is the maximum width of the fill area. The height is constant.
    /// </summary>
    public float WIDTH = 20;
    
    /// <summary>
    /// The color of the bar in non-empty areas
    /// </summary>
    [System.NonSerialized]
    public Color barColor = Color.white;

    /// <summary>
    /// The color of the bar in empty areas
    /// </summary>
    [System.NonSerialized]
    public Color unusedBarColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
    
    /// <summary>
    /// The color of the border (this should be set to white if an outline is provided on the sharedmaterial)
    /// </summary>
    [System.NonSerialized]
    public Color borderColor = Color.white;

    /// <summary>
    /// The sorting layer id to use
    /// </summary>
    public int sortingLayerID = 0;
    /// <summary>
    /// The sorting order to use
    /// </summary>
    public int sortingOrder = 0;
    
    /// <summary>
    /// Builds an eight-vertex mesh, but the triangles use only vertices 0 to 3. Vertices 0 to 3 are
    /// the fill and are tinted barColor; vertices 4 to 7 are tinted clear. A MeshFilter must be on
    /// the same GameObject, or the sharedMesh assignment throws.
    /// </summary>
    void Awake() 
	{
        lmesh = new Mesh();

        // The vertex array is assigned first because Unity rejects colors and uv arrays whose
        // length differs from the vertex count.
        lmesh.vertices = new Vector3[8];
        lmesh.colors = new Color[] { barColor, barColor, barColor, barColor,
                                     Color.clear, Color.clear, Color.clear, Color.clear };
        lmesh.uv     = new Vector2[] { new Vector2(1, 1),
                                       new Vector2(1, 1),
                                       new Vector2(1, 1),
                                       new Vector2(1, 1),
                                       Vector2.zero,
                                       Vector2.zero,
                                       Vector2.zero,
                                       Vector2.zero };

        // The first six indices are the fill quad (0,1,2 and 1,3,2). The trailing six zeros make
        // degenerate triangles that cover no area.
        lmesh.triangles = new int[] { 0, 1, 2, 1, 3, 2, 0, 0, 0, 0, 0, 0 };

        gameObject.GetComponent<MeshFilter>().sharedMesh = lmesh;
        // This overrides any scale set in the inspector, so WIDTH 50 ends up 25 units wide in the
        // parent's space.
        transform.localScale = new Vector3(0.5f, 0.5f, 1);
    }

	// Use this for initialization
	void Start () 
	{
	
	}

    /// <summary>
    /// Only the first four vertices pick up barColor; the rest stay clear. Call this after any
    /// change to barColor, and only after Awake has created the mesh.
    /// </summary>
    public void RefreshColors()
    {
        lmesh.colors = new Color[] { barColor, barColor, barColor, barColor,
                                     Color.clear, Color.clear, Color.clear, Color.clear };
    }

    /// <summary>
    /// Width is the ratio of val to maxValue times WIDTH. With val 3, maxValue 10 and WIDTH 20, the
    /// fill is 6 wide. If both are zero the bar is empty. If only maxValue is zero the bar is full.
    /// The ratio is not clamped, so val 15 of 10 gives 30.
    /// </summary>
    public void SetValue(float val, float maxValue)
    {
        if (val == 0 && maxValue == 0)
        {
            maxValue = 1;
        }
        else if (maxValue == 0)
        {
            maxValue = val;
        }

        float width = (val / maxValue) * WIDTH; 

        // The mesh returns a copy of its vertices, so the edited array has to be assigned back
        // below.
        Vector3[] vertices = lmesh.vertices;

		// we flow the triangles in a ccw pattern as expected by Unity
		vertices[0] = new Vector3(0, 1, BORDER_Z);
		// Order is top-left, bottom-left, top-right, bottom-right, which matches the indices set
		// in Awake.
		vertices[1] = new Vector3(0, 0, BORDER_Z);
		vertices[2] = new Vector3(width, 1, BORDER_Z);
		vertices[3] = new Vector3(width, 0, BORDER_Z);

        lmesh.vertices = vertices;
        // Bounds are recalculated so culling follows the new width.
        lmesh.RecalculateBounds();
    }

    /// <summary>
    /// A mesh made with new Mesh is not freed with its GameObject, so it is destroyed here as well.
    /// </summary>
    public void DestroyResourceBar()
    {
        Destroy(lmesh);
        Destroy(gameObject);
    }


    public void SetPosition(Vector3 pos)
	{
		position = pos;
		transform.localPosition = position;
	}
}
