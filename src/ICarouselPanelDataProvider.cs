/// <summary>
/// Feeds the entries shown on the rotating carousel panels.
/// </summary>
public interface ICarouselPanelDataProvider
{
    // Null when i is out of range.
    object GetPanelData(int i);
    int GetPanelDataCount();
}
