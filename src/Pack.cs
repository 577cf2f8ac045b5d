/*
 * A pooled projectile that carries one typed packet along a PackPath from a source to a receiver.
 * GetPack takes an instance from the pool. Init resets it and adds it to GameSpace.packs, and the
 * typed Init records the endpoints and calls AssignPack on the destination. Each GameUpdate
 * advances currentDistance by PACKET_SPEED until it reaches the path length. Then ReachGoal
 * applies the pack, and DestroyPack pools it and calls UnassignPack. ReadData rebuilds the
 * endpoints and path from saved UIDs and destroys the pack when any of them can't be found.
 */
using UnityEngine;
using System;
using NBT.Tags;
using System.Collections.Generic;

public class Pack : Poolable {
	public enum PACKET_TYPE {CONSTRUCTION, AMMO, OPERATE};
	[NonSerialized]
	public PACKET_TYPE type;

	[NonSerialized]
	public float PACKET_SPEED = 4;

	[NonSerialized]
	public IPackReceiver destination;
	[NonSerialized]
	public IPackSource source;

	PackPath path;
	float currentDistance;

	[NonSerialized]
	public bool destroyed;

	public Pack() {
	}

	public static Pack GetPackForLoad() {
		Pack p = GameSpace.instance.packPool.GetObject(Vector3.zero, false) as Pack;
		// Reset clears path, so a loaded pack stays idle until ReadData finds its path.
		p.Reset();
		p.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
		return p;
	}

	public static Pack GetPack(string type) {
		Pack p = null;
		p = GameSpace.instance.packPool.GetObject (Vector3.zero, false) as Pack;
		if (p != null) {
			// This overload leaves the pack without a path, so GameUpdate destroys it on the first
			// update unless the typed Init follows.
			p.Init ();
		}
		return p;
	}

	public static Pack GetPack(PACKET_TYPE type, IPackSource source, IPackReceiver destination, PackPath path) {
		Pack packet = GameSpace.instance.packPool.GetObject(Vector3.zero, false) as Pack;
		if(packet != null) {
			packet.Init ();
			// Without a source the typed Init is skipped and path stays null, so the pack is
			// destroyed on its next GameUpdate.
			if(source != null) {
				packet.Init (type, source, destination, path);
			}
		}
		packet.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
		return packet;
	}

	public virtual void Awake() {
	}
	
	// Use this for initialization
	void Start () {

	}

	void Reset() {
		GetComponent<Renderer>().enabled = true;
		path = null;
		currentDistance = 0f;
		destroyed = false;
	}

	public void Init() {
		Reset ();
		GameSpace.instance.packs.Add (this);
	}

	public void Init(PACKET_TYPE type, IPackSource source, IPackReceiver destination, PackPath p) {
		this.type = type;
		this.source = source;
		this.destination = destination;
		this.path = p;
		// Raises the receiver's in-flight count and uses up one outstanding request. DestroyPack's
		// UnassignPack balances it.
		destination.AssignPack ();
		SetColor ();
		if(!destroyed) {
			Render();
		}
	}

	void SetColor() {
		Color c;
		// OPERATE and the default case (CONSTRUCTION) are both green at different strengths; AMMO
		// is a light red.
		if(type == PACKET_TYPE.OPERATE) {
			c = new Color (0.2f, 1f, 0.2f, 1f);
		} else if(type == PACKET_TYPE.AMMO) {
			c = new Color(1f, 0.5f, 0.5f, 1f);
		} else {
			c = new Color (0.4f, 1f, 0.4f, 1f);
		}
		GetComponent<SpriteRenderer>().color = c;
	}

	void ReachGoal() {
		destination.ApplyPack (this);
		// ApplyPack runs before DestroyPack, so the delivery is counted before the in-flight count
		// drops.
		DestroyPack ();
	}

	public void DestroyPack() {
		destroyed = true;
		GetComponent<Renderer>().enabled = false;
		GameSpace.instance.packPool.PoolObject (this);
		if(destination != null) {
			destination.UnassignPack ();
		}
		GameSpace.instance.packs.Remove (this);
	}
	
	public void GameUpdate() {
		if (path == null || path.dead) {
			DestroyPack();
			return;
		}
		float pathDistance = path.GetDistance ();
		// Arrival is checked before moving. A path of length 10 at speed 4 reaches distances 4, 8
		// and 12, and the pack lands on the fourth update.
		if (currentDistance >= pathDistance) {
			ReachGoal();
		} else {
			currentDistance += PACKET_SPEED;
			Render();
		}
	}

