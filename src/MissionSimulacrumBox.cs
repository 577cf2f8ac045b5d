using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One carousel entry for a shared Simulacrum mission; the mapEntry setter fills every label, and
/// Update keeps asking for the thumbnail until the panel has it.
/// </summary>
public class MissionSimulacrumBox : MonoBehaviour
{
    [System.NonSerialized]
    public MissionSimulacrumPanel missionSimulacrumPanel;
    public MissionSimulacrumDetailPanel detailsPanel;
    public MissionSimulacrumTimesPanel timesPanel;
    public MissionSimulacrumReportPanel reportPanel;

    public Text mapNumberText;
    public Toggle favToggle;
    public Text titleText;
    public Text authorText;
    public Text statusText;
    public Text ratingText;
    public Text ratingNumText;

    public RawImage mapImage;
    public bool assignedTexture = false;

    private MissionSimulacrumPanel.MapEntry _mapEntry;

    /// <summary>
    /// Needs missionSimulacrumPanel and detailsPanel assigned first, because the setter uses both.
    /// </summary>
    public MissionSimulacrumPanel.MapEntry mapEntry {
        get { return _mapEntry; }
        set {
            _mapEntry = value;
            mapNumberText.text = mapEntry.id.ToString();
            favToggle.isOn = missionSimulacrumPanel.IsFavorite(mapEntry);
            titleText.text = mapEntry.title;
            authorText.text = mapEntry.author;
            ratingText.color = MissionHeapBox.GetRatingColor(mapEntry.rating);
            ratingText.text = mapEntry.rating == 0 ? "NR" : mapEntry.rating.ToString();
            ratingNumText.text = mapEntry.numRatings.ToString();

            SetStatus(statusText, mapEntry.guid);

            // The new entry's thumbnail is loaded again, not the one left from the previous one.
            assignedTexture = false;
            UpdateMapImage();

            // An open details panel follows the entry that was just assigned.
            if (detailsPanel.gameObject.activeSelf) {
                ShowDetails();
            }
        }
    }

    /// <summary>
    /// "Not Played" in grey, "IN PROGRESS" in yellow when there is a record but no completion, or
    /// the best time in green.
    /// </summary>
    public static void SetStatus(Text statusText, string guid) {
        MissionCompletionStats.MissionCompletionData completionData = MissionCompletionStats.GetData(guid);
        if (completionData == null) {
            statusText.color = Color.gray;
            statusText.text = "Not Played";
        }
        else if (completionData.playCount > 0) {
            statusText.color = Color.green;
            statusText.text = GameSpace.GetTimeString(completionData.bestCompletionTime / 30f);
        }
        else {
            statusText.color = Color.yellow;
            statusText.text = "IN PROGRESS";
        }
    }

    void Update() {
        UpdateMapImage();
    }

    private void UpdateMapImage() {
        if (mapEntry != null && !assignedTexture) {
            Texture2D mapImageTexture = missionSimulacrumPanel.GetThumbnailCache(mapEntry, true);
            if (mapImageTexture != null) {
                // Fits the image into a 290x210 frame, keeping its aspect.
                Vector2 imageSize = new Vector2(290, 210);
                if ((float)mapImageTexture.width / (float)mapImageTexture.height > imageSize.x / imageSize.y) {
                    imageSize = new Vector2(imageSize.x, imageSize.x * mapImageTexture.height / mapImageTexture.width);
                }
                else {
                    imageSize = new Vector2(imageSize.y * mapImageTexture.width / mapImageTexture.height, imageSize.y);
                }
                mapImage.rectTransform.SetSize(imageSize);
                mapImage.texture = mapImageTexture;
                mapImage.color = Color.white;
                assignedTexture = true;
            }
        }
    }

    public void OnFavChanged(bool val) {
        missionSimulacrumPanel.SetFavorite(mapEntry, val);
    }

    public void OnTimesClicked() {
        timesPanel.missionSimulacrumPanel = missionSimulacrumPanel;
        timesPanel.Show(this);
    }

    public void OnDetailsClicked() {
        ShowDetails();
    }

    void ShowDetails() {
        detailsPanel.missionSimulacrumPanel = missionSimulacrumPanel;
        detailsPanel.Show(this);
    }

    public void OnReportClicked() {
        reportPanel.missionSimulacrumPanel = missionSimulacrumPanel;
        reportPanel.Show(this);
    }
}
