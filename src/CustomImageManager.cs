using UnityEngine;

/// <summary>
/// One quad showing a unit's custom image: a cell of the 2048x2048 custom-image atlas (UVs in
/// 0..1), tinted with a colour. Images whose name ends in "pp" come from the second atlas material.
/// A UV rect with a negative x ("NONE") hides the quad.
/// </summary>
public class CustomImageManager : MonoBehaviour
{
    public Material imageMaterial;
    public Material ppImageMaterial;

    Color color = Color.white;
    Mesh mesh;

    void Awake()
    {
        EnsureMesh();
    }

    void EnsureMesh()
    {
        if (mesh != null)
        {
            return;
        }
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf == null)
        {
            mf = gameObject.AddComponent<MeshFilter>();
        }
        mesh = new Mesh();
        // A unit quad centred on the object; the prefab's scale sizes it.
        mesh.vertices = new Vector3[] {
            new Vector3(-0.5f, -0.5f, 0f),
            new Vector3(-0.5f, 0.5f, 0f),
            new Vector3(0.5f, 0.5f, 0f),
            new Vector3(0.5f, -0.5f, 0f)
        };
        mesh.uv = new Vector2[] { Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero };
        mesh.colors = new Color[] { color, color, color, color };
        mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
        mesh.RecalculateBounds();
        mf.mesh = mesh;
    }

    public void SetColor(Color c)
    {
        EnsureMesh();
        color = c;
        mesh.colors = new Color[] { c, c, c, c };
    }

    public Color GetColor()
    {
        return color;
    }

    public void SetUVs(Rect uv)
    {
        EnsureMesh();
        Renderer r = GetComponent<Renderer>();
        if (uv.x < 0f || uv.width <= 0f || uv.height <= 0f)
        {
            if (r != null)
            {
                r.enabled = false;
            }
            return;
        }
        mesh.uv = new Vector2[] {
            new Vector2(uv.xMin, uv.yMin),
            new Vector2(uv.xMin, uv.yMax),
            new Vector2(uv.xMax, uv.yMax),
            new Vector2(uv.xMax, uv.yMin)
        };
        if (r != null)
        {
            r.enabled = true;
        }
    }

    public void SetMaterial(bool pp)
    {
        Renderer r = GetComponent<Renderer>();
        if (r == null)
        {
            return;
        }
        Material m = pp ? ppImageMaterial : imageMaterial;
        if (m != null)
        {
            r.sharedMaterial = m;
        }
    }
}
