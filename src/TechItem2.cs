using UnityEngine;

/// <summary>
/// One tech button of the TechCanvas. Shows whether its tech is locked in this mission; a click
/// opens the tech's help.
/// </summary>
public class TechItem2 : MonoBehaviour {
	public TechType techType;
	public TechCanvas techCanvas;
	public GameObject lockedIndicator;

	bool _locked;

	public bool locked {
		get { return _locked; }
		set {
			_locked = value;
			if (lockedIndicator != null && lockedIndicator.activeSelf != value) {
				lockedIndicator.SetActive(value);
			}
		}
	}

	public void OnClick() {
		if (techCanvas != null) {
			techCanvas.ShowHelp((int)techType);
		}
	}
}
