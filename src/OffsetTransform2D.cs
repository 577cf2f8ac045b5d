using UnityEngine;

/// <summary>
/// A ship's transform as seen from its hull centre. The ship's Transform sits on the command
/// module; this places and turns it about the centre, which lies cellOffset cells away from the
/// command module in the ship's own (unrotated) frame.
/// </summary>
public class OffsetTransform2D
{
    public Transform target;

    // Hull centre minus command-module cell, in cells.
    public Vector2 cellOffset;

    public OffsetTransform2D(Transform target, Vector2 cellOffset)
    {
        this.target = target;
        this.cellOffset = cellOffset;
    }

    // The centre's offset from the target in world units, turned by the target's rotation.
    private Vector3 WorldOffset()
    {
        return RotatePoint(cellOffset * GameSpace.GRID_SIZE, target.eulerAngles.z);
    }

    /// <summary>
    /// World position of the hull centre. Setting it moves the target so the centre lands there.
    /// </summary>
    public Vector3 position
    {
        get
        {
            return target.position + WorldOffset();
        }
        set
        {
            Vector3 offset = WorldOffset();
            target.position = new Vector3(value.x - offset.x, value.y - offset.y, value.z);
        }
    }

    /// <summary>
    /// The target's rotation in degrees. Setting it turns the target about the hull centre, so
    /// the centre stays where it is.
    /// </summary>
    public Vector3 eulerAngles
    {
        get
        {
            return target.eulerAngles;
        }
        set
        {
            Vector3 center = position;
            target.eulerAngles = value;
            position = center;
        }
    }

    /// <summary>
    /// Turns by the given degrees, like Transform.Rotate, about the hull centre.
    /// </summary>
    public void Rotate(float x, float y, float z)
    {
        Vector3 center = position;
        target.Rotate(x, y, z);
        position = center;
    }

    /// <summary>
    /// point turned by angle degrees counter-clockwise about the origin.
    /// </summary>
    public static Vector3 RotatePoint(Vector2 point, float angle)
    {
        float rad = angle * Mathf.Deg2Rad;
        float c = Mathf.Cos(rad);
        float s = Mathf.Sin(rad);
        return new Vector3(point.x * c - point.y * s, point.x * s + point.y * c, 0f);
    }
}
