/*
 * A pooled sprite that flies toward a destination unit on each game update, shrinking as it gets
 * close, and returns itself to the pool when it arrives or the target is gone. GetPack takes an
 * instance from the shared pool and calls Init, which adds it to GameSpace's
 * landCollectionEffectPacks list so it is updated. DestroyPack undoes both steps. WriteData saves
 * speed, destination UID and transform under short tag keys, and ReadData restores them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NBT.Tags;

public class LandCollectionEffectPack : Poolable, Updatable {

	[NonSerialized]
	public UnitManager destination;

	/// <summary>
	/// Full size at the target. GameUpdate multiplies it by a factor that falls from 1 to 0 as
	/// distance grows.
	/// </summary>
	Vector2 baseScale = new Vector2(0.5f, 0.8f);

	[NonSerialized]
	public bool destroyed;

	[NonSerialized]
	public float PACKET_SPEED = 2.1f;

	public LandCollectionEffectPack() {
	}

	public static LandCollectionEffectPack GetPackForLoad() {
		// Init is not called here; ReadData registers and initialises the instance after loading.
		LandCollectionEffectPack p = GameSpace.instance.landCollectionEffectPackPool.GetObject(Vector3.zero, false) as LandCollectionEffectPack;
		return p;
	}

	public static LandCollectionEffectPack GetPack(UnitManager destination) {
		LandCollectionEffectPack p = null;
		p = GameSpace.instance.landCollectionEffectPackPool.GetObject(Vector3.zero, false) as LandCollectionEffectPack;
		if(p != null) {
			p.Init(destination);
		}
		return p;
	}

	public virtual void Awake() {
	}

	// Use this for initialization
	void Start () {

	}

	void Reset() {
		GetComponent<Renderer>().enabled = true;
		destroyed = false;
	}

	public void Init() {
		Reset();
		GameSpace.instance.landCollectionEffectPacks.Add(this);
		// A fixed starting scale, which the first GameUpdate replaces with the distance-based
		// scale.
		transform.localScale = new Vector3(0.2f, 0.5f, 1f);
	}
	
	public void Init(UnitManager destination) {
		Init();
		this.destination = destination;
		// Each channel is 0.25 plus a random value from 0 to 0.75, so every tint stays between
		// 0.25 and 1.0.
		GetComponent<SpriteRenderer>().color = new Color(0.25f + UnityEngine.Random.Range(0f, 0.75f), 0.25f + UnityEngine.Random.Range(0f, 0.75f), 0.25f + UnityEngine.Random.Range(0f, 0.75f), 1);
	}


	void ReachGoal() {
		DestroyPack ();
	}

	public void DestroyPack() {
		destroyed = true;
		GetComponent<Renderer>().enabled = false;
		GameSpace.instance.landCollectionEffectPackPool.PoolObject (this);
		GameSpace.instance.landCollectionEffectPacks.Remove (this);
	}
	
	public void GameUpdate() {
		if(destination == null || destination.dead) {
			DestroyPack();
			return;
		}

		float dx = destination.transform.position.x - transform.position.x;
		float dy = destination.transform.position.y - transform.position.y;
		// This holds the squared distance, and the next line takes its root. A gap of 6 units
		// gives scale (12-6)/12 = 0.5. At 12 units or more the scale clamps to 0.
		float distance = dx*dx + dy*dy;
		float scale = (12 - Mathf.Sqrt(distance)) / 12.0f;
		if(scale < 0) {
			scale = 0;
		}

		transform.localScale = new Vector3(baseScale.x * scale, baseScale.y * scale, 1);
		// Arrival is tested on squared values. The pack is removed once it is within one step (2.1
		// units by default) instead of overshooting.
		if(distance <= PACKET_SPEED * PACKET_SPEED) {
			DestroyPack();
		} else {
			float r = Mathf.Atan2(dy, dx);
			// Moves exactly PACKET_SPEED along the heading to the target, turns the sprite to face
			// it and keeps z.
			transform.position = new Vector3(transform.position.x + Mathf.Cos(r) * PACKET_SPEED, transform.position.y + Mathf.Sin(r) * PACKET_SPEED, transform.position.z);
			transform.eulerAngles = new Vector3(0, 0, r * Mathf.Rad2Deg);
		}
	}

	public virtual void ReadData(Tag tag) {
		PACKET_SPEED = (float)tag["S"];
		int destinationUID = (int)(tag["d"]);
		destination = GameSpace.instance.GetUnitByUID(destinationUID);
		GameSpace.instance.landCollectionEffectPacks.Add(this);
		Init(destination);
		// Position, rotation and scale are optional keys. When present they overwrite the values
		// Init set, so a loaded pack resumes where it was saved.
		if(((TagCompound)tag).Contains("p")) {
			transform.position = (Vector3)tag["p"];
		}
		if(((TagCompound)tag).Contains("r")) {
			transform.rotation = (Quaternion)tag["r"];
		}
		if(((TagCompound)tag).Contains("s")) {
			transform.localScale = (Vector3)tag["s"];
		}
	}
	
	public virtual NBT.Tags.TagCompound WriteData() {
		TagCompound tag = new TagCompound();
		tag.Add("S", new TagFloat(PACKET_SPEED));
		// Reads destination.UID, so a destination must be set when saving.
		tag.Add("d", new TagInt(destination.UID));
		tag.Add("p", new TagVector3(transform.position));
		tag.Add("r", new TagQuaternion(transform.rotation));
		tag.Add("s", new TagVector3(transform.localScale));
		return tag;
	}
}
