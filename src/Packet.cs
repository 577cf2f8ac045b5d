/*
 * A pooled packet travels hop by hop along linked PacketPath segments, from a dispatcher's parent
 * to a goal receiver. GetPacket takes an object from the pool, resets it and adds it to
 * GameSpace.instance.packets. The typed Init then reserves a slot at the goal, tints the sprite
 * and builds the whole route once, walking backward from the goal. Each GameUpdate moves the
 * packet along its current segment and hops to the next cached segment when that one is covered.
 * On reaching the goal it applies itself and goes back to the pool, and Render places the sprite
 * between the segment ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Packet : Poolable
{
    [NonSerialized]
    public PACKET_TYPE type;
	[NonSerialized]
	public IPacketReceiver currentSource;
	[NonSerialized]
	public IPacketDispatcher startSource;
	[NonSerialized]
	public IPacketReceiver goal;

	[NonSerialized]
	public float PACKET_SPEED = 3f;
	
	private PacketPath currentPath = null;
	private float currentDistance = 0f;
	[NonSerialized]
	public bool destroyed = false;
	private IPacketReceiver oe = null;
	[NonSerialized]
	public float coordX;
	[NonSerialized]
	public float coordY;
	private int cachedTravelPathIndex = 0;
	private List<PacketPath> cachedTravelPath = null;
	
	public static Packet GetPacket(string type)
	{
		Packet p = null;
		// The pool result is cast with as, so p is null when the pool yields nothing or yields a
		// non-Packet object, and Init is then skipped.
		p = GameSpace.instance.packetPool.GetObject(Vector3.zero, false) as Packet;
		if(p != null) {
			p.Init();
		}
		return p;
	}
	
	public static Packet GetPacket(PACKET_TYPE type, IPacketDispatcher startSource, IPacketReceiver currentSource, IPacketReceiver goal)
	{
		Packet p = GameSpace.instance.packetPool.GetObject(Vector3.zero, false) as Packet;
		if(p != null) {
			p.Init();
			// Without a current source the packet is only reset and registered, and type, sources
			// and goal keep whatever values the pooled object last had.
			if(currentSource != null)
				p.Init(type, startSource, currentSource, goal);
		}
		return p;
	}
	
	public virtual void Awake()
	{
	}
	
	private void Start()
	{
	}
	
	/// <summary>
	/// Clears only travel state, so a reused pooled object drops its old route; type, sources and
	/// goal are left for Init to overwrite.
	/// </summary>
	private void Reset()
	{
		GetComponent<Renderer>().enabled = true;
		currentPath = null;
		currentDistance = 0f;
		destroyed = false;
		oe = null;
		cachedTravelPathIndex = 0;
		cachedTravelPath = null;
	}
	
	public void Init()
	{
		Reset ();
		GameSpace.instance.packets.Add(this);
	}
	
	public void Init(PACKET_TYPE type, IPacketDispatcher startSource, IPacketReceiver currentSource, IPacketReceiver goal)
	{
		this.type = type;
		this.startSource = startSource;
		this.currentSource = currentSource;
		this.goal = goal;
		// Paired with UnassignPacket in DestroyPacket, so every exit path releases the goal's
		// slot.
		goal.AssignPacket();
		
		SetColor();
		
		// The first call finds no cached route and runs CalculatePath, which can destroy the
		// packet when no route exists; the check below covers that case.
		NextTarget();

		if(!destroyed) {
			oe = currentPath.GetOtherEnd(currentSource);
			Render();
		}
	}
	
	private void SetColor()
	{
		Color c;
		if(type == PACKET_TYPE.OPERATE)
			c = new Color(0.2f, 1f, 0.2f, 1f);
		else if(type == PACKET_TYPE.AMMO)
			c = new Color(1f, 0.5f, 0.5f, 1f);
		else
			c = new Color(1f, 1f, 1f, 1f);
		GetComponent<SpriteRenderer>().color = c;
	}
	
	/// <summary>
	/// A path whose far end is the dispatcher's parent wins at once. Otherwise the method keeps the
	/// path whose far end lists startSource with the smallest distance. For example, far ends that
	/// report 5 and 2 give the path with 2. It returns null if no path qualifies.
	/// </summary>
	private PacketPath GetNearestOnPath(IPacketReceiver source)
	{
		List<PacketPath> paths = source.GetPaths();
		float nearestDist = float.MaxValue;
		PacketPath nearestPath = null;
		foreach(PacketPath pp in paths) {
			IPacketReceiver other = pp.GetOtherEnd(source);
			if(other == startSource.GetParent()) {
				nearestPath = pp;
				break;
			}

			List<Tuple<IPacketDispatcher, float>> nearest = other.GetPacketDispatchers();
			foreach(Tuple<IPacketDispatcher, float> t in nearest) {
				if(t.Item1 == startSource && t.Item2 < nearestDist) {
					nearestPath = pp;
					nearestDist = t.Item2;
				}
			}
		}
		return nearestPath;
	}
	
	private void CalculatePath()
	{
		// build full path by traveling back to source from the goal
		List<PacketPath> travelPath = new List<PacketPath>();
		IPacketReceiver current = goal;
		PacketPath nextPath = null;
		// Caps the walk at 1000 hops, so paths that lead back into each other cannot loop forever.
		int sanity = 0;
		do {
			nextPath = GetNearestOnPath(current);
			if(nextPath != null) {
				current = nextPath.GetOtherEnd(current);
				travelPath.Add(nextPath);
			} else {
				DestroyPacket();
				return;
			}
			sanity++;
		} while(nextPath != null && current != startSource.GetParent() && sanity < 1000);

		// safety valve
		if(sanity >= 1000)
			Debug.Log("SAFETY COUNT VIOLATION 1000 IN Packet.CalculatePath");
		
		// Segments were collected goal-first, and reversing them puts index 0 at the segment
		// leaving the dispatcher's parent.
		travelPath.Reverse();
		
		cachedTravelPath = travelPath;
		cachedTravelPathIndex = 0;
		currentPath = cachedTravelPath[cachedTravelPathIndex];
	}
	
	private void NextTarget()
	{
		if(cachedTravelPath == null)
			CalculatePath();
		else {
			cachedTravelPathIndex++;
			// Past the last index currentPath is left unchanged.
			if(cachedTravelPathIndex < cachedTravelPath.Count) {
				PacketPath path = cachedTravelPath[cachedTravelPathIndex];
				if(path != null)
					currentPath = path;
				else
					DestroyPacket();
			}
		}
	}

	private void ReachGoal()
	{
		goal.ApplyPacket(this);
		DestroyPacket();
	}
	
	public void DestroyPacket()
	{
		destroyed = true;
		GetComponent<Renderer>().enabled = false;
		GameSpace.instance.packetPool.PoolObject(this);
		
		if(goal != null)
			goal.UnassignPacket();
		GameSpace.instance.packets.Remove(this);
	}
	
	public void GameUpdate()
	{
		if(currentPath == null || currentPath.destroyed)
			DestroyPacket();
		else {
			oe = currentPath.GetOtherEnd(currentSource);
			float pathDist = currentPath.GetDistance();
			// Overshoot carries into the next segment. For a segment of length 10 at speed 3 the
			// distance goes 0, 3, 6, 9, 12, and at 12 the packet hops and starts the next segment
			// at 2, with no advance on that frame.
			if(currentDistance >= pathDist) {
				// The goal check comes before the hop, so reaching the goal's end finishes the
				// packet instead of moving it on.
				if(oe == goal) {
					ReachGoal();
					return;
				}

				currentSource = oe;
				currentDistance -= pathDist;
				
				NextTarget();
				
				oe = currentPath.GetOtherEnd(currentSource);
			} else {
				currentDistance += PACKET_SPEED;
			}
			Render();
		}
	}
	
	private void Render()
	{
		if(currentPath == null)
			return;
		
		float src_x = currentSource.GetPosition().x;
		float src_y = currentSource.GetPosition().y;
		float dst_x = oe.GetPosition().x;
		float dst_y = oe.GetPosition().y;
		float diff_x = dst_x - src_x;
		float diff_y = dst_y - src_y;
		float pylen = Mathf.Sqrt(diff_x * diff_x + diff_y * diff_y);
		
		float ratio;
		// A zero-length segment puts the packet at the far end. Clamping the ratio at 1 keeps an
		// overshooting packet from being drawn past the end.
		if(pylen == 0f)
			ratio = 1f;
		else {
			ratio = currentDistance / pylen;
			if(ratio > 1f)
				ratio = 1f;
		}
		transform.position = new Vector3(currentSource.GetPosition().x + diff_x * ratio, currentSource.GetPosition().y + diff_y * ratio, -3f);
	}
	
	public enum PACKET_TYPE {
        CONSTRUCTION,
        AMMO,
        OPERATE
    };
}
