using UnityEngine;

/// <summary>
/// A flat ring mesh (the arms of a ship spawner): pointCount segments between innerRadius and
/// outerRadius. SetColor recolours every vertex.
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class Torus : MonoBehaviour
{
    public Color color = Color.white;
    public int pointCount = 64;
    public float innerRadius = 8;
    public float outerRadius = 10;

    private Mesh lmesh;

    void Start()
    {
        RenderTorus();
    }

    public void SetColor(Color c)
    {
        color = c;
        if (lmesh == null) {
            RenderTorus();
            return;
        }
        Color[] colors = new Color[lmesh.vertexCount];
        for (int i = 0; i < colors.Length; i++) {
            colors[i] = color;
        }
        lmesh.colors = colors;
    }

    public void RenderTorus()
    {
        if (lmesh == null) {
            lmesh = new Mesh();
            GetComponent<MeshFilter>().sharedMesh = lmesh;
        }
        lmesh.Clear();

        // Vertex 2i is on the inner edge and 2i+1 on the outer edge at angle i; each segment is
        // two triangles to the next angle, and the last one wraps back to angle 0.
        Vector3[] vertices = new Vector3[pointCount * 2];
        Color[] colors = new Color[pointCount * 2];
        Vector2[] uvs = new Vector2[pointCount * 2];
        int[] triangles = new int[pointCount * 6];

        for (int i = 0; i < pointCount; i++) {
            float angle = (float)i / (float)pointCount * Mathf.PI * 2f;
            float cs = Mathf.Cos(angle);
            float si = Mathf.Sin(angle);
            vertices[i * 2] = new Vector3(cs * innerRadius, si * innerRadius, 0f);
            vertices[i * 2 + 1] = new Vector3(cs * outerRadius, si * outerRadius, 0f);
            colors[i * 2] = color;
            colors[i * 2 + 1] = color;
            float u = (float)i / (float)pointCount;
            uvs[i * 2] = new Vector2(u, 0f);
            uvs[i * 2 + 1] = new Vector2(u, 1f);

            int n = (i + 1) % pointCount;
            triangles[i * 6] = i * 2;
            triangles[i * 6 + 1] = i * 2 + 1;
            triangles[i * 6 + 2] = n * 2;
            triangles[i * 6 + 3] = n * 2;
            triangles[i * 6 + 4] = i * 2 + 1;
            triangles[i * 6 + 5] = n * 2 + 1;
        }

        lmesh.vertices = vertices;
        lmesh.uv = uvs;
        lmesh.triangles = triangles;
        lmesh.colors = colors;
    }
}
