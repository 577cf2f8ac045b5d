using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the UpgradePanel: the level and cost of one upgrade, with buttons to buy a level
/// with phasic or to return one.
/// </summary>
public class UpgradeBar : MonoBehaviour {
	public UpgradeType upgradeType;
	public Text levelText;
	public Text costText;
	public Button buyButton;
	public Button returnButton;

	public void Refresh() {
		UpgradeManager um = GameSpace.instance.upgradeManager;
		int type = (int)upgradeType;
		int level = um.GetLevel(type);
		if (levelText != null) {
			levelText.text = level + " / " + um.GetMaxLevel(type);
		}
		if (costText != null) {
			costText.text = (level >= um.GetMaxLevel(type)) ? "MAX" : um.GetCost(type).ToString();
		}
		if (buyButton != null) {
			buyButton.interactable = um.CanPurchase(type);
		}
		if (returnButton != null) {
			returnButton.interactable = level > 0;
		}
	}

	public void OnBuyClicked() {
		if (GameSpace.instance.upgradeManager.Purchase((int)upgradeType)) {
			RefreshPanel();
		}
	}

	// Returns a level, and a level of each upgrade that depends on this one.
	public void OnReturnClicked() {
		GetComponentInParent<TechCanvasOld>().ReturnPurchase((int)upgradeType);
		RefreshPanel();
	}

	void RefreshPanel() {
		UpgradePanel panel = GetComponentInParent<UpgradePanel>();
		if (panel != null) {
			panel.Refresh();
		} else {
			Refresh();
		}
	}
}
