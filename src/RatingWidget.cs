using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

/// <summary>
/// The player's own 1-10 rating of a completed mission. It is shown only for missions that have
/// completion data; a rating button stores its number there, sends it to the map server and
/// raises onRatingChange.
/// </summary>
public class RatingWidget : MonoBehaviour
{
    public Text ratingText;

    [System.Serializable]
    public class OnRatingChange : UnityEngine.Events.UnityEvent<int>
    {
    }

    public OnRatingChange onRatingChange;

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
        rating = Mathf.Clamp(rating, 1, 10);
        data.rating = rating;
        SaveGameManager.SaveMissionCompletionStats();
        Refresh();
        StartCoroutine(RateMapCo(rating));
        onRatingChange.Invoke(rating);
    }

    private IEnumerator RateMapCo(int rating)
    {
        string url = "http://maps.example/game/rateMap.php";
        WWWForm form = new WWWForm();
        form.AddField("guid", missionGUID);
        form.AddField("rating", rating);
        form.AddField("key", SimpleMD5.Hash(FileManager.GetKey()));

        WWW www = new WWW(url, form);
        yield return www;
        Debug.Log(www.text);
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
