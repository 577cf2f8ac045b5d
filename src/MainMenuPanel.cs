/*
 * Decides whether a main menu section shows its lock panel. Refresh runs at Start and after
 * Unlock, and maps the category to a stored unlock flag and a count of story missions. The section
 * opens if the flag is set or all those missions are complete. Unlock sets the flag, saves the
 * settings and refreshes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// This class is for the main menu panels - The ones for Inception, Simulacrum, Exchange, Ship Editor and Mission Editor
/// </summary>
public class MainMenuPanel : MonoBehaviour {
	public string category;
	public TypedText desc;
	public GameObject lockPanel;
	public GameObject enterButton;
	public Text demoText;

	private void Awake(){
		if(demoText != null)
		{
			demoText.gameObject.SetActive(true);
		}
		
		if(enterButton != null)
		{
			enterButton.SetActive(false);
		}
	}
	
	private void Start(){
		Refresh();
	}
	
	/// <summary>
	/// This is called on 'Start' and also when the section is unlocked.
	/// </summary>
	private void Refresh(){
		int levelNum = 0;
		bool sectionUnlocked = true;
		
		// Category names are compared upper-cased; for example, INCEPTION needs story missions 1
		// to 5. An unknown category keeps 0 and true, so it shows as unlocked.
		if(category.ToUpper() == "INCEPTION"){
			levelNum = 5;
			sectionUnlocked = GameSettings.inceptionUnlocked;
		}else if(category.ToUpper() == "SIMULACRUM"){
			levelNum = 8;
			sectionUnlocked = GameSettings.simulacrumUnlocked;
            // For this category and the three below it, the stored flag is replaced by true, so
            // only INCEPTION can show the lock.
            sectionUnlocked = true;
		}else if(category.ToUpper() == "EXCHANGE"){
			levelNum = 10;
			sectionUnlocked = GameSettings.exchangeUnlocked;
            sectionUnlocked = true;
		}else if(category.ToUpper() == "SHIPEDITOR"){
			levelNum = 5;
			sectionUnlocked = GameSettings.shipEditorUnlocked;
            sectionUnlocked = true;
		}else if(category.ToUpper() == "MISSIONEDITOR"){
			levelNum = 10;
			sectionUnlocked = GameSettings.missionEditorUnlocked;
            sectionUnlocked = true;
		}
		
		if(sectionUnlocked || IsStoryComplete(levelNum))
		{
			if(lockPanel != null)
			{
				lockPanel.SetActive(false);
			}
		}
		else
		{
			if(lockPanel != null)
			{
				lockPanel.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// Checks ids 1Story, 2Story and so on up to count followed by Story, stopping at the first
	/// incomplete one; a count of 0 returns true.
	/// </summary>
	private bool IsStoryComplete(int count)
	{
		for(int i = 1; i <= count; i ++)
		{
			if(!MissionCompletionStats.IsMissionComplete(i + "Story"))
			{
				return false;
			}
		}
		
		return true;
	}
	
	public void OnMouseOver(){
	}
	
	public void OnMouseOut(){
	}

	public void Unlock(){
		if(category.ToUpper() == "INCEPTION"){
			GameSettings.inceptionUnlocked = true;
			GameSettings.Write();
		}else if(category.ToUpper() == "SIMULACRUM"){
			GameSettings.simulacrumUnlocked = true;
			GameSettings.Write();
		}else if(category.ToUpper() == "EXCHANGE"){
			GameSettings.exchangeUnlocked = true;
			GameSettings.Write();
		}else if(category.ToUpper() == "SHIPEDITOR"){
			GameSettings.shipEditorUnlocked = true;
			GameSettings.Write();
		}else if(category.ToUpper() == "MISSIONEDITOR"){
			GameSettings.missionEditorUnlocked = true;
			GameSettings.Write();
		}
		
		Refresh();
	}
}
