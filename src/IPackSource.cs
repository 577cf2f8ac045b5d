using UnityEngine;

/// <summary>
/// The sending end of the energy pack network. GameSpace picks the nearest source that has at
/// least one unit of energy available.
/// </summary>
public interface IPackSource
{
    Vector3 GetPosition();
    int GetUID();
    bool OwnerIsUnitManager();
    float AvailableEnergy();
    void DispatchPack(IPackReceiver r, PackPath path);
    void AddPath(PackPath pp);
    void RemovePath(PackPath pp);
    void RemoveShipGhostPath(ShipGhostPath pp);
}
