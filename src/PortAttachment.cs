/*
 * An attachment that also acts as a packet dispatcher. It is listed in GameSpace.packetDispatchers
 * from Start until it is destroyed. Each construction packet it manages to create costs its
 * parent's core one energy, if the parent has a core.
 */
using UnityEngine;
using System;


public class PortAttachment : PieceAttachment, IPacketDispatcher {

    [NonSerialized]
    public int RANGE = 25;

    protected override void Awake() {
        base.Awake();
    }

    protected override void Start() {
        base.Start();
        GameSpace.instance.packetDispatchers.Add(this);
    }

    public override void GameUpdate() {
        base.GameUpdate();
        if (dead) {
            return;
        }

    }

    public override void DestroyAttachment() {
        base.DestroyAttachment();
        GameSpace.instance.packetDispatchers.Remove(this);
    }


    public Piece GetParent() {
        return this.parent;
    }

    /// <summary>
    /// Energy is taken only when Packet.GetPacket returns a packet and the parent has a core.
    /// </summary>
    public void DispatchPacket(IPacketReceiver r) {
        Packet p = Packet.GetPacket(Packet.PACKET_TYPE.CONSTRUCTION, this, GetParent(), r);
        if (p != null) {
            CentralCore cc = parent.GetCentralCore();
            if (cc != null) {
                cc.energy--;
            }
        }
    }
}
