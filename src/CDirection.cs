/// <summary>
/// Directions of the structure-painting panel, in 45 degree steps counter-clockwise from +X;
/// CENTER is no direction.
/// </summary>
public enum CDirection
{
    RIGHT = 0,
    UP_RIGHT = 1,
    UP = 2,
    UP_LEFT = 3,
    LEFT = 4,
    DOWN_LEFT = 5,
    DOWN = 6,
    DOWN_RIGHT = 7,
    CENTER = 8
}
