/// <summary>
/// Desktop window helper held by MainMenu. Nothing in the game calls into it, so it has no
/// members.
/// </summary>
public class WindowUtil
{
    public WindowUtil()
    {
    }
}
