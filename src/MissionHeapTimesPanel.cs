/*
 * Shows the score table for one mission heap entry and forwards download and play requests for
 * that entry to the owning MissionHeapPanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionHeapTimesPanel : MonoBehaviour
{
    [System.NonSerialized]
    public MissionHeapPanel missionHeapPanel;

    public ScoreTable scoreTable;

    MissionHeapPanel.MapEntry mapEntry;

    public void Show(MissionHeapBox mhb)
    {
        this.mapEntry = mhb.mapEntry;
        // The override is set before the panel activates and refreshes, so scores load for this
        // entry.
        scoreTable.guidOverride = this.mapEntry.guid;

        gameObject.SetActive(true);
        scoreTable.RefreshScores();
    }

    public void Hide()
    {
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
}
