/*
 * Updates the energy readout: a main production number, a "mine | mire" line shown only when both
 * sources are positive, and two bar images set side by side whose widths are twice each source's
 * value.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyBarManager : MonoBehaviour {

	public Image mineProductionImage;
	public Image landProductionImage;
	
	public Text productionText;
    public Text subProductionText;

	public void Refresh() {
		// these are displayed relatively small (about 2x the numbers in this file)

		float totalProduction = (int)(GameSpace.instance.energyProduction * 100) / 100f;
		if (totalProduction > 100) {
			totalProduction = Mathf.Round(totalProduction);
		}

		float mineEnergyProduction = GameSpace.instance.mineEnergyProduction;
		float mireEnergyProduction = GameSpace.instance.mireEnergyProduction;
		// Truncated to one decimal, then rounded to whole numbers above 10: 3.78 shows as 3.7 and
		// 12.37 shows as 12.
		float energyProduction = (int)(GameSpace.instance.energyProduction * 10)/10f;
		if (energyProduction > 10) {
			energyProduction = Mathf.Round(energyProduction);
		}
		this.productionText.text = energyProduction.ToString();
		// With either source at zero or below, the sub line is hidden rather than showing a zero.
		if (mineEnergyProduction>0 && mireEnergyProduction>0) {
			float mineEnergyDisplay = (int) (mineEnergyProduction*10)/10f;
			if (mineEnergyDisplay>10) {
				mineEnergyDisplay = Mathf.Round(mineEnergyDisplay);
			}
			float mireEnergyDisplay = (int) (mireEnergyProduction*10)/10f;
			if (mireEnergyDisplay > 10) {
				mireEnergyDisplay = Mathf.Round(mireEnergyDisplay);
			}
            if (!subProductionText.gameObject.activeSelf) {
                subProductionText.gameObject.SetActive(true);
            }
			subProductionText.text = mineEnergyDisplay.ToString() + " | " + mireEnergyDisplay.ToString();

		} else {
            if (subProductionText.gameObject.activeSelf) {
                subProductionText.gameObject.SetActive(false);
            }
			
		}
        // Scales both bars so their combined value is at most 80: mine 50 and mire 70 give a
        // factor of 80/120, so 33.3 and 46.7, which are drawn 66.7 and 93.3 wide.
        float maxWidth = 1;
        float maxVal = mineEnergyProduction + mireEnergyProduction;
        if (maxVal > 80) {
            maxWidth = 80 / maxVal;
        }
        mineEnergyProduction = mineEnergyProduction * maxWidth;
        mireEnergyProduction = mireEnergyProduction * maxWidth;
        this.mineProductionImage.rectTransform.sizeDelta = new Vector2(mineEnergyProduction * 2, this.mineProductionImage.rectTransform.sizeDelta.y);
		// The land bar starts where the mine bar ends, so the two bars sit end to end.
		this.landProductionImage.rectTransform.anchoredPosition = new Vector2(mineEnergyProduction * 2, 0);
        landProductionImage.rectTransform.sizeDelta = new Vector2(mireEnergyProduction*2, this.landProductionImage.rectTransform.sizeDelta.y);


	}


}
