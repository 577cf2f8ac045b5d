/*
 * Holds the sort toggles MissionSimulacrumPanel reads as its sort order; any toggle change
 * reapplies the filters, and the random button draws a new shuffle.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionSimulacrumSort : MonoBehaviour
{
	public MissionSimulacrumPanel missionSimulacrumPanel;
	public Toggle reverseToggle;
    public Toggle newestToggle;
    public Toggle ratingToggle;
    public Toggle playsToggle;
	public Toggle medianTimeToggle;
    public Toggle sizeToggle;
    public Toggle randomToggle;

	public void OnRandomClicked()
	{
		missionSimulacrumPanel.RandomSort();
	}

	public void ToggleChanged()
	{
		missionSimulacrumPanel.ApplyFilters();
	}
}
