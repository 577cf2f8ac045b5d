/*
 * Wraps a Dropdown so its options can be filled from strings and its selection read or written as
 * an int, and reports a selection change through a serialized UnityEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class ControlButton : MonoBehaviour 
{
	public Dropdown dropdown;

	[System.Serializable]
	public class ButtonClickedEvent : UnityEvent {}
	
	[SerializeField]
	private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

    public int value
    {
        get
        {
            return dropdown.value;
        }

        set
        {
            dropdown.value = value;
        }
    }
    
    public void SetOptions(string[] options)
	{
		// update our list of panel types
		List<Dropdown.OptionData> uidDropdownDataList = new List<Dropdown.OptionData>();
		foreach (string option in options)
		{
			uidDropdownDataList.Add(new Dropdown.OptionData(option));
		}
		// Assigning options replaces the whole list.
		dropdown.options = uidDropdownDataList;
	}

    /// <summary>
    /// The new index is not forwarded because m_OnClick takes no arguments; a listener can read
    /// value for it.
    /// </summary>
    public void SelectionChanged(int val)
    {
        m_OnClick.Invoke();
    }
}
