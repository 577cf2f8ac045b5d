using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Detail view for one shared Simulacrum mission. The mission code travels with the entry, so
/// there is nothing to download: play is offered at once, and loading a saved game when one
/// exists.
/// </summary>
public class MissionSimulacrumDetailPanel : MonoBehaviour
{
    [System.NonSerialized]
    public MissionSimulacrumPanel missionSimulacrumPanel;

    public Text mapNumberText;
    public Text titleText;
    public Text authorText;
    public Text statusText;
    public Text ratingText;
    public Text ratingNumText;
    public RawImage mapImage;

    public GameObject loadSavedMissionButton;
    public GameObject reportButton;
    public GameObject reportedText;
    public Toggle hiddenToggle;

    public LoadGamePanel loadGamePanel;

    MissionSimulacrumPanel.MapEntry mapEntry;

    /// <summary>
    /// Fills the panel from the box's entry, then shows it.
    /// </summary>
    public void Show(MissionSimulacrumBox box) {
        mapEntry = box.mapEntry;
        mapNumberText.text = mapEntry.id.ToString();
        titleText.text = mapEntry.title;
        authorText.text = mapEntry.author;
        ratingText.color = MissionHeapBox.GetRatingColor(mapEntry.rating);
        ratingText.text = mapEntry.rating == 0 ? "NR" : mapEntry.rating.ToString();
        ratingNumText.text = mapEntry.numRatings.ToString();
        MissionSimulacrumBox.SetStatus(statusText, mapEntry.guid);

        Texture2D tex = missionSimulacrumPanel.GetThumbnailCache(mapEntry, false);
        if (tex != null) {
            mapImage.texture = tex;
            mapImage.color = Color.white;
        }

        bool isMapReported = missionSimulacrumPanel.IsMapReported(mapEntry);
        reportButton.SetActive(!isMapReported);
        reportedText.SetActive(isMapReported);
        hiddenToggle.isOn = missionSimulacrumPanel.IsMapHidden(mapEntry);
        loadSavedMissionButton.SetActive(SaveGameManager.HasSavedMission(mapEntry.guid, GameSpace.CATEGORY.SIMULACRUM, -1));

        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void OnPlayClicked() {
        missionSimulacrumPanel.PlayMission(mapEntry);
    }

    public void OnLoadSavedMissionClicked() {
        loadGamePanel.Init(mapEntry.guid, GameSpace.CATEGORY.SIMULACRUM, -1);
        loadGamePanel.gameObject.SetActive(true);
    }

    public void OnHideMapChanged(bool val) {
        // Setting the toggle in Show fires this too; only a real change is passed on.
        if (val != missionSimulacrumPanel.IsMapHidden(mapEntry)) {
            missionSimulacrumPanel.HideMap(mapEntry, val);
        }
    }
}
