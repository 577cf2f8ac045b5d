/// <summary>
/// Checks the game's product key. The key scheme is not part of this build, so no key is accepted:
/// every key is refused and the out values are zero.
/// </summary>
public static class Encoder
{
    public static bool CheckKey(string key, out uint keyHash, out uint keyCheck)
    {
        keyHash = 0;
        keyCheck = 0;
        return false;
    }
}
