using UnityEngine;

/// <summary>
/// Small distance helpers for shots and projectiles.
/// </summary>
public static class MyMath
{
    /// <summary>
    /// Distance between a and b in x and y; z is ignored.
    /// </summary>
    public static float Distance2D(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dy = a.y - b.y;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Distance from point to the segment lineA-lineB.
    /// </summary>
    public static float DistanceFromPointToLine(Vector2 point, Vector2 lineA, Vector2 lineB)
    {
        Vector2 ab = lineB - lineA;
        float len2 = Vector2.Dot(ab, ab);
        if (len2 <= 0f)
        {
            return Vector2.Distance(point, lineA);
        }
        float t = Mathf.Clamp01(Vector2.Dot(point - lineA, ab) / len2);
        return Vector2.Distance(point, lineA + ab * t);
    }
}
