/*
 * Deactivates this object once the watched object becomes inactive.
 */
using UnityEngine;

public class WatchForDisabled : MonoBehaviour {
	public GameObject objectToWatch;
	
	void LateUpdate () {
		if(!objectToWatch.activeSelf) {
			gameObject.SetActive(false);
		}
	}
}
