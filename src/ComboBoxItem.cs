/*
 * Reports a click on one entry to its ComboBox, passing the entry's shown text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ComboBoxItem : MonoBehaviour, IPointerClickHandler
{
	public ComboBox comboBox;
	public Text text;
	
	public void OnPointerClick(PointerEventData data)
	{
		comboBox.ItemClicked(text.text);
	}
}
