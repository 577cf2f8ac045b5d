/*
 * Keeps the player's list of CN keys and sends new or edited entries to a server. OnEnterKey
 * checks a typed key with CNEncoder, rejects a stored duplicate and submits it with a default
 * name, CEO and icon; EditComplete submits changes from the CNEditor. SubmitCN saves the key
 * locally, builds a newline-separated payload with an MD5 checksum, RC4-ciphers and hex-encodes
 * it, and posts it asynchronously. The upload callback only sets pending fields, and Update turns
 * them into the notice, the list refresh and the cover panel on the next frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Specialized;
using System.Net;
using System;
using System.Text;

public class CNPanel : MonoBehaviour {
	private string defaultCorpName = "Set Me, Inc.";
	private string defaultCeoName = "Player";
	public GameObject cnrowPrefab;
	public MainMenu mainMenu;
	public GameObject coverPanel;
	public CNEditor editorPanel;
	public NotifyPanel notifyPanel;
	public InputField keyInputField;
	public Transform rowContainer;
	public Texture2D defaultCorpIcon;

	/// <summary>
	/// Handoff from SubmitCNCallback to Update; null means no message is waiting.
	/// </summary>
	private string pendingNotifyMessage;
	private bool pendingRefreshKeyTable = false;

	/// <summary>
	/// True while a request is in flight; it blocks a second SubmitCN, and Update mirrors it onto
	/// the cover panel.
	/// </summary>
	private bool _submitting = false;
	private bool submitting {
		get {
			return _submitting;
		}
		set {
			_submitting = value;
		}
	}

	void Awake() {
		// Turns off the Expect: 100-continue header so the POST body is sent at once.
		ServicePointManager.Expect100Continue = false;
	}

	/// <summary>
	/// The key list is rebuilt each time the panel is shown.
	/// </summary>
	public void OnEnable() {
		RefreshKeyTable ();
	}

	private void Update() {
		if (pendingNotifyMessage != null) {
			notifyPanel.Show (pendingNotifyMessage);
			pendingNotifyMessage = null;
		}
		if (pendingRefreshKeyTable) {
			pendingRefreshKeyTable = false;
			RefreshKeyTable ();
		}
		// Toggles the cover panel only when it differs from the submitting state.
		if (submitting != coverPanel.activeSelf) {
			coverPanel.SetActive (submitting);
		}
	}

	// Called when the user has selected a file for the icon.
	public void LoadLogoIcon( string file ) {
		editorPanel.LoadLogoFromFile (file);
	}

	public void EditCorporation( string key, string corporation, string ceo, Color32[] pixels ) {
		editorPanel.Show( key, corporation, ceo, pixels );
	}

	/// <summary>
	/// Sends the stored game key with the edit and marks it as not a new entry.
	/// </summary>
	public void EditComplete( string key, string corporation, string ceo, string logoBase64data ) {
		SubmitCN (FileManager.GetKey (), key, logoBase64data, corporation, ceo, false);
	}
	/// <summary>
	/// Destroys the current rows, then adds one CNRow per non-blank trimmed key, and each row
	/// queries the server itself. count grows for every entry, blank ones included, so at most 501
	/// entries are examined.
	/// </summary>
	private void RefreshKeyTable() {
		string[] keys = FileManager.GetCNKeys ();
		foreach (Transform child in rowContainer) {
			GameObject.Destroy (child.gameObject);
		}
		int count = 0;
		if (keys != null) {
			foreach (string k in keys) {
				string keytrim = k.Trim ();
				if (keytrim != string.Empty) {
					GameObject go = Instantiate (cnrowPrefab) as GameObject;
					CNRow row = go.GetComponent<CNRow> ();
					// SetParent keeps the world transform, so local scale and position are reset
					// to fit the row under the container.
					row.transform.SetParent (rowContainer);
					row.transform.localScale = new Vector3 (1f, 1f, 1f);
					row.transform.localPosition = new Vector3 (0f, 0f, 0f);
					row.Init (this, keytrim);
				}

				count++;
				// put a limit on this as a hack to avoid hitting to much untold data that slows the thing to a crawl.
				if (count > 500) {
					break;
				}
			}
		}
	}

	public void OnEnterKey() {
		// Keys are trimmed and upper-cased before checking, so " abcd " is checked as "ABCD".
		string key = keyInputField.text.Trim ().ToUpper ();
		UInt32 version, score;
		if (CNEncoder.CheckKey (key, out version, out score)) {
			// submit the button
			byte[] png = defaultCorpIcon.EncodeToPNG();
			// A key already stored locally is rejected before anything is sent.
			if (FileManager.HasCNKey (key)) {
				notifyPanel.Show ("Key has already been used.");
				return;
			}
			SubmitCN( FileManager.GetKey(), key, Convert.ToBase64String(png), defaultCorpName, defaultCeoName, true );
			// The field is cleared once the request starts, whatever the outcome.
			keyInputField.text = string.Empty;

		} else {
			notifyPanel.Show ("Invalid Key. Check key and try again.");
		}
	}

	/// <summary>
	/// Payload fields are game key, CN key, logo, corporation, CEO and "1" or "0", each followed by
	/// a newline; the SimpleMD5 hash of those bytes is appended, and the whole string is
	/// RC4-ciphered and sent as hex in the "cndata" form field.
	/// </summary>
	private void SubmitCN( string gamekey, string cnkey, string logo, string corporation, string ceo, bool newEntry ) {
		if (submitting) {
			// presently talking to the server. Don't do anything.
			return;
		}
		submitting = true;
		// The key is saved before the request; the callback calls RemoveLastCNKey on an error or
		// rejection to undo this.
		FileManager.SaveCNKey (cnkey);
		string data = gamekey;
		data += "\n";
		data += cnkey;
		data += "\n";
		data += logo;
		data += "\n";
		data += corporation;
		data += "\n";
		data += ceo;
		data += "\n";
		data += newEntry ? "1" : "0";
		data += "\n";
		// The checksum covers everything up to and including the newline after the flag.
		string hashCode = SimpleMD5.Hash ( Encoding.UTF8.GetBytes (data) );
		data += hashCode;
		// encrypt the data along with the checksum
		byte[] secret = RC4.Cipher ("RC4_KEY_PLACEHOLDER", data);
		// get the hex string.
		string hexString = RC4.GetHexFromBytes (secret);

		// send it to the server to submit.
		WebClient client = new WebClient();
		client.UploadValuesCompleted += new UploadValuesCompletedEventHandler( SubmitCNCallback );
		NameValueCollection nameValueCollection = new NameValueCollection();
		nameValueCollection.Add("cndata", hexString);
		client.UploadValuesAsync (new Uri("https://daltador.example/particlefleet/submitCN.php"), "POST", nameValueCollection);
	}

	/// <summary>
	/// submitting is cleared first so another submission can start. A reply starting with "0" is
	/// success and triggers a list refresh; any other reply is shown from its third character on,
	/// e.g. "1 Name taken" shows "Name taken".
	/// </summary>
	private void SubmitCNCallback(object sender, UploadValuesCompletedEventArgs e) {
		submitting = false;
		if (e.Error != null) {
			Debug.Log ("WWW Error: " + e.Error.Message);
			pendingNotifyMessage = "Error: " + e.Error.Message;
			FileManager.RemoveLastCNKey ();
			return;
		}
		string reply = Encoding.ASCII.GetString(e.Result);
		reply = reply.Trim ();
		if (reply.StartsWith ("0")) {
			pendingNotifyMessage = "Submitted!";
			pendingRefreshKeyTable = true;
		} else {
			pendingNotifyMessage = reply.Substring (2);
			FileManager.RemoveLastCNKey ();
		}
	}
}
