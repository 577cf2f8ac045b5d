using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The receiving end of the energy pack network: GameSpace.DispatchPacks and PackSource use it to
/// pick, connect and deliver packs.
/// </summary>
public interface IPackReceiver
{
    void AssignPack();
    void UnassignPack();
    void ApplyPack(Pack p);
    bool NeedsPack();
    int GetPackRequestTime();
    int GetUID();
    object GetOwner();
    bool OwnerIsUnitManager();
    bool IsEnemy();
    bool IsDead();
    bool CanConnect();
    Vector3 GetPosition();
    List<PackPath> GetPaths();
    void AddPath(PackPath p);
    void RemovePath(PackPath p);
}
