/*
 * Loads the license text asset from Resources, decodes it as UTF-8 and shows it in an input field.
 */
using UnityEngine;
using UnityEngine.UI;

public class Eula : MonoBehaviour 
{
	public InputField licenseText;

	void Start () 
	{
		TextAsset textAsset = Resources.Load("license") as TextAsset;
		string txt = System.Text.Encoding.UTF8.GetString(textAsset.bytes);
		
		licenseText.text = txt;
	}
	
	void Update () 
	{

	}
}
