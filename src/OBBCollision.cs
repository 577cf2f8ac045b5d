using UnityEngine;

/// <summary>
/// A 2D oriented box for overlap tests between parked ship ghosts. UpdatePosition places it;
/// Overlaps is a separating-axis test on the two boxes' axes.
/// </summary>
public class OBBCollision
{
    // Corners, counter-clockwise.
    private Vector2[] corners = new Vector2[4];
    // The two edge directions (unit vectors).
    private Vector2[] axes = new Vector2[2];

    public OBBCollision()
    {
    }

    /// <summary>
    /// Places the box: centre, full width and height, and rotation in radians.
    /// </summary>
    public void UpdatePosition(Vector2 center, float width, float height, float angleRadians)
    {
        Vector2 ax = new Vector2(Mathf.Cos(angleRadians), Mathf.Sin(angleRadians));
        Vector2 ay = new Vector2(-ax.y, ax.x);
        Vector2 hx = ax * (width / 2f);
        Vector2 hy = ay * (height / 2f);
        corners[0] = center - hx - hy;
        corners[1] = center + hx - hy;
        corners[2] = center + hx + hy;
        corners[3] = center - hx + hy;
        axes[0] = ax;
        axes[1] = ay;
    }

    /// <summary>
    /// True when the boxes overlap: no axis of either box separates their projections.
    /// Boxes that touch count as overlapping (callers shrink the sides to allow shared edges).
    /// </summary>
    public bool Overlaps(OBBCollision other)
    {
        return !Separated(axes, other) && !Separated(other.axes, other);
    }

    private bool Separated(Vector2[] testAxes, OBBCollision other)
    {
        for (int i = 0; i < testAxes.Length; i++)
        {
            float min1, max1, min2, max2;
            Project(corners, testAxes[i], out min1, out max1);
            Project(other.corners, testAxes[i], out min2, out max2);
            if (max1 < min2 || max2 < min1)
            {
                return true;
            }
        }
        return false;
    }

    private static void Project(Vector2[] points, Vector2 axis, out float min, out float max)
    {
        min = float.MaxValue;
        max = float.MinValue;
        for (int i = 0; i < points.Length; i++)
        {
            float d = Vector2.Dot(points[i], axis);
            if (d < min) min = d;
            if (d > max) max = d;
        }
    }
}
