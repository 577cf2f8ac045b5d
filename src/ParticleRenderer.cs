using UnityEngine;

/// <summary>
/// Sits on the particle camera. Before the camera renders into a texture that is not the screen
/// (map screenshots and thumbnails), GameSpace gives SetData that target's size in pixels and the
/// zoom, which it only keeps: the engine stand-in draws no particles.
/// </summary>
public class ParticleRenderer : MonoBehaviour {
	[System.NonSerialized]
	public int targetWidth;
	[System.NonSerialized]
	public int targetHeight;
	[System.NonSerialized]
	public float zoom = 1f;

	public void SetData(int width, int height, float zoom) {
		targetWidth = width;
		targetHeight = height;
		this.zoom = zoom;
	}
}
