using UnityEngine;

/// <summary>
/// The sparkle shown over a hull section while it is being built or repaired: a ParticleSystem
/// taken from GameSpace's hullBuildEffectObjectPool. It plays while out of the pool; the hull
/// section moves it along and gives it back with DestroyParticleSystem.
/// </summary>
public class HullBuildEffectManager : Poolable {
	ParticleSystem ps;

	/// <summary>
	/// Places an effect at position; null when there is no pool to take one from.
	/// </summary>
	public static HullBuildEffectManager GetHullBuildEffect(Vector3 position) {
		if (GameSpace.instance == null || GameSpace.instance.hullBuildEffectObjectPool == null) {
			return null;
		}
		return GameSpace.instance.hullBuildEffectObjectPool.GetObject(position, false) as HullBuildEffectManager;
	}

	void OnEnable() {
		ps = GetComponent<ParticleSystem>();
		if (ps != null) {
			ps.Play();
		}
	}

	/// <summary>
	/// Stops emitting and returns the effect to its pool (one made without a pool is destroyed).
	/// </summary>
	public void DestroyParticleSystem() {
		if (ps != null) {
			ps.Stop();
		}
		if (pool != null) {
			ReturnToPool();
		} else {
			Destroy(gameObject);
		}
	}
}
