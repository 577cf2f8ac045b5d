/*
 * Sizes the energy store bar and the land energy pod bar from GameSpace values and updates their
 * numeric labels. The bars change only when Refresh is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreBarManager : MonoBehaviour {
    public Image storeImage;
    public Image podImage;
    public Text storeText;
    public Text podText;

    public void Refresh()
    {
// Update the storeImage
        float pct = GameSpace.instance.energy / GameSpace.instance.MAX_ENERGY;
        // The bar is 80 wide at a full store, so 500 of 1000 energy gives a width of 40.
        storeImage.rectTransform.sizeDelta = new Vector2(pct*80.0f, storeImage.rectTransform.sizeDelta.y);
        storeText.text = ((int)GameSpace.instance.energy).ToString();

// Update the podImage
        if (GameSpace.instance.landEnergyPodEnergy > 0.0f) {
            if (!podText.gameObject.activeSelf) {
                podText.gameObject.SetActive(true);
            }
            float maxEnergyPodEnergy = 1000f;
            // Pod energy is scaled against a fixed 1000 and capped at full width, so 1500 still
            // draws 80 wide.
            float podPct = GameSpace.instance.landEnergyPodEnergy / maxEnergyPodEnergy;
            if (podPct > 1.0f) {
                podPct = 1.0f;
            }
            // The pod bar starts at x 80, where a full store bar ends.
            podImage.rectTransform.anchoredPosition = new Vector2(80.0f, 0.0f);
            podImage.rectTransform.sizeDelta = new Vector2(podPct*80.0f, podImage.rectTransform.sizeDelta.y);
            podText.text = ((int)GameSpace.instance.landEnergyPodEnergy).ToString();
        }
        else {
            // The pod text is hidden and the pod bar is shrunk to zero width here.
            podImage.rectTransform.sizeDelta = new Vector2(0.0f, podImage.rectTransform.sizeDelta.y);
            if (podText.gameObject.activeSelf) {
                podText.gameObject.SetActive(false);
            }
        }
    }
}
