using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages a single row in the table of scores. The caller should assign values to the
/// rank, name and time properties, which will set the text in the corresponding Text components
/// specified by the ScoreTable object when it instantiated the row
/// </summary>
public class ScoreRow : MonoBehaviour
{
    /// <summary>
    /// The Text component which displays the rank of the user
    /// </summary>
    public Text rankText;
    /// <summary>
    /// The Text component which displays the name of the user
    /// </summary>
    public Text nameText;
    /// <summary>
    /// The display which displays the time of the user
    /// </summary>
    public Text timeText;


    /// <summary>
    /// The rank.
    /// </summary>
    private int _rank = 0;
    /// <summary>
    /// The name.
    /// </summary>
    private String _name;
    /// <summary>
    /// The time, in game units (30 units per second).
    /// </summary>
    private int _time;
    /// <summary>
    /// Special value which should be modified the current user is this row (allows us to change the 
    /// background color according to a special format)
    /// </summary>
    private bool _special;

    /// <summary>
    /// Gets or sets the rank.
    /// </summary>
    /// <value>The rank.</value>
    public int rank
    {
        get
        {
            return _rank;
        }
        // The row colour is chosen here, so special must already be set before rank is assigned.
        // Special rows are blue; other rows alternate grey by parity, with even ranks lighter.
        set
        {
            _rank = value;

            // The rank is shown exactly as given; ScoreTable passes a 1-based value.
            rankText.text = rank.ToString();
            if (special)
            {
                // GetComponentInChildren also searches this object, so the Image can sit on the
                // row itself.
                GetComponentInChildren<Image>().color = new Color(0.15f, 0.2f, 0.5f);
            }
            else
            {
                if ((rank % 2) == 0)
                {
                    GetComponentInChildren<Image>().color = new Color(0.38f, 0.38f, 0.38f);
                }
                else
                {
                    GetComponentInChildren<Image>().color = new Color(0.2f, 0.2f, 0.2f);
                }
            }
        }
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string name
    {
        get
        {
            return _name;
        }
        // This member hides Object.name. Setting it changes only the label and _name, never the
        // GameObject's name.
        set
        {
            this._name = value;
            this.nameText.text = name;
        }
    }

    /// <summary>
    /// Gets or sets the time.
    /// </summary>
    /// <value>The time.</value>
    public int time
    {
        get
        {
            return _time;
        }
        set
        {
            _time = value;
            // Time is stored in 30ths of a second, so a value of 90 is shown as 3 seconds.
            timeText.text = GameSpace.GetTimeString(time / 30.0f, false);
        }
    }

    /// <summary>
    /// Gets or sets the special flag
    /// </summary>
    /// <value>True if special, otherwise false</value>
    public bool special
    {
        get
        {
            return _special;
        }
        // This only stores the flag; the colour changes on the next rank assignment.
        set
        {
            _special = value;
        }
    }

}
