/*
 * One row of the key list: it posts its key to the server, parses the XML reply and shows the
 * name, CEO and logo. The network callback only fills the pending data fields and enableEditing;
 * Update applies each once and clears it. The edit button stays hidden until a reply parses, then
 * OnEdit passes the row's texture pixels and texts to CNPanel.EditCorporation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Net;
using System;
using System.Text;
using System.Xml;
using System.Collections.Specialized;

public class CNRow : MonoBehaviour {
	public RawImage image;
	public Text text;
	public Text ceoText;
	public Button editButton;

	private string key;
	private CNPanel cnpanel;

	/// <summary>
	/// Pending values from QueryCNCallback; null means nothing new, so Update applies each value
	/// once.
	/// </summary>
	private string logoData;
	private string nameData;
	private string ceoData;
	private bool enableEditing;

	public void Init( CNPanel cnpanel, string key ) {
		this.cnpanel = cnpanel;
		this.key = key;
		editButton.gameObject.SetActive (false);
		QueryCN (key);
	}

	private void Update() {
		if (nameData != null) {
			text.text = nameData;
			nameData = null;
		}
		if (ceoData != null) {
			ceoText.text = ceoData;
			ceoData = null;
		}
		// An empty logo string leaves the current image in place.
		if (logoData != null && logoData != string.Empty) {
			// LoadImage resizes this 2x2 placeholder to the decoded image's size.
			Texture2D tex = new Texture2D (2, 2);
			tex.LoadImage (Convert.FromBase64String( logoData ) );
			tex.filterMode = FilterMode.Point;
			image.texture = tex;
			logoData = null;
		}
		if (enableEditing) {
			enableEditing = false;
			editButton.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Reads the pixels of whatever texture is shown; the editor fills a 32x32 texture with them.
	/// </summary>
	public void OnEdit() {
		Texture2D tex = image.texture as Texture2D;
		Color32[] pixels = tex.GetPixels32();
		cnpanel.EditCorporation (key, text.text, ceoText.text, pixels);
	}

	private void QueryCN( string cnkey ) {
		// ask the server for the CN data.
		WebClient client = new WebClient();
		client.UploadValuesCompleted += new UploadValuesCompletedEventHandler( QueryCNCallback );
		NameValueCollection nameValueCollection = new NameValueCollection();
		nameValueCollection.Add("cnkey", cnkey);
		client.UploadValuesAsync (new Uri("https://daltador.example/particlefleet/queryCN.php"), "POST", nameValueCollection);
	}

	private void QueryCNCallback(object sender, UploadValuesCompletedEventArgs e) {
		if (e.Error != null) {
			Debug.Log ("WWW Error: " + e.Error.Message);
			nameData = "Query Error. Try again later";
			ceoData = string.Empty;
		} else {
			// parse the XML.
			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities in the reply are not fetched.
			doc.XmlResolver = null;
			string reply = Encoding.ASCII.GetString(e.Result);
			try {
				doc.LoadXml( reply );
				// Expects a root <cn> with name, ceo and logo children. Any parse failure shows
				// "Error" and leaves editing disabled.
				XmlNode node = doc.SelectSingleNode( "/cn" );
				nameData = XMLHelper.ReadStringNode( node, "name" );
				ceoData = XMLHelper.ReadStringNode( node, "ceo" );
				logoData = XMLHelper.ReadStringNode( node, "logo" );
				enableEditing = true;
			} catch(Exception) {
				nameData = "Error";
				ceoData = string.Empty;
			}
		}
	}
}
