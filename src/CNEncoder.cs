/// <summary>
/// Checks a corporation-name (CN) key. The key scheme is not part of this build, so no key is
/// accepted: every key is refused and the version and score are zero.
/// </summary>
public static class CNEncoder
{
    public static bool CheckKey(string key, out uint version, out uint score)
    {
        version = 0;
        score = 0;
        return false;
    }
}
