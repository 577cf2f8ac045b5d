using UnityEngine;
using UnityEngine.UI;

public class KeyEntryManager : MonoBehaviour {
	public GameObject errorGO;
	public InputField keyEntryInputField;
	public GameObject menuButtons;
	public GameObject mainMenu;
	public GameObject preview;
	public GameObject eula;
	
	
	private void Awake(){
		GameSettings.Read();
		ValidateKey();
	}
	
	/// <summary>
	/// The acceptance is saved to disk before the panel is hidden, so it survives a restart.
	/// </summary>
	public void OnEulaAccepted(){
		GameSettings.licenseAccepted = true;
		GameSettings.Write();
		
		eula.gameObject.SetActive(false);
		
		ValidateKey();
	}
	
	/// <summary>
	/// Once a key has been entered - check it
	/// If it's valid then save it, otherwise show the error
	/// </summary>
	public void OnKeyEntered(){
		uint key_uf, key_um;
		
		// The key is upper-cased and trimmed before it is checked and saved, so case and
		// surrounding spaces do not matter.
		string enteredKey = keyEntryInputField.text.ToUpper().Trim();
		
		// The two out values are not used here; only the result decides.
		if(Encoder.CheckKey(enteredKey, out key_uf, out key_um)){
			FileManager.SaveKey(enteredKey);
			ValidateKey();
		}else{
			errorGO.SetActive(true);
		}
	}
	
	public void ValidateKey(){
		menuButtons.SetActive(true);
		mainMenu.SetActive(true);
		errorGO.SetActive(false);
		
		gameObject.SetActive(false);
	}
}
