/*
 * Shows one map entry in full and drives its play, download, saved-game and report controls. Show
 * copies the entry from a MissionHeapBox, which fills the labels through the mapEntry setter. It
 * then sets up the rating widget, report state, hidden toggle and saved-mission button before the
 * panel becomes active. Each frame, Update asks the shared MissionHeapPanel whether the map is
 * queued, downloading or on disk and swaps the buttons to match, and it keeps retrying the
 * thumbnail until one is placed. User actions are forwarded to MissionHeapPanel.
 */
using UnityEngine;

using UnityEngine.UI;

public class MissionHeapDetailPanel : MonoBehaviour
{
    /// <summary>
    /// Set by the caller before Show; both the setter and Update use it.
    /// </summary>
    [System.NonSerialized]
    public MissionHeapPanel missionHeapPanel;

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

    public RawImage mapImage;
    private bool assignedTexture = false;
    private Vector2 mapImageFrameSize = Vector2.zero;

    public RatingWidget ratingWidget;

    public MissionHeapBox missionHeapBox;

    public GameObject playButton;
    public GameObject loadSavedMissionButton;
    public GameObject downloadButton;
    public GameObject downloadingText;
    public GameObject reportButton;
    public GameObject reportedText;
    public Toggle hiddenToggle;

    public LoadGamePanel loadGamePanel;

    /// <summary>
    /// Latches true once the map is found on disk, so the disk check stops running every frame;
    /// Show resets it for each new entry.
    /// </summary>
    bool mapDownloaded = false;

    private MissionHeapPanel.MapEntry _mapEntry;

