/*
 * Score list for one entry: Show fills the box, points the score table at the entry's guid and
 * hides the filters. Closing goes back to the detail view of the same entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridMissionHeapTimesPanel : MonoBehaviour
{
    public MissionHeapPanel missionHeapPanel;
    public GridMissionHeapBox missionHeapBox;
    public ScoreTable scoreTable;

    private MissionHeapPanel.MapEntry mapEntry;

    public void Show(MissionHeapPanel.MapEntry me)
    {
	mapEntry = me;

	missionHeapBox.missionHeapPanel = missionHeapPanel;
	missionHeapBox.mapEntry = me;

	// guidOverride must be set before RefreshScores so that the refresh loads this map's scores.
	scoreTable.guidOverride = me.guid;

	// The object is activated before the refresh, which runs once per Show.
	gameObject.SetActive(true);
	scoreTable.RefreshScores();
	missionHeapPanel.mainMenu.exchangeFilters.SetActive(false);
    }

    public void Hide()
    {
	gameObject.SetActive(false);
	missionHeapPanel.mainMenu.exchangeFilters.SetActive(true);
    }

    public void OnDownladClicked()
    {
	missionHeapPanel.DownloadMap(mapEntry);
    }

    public void OnPlayClicked()
    {
	missionHeapPanel.PlayMission(mapEntry);
    }

    public void OnCloseClicked()
    {
	missionHeapPanel.ShowDetail(mapEntry);
    }
}
