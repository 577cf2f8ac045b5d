/*
 * Edits an optional custom data folder stored in PlayerPrefs under DATASTORAGELOCATION, with
 * USEDATASTORAGELOCATION as its on/off flag. OnEnable loads both into the UI and turns the flag
 * off if the saved folder no longer exists. OnApply writes them back and then calls
 * FileManager.RefreshPlayerPrefs.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class MiscMenuManager : MonoBehaviour 
{
	public InputField dataStorageLocation;
	public Toggle useStorageLocationToggle;
	public Text defaultStorageLocationText;
	public GameObject errorText;

	public void OnEnable()
	{
		defaultStorageLocationText.text = "DEFAULT: " + FileManager.GetPlatformBaseDir();

		string dsl = string.Empty;
		if (PlayerPrefs.HasKey("DATASTORAGELOCATION"))
		{
			dsl = PlayerPrefs.GetString("DATASTORAGELOCATION");
		}

		dataStorageLocation.text = dsl;

		useStorageLocationToggle.isOn = PlayerPrefs.HasKey("USEDATASTORAGELOCATION") && PlayerPrefs.GetInt("USEDATASTORAGELOCATION") > 0;
		// Only the stored flag is cleared; the toggle still shows on until the user changes it.
		if (useStorageLocationToggle.isOn && !Directory.Exists(dsl))
		{
			PlayerPrefs.SetInt("USEDATASTORAGELOCATION", 0);
			errorText.SetActive(true);
		}
		else
		{
			errorText.SetActive(false);
		}
	}

	public void OnApply()
	{
		string newLoc = dataStorageLocation.text.Trim();
		// A missing folder is never stored, and this includes an empty field. With the toggle on,
		// the flag is forced off and the error is shown.
		if (!Directory.Exists(newLoc))
		{
			// cannot use - reset toggle
			if (useStorageLocationToggle.isOn)
			{
				PlayerPrefs.SetInt("USEDATASTORAGELOCATION", 0);
				errorText.SetActive(true);
			}
		}
		else
		{
			PlayerPrefs.SetInt("USEDATASTORAGELOCATION", useStorageLocationToggle.isOn ? 1 : 0);
			if (dataStorageLocation.text.Length > 0)
			{
				PlayerPrefs.SetString("DATASTORAGELOCATION", newLoc);
			}
			errorText.SetActive(false);
		}

		FileManager.RefreshPlayerPrefs();
	}
}
