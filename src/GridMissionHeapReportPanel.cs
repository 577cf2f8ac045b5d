/*
 * Report form for one entry: Show fills the embedded box, setting the panel first, and hides the
 * exchange filters. Hide restores them, OnReportClicked sends the entry with the reason text, and
 * close returns to the viewer.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class GridMissionHeapReportPanel : MonoBehaviour
{
    public MissionHeapPanel missionHeapPanel;
    public GridMissionHeapBox missionHeapBox;
    public InputField reportReason;

    private MissionHeapPanel.MapEntry mapEntry;

    public void Show(MissionHeapPanel.MapEntry me)
    {
	mapEntry = me;

	missionHeapBox.missionHeapPanel = missionHeapPanel;
	missionHeapBox.mapEntry = me;

	gameObject.SetActive(true);
	missionHeapPanel.mainMenu.exchangeFilters.SetActive(false);
    }

    public void Hide()
    {
	gameObject.SetActive(false);
	missionHeapPanel.mainMenu.exchangeFilters.SetActive(true);
    }

    public void OnReportClicked()
    {
	// Leading and trailing whitespace is trimmed from the reason before it is sent.
	missionHeapPanel.ReportMap(mapEntry, true, reportReason.text.Trim());
    }

    public void OnCloseClicked()
    {
	missionHeapPanel.ShowViewer();
    }
}
