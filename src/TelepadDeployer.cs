using UnityEngine;

/// <summary>
/// The target marker of a telepad jump. While its object is active InputManager moves it with the
/// mouse cell; a click calls DeployPayload, which hides the marker.
/// </summary>
public class TelepadDeployer : MonoBehaviour {
	public void DeployPayload(int cellX, int cellY) {
		gameObject.SetActive(false);
	}
}
