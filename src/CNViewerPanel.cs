/*
 * Shows random CN entries in a fixed array of CNRandRow rows. Refresh asks the server for ten
 * entries; the callback stores the raw reply in newData, or an empty <d></d> document on error,
 * and Update parses it on the next frame. Rows are filled in order, and rows left over are
 * blanked. queryPending blocks overlapping requests and drives the loading panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Net;
using System;
using System.Text;
using System.Xml;
using System.Collections.Specialized;

public class CNViewerPanel : MonoBehaviour {	
	public CNRandRow[] rows;
	public GameObject loadingPanel;
	public GameObject rowsGameObject;
	private string newData;
	private bool _queryPending = false;
	private bool queryPending {
		get {
			return _queryPending;
		}
		set {
			_queryPending = value;
		}
	}

	/// <summary>
	/// Each row gets its own point-filtered 32x32 texture, reused across refreshes.
	/// blankTextureData is all transparent and built once.
	/// </summary>
	void Awake() {
		for (int i = 0; i < rows.Length; ++i) {
			Texture2D tex = new Texture2D (32, 32);
			tex.filterMode = FilterMode.Point;
			rows [i].image.texture = tex;
		}
		if ( blankTextureData == null ) {
			blankTextureData = new Color32[32 * 32];
			for (int i = 0; i < 32 * 32; ++i) {
				blankTextureData [i] = new Color32((byte)0x0, (byte)0x0, (byte)0x0, (byte)0x0);
			}
		}
	}

	public void Refresh() {
		QueryCN (10);
	}

	private void Update() {
		if (loadingPanel.activeSelf != queryPending) {
			loadingPanel.SetActive (queryPending);
		}
		if (newData != null) {
			// show the data...
			if (!rowsGameObject.activeSelf) {
				rowsGameObject.SetActive (true);
			}
			int rowIdx = 0;
			try {
				XmlDocument doc = new XmlDocument ();
				doc.XmlResolver = null;
				doc.LoadXml (newData);
				XmlNode node = doc.SelectSingleNode ("/d");
				// Each child of <d> fills the next row. If there are more children than rows, the
				// index throws, the catch logs it, and the rows already filled keep their data.
				foreach (XmlNode kid in node.ChildNodes) {
					string name = XMLHelper.ReadStringNode (kid, "name");
					string ceo = XMLHelper.ReadStringNode (kid, "ceo");
					string logo = XMLHelper.ReadStringNode (kid, "logo");					
					rows [rowIdx].text.text = name;
					rows [rowIdx].ceoText.text = ceo;
					(rows [rowIdx].image.texture as Texture2D).LoadImage (Convert.FromBase64String (logo));
					(rows [rowIdx].image.texture as Texture2D).Apply ();
					rowIdx++;
				}
			} catch( Exception e ) {
				Debug.Log (e.Message + "\r\n" + e.StackTrace);
			}
			// Clears every row from rowIdx on: with ten rows and three entries, rows 3 to 9 are
			// blanked.
			for (; rowIdx < rows.Length; rowIdx++) {				
				// clean out left over rows.
				rows [rowIdx].text.text = string.Empty;
				rows [rowIdx].ceoText.text = string.Empty;
				(rows [rowIdx].image.texture as Texture2D).SetPixels32 (blankTextureData);
				(rows [rowIdx].image.texture as Texture2D).Apply ();
			}
			newData = null;
		}
	}

	private void QueryCN( int count ) {
		if (queryPending) {
			return;
		}
		queryPending = true;

		// ask the server for random CN entries.
		WebClient client = new WebClient();
		client.UploadValuesCompleted += new UploadValuesCompletedEventHandler( QueryCNCallback );
		NameValueCollection nameValueCollection = new NameValueCollection();
		nameValueCollection.Add ("rand", count.ToString ());
		client.UploadValuesAsync (new Uri("http://daltador.example/particlefleet/queryCN.php"), "POST", nameValueCollection);
	}


	/// <summary>
	/// Static, so all viewer panels share one blank pixel array.
	/// </summary>
	private static Color32[] blankTextureData;

	private void QueryCNCallback(object sender, UploadValuesCompletedEventArgs e) {
		queryPending = false;
		if (e.Error != null) {
			Debug.Log ("WWW Error: " + e.Error.Message);
			// An error becomes an empty document, so Update blanks every row.
			newData = "<d></d>";
		} else {
			newData = Encoding.ASCII.GetString (e.Result);
		}
	}
}
