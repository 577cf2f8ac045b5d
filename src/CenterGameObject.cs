/*
 * Each frame, moves the object to the screen center and keeps its z; integer division gives 960
 * for a width of 1921.
 */
using UnityEngine;

public class CenterGameObject : MonoBehaviour {
	private void LateUpdate() {
		transform.position = new Vector3 (Screen.width / 2, Screen.height / 2, transform.position.z);
	}
}
