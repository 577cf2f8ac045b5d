/// <summary>
/// A pair of ints: a grid cell, a module size or a patrol point.
/// </summary>
public class IntPair
{
    public int x;
    public int y;

    public IntPair(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
