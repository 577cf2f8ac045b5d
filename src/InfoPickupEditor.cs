/*
 * Edits which conversation an InfoPickup triggers. OnEnable fills the dropdown with a NONE entry
 * followed by every conversation name, then selects the selected unit's current conversation.
 * Apply writes the choice back, storing NONE as null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class InfoPickupEditor : MonoBehaviour
{
    public Dropdown conversationDropdown;

    public InfoPickupEditor()
    {
    }

    public void Apply()
    {
        if (GameSpace.instance.gameControls.selectedUnit is InfoPickup)
        {
            string currentConvoOption = DropdownHelper.GetCurrentString(conversationDropdown);
            // NONE is the placeholder at index 0 and stands for no conversation.
            if (currentConvoOption == "NONE")
                currentConvoOption = null;

            (GameSpace.instance.gameControls.selectedUnit as InfoPickup).conversationAtPickup = currentConvoOption;
        }
    }

    public void OnEnable()
    {
        List<Dropdown.OptionData> list = new List<Dropdown.OptionData>();
        Dictionary<string, Conversation> conversations = GameSpace.instance.conversationsManager.GetConversations();
        list.Add(new Dropdown.OptionData("NONE"));
        foreach (KeyValuePair<string, Conversation> pair in conversations)
        {
            list.Add(new Dropdown.OptionData(pair.Key));
        }
        conversationDropdown.options = list;

        string currentConversation = (GameSpace.instance.gameControls.selectedUnit as InfoPickup).conversationAtPickup;
        if (currentConversation != null)
        {
            // Falls back to NONE when the stored conversation name is not among the dropdown
            // options.
            if (!DropdownHelper.SetDropdown(conversationDropdown, currentConversation))
            {
                conversationDropdown.value = 0;
            }
        }
        else
        {
            conversationDropdown.value = 0;
        }
    }
}
