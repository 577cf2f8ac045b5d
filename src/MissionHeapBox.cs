/*
 * Shows one map-heap entry as a clickable box. Assigning mapEntry fills every label, colors the
 * background by map size, and looks up local completion stats to set the status text and the
 * exchange panel's status color. It also resets the thumbnail. The thumbnail can arrive later, so
 * Update keeps asking the shared MissionHeapPanel's cache until a texture comes back. Button
 * handlers first give the details, times and report panels the same MissionHeapPanel, then hand
 * them this box, and favorites are read from and written to that panel.
 */
using UnityEngine;
using System;

using UnityEngine.UI;

public class MissionHeapBox : MonoBehaviour
{
    /// <summary>
    /// Not serialized, so it must be assigned in code before mapEntry is set; the setter calls
    /// IsFavorite and GetThumbnailCache on it.
    /// </summary>
    [System.NonSerialized]
    public MissionHeapPanel missionHeapPanel;
    public MissionHeapDetailPanel detailsPanel;
    public MissionHeapTimesPanel timesPanel;
    public MissionHeapReportPanel reportPanel;


    public Text mapNumberText;
    public Text mapSizeText;
    public Toggle favToggle;
    public Text titleText;
    public Text authorText;
    public Text statusText;
    public Text medianTimeText;
    public Text ratingText;
    public Text ratingNumText;
    public Text playsText;
    public Text dloadsText;
    public Text descText;
    public CarouselExchangePanel cep;

    private MissionHeapPanel.MapEntry _mapEntry;

    #region Map Image
    public RawImage mapImage;
    /// <summary>
    /// Cleared whenever a new entry is set and raised once a thumbnail is placed; while it is
    /// false, each frame retries the cache.
    /// </summary>
    public bool assignedTexture = false;
    #endregion

    public MissionHeapPanel.MapEntry mapEntry {
        get { return _mapEntry; }
        // Assign a non-null entry, since the setter reads its fields at once. A size of 0 gives a
        // red box, a size under 512 gives one dark color, and anything larger gives another.
        set {
            _mapEntry = value;
            Color32 color;
            if (mapEntry.mapSize == 0) {
                color = Color.red;
            }
            else if (mapEntry.mapSize < 512) {
                color = new Color32 (69, 66, 60, 255);
            }
            else {
                color = new Color32 (30, 59, 76, 255);
            }

            GetComponent<Image> ().color = color;
            mapNumberText.text = mapEntry.id.ToString ();
            mapSizeText.text = string.Format ("[{0}x{1}]", mapEntry.width, mapEntry.height);
            favToggle.isOn = missionHeapPanel.IsFavorite (mapEntry);
            titleText.text = mapEntry.title;
            authorText.text = mapEntry.author;
            // The stored median time is divided by 30 before it is formatted; the best completion
            // time below is treated the same way.
            medianTimeText.text = GameSpace.GetTimeStringNoFrac (mapEntry.mediantime/30f);
            ratingText.color = GetRatingColor (mapEntry.rating);
            ratingText.text = mapEntry.rating == 0 ? "NR" : mapEntry.rating.ToString ();
            ratingNumText.text = mapEntry.numRatings.ToString ();
            playsText.text = mapEntry.scores.ToString ();
            dloadsText.text = mapEntry.downloads.ToString ();
            if(descText != null) {
                descText.text = mapEntry.desc;
            }

            MissionCompletionStats.MissionCompletionData completionData;
            completionData = MissionCompletionStats.GetData (mapEntry.guid);

            int status = 0; // not played
            if (completionData != null) {
                status = completionData.playCount > 0 ? 2 : 1; // 2 -> completed; 1-> not completed
            }

            if (status == 2) {
                statusText.color = Color.green;
                string gold = GameSpace.GetTimeString(completionData.bestCompletionTime / 30f);
                statusText.text = gold;
            }
            else if (status == 1) {
                statusText.color = Color.yellow;
                statusText.text = "IN PROGRESS";
            }
            else {
                statusText.color = Color.gray;
                statusText.text = "Not Played";
            }

            cep.SetMissionStatusColor (status);

            assignedTexture = false;
            UpdateMapImage();

            // Keeps an open details panel in step with the entry this box now shows.
            if(detailsPanel.gameObject.activeSelf) {
                ShowDetails();
            }
        }
    }

    void Update () {
        UpdateMapImage();
    }

    private void UpdateMapImage() {
        if (mapEntry != null) {
            if(!assignedTexture) {
                Texture2D 	mapImageTexture = missionHeapPanel.GetThumbnailCache (mapEntry, true);

                if (mapImageTexture != null) {
                    // Fits the texture inside a 290x210 box, where 1.3809524 is 290/210. A 400x200
                    // texture (ratio 2) becomes 290x145, and a 200x400 one becomes 105x210.
                    Vector2 imageSize = new Vector2 (290, 210);

                    if ((float)mapImageTexture.width / (float)mapImageTexture.height > 1.3809524F) {
                        imageSize = new Vector2 (imageSize.x, imageSize.x * mapImageTexture.height / mapImageTexture.width);
                    }
                    else {
                        imageSize = new Vector2 (imageSize.y * mapImageTexture.width / mapImageTexture.height, imageSize.y);
                    }
                    mapImage.rectTransform.SetSize (imageSize);
                    mapImage.texture = mapImageTexture;
                    mapImage.color = Color.white;
                    assignedTexture = true;
                }

            }
        }
    }

    public void OnFavChanged (bool val) {
        missionHeapPanel.SetFavorite (mapEntry, val);
    }

    public void OnTimesClicked () {
        timesPanel.missionHeapPanel = missionHeapPanel;
        timesPanel.Show (this);
    }

    public void OnForumClicked () {
        Application.OpenURL ("http://forums.example/index.php?topic=" + mapEntry.topic);
    }

    public void OnDetailsClicked () {
    	ShowDetails();
        // Stores the id in the settings and writes them out, so the choice persists.
        GameSettings.exchangePanel = mapEntry.id;
        GameSettings.Write();
    }

    void ShowDetails() {
        detailsPanel.missionHeapPanel = missionHeapPanel;
        detailsPanel.Show (this);
    }

    public void OnReportClicked () {
        reportPanel.missionHeapPanel = missionHeapPanel;
        reportPanel.Show (this);
    }

    /// <summary>
    /// Maps rating 1 to (1, 0.5, 0) and rating 10 to (0.5, 1, 0), sliding from red-orange toward
    /// green; rating 5 gives about (0.78, 0.72, 0). The details panel uses the same colors.
    /// </summary>
    public static Color GetRatingColor (float rating) {
        float finalVal = (rating - 1) / 9 * 0.5f;
        return new Color ((1 - finalVal), 0.5f + finalVal, 0f);
    }
}
