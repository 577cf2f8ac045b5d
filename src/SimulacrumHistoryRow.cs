using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// One row of HistoryPanel's table: number, mission name, when it was last played, the best
/// completion time and a note ("Uploaded"). A click selects it in the panel.
/// </summary>
public class SimulacrumHistoryRow : MonoBehaviour
{
    public Text rowNumberText;
    public Text nameText;
    public Text lastPlayedText;
    public Text timeText;
    public Text notesText;
    public Image background;
    public Color selectedColor = new Color(0.42f, 0.56f, 1f, 1f);
    public Color normalColor = new Color(0.42f, 0.56f, 0.7f, 0.39f);

    [NonSerialized]
    public SimulacrumHistory.SimulacrumHistoryData data;
    [NonSerialized]
    public HistoryPanel historyPanel;
    [NonSerialized]
    public int rowNumber;

    private bool _selected;

    public bool selected
    {
        get { return _selected; }
        set
        {
            _selected = value;
            background.color = _selected ? selectedColor : normalColor;
        }
    }

    public string notes
    {
        get { return notesText.text; }
        set { notesText.text = value; }
    }

    /// <summary>
    /// The mission name shown in the row (HistoryPanel renames it here after a name change).
    /// </summary>
    public new string name
    {
        get { return nameText.text; }
        set { nameText.text = value; }
    }

    /// <summary>
    /// Best completion time in frames (30 a second) from MissionCompletionStats; 0 when the
    /// mission was never completed.
    /// </summary>
    public int time
    {
        get
        {
            string guid = ProceduralMap.CalculateMissionGUID(Convert.FromBase64String(data.missionCode));
            MissionCompletionStats.MissionCompletionData d = MissionCompletionStats.GetData(guid);
            if (d == null || d.playCount <= 0)
                return 0;
            return d.bestCompletionTime;
        }
    }

    /// <summary>
    /// The panel sets data after instantiating the row, so the labels are filled here.
    /// </summary>
    void Start()
    {
        rowNumberText.text = (rowNumber + 1).ToString();
        nameText.text = data.name;
        lastPlayedText.text = data.lastPlayed > 0 ? new DateTime(data.lastPlayed).ToString() : string.Empty;
        int t = time;
        timeText.text = t != 0 ? GameSpace.GetTimeString(t / 30f) : "-";
        background.color = _selected ? selectedColor : normalColor;
    }

    public void OnClick()
    {
        historyPanel.SetRow(this);
    }
}
