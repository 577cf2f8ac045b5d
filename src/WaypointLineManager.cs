using UnityEngine;

/// <summary>
/// A dashed line between a land unit's move ghost and its next waypoint or the unit: one quad per
/// dash in one mesh. SetPositions rebuilds the mesh only when its inputs change.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class WaypointLineManager : MonoBehaviour
{
    public float dashLength = 6f;
    public float gapLength = 4f;
    public Color color = new Color(1f, 1f, 1f, 0.6f);

    Mesh lmesh;
    bool built = false;
    Vector3 lastS;
    Vector3 lastE;
    float lastW;

    void Awake()
    {
        lmesh = new Mesh();
        GetComponent<MeshFilter>().sharedMesh = lmesh;
    }

    public void SetPositions(Vector3 s, Vector3 e, float w)
    {
        if (built && w == lastW && s == lastS && e == lastE) {
            return;
        }
        built = true;
        lastS = s;
        lastE = e;
        lastW = w;

        Vector3 d = new Vector3(e.x - s.x, e.y - s.y, 0);
        float length = d.magnitude;
        float step = dashLength + gapLength;
        // A whole dash starts every step; the last one is cut off at the end point. For example a
        // length of 25 with dash 6 and gap 4 gives dashes at 0-6, 10-16 and 20-25.
        int dashes = (length > 0 && step > 0) ? Mathf.CeilToInt(length / step) : 0;
        Vector3 dir = dashes > 0 ? d / length : Vector3.zero;
        float hw = w / 2f;
        Vector3 side = new Vector3(dir.y * hw, -dir.x * hw, 0);

        Vector3[] v = new Vector3[dashes * 4];
        Color[] c = new Color[dashes * 4];
        Vector2[] uv = new Vector2[dashes * 4];
        int[] t = new int[dashes * 6];
        for (int i = 0; i < dashes; i++) {
            float a = i * step;
            float b = Mathf.Min(a + dashLength, length);
            float z0 = Mathf.Lerp(s.z, e.z, a / length);
            float z1 = Mathf.Lerp(s.z, e.z, b / length);
            Vector3 p0 = new Vector3(s.x + dir.x * a, s.y + dir.y * a, z0);
            Vector3 p1 = new Vector3(s.x + dir.x * b, s.y + dir.y * b, z1);
            v[i * 4] = p0 + side;
            v[i * 4 + 1] = p0 - side;
            v[i * 4 + 2] = p1 + side;
            v[i * 4 + 3] = p1 - side;
            for (int k = 0; k < 4; k++) {
                c[i * 4 + k] = color;
            }
            uv[i * 4] = new Vector2(0, 0);
            uv[i * 4 + 1] = new Vector2(0, 1);
            uv[i * 4 + 2] = new Vector2(1, 0);
            uv[i * 4 + 3] = new Vector2(1, 1);
            t[i * 6] = i * 4;
            t[i * 6 + 1] = i * 4 + 1;
            t[i * 6 + 2] = i * 4 + 2;
            t[i * 6 + 3] = i * 4 + 1;
            t[i * 6 + 4] = i * 4 + 3;
            t[i * 6 + 5] = i * 4 + 2;
        }
        lmesh.Clear();
        lmesh.vertices = v;
        lmesh.colors = c;
        lmesh.uv = uv;
        lmesh.triangles = t;
        lmesh.RecalculateBounds();
    }
}
