/*
 * Reacts to either map-type toggle by asking each active MissionHeapPanel, list or grid, to
 * reapply its map-type filter; the toggle value passed in is not forwarded.
 */
using UnityEngine;

using UnityEngine.UI;

public class MissionHeapMapTypes : MonoBehaviour
{
    public MissionHeapPanel missionHeapPanel;
    public MissionHeapPanel gridMissionHeapPanel;

    public Toggle simToggle;
    public Toggle customToggle;

    /// <summary>
    /// Both handlers do the same work, so a change to either toggle triggers a full reapply.
    /// </summary>
    public void OnSimToggle (bool val) {
        if (missionHeapPanel.gameObject.activeSelf) {
            missionHeapPanel.ApplyMapTypeFilter ();
        }
        if (gridMissionHeapPanel.gameObject.activeSelf) {
            gridMissionHeapPanel.ApplyMapTypeFilter ();
        }
    }

    public void OnCustomToggle (bool val) {
        if (missionHeapPanel.gameObject.activeSelf) {
            missionHeapPanel.ApplyMapTypeFilter ();
        }
        if (gridMissionHeapPanel.gameObject.activeSelf) {
            gridMissionHeapPanel.ApplyMapTypeFilter ();
        }
    }
}
