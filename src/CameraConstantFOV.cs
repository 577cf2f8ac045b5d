/*
 * Each frame, sets the field of view to fov at 4:3 and scales it inversely with aspect, so at
 * 16:9, 20 becomes 15.
 */
using UnityEngine;

public class CameraConstantFOV : MonoBehaviour {
	public Camera cam;
	public float fov = 20f;

	private void LateUpdate() {
		cam.fieldOfView = fov * 4f / 3f / (((float)Screen.width) / ((float)Screen.height));
	}
}
