/// <summary>
/// Tint state of a pickup: white on open ground, red while covered land is under it.
/// </summary>
public enum CoveredLand
{
    WHITE_LAND = 0,
    RED_LAND = 1
}
