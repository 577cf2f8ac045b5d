/*
 * Copies one camera's position and orthographic size onto another every LateUpdate, keeping their
 * views matched.
 */
using UnityEngine;

public class FlatCanvasCameraSizeKeeper : MonoBehaviour
{
	public Camera cameraToFollow;
	public Camera cameraToChange;

	void LateUpdate () 
	{
		cameraToChange.transform.position = cameraToFollow.transform.position;
		cameraToChange.orthographicSize = cameraToFollow.orthographicSize;
	}
}
