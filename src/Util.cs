using UnityEngine;

/// <summary>
/// Aiming helpers: signed turn angles, intercept prediction and wedge tests.
/// </summary>
public static class Util
{
    /// <summary>
    /// The signed shortest turn from fromDeg to toDeg, in degrees, in (-180, 180]. Positive is
    /// counter-clockwise.
    /// </summary>
    public static float AngleSpan(float fromDeg, float toDeg)
    {
        float span = (toDeg - fromDeg) % 360f;
        if (span > 180f)
        {
            span -= 360f;
        }
        else if (span <= -180f)
        {
            span += 360f;
        }
        return span;
    }

    /// <summary>
    /// Where a shot of the given speed (per tick) from shooterPos meets a target at targetPos that
    /// moves targetVelocity per tick. timeToImpact is the number of ticks to the meeting. When the
    /// shot can never catch the target, the target's current position is returned, with the
    /// time the shot needs to reach it.
    /// </summary>
    public static Vector2 PredictiveTarget(Vector2 shooterPos, Vector2 targetPos, float projectileSpeed, Vector2 targetVelocity, out float timeToImpact)
    {
        Vector2 d = targetPos - shooterPos;
        // |d + v t| = s t  =>  (v.v - s^2) t^2 + 2 (d.v) t + d.d = 0
        float a = Vector2.Dot(targetVelocity, targetVelocity) - projectileSpeed * projectileSpeed;
        float b = 2f * Vector2.Dot(d, targetVelocity);
        float c = Vector2.Dot(d, d);
        float t = -1f;
        if (Mathf.Abs(a) < 1e-6f)
        {
            if (Mathf.Abs(b) > 1e-6f)
            {
                t = -c / b;
            }
        }
        else
        {
            float disc = b * b - 4f * a * c;
            if (disc >= 0f)
            {
                float root = Mathf.Sqrt(disc);
                float t1 = (-b - root) / (2f * a);
                float t2 = (-b + root) / (2f * a);
                float tMin = Mathf.Min(t1, t2);
                float tMax = Mathf.Max(t1, t2);
                t = tMin >= 0f ? tMin : tMax;
            }
        }
        if (t < 0f)
        {
            timeToImpact = projectileSpeed > 0f ? d.magnitude / projectileSpeed : 0f;
            return targetPos;
        }
        timeToImpact = t;
        return targetPos + targetVelocity * t;
    }

    /// <summary>
    /// True when point lies inside the wedge between the rays origin->wedge1 and origin->wedge2
    /// (the narrower of the two angles they make, edges included). When both rays point the
    /// along one line the wedge does not restrict anything and every point is inside.
    /// </summary>
    public static bool IsPointInWedge(Vector2 origin, Vector2 point, Vector2 wedge1, Vector2 wedge2)
    {
        Vector2 a = wedge1 - origin;
        Vector2 b = wedge2 - origin;
        Vector2 p = point - origin;
        float ab = Cross(a, b);
        return Cross(a, p) * ab >= 0f && Cross(b, p) * -ab >= 0f;
    }

    private static float Cross(Vector2 u, Vector2 v)
    {
        return u.x * v.y - u.y * v.x;
    }
}
