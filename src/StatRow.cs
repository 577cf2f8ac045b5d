/*
 * Fills one row's name and value text from an Achievements.Stat.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatRow : MonoBehaviour {
    public Text statName;
    public Text statVal;
    public Image backgroundImage;

    public void Init(Achievements.Stat stat)
    {
        statName.text = stat.desc;
        statVal.text = stat.val.ToString();
    }
}
