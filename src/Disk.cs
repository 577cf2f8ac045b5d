/*
 * Builds a flat filled circle as a triangle fan in the XY plane. The center vertex has innerColor,
 * and a ring of pointCount vertices at radius size has outerColor, so vertex colors blend from the
 * middle outward. It runs in edit mode too, and RenderDisk can be called again after changing the
 * fields to rebuild the same mesh object.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class Disk : MonoBehaviour
{

    private Mesh lmesh;
    public Color outerColor = Color.white;
    public Color innerColor = Color.white;
    public int pointCount = 100;
    public float size = 10;

    void Start()
    {
        RenderDisk();
    }

    public void RenderDisk()
    {
        // The mesh is created once and shared through the MeshFilter; later calls clear and refill
        // it.
        if (lmesh == null) {
            lmesh = new Mesh();
            GetComponent<MeshFilter>().sharedMesh = lmesh;
        }
        lmesh.Clear();

        // Index 0 is the center and indices 1…pointCount are the ring. There are pointCount + 1
        // triangle slots: one per loop pass plus the closing one.
        Vector3[] vertices = new Vector3[pointCount + 1];
        Color[] colors = new Color[pointCount + 1];
        Vector2[] uvs = new Vector2[pointCount + 1];
        int[] triangles = new int[(pointCount + 1) * 3];

        vertices[0] = new Vector3(0f, 0f, 0f);
        colors[0] = innerColor;
        uvs[0] = new Vector2(0.5f, 0.5f);

        int i = 0;
        for (i = 0; i < pointCount; i++) {
            // Ring vertices are spaced evenly by angle, starting on the +X axis.
            float angle = (float)i / (float)pointCount * Mathf.PI * 2f;
            float cs = size * Mathf.Cos(angle);
            float si = size * Mathf.Sin(angle);
            vertices[i + 1] = new Vector3(cs, si, 0f);
            colors[i + 1] = outerColor;
            uvs[i + 1] = new Vector2((cs + 1f) / 2, (si + 1f) / 2);
            // Pass i joins the center with ring vertices i+1 and i. At i = 0 the third index is
            // the center itself, so that triangle has no area.
            triangles[i * 3] = 0;
            triangles[i * 3 + 1] = i + 1;
            triangles[i * 3 + 2] = i;
        }
        // After the loop i equals pointCount. This triangle joins the last ring vertex back to the
        // first and closes the circle.
        triangles[i * 3] = 0;
        triangles[i * 3 + 1] = 1;
        triangles[i * 3 + 2] = i;

        lmesh.vertices = vertices;
        lmesh.uv = uvs;
        lmesh.triangles = triangles;
        lmesh.colors = colors;
    }

}
