/*
 * Fills one achievement row from an AchievementRecord. The icon comes from achievementSprites or
 * achievementBWSprites depending on the achieved flag, indexed by the achievement ID. When the
 * record links to a stat, it also shows a progress bar and a percentage.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AchievementRow : MonoBehaviour 
{
    public Image image;
    public Text achievementName;
    public Text desc;
    public GameObject progressContainer;
    public Text progressText;
    public Image progressBar;

    public void Init(Achievements.AchievementRecord ar)
    {
        achievementName.text = ar.name;

        if (ar.achieved)
        {
            image.sprite = Achievements.instance.achievementSprites[(int)ar.achievementID];
        }
        else
        {
            image.sprite = Achievements.instance.achievementBWSprites[(int)ar.achievementID];
        }

        desc.text = ar.description;

        if (ar.linkedStat != null)
        {
            progressContainer.SetActive(true);
            // A target of zero or less becomes 1 so the division cannot fail. Progress is not
            // clamped: a stat of 150 against a target of 100 gives 1.5, a bar 405 wide and the
            // text 150%.
            float denom = (ar.linkedStatVal > 0 ? ar.linkedStatVal : 1);
            float progress = Achievements.instance.GetStat(ar.linkedStat).val / denom;
            (progressBar.transform as RectTransform).sizeDelta = new Vector2(270f * progress, 8f);

            progressText.text = Mathf.RoundToInt((float)progress * 100.0f).ToString() + "%";
        }
        else
        {
            progressContainer.SetActive(false);
        }

    }
}
