/// <summary>
/// An attachment that sends a construction packet from its parent piece towards a receiver.
/// </summary>
public interface IPacketDispatcher
{
    Piece GetParent();
    void DispatchPacket(IPacketReceiver r);
}
