using UnityEngine;

/// <summary>
/// Runs in edit mode too, so the circle is redrawn in the editor whenever Update fires there.
/// </summary>
[ExecuteInEditMode]
[RequireComponent (typeof(LineRenderer))]
public class CircleOld : MonoBehaviour
{
    LineRenderer lineRenderer;
    public Color c1 = Color.white;
    public Color c2 = Color.white;
    public int pointCount = 100;
    public float size = 10f;
    public float lineWidth = 1f;
    // Use this for initialization
    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        RenderCircle();
    }
    // Update is called once per frame
    void Update()
    {
        RenderCircle();
    }

    public void RenderCircle()
    {
        // Positions are local, so the circle follows the object's transform without being rebuilt.
        lineRenderer.useWorldSpace = false;

        //Draw_us the Line
        lineRenderer.SetColors(c1, c2);
        lineRenderer.SetWidth(lineWidth, lineWidth);
        // One extra point repeats the first vertex at angle 2π so the outline closes; pointCount
        // 100 gives 101 positions.
        lineRenderer.SetVertexCount(pointCount + 1); //You need as many points as your Point_count or Length
        for (int i = 0; i <= pointCount; i++)
        {
            float rad = ((float)i / (float)(pointCount)) * 2.0f * Mathf.PI;
            float x = size * Mathf.Cos(rad);
            float y = size * Mathf.Sin(rad);

            Vector3 pos = new Vector3(x, y, 0);

            lineRenderer.SetPosition(i, pos);
        }
    }
}
