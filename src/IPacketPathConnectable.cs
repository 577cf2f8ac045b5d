using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A node in the packet-path graph: it knows its central core, its paths and the dispatchers that
/// can reach it, with their path distance.
/// </summary>
public interface IPacketPathConnectable
{
    void SetCentralCore(CentralCore core);
    CentralCore GetCentralCore();
    List<PacketPath> GetPaths();
    void AddPath(PacketPath p);
    void RemovePath(PacketPath p);
    void AddPacketDispatcher(Tuple<IPacketDispatcher, float> d);
    List<Tuple<IPacketDispatcher, float>> GetPacketDispatchers();
    Vector3 GetPosition();
    string GetName();
}
