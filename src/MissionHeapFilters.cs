/*
 * Holds the filter toggles and input fields and forwards Apply and Refresh to whichever of the
 * list and grid MissionHeapPanels is active, or to both if both are.
 */
using UnityEngine;

using UnityEngine.UI;

public class MissionHeapFilters : MonoBehaviour
{
    public MissionHeapPanel missionHeapPanel;
    /// <summary>
    /// A second panel of the same type; each action below targets whichever of the two is active.
    /// </summary>
    public MissionHeapPanel gridMissionHeapPanel;

    public Toggle favoritesToggle;
    public Toggle inProgressToggle;
    public Toggle completedToggle;
    public Toggle notPlayedToggle;
    public Toggle downloadedToggle;
    public InputField startNumInput;
    public InputField textInput;
    public InputField minRatingInput;
    public Toggle myRatingsToggle;
    public InputField numRatingsInput;
    public InputField minWidthInput;
    public InputField maxWidthInput;
    public InputField minHeightInput;
    public InputField maxHeightInput;
    public Toggle viewHiddenToggle;

    public void OnApplyFiltersClicked () {
        if (missionHeapPanel.gameObject.activeSelf) {
            missionHeapPanel.ApplyFilters ();
        }
        if (gridMissionHeapPanel.gameObject.activeSelf) {
            gridMissionHeapPanel.ApplyFilters ();
        }
    }

    /// <summary>
    /// Resets the toggles and fields to off and empty, then reapplies filters through
    /// missionHeapPanel.
    /// </summary>
    public void OnClearClicked () {
        favoritesToggle.isOn = false;
        inProgressToggle.isOn = false;
        completedToggle.isOn = false;
        notPlayedToggle.isOn = false;
        downloadedToggle.isOn = false;
        startNumInput.text = string.Empty;
        textInput.text = string.Empty;
        minRatingInput.text = string.Empty;
        myRatingsToggle.isOn = false;
        numRatingsInput.text = string.Empty;
        minWidthInput.text = string.Empty;
        maxWidthInput.text = string.Empty;
        minHeightInput.text = string.Empty;
        maxHeightInput.text = string.Empty;

        missionHeapPanel.ApplyFilters ();
    }

    /// <summary>
    /// Refetches metadata rather than only refiltering, again only on active panels.
    /// </summary>
    public void OnRefresh () {
        if (missionHeapPanel.gameObject.activeSelf) {
            missionHeapPanel.RetrieveMetadata ();
        }
        if (gridMissionHeapPanel.gameObject.activeSelf) {
            gridMissionHeapPanel.RetrieveMetadata ();
        }
    }
}
