using UnityEngine;

/// <summary>
/// Base of effects stepped by the game's update (so they pause with the game). An effect links
/// itself at the tail of GameSpace's gameEffects list when it starts and unlinks itself when it
/// finishes or is destroyed. GameSpace reads next before calling GameUpdate, so an effect may
/// finish inside its own GameUpdate.
/// </summary>
public class GameEffect : MonoBehaviour {
	[System.NonSerialized]
	public GameEffect prev;
	[System.NonSerialized]
	public GameEffect next;

	/// <summary>
	/// Game updates until the effect finishes; 0 or less lasts until Finish is called.
	/// </summary>
	public int duration = 0;

	protected int age = 0;
	bool inList = false;

	protected virtual void Start() {
		AddToList();
	}

	public virtual void GameUpdate() {
		age++;
		if (duration > 0 && age >= duration) {
			Finish();
		}
	}

	/// <summary>
	/// Unlinks the effect and destroys its object.
	/// </summary>
	public virtual void Finish() {
		RemoveFromList();
		Destroy(gameObject);
	}

	protected virtual void OnDestroy() {
		RemoveFromList();
	}

	void AddToList() {
		if (inList || GameSpace.instance == null) {
			return;
		}
		GameSpace gs = GameSpace.instance;
		if (gs.gameEffectsTail == null) {
			gs.gameEffectsHead = this;
			gs.gameEffectsTail = this;
		} else {
			prev = gs.gameEffectsTail;
			gs.gameEffectsTail.next = this;
			gs.gameEffectsTail = this;
		}
		inList = true;
	}

	void RemoveFromList() {
		if (!inList) {
			return;
		}
		GameSpace gs = GameSpace.instance;
		if (gs != null) {
			if (gs.gameEffectsHead == this) {
				gs.gameEffectsHead = next;
			}
			if (gs.gameEffectsTail == this) {
				gs.gameEffectsTail = prev;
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
