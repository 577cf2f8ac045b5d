/*
 * Shows one map entry as a tile. Assigning mapEntry fills the texts, background tint, favourite
 * toggle and play status, then tries to place a thumbnail. missionHeapPanel must be set before
 * mapEntry, because the setter calls IsFavorite and GetThumbnailCache on it. The thumbnail cache
 * may return null at first, so Update retries each frame until a texture arrives. The click
 * handlers pass the current entry on to missionHeapPanel.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class  GridMissionHeapBox : MonoBehaviour
{
    /// <summary>
    /// Not serialized, so it is set from code by the panels that use this box rather than in the
    /// Inspector.
    /// </summary>
    [NonSerialized]
    public MissionHeapPanel missionHeapPanel;

    public Text mapNumberText;
    public Text mapSizeText;
    public Toggle favToggle;

    public Text titleText;
    public Text authorText;
    public Text statusText;
    public Text medianTimeText;
    public Text ratingText;
    public Text ratingNumText;
    public Text playsText;
    public Text dloadsText;
    public Text descText;

    public RectTransform mapImageContainer;
    public RawImage mapImage;

    private MissionHeapPanel.MapEntry _mapEntry;
    private bool assignedTexture;
    public MissionHeapPanel.MapEntry mapEntry
    {
	get { return _mapEntry; }
	set
	{
	    _mapEntry = value;

	    Color32 c;
	    // A mapSize of 0 gives red, a size below 512 gives one fixed tint, and 512 or more gives
	    // the other.
	    if (mapEntry.mapSize == 0)
	    {
		c = Color.red;
	    }
	    else if (mapEntry.mapSize < 512)
	    {
		c = new Color32(69,66,60,255);
	    }
	    else
	    {
		c = new Color32(30,59,76,255);
	    }
	    GetComponent<Image>().color = c;
	    
	    mapNumberText.text = mapEntry.id.ToString();
	    mapSizeText.text = "[" + mapEntry.width + "x" + mapEntry.height + "]";
	    favToggle.isOn = missionHeapPanel.IsFavorite(mapEntry);

	    titleText.text = mapEntry.title;
	    authorText.text = mapEntry.author;
	    // The median time is divided by 30 before formatting, so a value of 900 is passed on as
	    // 30.0.
	    medianTimeText.text = GameSpace.GetTimeStringNoFrac(mapEntry.mediantime / 30.0f);
	    ratingText.color = GetRatingColor(mapEntry.rating);
	    // A rating of 0 is shown as "NR", but its colour is still computed from GetRatingColor.
	    ratingText.text = mapEntry.rating == 0 ? "NR" : mapEntry.rating.ToString();
	    ratingNumText.text = mapEntry.numRatings.ToString();
	    playsText.text = mapEntry.scores.ToString();
	    dloadsText.text = mapEntry.downloads.ToString();
	    descText.text = mapEntry.desc;

	    // Status 0 means there is no completion data, 1 means data exists but playCount is 0, and
	    // 2 means at least one play. Only case 2 reads mcd, which is non-null there.
	    int status = 0;
	    MissionCompletionStats.MissionCompletionData mcd = MissionCompletionStats.GetData(mapEntry.guid);
	    if (mcd != null)
	    {
		if (mcd.playCount > 0)
		{
		    status = 2;
		}
		else
		{
		    status = 1;
		}
	    }
	    else
	    {
		status = 0;
	    }
	    if (status == 2)
	    {
		statusText.color = Color.green;
		String time = GameSpace.GetTimeString(mcd.bestCompletionTime / 30.0f, false);
		statusText.text = time;
	    }
	    else if (status == 1)
	    {
		statusText.color = Color.yellow;
		statusText.text = "IN PROGRESS";
	    }
	    else
	    {
		statusText.color = Color.gray;
		statusText.text = "Not Played";
	    }

	    // Clearing the flag lets the new entry's thumbnail replace the previous one.
	    assignedTexture = false;
	    UpdateMapImage();
	}
    }

    void Update()
    {
	UpdateMapImage();
    }

    void UpdateMapImage()
    {
	// Once a texture is assigned, the flag stops further lookups until mapEntry is set again.
	if (mapEntry != null && !assignedTexture)
	{
	    Texture2D tex = missionHeapPanel.GetThumbnailCache(mapEntry);
	    if (tex != null)
	    {
		// The texture is fitted inside the container while keeping its aspect ratio. For a 200x100
		// container and a 400x100 texture, 4 > 2, so the width fills 200 and the height becomes
		// 200*100/400 = 50.
		Vector2 max = mapImageContainer.GetSize();
		if ((float)tex.width/tex.height > max.x / max.y)
		{
		    max = new Vector2(max.x, max.x * tex.height / tex.width);
		}
		else
		{
		    max = new Vector2(max.y * tex.width / tex.height, max.y);
		}

		mapImage.rectTransform.SetSize(max);
		mapImage.texture = tex;
		mapImage.color = Color.white;
		assignedTexture = true;
	    }
	}
    }

    public void OnFavChanged(bool val)
    {
	missionHeapPanel.SetFavorite(mapEntry, val);
    }

    public void OnTimesClicked()
    {
	missionHeapPanel.ShowTimes(mapEntry);
    }

    public void OnForumClicked()
    {
	Application.OpenURL("http://forums.example/forums/index.php?topic=" + mapEntry.topic);
    }

    public void OnDetailsClicked()
    {
	missionHeapPanel.ShowDetail(mapEntry);
    }

    /// <summary>
    /// Maps rating 1 to r=0, giving (1, 0.5, 0), and rating 10 to r=0.5, giving (0.5, 1, 0).
    /// </summary>
    Color GetRatingColor(float rating)
    {
	float r = (rating - 1) / (10.0f - 1) / 2;
	return new Color(1 - r, 0.5f + r, 0);
    }
}
