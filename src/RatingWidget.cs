using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The player's own 1-10 rating of a completed mission. It is shown only for missions that have
/// completion data; a rating button stores its number there.
/// </summary>
public class RatingWidget : MonoBehaviour
{
    public Text ratingText;

    [NonSerialized]
    public string missionGUID;

    void OnEnable()
    {
        Refresh();
    }

    /// <summary>
    /// The scene's rating buttons call this with their number, 1 to 10.
    /// </summary>
    public void RateClicked(int rating)
    {
        MissionCompletionStats.MissionCompletionData data = MissionCompletionStats.GetData(missionGUID);
        if (data == null)
        {
            return;
        }
        data.rating = Mathf.Clamp(rating, 1, 10);
        SaveGameManager.SaveMissionCompletionStats();
        Refresh();
    }

    void Refresh()
    {
        MissionCompletionStats.MissionCompletionData data = missionGUID != null ? MissionCompletionStats.GetData(missionGUID) : null;
        if (data == null || data.rating <= 0)
        {
            ratingText.text = "NR";
        }
        else
        {
            ratingText.text = data.rating.ToString();
        }
    }
}
