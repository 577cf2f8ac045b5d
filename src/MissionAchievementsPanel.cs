/*
 * Rebuilds the stats and achievements lists each time the panel is enabled. It destroys the old
 * rows and instantiates one prefab row per entry, initialised with that entry's value.
 */
using UnityEngine;

/// <summary>
/// Panel to show the player's achievements
/// </summary>
public class MissionAchievementsPanel : MonoBehaviour {
    public GameObject statItemPrefab;
    public GameObject achievementItemPrefab;

    public Transform statItemContainer;
    public Transform achievementItemContainer;

	void OnEnable () {
        RefreshStats();
        RefreshAchievements();
	}

    void RefreshStats()
    {
        foreach(Transform child in statItemContainer)
        {
            // Destroy takes effect at the end of the frame, so the old rows are still children
            // while new ones are added.
            Destroy(child.gameObject);
        }

        foreach(var stat in Achievements.instance.stats)
        {
            StatRow row = Instantiate(statItemPrefab).GetComponent<StatRow>();
            row.Init(stat.Value);
            // SetParent keeps the world transform, so local scale and position are reset
            // afterwards to fit the container.
            row.transform.SetParent(statItemContainer);
            row.transform.localScale = Vector3.one;
            row.transform.localPosition = Vector3.zero;
        }
    }

    void RefreshAchievements()
    {
        foreach (Transform child in achievementItemContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (var achievement in Achievements.instance.achievements)
        {
            AchievementRow row = Instantiate(achievementItemPrefab).GetComponent<AchievementRow>();
            row.Init(achievement.Value);
            row.transform.SetParent(achievementItemContainer);
            row.transform.localScale = Vector3.one;
            row.transform.localPosition = Vector3.zero;
        }
    }
}
