/*
 * Holds the browser's filter fields. Apply re-runs the panel's filtering on their current values,
 * Clear resets them first and then filters, and Refresh asks the panel to fetch its metadata
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The filter controls of the Simulacrum browser. MissionSimulacrumPanel reads them directly.
/// </summary>
public class MissionSimulacrumFilters : MonoBehaviour
{
    public MissionSimulacrumPanel missionSimulacrumPanel;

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
    public Toggle viewHiddenToggle;

    public void OnApplyFiltersClicked() {
        missionSimulacrumPanel.ApplyFilters();
    }

    /// <summary>
    /// viewHiddenToggle is left as it is.
    /// </summary>
    public void OnClearClicked() {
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

        // Filtering runs right away, so the list reflects the cleared filters without a separate
        // click on Apply.
        missionSimulacrumPanel.ApplyFilters();
    }

    /// <summary>
    /// The filter controls keep their current values while the metadata is fetched again.
    /// </summary>
    public void OnRefresh() {
        missionSimulacrumPanel.RetrieveMetadata();
    }
}
