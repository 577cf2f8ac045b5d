/*
 * Shows or hides a frame object to match a selected flag, applying the inspector's initial value
 * in Awake.
 */
using UnityEngine;

public class ButtonSelected : MonoBehaviour {
	public GameObject frame;
	private bool _selected;
	public bool selected {
		get {
			return _selected;
		}
		set {
			_selected = value;
			if (frame != null) {
				frame.SetActive(_selected);
			}
		}
	}

	public bool initiallySelected = false;
	private void Awake()
    {
		selected = initiallySelected;
    }
}
