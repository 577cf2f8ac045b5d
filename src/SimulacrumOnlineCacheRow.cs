using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of OnlinePanel's table: number, mission name, author and rating of one shared
/// Simulacrum mission. A click selects it in the panel.
/// </summary>
public class SimulacrumOnlineCacheRow : MonoBehaviour
{
    public Text rowNumberText;
    public Text nameText;
    public Text authorText;
    public Text ratingText;
    public Image background;
    public Color selectedColor = new Color(0.42f, 0.56f, 1f, 1f);
    public Color normalColor = new Color(0.42f, 0.56f, 0.7f, 0.39f);

    [System.NonSerialized]
    public SimulacrumOnlineCache.Record data;
    [System.NonSerialized]
    public OnlinePanel onlinePanel;
    [System.NonSerialized]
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

    /// <summary>
    /// The panel sets data after instantiating the row, so the labels are filled here.
    /// </summary>
    void Start()
    {
        rowNumberText.text = (rowNumber + 1).ToString();
        nameText.text = data.name;
        authorText.text = data.author;
        // A rating of zero is shown as "NR", as on the exchange boxes.
        ratingText.text = data.rating == 0 ? "NR" : data.rating.ToString("0.#") + " (" + data.numRatings + ")";
        ratingText.color = MissionHeapBox.GetRatingColor(data.rating);
        background.color = _selected ? selectedColor : normalColor;
    }

    public void OnClick()
    {
        onlinePanel.SetRow(this);
    }
}
