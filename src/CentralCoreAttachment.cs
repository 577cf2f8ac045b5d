/*
 * Lets a piece attachment send construction packets. It joins GameSpace's dispatcher list in Start
 * and leaves it on destruction, and it charges the parent's central core one energy only when
 * Packet.GetPacket returns a packet.
 */
using UnityEngine;

public class CentralCoreAttachment : PieceAttachment, IPacketDispatcher
{
	protected override void Awake()
    {
		base.Awake();
		isBuilding = false;
		health = MAX_HEALTH;
    }
	
	protected override void Start()
	{
		base.Start();
		GameSpace.instance.packetDispatchers.Add(this);
	}

	public override void GameUpdate()
	{
		base.GameUpdate();
	}
	
	public override void DestroyAttachment()
	{
		base.DestroyAttachment();
		GameSpace.instance.packetDispatchers.Remove(this);
	}

	public Piece GetParent()
	{
		return parent;
	}

	public void DispatchPacket(IPacketReceiver r)
	{

		Packet p = Packet.GetPacket(Packet.PACKET_TYPE.CONSTRUCTION, this, GetParent(), r);
		if(p != null)
		{
			CentralCore c = parent.GetCentralCore();
			if(c != null)
				c.energy -= 1f;
		}
	}
}
