/*
 * Edits the selected AmpGem. OnEnable builds the conversation dropdown from "NONE" plus every
 * conversation key, then selects the gem's current conversation and goal flag. Apply writes the
 * dropdown choice and toggle back to the gem, mapping "NONE" to a null conversation.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AmpGemEditor : MonoBehaviour                   
{
    public Dropdown conversationDropdown;
    public Toggle requiredCollection;

    public void Apply()
    {
        // Apply does nothing unless the selected unit is an AmpGem, whereas OnEnable casts without
        // checking and requires one to be selected.
        if (GameSpace.instance.gameControls.selectedUnit is AmpGem)
        {
            string conversation = DropdownHelper.GetCurrentString(conversationDropdown);
            if (conversation == "NONE")
                conversation = null;

            (GameSpace.instance.gameControls.selectedUnit as AmpGem).conversationAtPickup = conversation;
            (GameSpace.instance.gameControls.selectedUnit as AmpGem).isPlayerGoal = requiredCollection.isOn;

        }
    }

    public void OnEnable()
    {
        List<Dropdown.OptionData> conversations = new List<Dropdown.OptionData>();
        Dictionary<string, Conversation> covDict = GameSpace.instance.conversationsManager.GetConversations();
        // "NONE" is always index 0, so a dropdown value of 0 means no conversation.
        conversations.Add(new UnityEngine.UI.Dropdown.OptionData("NONE"));
        foreach (KeyValuePair<string, Conversation> pair in covDict)
        {
            conversations.Add(new UnityEngine.UI.Dropdown.OptionData(pair.Key));
        }
        conversationDropdown.options = conversations;

        string covName = (GameSpace.instance.gameControls.selectedUnit as AmpGem).conversationAtPickup;
        if (covName != null)
        {
            // A stored conversation name that is no longer in the list falls back to "NONE".
            if (!DropdownHelper.SetDropdown(conversationDropdown, covName))
            {
                conversationDropdown.value = 0;
            }
        }
        else
        {
            conversationDropdown.value = 0;
        }

        requiredCollection.isOn = (GameSpace.instance.gameControls.selectedUnit as AmpGem).isPlayerGoal;
    }
}
