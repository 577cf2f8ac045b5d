/// <summary>
/// Something stepped once per game tick.
/// </summary>
public interface Updatable
{
    void GameUpdate();
}
