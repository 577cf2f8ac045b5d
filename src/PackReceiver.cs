/*
 * Base state shared by pack destinations: the connected paths, a count of packs in flight, and a
 * request counter with a cooldown. The constructor adds each receiver to GameSpace.packReceivers,
 * and DestroyModule removes it and destroys its paths. Subclasses override the owner, UID,
 * position, demand and ApplyPack hooks.
 */
using UnityEngine;
using System.Collections.Generic;
using NBT.Tags;

public class PackReceiver : IPackReceiver {
	protected int packRequestTime;

	protected List<PackPath> paths;

	/// <summary>
	/// Number of requests not yet served. AssignPack lowers it and NeedsPack reports it.
	/// </summary>
	protected int packRequestSize;
	public int assignedPacks;

	protected int packRequestDelay;

	protected float runningEnergyDemandTotal;

	public int MAX_ENERGY = 30;
	public int PACK_REQUEST_RATE = 14;
	protected int QUEUE_SIZE = 30;

	public bool connectable = true;

	public PackReceiver() : base(){
		paths = new List<PackPath>();
		GameSpace.instance.packReceivers.Add(this);
	}
	
	public virtual object GetOwner() {
		return null;
	}
	
	public bool CanConnect() {
		return connectable;
	}

	public virtual bool IsEnemy() {
		return false;
	}
	
	public virtual bool OwnerIsUnitManager() {
		return false;
	}
	
	public virtual bool RequestPack() {
		// A receiver with an outstanding request never asks again. While the delay is positive,
		// each call lowers it by one and refuses, so a delay of 14 refuses 14 calls.
		if(packRequestSize > 0) {
			return false;
		}

		if(packRequestDelay > 0) {
			packRequestDelay --;
			return false;
		}
		return true;
	}

	public void ShowPaths() {
		foreach(PackPath p in paths) {
			p.ShowPath ();
		}
	}

	public void DestroyModule() {
		GameSpace.instance.packReceivers.Remove (this);
		if(paths.Count > 0) {
			// Iterates over a copy because DestroyPath on a NORMAL path calls RemovePath on this
			// same list.
			PackPath[] destroyPaths = new PackPath[paths.Count];
			paths.CopyTo(destroyPaths);
			foreach(PackPath p in destroyPaths) {
				p.DestroyPath ();
			}
		}
	}
	
	public virtual int GetUID() {
		return 0;
	}

	public void AssignPack() {
		if(packRequestSize > 0) {
			packRequestSize --;
		}
		assignedPacks++;
	}
	
	public void UnassignPack() {
		// Clamped at zero, so extra UnassignPack calls cannot make the count negative.
		if(assignedPacks > 0) {
			assignedPacks--;
		}
	}
	
	public int GetPackRequestTime() {
		return packRequestTime;
	}
	
	public void SetPackRequestTime(int val) {
		packRequestTime = val;
	}

	public virtual float GetEnergyDemand() {
		return 0f;
	}
	
	public bool NeedsPack() {
		return packRequestSize > 0;
	}
	
	public virtual void ApplyPack(Pack p) {
	}

	public bool IsConnected() {
		return paths.Count > 0;
	}

	public List<PackPath> GetPaths() {
		return paths;
	}

	public void RemovePath(PackPath p) {
		paths.Remove (p);
	}

	public void AddPath(PackPath p) {
		paths.Add (p);
	}

	public virtual Vector3 GetPosition() {
		return Vector3.zero;
	}

	public virtual bool IsDead() {
		return false;
	}
}
