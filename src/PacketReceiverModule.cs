/*
 * Manages a command module's demand for energy packets and applies the packets that arrive, either
 * to its construction progress or to its energy store. It allows at most one outstanding request
 * at a time. AssignPacket turns that request into an assigned packet, and the assigned count is
 * counted as energy already on its way. Each RequestPacket call records a 1 or a 0 in a 30-entry
 * window, and GetEnergyDemand falls back on that window once the store is full. The constructor
 * registers the object with GameSpace and DestroyModule unregisters it, so the two calls must be
 * paired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PacketReceiverModule : IPacketPathConnectable, IPacketReceiver
{
	public int MAX_ENERGY = 25;
	public int PACKET_REQUEST_RATE = 15;

	private CommandModule commandModule;
	private int packetRequestTime;
	private CentralCore centralCore;
	private List<PacketPath> paths;
	private int packetRequestSize;
	private int assignedPackets;
	private int packetRequestDelay;
	private List<Tuple<IPacketDispatcher, float>> packetDispatchers;
	
	/// <summary>
	/// Sliding window of the latest QUEUE_SIZE demand samples, and runningEnergyDemandTotal holds
	/// their sum so that averaging needs no loop.
	/// </summary>
	private Queue<float> energyDemandHistory;
	private int QUEUE_SIZE = 30;
	private float runningEnergyDemandTotal;
	
	public PacketReceiverModule (CommandModule cc) {
		commandModule = cc;
		paths = new List<PacketPath> ();
		packetDispatchers = new List<Tuple<IPacketDispatcher, float>> ();
		GameSpace.instance.packetReceivers.Add (this);
		energyDemandHistory = new Queue<float> ();
	}

	/// <summary>
	/// Returns false while a request is still unassigned or while the delay counts down. While the
	/// module is building, each request is followed by a delay of PACKET_REQUEST_RATE calls. That
	/// path records a 1, then falls through to record a 0 and returns false. Only the energy-store
	/// path returns true.
	/// </summary>
	public bool RequestPacket ()
	{
		if (packetRequestSize > 0) {
			AddToEnergyHistory(0);
			return false;
		}
		if (packetRequestDelay > 0) {
			AddToEnergyHistory(0);
			packetRequestDelay--;
			return false;
		}
		// Counting assigned packets alongside builtAmt stops it from requesting more packets than
		// BUILD_COST needs.
		if (commandModule.isBuilding && (commandModule.builtAmt + assignedPackets) < commandModule.BUILD_COST) {
			AddToEnergyHistory(1);
			packetRequestSize++;
			packetRequestTime = GameSpace.instance.updateCount;
			packetRequestDelay = PACKET_REQUEST_RATE;
		} else if (!commandModule.isBuilding && (commandModule.energyStore + assignedPackets) <= (MAX_ENERGY - 1)) {
			AddToEnergyHistory(1);
			packetRequestSize++;
			packetRequestTime = GameSpace.instance.updateCount;
			packetRequestDelay = 0;
			return true;
		}
		AddToEnergyHistory(0);
		
		return false;
	}
	
	/// <summary>
	/// Dequeues until the window holds QUEUE_SIZE entries, subtracting each removed value so the
	/// running total matches the queue.
	/// </summary>
	private void AddToEnergyHistory(float amt) {
		energyDemandHistory.Enqueue(amt);
		runningEnergyDemandTotal += amt;
		
		while (energyDemandHistory.Count > QUEUE_SIZE) {
			float f = energyDemandHistory.Dequeue();
			runningEnergyDemandTotal -= f;
		}
	}

	public void DestroyModule() {
		GameSpace.instance.packetReceivers.Remove (this);
	}

	public int GetUID ()
	{
		return commandModule.UID;
	}

	public void AssignPacket ()
	{
		if (packetRequestSize > 0) {
			packetRequestSize--;
		}
		assignedPackets++;
	}

	public void UnassignPacket ()
	{
		if (assignedPackets > 0) {
			assignedPackets--;
		}
	}

	public int GetPacketRequestTime ()
	{
		return packetRequestTime;
	}
	
	#region IPacketReceiver implementation
	
	/// <summary>
	/// Below capacity, the demand is the missing amount: a store of 20 with 2 assigned gives 25 -
	/// 22 = 3. At capacity, it is the recent request rate scaled by 30: 6 ones among 30 samples
	/// gives 6/30*30 = 6. The sum is divided by QUEUE_SIZE even when fewer samples exist.
	/// </summary>
	public float GetEnergyDemand() {
		if ((commandModule.energyStore + assignedPackets) <= (MAX_ENERGY - 1)) {
			return (MAX_ENERGY - (commandModule.energyStore + assignedPackets));
		}
		
		return ((runningEnergyDemandTotal / QUEUE_SIZE) * 30.0f);
	}
	
	public bool NeedsPacket() {
		return (packetRequestSize > 0);
	}
	
	/// <summary>
	/// While building, each packet adds one unit of progress, clamped at BUILD_COST, and reaching
	/// that cost ends building and calls BuildComplete. Otherwise the store grows by one, capped at
	/// MAX_ENERGY.
	/// </summary>
	public virtual void ApplyPacket(Packet p) {
		if (commandModule.isBuilding) {
			commandModule.builtAmt ++;
			
			if (commandModule.builtAmt >= commandModule.BUILD_COST) {
				commandModule.builtAmt = commandModule.BUILD_COST;
				if (commandModule.isBuilding) {
					commandModule.isBuilding = false;
				}
				commandModule.BuildComplete();
			}
		} else {
			commandModule.energyStore++;
			if (commandModule.energyStore > MAX_ENERGY) {
				commandModule.energyStore = MAX_ENERGY;
			}
		}
	}
	
	#endregion
	
	#region IPacketPathConnectable implementation
	
	public void SetCentralCore(CentralCore core) {
		centralCore = core;
	}
	
	public CentralCore GetCentralCore() {
		return centralCore;
	}
	
	public List<PacketPath> GetPaths() {
		return paths;
	}
	
	public void RemovePath(PacketPath p) {
		paths.Remove(p);
	}
	
	public void AddPath(PacketPath p) {
		paths.Add(p);
	}
	
	public void AddPacketDispatcher(Tuple<IPacketDispatcher, float> d) {
		packetDispatchers.Add(d);
	}
	
	public List<Tuple<IPacketDispatcher, float>> GetPacketDispatchers() {
		return packetDispatchers;
	}
	
	public Vector3 GetPosition() {
		return commandModule.transform.position;
	}
	
	public string GetName() {
		return commandModule.transform.name;
	}
	
	public bool IsDead() {
		return commandModule.dead;
	}

	public bool IsBuilding() {
		return false;
	}
	
	#endregion
}