    public MissionHeapPanel.MapEntry mapEntry {
        get { return _mapEntry; }
        // Fills the same labels as MissionHeapBox and uses the same status rule, but sets no
        // background or exchange-panel color and opens no panels; the entry must not be null.
        set {
            _mapEntry = value;
            mapNumberText.text = mapEntry.id.ToString ();
            mapSizeText.text = string.Format ("[{0}x{1}]", mapEntry.width, mapEntry.height);
            favToggle.isOn = missionHeapPanel.IsFavorite (mapEntry);
            titleText.text = mapEntry.title;
            authorText.text = mapEntry.author;
            medianTimeText.text = GameSpace.GetTimeStringNoFrac (mapEntry.mediantime/30f);
            ratingText.color = MissionHeapBox.GetRatingColor (mapEntry.rating);
            ratingText.text = mapEntry.rating == 0 ? "NR" : mapEntry.rating.ToString ();
            ratingNumText.text = mapEntry.numRatings.ToString ();
            playsText.text = mapEntry.scores.ToString ();
            dloadsText.text = mapEntry.downloads.ToString ();
            if (descText != null) {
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
                string gold = GameSpace.GetTimeString (completionData.bestCompletionTime / 30f);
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
            assignedTexture = false;
            UpdateMapImage ();
        }
    }

    void UpdateMapImage () {
        if (mapEntry != null) {
            if (!assignedTexture) {
                Texture2D mapImageTexture = missionHeapPanel.GetThumbnailCache (mapEntry, false);

                if (mapImageTexture != null) {
                    // Scales from the rect size captured before the first image, so each image is
                    // fitted into a fixed frame.
                    if (mapImageFrameSize == Vector2.zero) {
                        mapImageFrameSize = mapImage.rectTransform.GetSize ();
                    }
                    Vector2 imageSize = mapImageFrameSize;

                    // Fits by orientation rather than by frame ratio. With a 300x200 frame, a
                    // 400x200 texture becomes 300x150 and a 200x400 one becomes 100x200.
                    if (mapImageTexture.width > mapImageTexture.height) {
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

    void Update () {
        // Update runs only while the panel is active, and Show sets mapEntry before activating it,
        // so mapEntry is in place here. While the map is queued or downloading, only the
        // downloading text shows.
        if (missionHeapPanel.IsMapQueued (mapEntry.guid) || missionHeapPanel.IsMapCurrentlyDownloading (mapEntry.guid)) {
            // Each SetActive is guarded by activeSelf, so the state changes only when it differs.
            if (!downloadingText.activeSelf) {
                downloadingText.SetActive (true);
            }
            if (playButton.activeSelf) {
                playButton.SetActive (false);
            }
            if (downloadButton.activeSelf) {
                downloadButton.SetActive (false);
            }
        }
        else {
            if (downloadingText.activeSelf) {
                downloadingText.SetActive (false);
            }
            // Checks the disk only until the map is found. At that moment the saved-mission button
            // is re-evaluated, matching the downloaded condition Show used.
            if (!mapDownloaded && MissionHeapPanel.IsMapDownloaded (mapEntry.id.ToString ())) {
                mapDownloaded = true;
                if (loadSavedMissionButton != null) {
                    loadSavedMissionButton.SetActive (SaveGameManager.HasSavedMission (mapEntry.guid, GameSpace.CATEGORY.HEAP, mapEntry.id));
                }
            }
            // Downloaded maps offer play; otherwise the download button shows.
            if (mapDownloaded) {
                if (!playButton.activeSelf) {
                    playButton.SetActive (true);
                }
                if (downloadButton.activeSelf) {
                    downloadButton.SetActive (false);
                }
            }
            else {
                if (playButton.activeSelf) {
                    playButton.SetActive (false);
                }
                if (!downloadButton.activeSelf) {
                    downloadButton.SetActive (true);
                }
            }
        }

        UpdateMapImage ();
    }

    public void Show (MissionHeapBox missionHeapBox) {
        // Assigning mapEntry here runs the setter, which needs missionHeapPanel already set by the
        // caller.
        mapEntry = missionHeapBox.mapEntry;
        ratingWidget.missionGUID = mapEntry.guid;
        gameObject.SetActive (true);
        // Reset after the setter so Update checks the disk again for this entry.
        mapDownloaded = false;

        MissionCompletionStats.MissionCompletionData completionData;
        completionData = MissionCompletionStats.GetData (mapEntry.guid);
        // Rating is offered only once local completion data exists for the map.
        ratingWidget.gameObject.SetActive(completionData != null);

        bool isMapReported = missionHeapPanel.IsMapReported (mapEntry);
        reportButton.SetActive (!isMapReported);
        reportedText.SetActive (isMapReported);

        hiddenToggle.isOn = missionHeapPanel.IsMapHidden (mapEntry);

        if (loadSavedMissionButton != null) {
            // Requires both a save and the map on disk; Update re-evaluates this when the download
            // completes.
            loadSavedMissionButton.SetActive (SaveGameManager.HasSavedMission (mapEntry.guid, GameSpace.CATEGORY.HEAP, mapEntry.id) && MissionHeapPanel.IsMapDownloaded (mapEntry.id.ToString ()));
        }
    }

    public void Hide () {
        gameObject.SetActive (false);
    }

    public void OnDownladClicked () {
        missionHeapPanel.DownloadMap (mapEntry);
    }

    public void OnPlayClicked () {
        missionHeapPanel.PlayMission (mapEntry);
    }

    public void OnLoadSavedMissionClicked () {
        loadGamePanel.Init (mapEntry.guid, GameSpace.CATEGORY.HEAP, mapEntry.id);
        loadGamePanel.gameObject.SetActive (true);
    }

    public void OnHideMapChanged (bool val) {
        missionHeapPanel.HideMap (mapEntry, val);
    }

    public void OnRatingChange (int val) {
        // Waits 2 seconds, then refreshes the heap metadata. Invoke finds the method by its name
        // string, so renaming RetrieveMetadata breaks this without a compile error. A second
        // change within 2 seconds schedules a second refresh.
        Invoke("RetrieveMetadata",2);
    }

    private void RetrieveMetadata() {
        missionHeapPanel.RetrieveMetadata();
    }
}
