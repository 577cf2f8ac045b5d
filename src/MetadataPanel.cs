using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// This is a Panel that allows the player to enter a title and description of the mission.
/// </summary>
public class MetadataPanel : MonoBehaviour {
	public GameControls gameControls;
    public InputField titleInputField;
    public InputField descInputField;
    
    /// <summary>
    /// Fields are refilled from the mission each time the panel opens.
    /// </summary>
    public void OnEnable()
    {
        titleInputField.text = GameSpace.instance.title;
    	descInputField.text = GameSpace.instance.desc;
    }

	public void OnDisable() {
		
	}
	
	public void OnCloseClicked() {
		// Closes the panel even when gameControls is unset.
		if(gameControls != null){
			gameControls.OutUI();
			gameControls.OutMenuUI();
		}
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Written straight to the mission, with no separate save step.
	/// </summary>
	public void OnTitleApplied(string value) {
		GameSpace.instance.title = value;
	}
	
	public void OnDescApplied(string value) {
		GameSpace.instance.desc = value;
	}
}
