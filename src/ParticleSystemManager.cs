using UnityEngine;

/// <summary>
/// Runs a ParticleSystem on the game's update instead of the frame clock, so the effect pauses
/// with the game: GameSpace calls GameUpdate on every one in its particleSystems set each tick,
/// and each tick emits emitPerUpdate particles while the system plays.
/// </summary>
public class ParticleSystemManager : MonoBehaviour {
	public int emitPerUpdate = 1;

	ParticleSystem ps;
	bool destroyed = false;

	void Awake() {
		ps = GetComponent<ParticleSystem>();
		if (ps != null) {
			ps.Play();
		}
		if (GameSpace.instance != null) {
			GameSpace.instance.particleSystems.Add(this);
		}
	}

	public void GameUpdate() {
		if (ps != null && ps.isPlaying && emitPerUpdate > 0) {
			ps.Emit(emitPerUpdate);
		}
	}

	/// <summary>
	/// Sets the sorting layer and order of the system's renderer, so it draws with its owner.
	/// </summary>
	public void SetSort(string sortingLayerName, int sortingOrder) {
		Renderer r = GetComponent<Renderer>();
		if (r != null) {
			r.sortingLayerName = sortingLayerName;
			r.sortingOrder = sortingOrder;
		}
	}

	/// <summary>
	/// Stops emitting, leaves the update set and destroys the object. A second call does nothing.
	/// </summary>
	public void DestroyParticleSystem() {
		if (destroyed) {
			return;
		}
		destroyed = true;
		if (ps != null) {
			ps.Stop();
		}
		if (GameSpace.instance != null) {
			GameSpace.instance.particleSystems.Remove(this);
		}
		Destroy(gameObject);
	}

	void OnDestroy() {
		if (GameSpace.instance != null) {
			GameSpace.instance.particleSystems.Remove(this);
		}
	}
}