	void Render() {
		if (path == null)
			return;
		float sx = source.GetPosition().x;
		float sy = source.GetPosition().y;

		float ex = destination.GetPosition().x;
		float ey = destination.GetPosition().y;

		float dx = ex - sx;
		float dy = ey - sy;

		// Position comes from the straight line between the endpoints' current positions, so
		// moving endpoints carry the pack with them.
		float len = Mathf.Sqrt (dx * dx + dy * dy);
		float percent;
		// A zero-length line places the pack on the destination. The ratio is clamped to 1 so the
		// pack never passes the end.
		if (len == 0) {
			percent = 1;
		} else {
			percent = currentDistance / len;
			if(percent > 1) {
				percent = 1;
			}
		}
		transform.position = new Vector3(source.GetPosition().x + dx * percent, source.GetPosition().y + dy * percent, -3f);
		transform.eulerAngles = new Vector3 (0, 0, Mathf.Atan2 (dy, dx) * Mathf.Rad2Deg);
	}
	
	public virtual void ReadData(Tag tag) {
		PACKET_SPEED = (float)tag["S"];
		type = (PACKET_TYPE)((int)tag["t"]);
		int destination_UID = (int)tag["d"];
		int source_UID = (int)tag["s"];
		// The so and do flags decide whether each UID is looked up among units or among modules.
		bool sourceOwnerIsUnitManager = (byte)tag["so"] != 0;
		bool destinationOwnerIsUnitManager = (byte)tag["do"] != 0;
		source = null;
		destination = null;
		path = null;
		if(sourceOwnerIsUnitManager) {
			UnitManager sourceUnit = GameSpace.instance.GetUnitByUID(source_UID);
			if(sourceUnit != null) {
				source = sourceUnit.packSource;
			}
		} else {
			PortModule sourceModule = GameSpace.instance.GetModuleByUID(source_UID) as PortModule;
			if(sourceModule != null) {
				source = sourceModule.packSource;
			}
		}

		if(destinationOwnerIsUnitManager) {
			UnitManager destinationUnit = GameSpace.instance.GetUnitByUID(destination_UID);
			if(destinationUnit == null) {
				DestroyPack();
				return;
			}
			// DUSN marks a destination that is an upgrade slot on an EnergyMine. An out-of-range
			// slot number leaves destination null, and the check below then destroys the pack.
			if(((TagCompound)tag).Contains("DUSN")) {
				if(destinationUnit is EnergyMine) {
					int destinationUpgradeSlotNumber = (int)tag["DUSN"];
					if(destinationUpgradeSlotNumber < (destinationUnit as EnergyMine).upgradeSlots.Count) {
						destination = (destinationUnit as EnergyMine).upgradeSlots[destinationUpgradeSlotNumber];
					}
				}
			} else {
				destination = destinationUnit.packReceiver;
			}
		} else {
			CommandModule commandModule = (CommandModule)GameSpace.instance.GetModuleByUID(destination_UID);
			if(commandModule != null) {
				destination = commandModule.packReceiverModule;
			}
		}

		if(source == null || destination == null) {
			Debug.Log ("Destroyed Pack on load: " + source + " " + destination);
			DestroyPack();
			return;
		}

		List<PackPath> paths = destination.GetPaths();
		// Takes the first path on the receiver whose startUnit is the saved source.
		foreach(PackPath p in paths) {
			if(p.startUnit == source) {
				path = p;
				break;
			}
		}
		if(path == null) {
			Debug.Log ("Destroyed Pack on load due to null path: " + source + " " + destination);
			DestroyPack();
			return;
		}
		// Distance is restored after the lookups succeed. The typed Init then calls AssignPack
		// again, so the receiver counts the loaded pack as in flight.
		currentDistance = (float)tag["cd"];
		GameSpace.instance.packs.Add (this);
		Init(type, source, destination, path);
	}
	
	public virtual NBT.Tags.TagCompound WriteData() {
		TagCompound buildTag = new TagCompound();
		buildTag.Add("S", new TagFloat(PACKET_SPEED));
		buildTag.Add("t", new TagInt((int)type));
		buildTag.Add("d", new TagInt(destination.GetUID()));
		buildTag.Add("s", new TagInt(source.GetUID()));
		buildTag.Add("so", new TagByte((byte)(source.OwnerIsUnitManager() ? 1 : 0)));
		buildTag.Add("do", new TagByte((byte)(destination.OwnerIsUnitManager() ? 1 : 0)));
		buildTag.Add("cd", new TagFloat(currentDistance));

		object obj = destination.GetOwner ();
		// Only upgrade-slot destinations write DUSN, which matches the branch in ReadData.
		if(obj is EnergyMine.UpgradeSlot) {
			buildTag.Add("DUSN", new TagInt((obj as EnergyMine.UpgradeSlot).slotNumber));
		}

		return buildTag;
	}
}
