using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds one mesh of ring segments for several range circles, leaving out arcs that lie inside
/// another circle of the same module type.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class CombinedCircles : MonoBehaviour
{
    public int pointCount = 100;
    public float lineThickness = 1f;
    private float actualLineThickness = 1f;
    public bool constantThickness = false;

    List<RangeCircle> circles = new List<RangeCircle>();
    List<Segment> segments = new List<Segment>();

    Mesh lmesh;
    Camera cam;
    float lastOrthographicSize;

    int visibleCounter;
    /// <summary>
    /// Number of LateUpdate frames the object stays active after the last Show call.
    /// </summary>
    private int MAX_VISIBLE_TIME = 2;
    bool hidden;

    private void Start()
    {
        cam = Camera.main;    
        actualLineThickness = lineThickness;    
    }

    private void LateUpdate()
    {
        // With constant thickness, line width scales with orthographic size so it looks the same
        // on screen; size 384 gives double the set thickness.
        if (constantThickness &&
            cam.orthographicSize != lastOrthographicSize)
        {
            lastOrthographicSize = cam.orthographicSize;
            actualLineThickness = lineThickness * cam.orthographicSize / 192f;
            // Quick render reuses the cached segments but applies the new thickness only to
            // geometry built afterwards, because segments are not rebuilt.
            RenderCircles(true);
        }

        // Show must be called again within MAX_VISIBLE_TIME frames or the object deactivates
        // itself.
        if (visibleCounter > 0)
        {
            visibleCounter--;
            
            if (visibleCounter == 0)
            {
                gameObject.SetActive(false);
            }
        }
    }

	public void SetHide(bool val)
    {
		// No-op when the requested state already holds; note hidden must be cleared before Show so
		// Show does not return early.
		if (val && hidden)
        {
			return;
        }

		if (!val && !hidden)
        {
			return;
        }

		if (val)
        {
            visibleCounter = 0;
			gameObject.SetActive (false);
        }
		else
        {
		    // hidden is still true at this point, so Show returns without activating; the object
		    // becomes visible on a later Show call.
		    Show();
        }

		hidden = val;
	}

    public void Show()
    {
        if (hidden)
        {
            return;
        }

        visibleCounter = MAX_VISIBLE_TIME;

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Keeps the caller's list itself, so later changes to that list affect the next full render.
    /// </summary>
    public void SetCircles(List<RangeCircle> circles)
    {
        this.circles = circles;
        RenderCircles();
    }

    public void ClearCircles(bool refresh = false)
    {
        circles = new List<RangeCircle>();
        if (refresh)
        {
            RenderCircles();
        }
    }

    public void AddCircle(float x, float y, float r, Color color, ShipPlan.ModuleType moduleType, bool refresh = false)
    {
        circles.Add(new RangeCircle(x, y, r, color, moduleType));
        if (refresh)
        {
            RenderCircles();
        }
    }

    public void RenderCircles(bool quick = false)
    {
        if (!quick)
        {
            segments = new List<Segment>();
            foreach (RangeCircle circle in circles)
            {
                RenderCircle(segments, circle);
            }
        }

        if (lmesh == null)
        {
            lmesh = new Mesh();
                GetComponent<MeshFilter>().sharedMesh = lmesh;
        }
        lmesh.Clear();

        int count = segments.Count;
        // Each segment is one quad: four vertices and two triangles. The triangle array is sized
        // count*12 but only count*6 entries are filled; the rest stay 0.
        Vector3[] vertices = new Vector3[count*4];
        Color[] colors = new Color[count*4];
        Vector2[] uvmesh = new Vector2[count*4];
        int[] triangles = new int[count*4*3];

        for (int segIndex = 0; segIndex < count; segIndex++)
        {
            int startIndex = segIndex * 4;
            Segment s = segments[segIndex];

            vertices[startIndex + 0] = new Vector3(s.item1.x, s.item1.y, 0);
            vertices[startIndex + 1] = new Vector3(s.item2.x, s.item2.y, 0);
            vertices[startIndex + 2] = new Vector3(s.item3.x, s.item3.y, 0);
            vertices[startIndex + 3] = new Vector3(s.item4.x, s.item4.y, 0);

            colors[startIndex + 0] = s.color;
            colors[startIndex + 1] = s.color;
            colors[startIndex + 2] = s.color;
            colors[startIndex + 3] = s.color;

            uvmesh[startIndex + 0] = new Vector2(0, 0);
            uvmesh[startIndex + 1] = new Vector2(0, 1);
            uvmesh[startIndex + 2] = new Vector2(1, 1);
            uvmesh[startIndex + 3] = new Vector2(1, 0);

            // Triangles (0,1,2) and (0,2,3) cover the quad item1..item4.
            triangles[segIndex*6 + 0] = startIndex + 0;
            triangles[segIndex*6 + 1] = startIndex + 1;
            triangles[segIndex*6 + 2] = startIndex + 2;
            triangles[segIndex*6 + 3] = startIndex + 0;
            triangles[segIndex*6 + 4] = startIndex + 2;
            triangles[segIndex*6 + 5] = startIndex + 3;
        }

        lmesh.vertices = vertices;
        lmesh.uv = uvmesh;
        lmesh.triangles = triangles;
        lmesh.colors = colors;
    }

    private void RenderCircle(List<Segment> segments, RangeCircle circle)
    {
        // Loop through and figure out quads
        float r = circle.r;
        // Unlike CircleOld, no closing point is needed: the last quad runs from angle i to i+1,
        // where i+1 equals pointCount, which is the full turn.
        for(int i = 0; i < pointCount; i++)
        {
            float rad = ((float)i / (float)(pointCount))*2f*Mathf.PI;

            float x = circle.x + r*Mathf.Cos(rad);
            float y = circle.y + r*Mathf.Sin(rad);

            Vector2 startEl = new Vector2(x, y);

            // Inner edge is actualLineThickness inward from the radius, so the ring grows inward
            // from the range radius.
            float x2 = circle.x + (r-actualLineThickness)*Mathf.Cos(rad);
            float y2 = circle.y + (r-actualLineThickness)*Mathf.Sin(rad);
            
            Vector2 startIn = new Vector2(x2, y2);

            float radNext = ((float)(i+1) / (float)(pointCount))*2f*Mathf.PI;

            float nx = circle.x + r*Mathf.Cos(radNext);
            float ny = circle.y + r*Mathf.Sin(radNext);
            Vector2 nextEl = new Vector2(nx, ny);

            float nx2 = circle.x + (r-actualLineThickness)*Mathf.Cos(radNext);
            float ny2 = circle.y + (r-actualLineThickness)*Mathf.Sin(radNext);
            Vector2 nextIn = new Vector2(nx2, ny2);

            // If all the points are already in a circle then don't generate this
            if (IsWithinRadius(x, y, circle) &&
                IsWithinRadius(nx, ny, circle))
            {
                continue;
            }

            Segment s = new Segment(new Vector2(nx2, ny2), new Vector2(nx, ny),
                            new Vector2(x, y), new Vector2(x2, y2), circle.color);

            segments.Add(s);
        }
    }

    private class Segment
    {
        public Vector2 item1, item2, item3, item4;
        public Color color;

        public Segment(Vector2 item1, Vector2 item2, Vector2 item3, Vector2 item4, Color color)
        {
            this.item1 = item1;
            this.item2 = item2;
            this.item3 = item3;
            this.item4 = item4;
            this.color = color;
        }
    }

    /// <summary>
    /// Checks every other circle of the same module type; a circle equal by x, y and r counts as
    /// the source and is skipped, so exact duplicates do not hide each other.
    /// </summary>
    bool IsWithinRadius(float x, float y, RangeCircle source)
    {
        foreach (RangeCircle c in circles)
        {
            if (c == source)
            {
                continue;
            }

            if (c.moduleType != source.moduleType)
            {
                continue;
            }

            float dx = x - c.x;
            float dy = y - c.y;
            float distSq = dx*dx + dy*dy;

            if (distSq <= c.r*c.r)
            {
                return true;
            }
        }
        return false;
    }

    public class RangeCircle
    {
        public float x, y, r;
        public Color color;
        public ShipPlan.ModuleType moduleType;
    
        public RangeCircle(float x, float y, float r, Color color, ShipPlan.ModuleType moduleType)
        {
            this.x = x;
            this.y = y;
            this.r = r;
            this.color = color;
            this.moduleType = moduleType;
        }

        public override bool Equals(System.Object o)
        {
            // If parameter is null return false.
            if (o == null || !(o is RangeCircle))
            {
                return false;
            }

            RangeCircle p = (RangeCircle) o;

            // Return true if the fields match:
            return (this == p);
        }

        /// <summary>
        /// Equality compares position and radius only; color and module type are ignored.
        /// </summary>
        public static bool operator ==(RangeCircle a, RangeCircle b)
        {
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }

            // Return true if the fields match:
            return a.x.Equals(b.x) && a.y.Equals(b.y) && a.r.Equals(b.r);
        }
        
        public static bool operator !=(RangeCircle a, RangeCircle b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// Returns how many points the two circles share, 0 to 2; when the result is 0, both outputs
    /// are NaN.
    /// </summary>
    int FindCircleCircleIntersections(float cx0, float cy0, float radius0,
    float cx1, float cy1, float radius1,
    out Tuple<float, float> intersection1, out Tuple<float, float> intersection2)
    {
        // Find the distance between the centers.
        float dx = cx0 - cx1;
        float dy = cy0 - cy1;
        double dist = Mathf.Sqrt(dx * dx + dy * dy);

        // See how many solutions there are.
        if (dist > radius0 + radius1) 
        {
            // No solutions, the circles are too far apart.
            intersection1 = new Tuple<float, float>(float.NaN, float.NaN);
            intersection2 = new Tuple<float, float>(float.NaN, float.NaN);
            return 0;
        } 
        else if (dist < Mathf.Abs(radius0 - radius1)) 
        {
            // No solutions, one circle contains the other.
            intersection1 = new Tuple<float, float>(float.NaN, float.NaN);
            intersection2 = new Tuple<float, float>(float.NaN, float.NaN);
            return 0;
        } 
        else if ((dist == 0) && (radius0 == radius1)) 
        {
            // No solutions, the circles coincide.
            intersection1 = new Tuple<float, float>(float.NaN, float.NaN);
            intersection2 = new Tuple<float, float>(float.NaN, float.NaN);
            return 0;
        }
        else
        {
            // Find a and h.
            double a = (radius0*radius0 -
                radius1*radius1 + dist*dist) / (2 * dist);
            double h = Mathf.Sqrt((float)(radius0*radius0 - a*a));
       
            // Find P2.
            double cx2 = cx0 + a * (cx1 - cx0) / dist;
            double cy2 = cy0 + a * (cy1 - cy0) / dist;
       
            // Get the points P3.
            intersection1 = new Tuple<float, float>((float)(cx2 + h * (cy1 - cy0) / dist), (float)(cy2 - h * (cx1 - cx0) / dist));
            intersection2 = new Tuple<float, float>((float)(cx2 - h * (cy1 - cy0) / dist), (float)(cy2 + h * (cx1 - cx0) / dist));

            if (dist == (radius0 + radius1)) return 1;
            return 2;
        }
    }
}
