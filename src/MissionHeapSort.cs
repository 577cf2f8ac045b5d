/*
 * Forwards sort controls to two mission heap panels, list and grid, and acts only on those
 * currently shown. Random sort checks activeSelf. Toggle changes check for null and
 * activeInHierarchy, so they skip a panel under an inactive parent.
 */
using UnityEngine;
using UnityEngine.UI;


public class MissionHeapSort : MonoBehaviour
{
    public MissionHeapPanel missionHeapPanel;
    public MissionHeapPanel gridMissionHeapPanel;

    public Toggle reverseToggle;
    public Toggle newestToggle;
    public Toggle ratingToggle;
    public Toggle playsToggle;
    public Toggle medianTimeToggle;
    public Toggle sizeToggle;
    public Toggle randomToggle;

    public void OnRandomClicked()
    {
        if (missionHeapPanel.gameObject.activeSelf)
        {
            missionHeapPanel.RandomSort();
        }
        if (gridMissionHeapPanel.gameObject.activeSelf)
        {
            gridMissionHeapPanel.RandomSort();
        }
    }

    /// <summary>
    /// No toggle value is read here; ApplyFilters is called without arguments.
    /// </summary>
    public void ToggleChanged()
    {
        if (missionHeapPanel != null && missionHeapPanel.gameObject.activeInHierarchy)
        {
            missionHeapPanel.ApplyFilters();
        }
        if (gridMissionHeapPanel != null && gridMissionHeapPanel.gameObject.activeInHierarchy)
        {
            gridMissionHeapPanel.ApplyFilters();
        }
    }
}
