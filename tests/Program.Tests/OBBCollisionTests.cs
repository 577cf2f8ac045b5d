using UnityEngine;
using Xunit;

// Parked ship ghosts overlap by a separating-axis test of two oriented boxes.
public class OBBCollisionTests
{
    static OBBCollision Box(float x, float y, float w, float h, float degrees)
    {
        OBBCollision b = new OBBCollision();
        b.UpdatePosition(new Vector2(x, y), w, h, degrees * Mathf.Deg2Rad);
        return b;
    }

    [Fact]
    public void TurnedBoxOverlapsAndMissesByItsOwnAxes()
    {
        // A 2x2 box turned 45 degrees: its edges lie 1 from the centre along (1,1).
        OBBCollision diamond = Box(0, 0, 2, 2, 45);

        OBBCollision near = Box(0.9f, 0.9f, 1, 1, 0);
        Assert.True(diamond.Overlaps(near));
        Assert.True(near.Overlaps(diamond));

        // Inside the diamond's bounding square, but past its edge: only the diamond's axis separates.
        OBBCollision corner = Box(1.3f, 1.3f, 1, 1, 0);
        Assert.False(diamond.Overlaps(corner));
        Assert.False(corner.Overlaps(diamond));
    }
}
