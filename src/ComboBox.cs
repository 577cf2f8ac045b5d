/*
 * Builds a list of clickable entries from strings and keeps the chosen one in a separate label.
 * SetItems rebuilds the entries and picks index 0; each ComboBoxItem calls ItemClicked, which sets
 * the label and hides the list. The label text is the selection itself: GetChosenItem just reads
 * it back.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ComboBox : MonoBehaviour 
{
	public GameObject comboBoxItemPrefab;
	public GameObject comboBoxChoice;
    public GameObject itemsList;
    public GameObject itemsPanel;
	public bool sortItems = true;
	
    string[] items;
	
	public void SetItems(string[] items)
	{
        this.items = items;

        // remove all previous items
        foreach (Transform child in itemsPanel.transform) 
        {
            // Destroy is deferred until the end of the frame, so old children are still under
            // itemsPanel while the new ones are added.
            Destroy(child.gameObject);
        }

	    // Array.Sort reorders the caller's array in place, ignoring case, and the items field is
	    // that same array, so indexes used by FindItem and SetChosenItem(int) follow the sorted
	    // order.
	    if (sortItems)
		    Array.Sort(items, (string f1, string f2) => string.Compare(f1, f2, true));
		
		// add new items to our list to choose from
		foreach (string item in items)
		{
			GameObject newItemObj = Instantiate(comboBoxItemPrefab);
			ComboBoxItem comboBoxItem = newItemObj.GetComponent<ComboBoxItem>();
		    comboBoxItem.text.text = item;
			comboBoxItem.comboBox = this;
			newItemObj.transform.SetParent(itemsPanel.transform);
			newItemObj.transform.localPosition = Vector3.zero;
			newItemObj.transform.localScale = Vector3.one;
			newItemObj.transform.localRotation = Quaternion.identity;
		}
		
		SetChosenItem(0);
	}
	
	public void ItemClicked(string item)
	{
		// Set chosen item text
		Text chosenItemText = comboBoxChoice.GetComponentInChildren<Text>();
		chosenItemText.text = item;
			
		CloseItemsList();
	}

    public string GetChosenItem()
    {
		Text chosenItemText = comboBoxChoice.GetComponentInChildren<Text>();
        return chosenItemText.text;
    }

    /// <summary>
    /// Exact, case-sensitive match; -1 when absent, which SetChosenItem(string) treats as leaving
    /// the choice unchanged.
    /// </summary>
    public int FindItem(string item)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i] == item)
            {
                return i;
            }
        }
        return -1;
    }

    public void SetChosenItem(string item)
    {
        int index = FindItem(item);
        if (index != -1)
        {
            SetChosenItem(index);
        }
    }

	public void SetChosenItem(int index)
	{
		if (items != null && index >= 0 && index < items.Length)
		{
			// Set chosen item text
			Text chosenItemText = comboBoxChoice.GetComponentInChildren<Text>();
            if (chosenItemText != null)
            {
			    chosenItemText.text = items[index];
            }
        }
	}
	
	public void CloseItemsList()
	{
        itemsList.SetActive(false);
    }
	
	public void OpenItemsList()
	{
        itemsList.SetActive(true);
	}
	
	public void ToggleItemsList()
	{
	    itemsList.SetActive(!itemsList.activeSelf);
	}
}
