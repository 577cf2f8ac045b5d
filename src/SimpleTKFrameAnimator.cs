using UnityEngine;

/// <summary>
/// A one-shot 2D Toolkit sprite effect (explosion, warp in or out, portal, pickup flash) handed
/// out by one of GameSpace's TK pools. When the pool activates it, it takes a new GUID (the
/// handle CRPL's CreateEffect returns), joins GameSpace's simpleTKFrameAnimator list and
/// dictionary, and then shows the sprites spriteName + 0 .. frameCount-1, ticksPerFrame game
/// updates each. After the last frame, or on Finished(), it leaves the list and the dictionary and
/// goes back to its pool.
/// </summary>
[RequireComponent(typeof(tk2dSprite))]
public class SimpleTKFrameAnimator : Poolable {
	[System.NonSerialized]
	public SimpleTKFrameAnimator prev;
	[System.NonSerialized]
	public SimpleTKFrameAnimator next;

	[System.NonSerialized]
	public int GUID;

	public string spriteName;
	public int frameCount = 1;
	public int ticksPerFrame = 1;

	static int lastGUID = 0;

	tk2dSprite sprite;
	int tick = 0;
	int currentFrame = -1;
	bool inList = false;

	void OnEnable() {
		if (GameSpace.instance == null) {
			return;
		}
		sprite = GetComponent<tk2dSprite>();
		tick = 0;
		currentFrame = -1;
		GUID = ++lastGUID;
		ShowFrame(0);
		AddToList();
		GameSpace.instance.simpleTKFrameAnimatorDictionary[GUID] = this;
	}

	void OnDisable() {
		Unlink();
	}

	public void GameUpdate() {
		tick++;
		int frame = tick / Mathf.Max(1, ticksPerFrame);
		if (frame >= frameCount) {
			Finished();
			return;
		}
		ShowFrame(frame);
	}

	void ShowFrame(int frame) {
		if (frame != currentFrame) {
			currentFrame = frame;
			sprite.SetSprite(spriteName + frame);
		}
	}

	/// <summary>
	/// Ends the effect now and gives it back to its pool (an effect made without a pool is
	/// destroyed). Calling it again before the next spawn does nothing.
	/// </summary>
	public void Finished() {
		if (!inList) {
			return;
		}
		Unlink();
		if (pool != null) {
			ReturnToPool();
		} else {
			Destroy(gameObject);
		}
	}

	void Unlink() {
		if (!inList) {
			return;
		}
		RemoveFromList();
		GameSpace gs = GameSpace.instance;
		if (gs != null) {
			SimpleTKFrameAnimator found;
			if (gs.simpleTKFrameAnimatorDictionary.TryGetValue(GUID, out found) && found == this) {
				gs.simpleTKFrameAnimatorDictionary.Remove(GUID);
			}
		}
	}

	void AddToList() {
		if (inList) {
			return;
		}
		GameSpace gs = GameSpace.instance;
		if (gs.simpleTKFrameAnimatorTail == null) {
			gs.simpleTKFrameAnimatorHead = this;
			gs.simpleTKFrameAnimatorTail = this;
		} else {
			prev = gs.simpleTKFrameAnimatorTail;
			gs.simpleTKFrameAnimatorTail.next = this;
			gs.simpleTKFrameAnimatorTail = this;
		}
		inList = true;
	}

	void RemoveFromList() {
		GameSpace gs = GameSpace.instance;
		if (gs != null) {
			if (gs.simpleTKFrameAnimatorHead == this) {
				gs.simpleTKFrameAnimatorHead = next;
			}
			if (gs.simpleTKFrameAnimatorTail == this) {
				gs.simpleTKFrameAnimatorTail = prev;
			}
		}
		if (prev != null) {
			prev.next = next;
		}
		if (next != null) {
			next.prev = prev;
		}
		prev = null;
		next = null;
		inList = false;
	}
}
