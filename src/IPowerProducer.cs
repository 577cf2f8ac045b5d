/// <summary>
/// Marks a unit that produces power.
/// </summary>
public interface IPowerProducer
{
    float GetPowerProduction();
}
