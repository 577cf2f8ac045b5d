/*
 * Left/right selector over a list of strings. The arrow buttons step selectedChoice within the
 * list's bounds, and the setter refreshes the label. onClick fires after every arrow press, even
 * when the selection did not move.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class Chooser : MonoBehaviour
{
	public Button leftButton;
	public Button rightButton;
	public Text text;
	public List<string> choices;

	private int _selectedChoice;
	/// <summary>
	/// The setter does not clamp; SetText shows an empty label for an out-of-range index.
	/// </summary>
	public int selectedChoice {
		get {
			return _selectedChoice;
		}
		set {
			_selectedChoice = value;
			SetText ();
		}
	}


    /// <summary>
    /// Function definition for a button click event.
    /// </summary>
    [Serializable]
    public class ButtonClickedEvent : UnityEvent
    {}

	
    [SerializeField]
    private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

    /// <summary>
    /// Get the current ButtonClickedEvent.
    /// </summary>
    public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }


	private void Start() {
		SetText ();
		leftButton.onClick.AddListener (LeftButtonClick);
		rightButton.onClick.AddListener (RightButtonClick);
	}

	/// <summary>
	/// Selects the first exact match; with no match the selection stays as it was.
	/// </summary>
	public void SetSelectedChoice( string val ) {
		for( int i = 0; i < choices.Count; ++i ) {
			if( val == choices[i] ) {
				selectedChoice = i;
				break;
			}
		}
	}

	/// <summary>
	/// With an empty list or an out-of-range index, the indexer throws.
	/// </summary>
	public string GetSelectedChoice() {
		return choices [selectedChoice];
	}
	

    public void LeftButtonClick()
    {
		if (selectedChoice > 0) {
			selectedChoice--;
		}
        // Fires even when already at the first choice.
        onClick.Invoke();
    }


    public void RightButtonClick()
    {
        // With three choices, index 2 stays at 2.
        if (selectedChoice < choices.Count - 1) {
			selectedChoice++;
		}
        onClick.Invoke();
    }

	private void SetText() {
		if (selectedChoice >= 0 && selectedChoice < choices.Count) {
			text.text = choices [selectedChoice];
		} else {
			text.text = string.Empty;
		}
	}

}
