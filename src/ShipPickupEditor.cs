/*
 * Edits the ShipPickup currently selected in GameSpace.instance.gameControls. OnEnable fills the
 * conversation dropdown and selects the pickup's current conversation, Apply writes the choice
 * back, and SetShipClicked opens the ship editor on the pickup's ship data.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ShipPickupEditor : MonoBehaviour
{
	public Dropdown conversationDropdown;

	public void Apply()
	{
		if (GameSpace.instance.gameControls.selectedUnit is ShipPickup)
		{
			string conv = DropdownHelper.GetCurrentString(conversationDropdown);
			// NONE is the dropdown's first entry and stands for no conversation, which is stored
			// as null.
			if (conv == "NONE")
			{
				conv = null;
			}
			(GameSpace.instance.gameControls.selectedUnit as ShipPickup).conversationAtPickup = conv;
		}
	}

	public void OnEnable()
	{
		List<Dropdown.OptionData> convOptions = new List<Dropdown.OptionData>();
		var convs = GameSpace.instance.conversationsManager.GetConversations();
		// NONE goes first so index 0 means no conversation, and the conversation keys follow in
		// the order the manager enumerates them.
		convOptions.Add(new Dropdown.OptionData("NONE"));
		foreach (var kvp in convs)
		{
			convOptions.Add(new Dropdown.OptionData(kvp.Key));
		}
		conversationDropdown.options = convOptions;

		string curConv = (GameSpace.instance.gameControls.selectedUnit as ShipPickup).conversationAtPickup;
		if (curConv != null)
		{
			// If the stored conversation is not among the options, the dropdown falls back to
			// NONE.
			if (!DropdownHelper.SetDropdown(conversationDropdown, curConv))
			{
				conversationDropdown.value = 0;
			}
		}
		else
		{
			conversationDropdown.value = 0;
		}
	}

	public void SetShipClicked()
	{
		if (GameSpace.instance.gameControls.selectedUnit is ShipPickup)
		{
			// The editor is given the result of GetCopy on the pickup's build ship data before
			// AssignSelfBSC and the editor panel are called.
			GameSpace.instance.openingPanel.elop.AssignBuildShipData((GameSpace.instance.gameControls.selectedUnit as ShipPickup).bsc.GetBuildShipData().GetCopy());
			GameSpace.instance.openingPanel.elop.AssignSelfBSC();
			GameSpace.instance.openingPanel.ShowShipEditorForShipPickup();    
		}
	}
}
