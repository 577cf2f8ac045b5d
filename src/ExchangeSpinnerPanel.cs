/*
 * Holds a map box and a detail panel that share one MissionHeapPanel, and setting missionHeapPanel
 * passes that reference to both; both fields must be assigned first.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class ExchangeSpinnerPanel : MonoBehaviour
{
    public MissionHeapBox missionHeapBox;
    public MissionHeapDetailPanel missionHeapDetailPanel;

    private MissionHeapPanel _missionHeapPanel;
    public MissionHeapPanel missionHeapPanel
    {
	get { return _missionHeapPanel; }
	set
	{
	    _missionHeapPanel = value;
            missionHeapBox.missionHeapPanel = value;
	    missionHeapDetailPanel.missionHeapPanel = value;
	}
    }
}
