using UnityEngine;

/// <summary>
/// A one-shot sprite animation stepped by the game's update, so it pauses with the game. It links
/// itself at the tail of GameSpace's simpleFrameAnimator list when it starts, shows frames[0..]
/// ticksPerFrame updates each, then unlinks and destroys itself. GameSpace reads next before
/// calling GameUpdate, so the animator may unlink itself there.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class SimpleFrameAnimator : MonoBehaviour {
	[System.NonSerialized]
	public SimpleFrameAnimator prev;
	[System.NonSerialized]
	public SimpleFrameAnimator next;

	public Sprite[] frames = new Sprite[0];
	public int ticksPerFrame = 1;

	SpriteRenderer spriteRenderer;
	int tick = 0;
	bool inList = false;

	void Start() {
		spriteRenderer = GetComponent<SpriteRenderer>();
		if (frames.Length > 0) {
			spriteRenderer.sprite = frames[0];
		}
		AddToList();
	}

	public void GameUpdate() {
		tick++;
		int frame = tick / Mathf.Max(1, ticksPerFrame);
		if (frame >= frames.Length) {
			RemoveFromList();
			Destroy(gameObject);
			return;
		}
		spriteRenderer.sprite = frames[frame];
	}

	void OnDestroy() {
		RemoveFromList();
	}

	void AddToList() {
		if (inList || GameSpace.instance == null) {
			return;
		}
		GameSpace gs = GameSpace.instance;
		if (gs.simpleFrameAnimatorTail == null) {
			gs.simpleFrameAnimatorHead = this;
			gs.simpleFrameAnimatorTail = this;
		} else {
			prev = gs.simpleFrameAnimatorTail;
			gs.simpleFrameAnimatorTail.next = this;
			gs.simpleFrameAnimatorTail = this;
		}
		inList = true;
	}

	void RemoveFromList() {
		if (!inList) {
			return;
		}
		GameSpace gs = GameSpace.instance;
		if (gs != null) {
			if (gs.simpleFrameAnimatorHead == this) {
				gs.simpleFrameAnimatorHead = next;
			}
			if (gs.simpleFrameAnimatorTail == this) {
				gs.simpleFrameAnimatorTail = prev;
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
