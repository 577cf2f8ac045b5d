/*
 * Collects a free-text reason for reporting one map; Report hands the entry and trimmed reason to
 * MissionSimulacrumPanel.ReportMap, then closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionSimulacrumReportPanel : MonoBehaviour
{
	[System.NonSerialized]
	public MissionSimulacrumPanel missionSimulacrumPanel = null;

	public InputField reportReason;
    MissionSimulacrumPanel.MapEntry mapEntry;

    public void Show(MissionSimulacrumBox msb)
    {
        this.mapEntry = msb.mapEntry;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnReportClicked()
    {
        missionSimulacrumPanel.ReportMap(mapEntry, true, reportReason.text.Trim());
        Hide();

    }
}
