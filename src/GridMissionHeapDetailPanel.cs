/*
 * Full view of one map entry. Show stores the entry, saves its id to GameSettings, fills the
 * embedded box, sets the rating, report, hidden and saved-game controls, and hides the exchange
 * filters; Hide restores the filters. Each frame, Update picks the downloading text, play button
 * or download button from the panel's queue and download state and from whether the map is already
 * downloaded. The button handlers pass the entry on to missionHeapPanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridMissionHeapDetailPanel : MonoBehaviour
{
    public MissionHeapPanel missionHeapPanel;
    public RatingWidget ratingWidget;
    public GridMissionHeapBox missionHeapBox;
    public GameObject playButton;
    public GameObject loadSavedMissionButton;
    public GameObject downloadButton;
    public GameObject downloadingText;
    public GameObject reportButton;
    public GameObject reportedText;
    public Toggle hiddenToggle;
    public LoadGamePanel loadGamePanel;

    private MissionHeapPanel.MapEntry mapEntry;
    private bool mapDownloaded;

    /// <summary>
    /// Reads mapEntry without a null check, so Show must have set it before this runs.
    /// </summary>
    void Update()
    {
	// While the map is queued or downloading, only the downloading text is visible.
	if (missionHeapPanel.IsMapQueued(mapEntry.guid) || missionHeapPanel.IsMapCurrentlyDownloading(mapEntry.guid))
	{
	    // The activeSelf checks call SetActive only when the state actually changes.
	    if (!downloadingText.activeSelf)
	    {
		downloadingText.SetActive(true);
	    }
	    if (playButton.activeSelf)
	    {
		playButton.SetActive(false);
	    }
	    if (downloadButton.activeSelf)
	    {
		downloadButton.SetActive(false);
	    }
	}
	else
	{
	    if (downloadingText.activeSelf)
	    {
		downloadingText.SetActive(false);
	    }

	    // Once the lookup by id string succeeds, mapDownloaded stays true and the check stops;
	    // Show resets it for each new entry.
	    if (!mapDownloaded && MissionHeapPanel.IsMapDownloaded(mapEntry.id.ToString()))
	    {
		mapDownloaded = true;
	    }
	    if (mapDownloaded)
	    {
		if (!playButton.activeSelf)
		{
		    playButton.SetActive(true);
		}
		if (downloadButton.activeSelf)
		{
		    downloadButton.SetActive(false);
		}
	    }
	    else
	    {
		if (playButton.activeSelf)
		{
		    playButton.SetActive(false);
		}
		if (!downloadButton.activeSelf)
		{
		    downloadButton.SetActive(true);
		}
	    }
	}
    }

    public MissionHeapPanel.MapEntry GetMapEntry()
    {
	return mapEntry;
    }

    public void Show(MissionHeapPanel.MapEntry me)
    {
	mapEntry = me;

	// Stores the viewed entry's id and writes the settings right away.
	GameSettings.exchangePanel = mapEntry.id;
	GameSettings.Write();

	ratingWidget.missionGUID = me.guid;

	// The box needs its panel before mapEntry is assigned, because its setter uses the panel.
	missionHeapBox.missionHeapPanel = missionHeapPanel;
	missionHeapBox.mapEntry = me;

	gameObject.SetActive(true);
	mapDownloaded = false;

	MissionCompletionStats.MissionCompletionData mcd = MissionCompletionStats.GetData(me.guid);
	// The rating widget is shown only when completion data exists for this guid.
	ratingWidget.gameObject.SetActive(mcd != null);

	bool reported = missionHeapPanel.IsMapReported(me);
	reportButton.SetActive(!reported);
	reportedText.SetActive(reported);

	hiddenToggle.isOn = missionHeapPanel.IsMapHidden(me);

	loadSavedMissionButton.SetActive(SaveGameManager.HasSavedMission(mapEntry.guid, GameSpace.CATEGORY.HEAP, me.id));

	missionHeapPanel.mainMenu.exchangeFilters.SetActive(false);
    }

    public void Hide()
    {
	missionHeapPanel.mainMenu.exchangeFilters.SetActive(true);

	gameObject.SetActive(false);
    }

    public void OnDownladClicked()
    {
	missionHeapPanel.DownloadMap(mapEntry);
    }

    public void OnPlayClicked()
    {
	missionHeapPanel.PlayMission(mapEntry);
    }

    public void OnLoadSavedMissionClicked()
    {
	loadGamePanel.Init(mapEntry.guid, GameSpace.CATEGORY.HEAP, mapEntry.id);
	loadGamePanel.gameObject.SetActive(true);
    }

    public void OnCloseClicked()
    {
	missionHeapPanel.ShowViewer();
    }

    public void OnReportMapClicked()
    {
	missionHeapPanel.ShowReport(mapEntry);
    }

    public void OnHideMapChanged(bool val)
    {
	missionHeapPanel.HideMap(mapEntry, val);
    }

    public void OnRatingChange(int val)
    {
	// Refetches metadata two seconds later. Invoke finds the method by its name string, so
	// renaming RetrieveMetadata would break this.
	Invoke("RetrieveMetadata", 2.0f);
    }

    void RetrieveMetadata()
    {
	missionHeapPanel.RetrieveMetadata();
    }
}
