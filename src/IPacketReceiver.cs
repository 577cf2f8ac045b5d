/// <summary>
/// The target of construction packets. CentralCore serves receivers in order of request time,
/// then UID. The path members come from IPacketPathConnectable.
/// </summary>
public interface IPacketReceiver : IPacketPathConnectable
{
    bool NeedsPacket();
    int GetPacketRequestTime();
    int GetUID();
    void AssignPacket();
    void UnassignPacket();
    void ApplyPacket(Packet p);
    float GetEnergyDemand();
    bool IsDead();
    bool IsBuilding();
}
