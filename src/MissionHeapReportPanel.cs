/*
 * Collects a reason for reporting one mission heap entry and passes it, trimmed, to the owning
 * MissionHeapPanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionHeapReportPanel : MonoBehaviour
{
    /// <summary>
    /// Not serialized, so code must assign it before the report button is used.
    /// </summary>
    [System.NonSerialized]
    public MissionHeapPanel missionHeapPanel;
    public InputField reportReason;

    MissionHeapPanel.MapEntry mapEntry;

    public void Show(MissionHeapBox mhb)
    {
        mapEntry = mhb.mapEntry;

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnReportClicked()
    {
        missionHeapPanel.ReportMap(mapEntry, true, reportReason.text.Trim());
        Hide();
    }
}
