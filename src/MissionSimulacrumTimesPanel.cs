/*
 * Shows the score table for one map by pointing it at the map's guid before refreshing, and
 * launches that map through MissionSimulacrumPanel.PlayMission.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionSimulacrumTimesPanel : MonoBehaviour
{
	[System.NonSerialized]
	public MissionSimulacrumPanel missionSimulacrumPanel = null;

	public ScoreTable scoreTable;
	MissionSimulacrumPanel.MapEntry mapEntry;

	public void Show(MissionSimulacrumBox msb)
    {
        this.mapEntry = msb.mapEntry;
		scoreTable.guidOverride = mapEntry.guid;
        gameObject.SetActive(true);
		scoreTable.RefreshScores();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnPlayClicked()
    {
        missionSimulacrumPanel.PlayMission(mapEntry);
    }
}
