/*
 * Pauses the game while the panel is open unless it was already paused, and restores that state on
 * disable. It refreshes the phasic text and every child UpgradeBar whenever the phasic value
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradePanel : MonoBehaviour {
	public Text remnantText;
	bool alreadyPaused;
	
	float lastPhasic = -1;
	
	public UpgradePanel() {}
	
	public void OnEnable() {
		Refresh();
		if(GameSpace.instance != null) alreadyPaused = GameSpace.instance.paused;
		
		if(!alreadyPaused && GameSpace.instance != null) {
			GameSpace.instance.paused = true;
		}
	}
	
	public void OnDisable() {
		if(GameSpace.instance == null) return;
		
		if(!alreadyPaused) {
			GameSpace.instance.paused = false;
			alreadyPaused = false;
		}
	}
	
	void Update() {
		// Requires GameSpace.instance to be set.
		if(GameSpace.instance.phasic != lastPhasic) {
			lastPhasic = GameSpace.instance.phasic;
			Refresh();
		}
	}
	
	public void Refresh() {
		remnantText.text = "Available Phasic: "+GameSpace.instance.phasic.ToString();
		
		UpgradeBar[] bars = transform.GetComponentsInChildren<UpgradeBar>();
		foreach(UpgradeBar bar in bars) {
			bar.Refresh();
		}
	}
}
