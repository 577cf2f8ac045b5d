using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD button that opens the tech panel. GameSpace calls Refresh every frame: the button shows
/// while any tech is available, with the phasic count on it.
/// </summary>
public class TechUpgradesButtonManager : MonoBehaviour {
	public Text countText;

	int lastPhasic = -1;

	public void Refresh() {
		bool anyTech = false;
		foreach (bool available in GameSpace.instance.techAvailable) {
			if (available) {
				anyTech = true;
				break;
			}
		}
		if (anyTech != this.gameObject.activeSelf) {
			this.gameObject.SetActive(anyTech);
		}
		if (countText != null && lastPhasic != GameSpace.instance.phasic) {
			lastPhasic = GameSpace.instance.phasic;
			countText.text = lastPhasic.ToString();
		}
	}
}
