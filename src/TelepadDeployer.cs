using UnityEngine;

/// <summary>
/// The target marker of a telepad jump. While its object is active InputManager moves it with the
/// mouse cell; a click calls DeployPayload, which sends the telepad's payload there and hides the
/// marker.
/// </summary>
public class TelepadDeployer : MonoBehaviour {
	/// <summary>
	/// The telepad whose payload is sent; set by whoever shows the marker.
	/// </summary>
	public TelepadStructure telepad;

	public void DeployPayload(int cellX, int cellY) {
		if (telepad != null && !telepad.dead) {
			if (!telepad.Teleport(cellX, cellY)) {
				AudioController.Play("Error");
			}
		}
		telepad = null;
		gameObject.SetActive(false);
	}
}
