/*
 * Shows a rotating ad panel with a random intro line and a company name, CEO and logo fetched by
 * an HTTP POST. OnEnable and Refresh start the request, and its completion callback stores the raw
 * response in newData. The next Update parses that response and applies the first child of the /d
 * element. An error, an empty reply or a parse failure falls back to the default name and logo.
 * The queryInProgress flag keeps requests from overlapping.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Net;
using System.Text;
using System.Xml;
using System.Collections.Specialized;

public class AdPanel : MonoBehaviour {
	public Text introText;
	public RawImage logo;
    public Text corpText;
    public Text ceoText;
    public Texture2D defaultLogo;

	public static string[] intros = { "Corporation of the microsecond!", "This Galactic Corporation display\nfunded in part by:", 
		"Wanted by GalCorp.\nCEO deranged and dangerous.", "GalCorp Stock pick of the second:",
		"Going into business sale!", "Expansion fleet needed:", "Asteroids in your systems?\nElimination services:", "On the rise:",
		"Quarterly results will\nsoon be announced:", "Stock split expected:", "Stock buyback complete:", "Corporate expansion expected:",
		"New ships in development:", "Stock futures rise higher:", "Recently fined:", "Board members replaced:", "Dividends expected to increase:", "Under investigation:",
		"Cleared of wrongdoing:", "Hostile takeover\nin progress:", "Relocating:", "New CFO named:"};

    private string newData;
    private bool queryInProgress;

	void Awake() 
	{
		// Makes POST requests send their body at once instead of first waiting for a 100-Continue
		// reply. This is a process-wide ServicePointManager setting.
		ServicePointManager.Expect100Continue = false;
	}

    private void Update()
    {
        // The callback only stores the response string, and all UI and texture work happens here
        // in Update.
        if (newData != null)
        {
            bool done = false;

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, the parser does not fetch external DTDs or entities named by
                // the response.
                doc.XmlResolver = null;
                doc.LoadXml(newData);

                // If there is no /d root, docNode is null and the foreach throws, so the catch
                // below applies the default data.
                XmlNode docNode = doc.SelectSingleNode("/d");

                foreach (XmlNode node in docNode.ChildNodes)
                {
                    string corp = XMLHelper.ReadStringNode(node, "name");
                    string ceo = XMLHelper.ReadStringNode(node, "ceo");
                    // The logo arrives as base64 image bytes, and LoadImage replaces the contents
                    // of the existing texture in place, so logo.texture must already be a
                    // Texture2D.
                    string logoData = XMLHelper.ReadStringNode(node, "logo");

                    corpText.text = corp;
                    ceoText.text = ceo;
                    (logo.texture as Texture2D).LoadImage(Convert.FromBase64String(logoData));
                    (logo.texture as Texture2D).Apply();

                    done = true;
                    break; // read only first node
                }

                // Reached when /d has no children, including the "<d></d>" the callback writes
                // after a network error.
                if (!done)
                {
                    SetDefaultData();
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message + "\r\n" + e.StackTrace);
                SetDefaultData();
            }

            // Cleared so each response is applied exactly once.
            newData = null;
        }
    }

    private void SetDefaultData()
    {
        // Only the name and logo are reset, so ceoText keeps whatever it last showed.
        corpText.text = "DaltaDor";
        (logo.texture as Texture2D).SetPixels32(defaultLogo.GetPixels32());
        (logo.texture as Texture2D).Apply();
    }

	void OnEnable() 
	{
		Refresh ();
	}

	public void Refresh()
	{
		ChooseIntro ();
		QueryCN (1);
	}

	void ChooseIntro()
	{
		int n = UnityEngine.Random.Range (0, AdPanel.intros.Length);
		introText.text = AdPanel.intros [n];
	}

	private void QueryCN(int count)
	{
        // While a request is pending, Refresh only changes the intro text.
        if (queryInProgress) return;
        queryInProgress = true;

		WebClient wc = new WebClient ();
		wc.UploadValuesCompleted += QueryCNCallback;

		NameValueCollection nvc = new NameValueCollection ();
		nvc.Add ("rand", count.ToString());

		wc.UploadValuesAsync (new System.Uri ("http://daltador.com/particlefleet/queryCN.php"), "POST", nvc);
	}

    private void QueryCNCallback(object sender, UploadValuesCompletedEventArgs e)
    {
        // Cleared before newData is set, so a Refresh can start a new request even before Update
        // consumes this result.
        queryInProgress = false;

        if (e.Error != null)
        {
            Debug.Log("WWW Error: " + e.Error.Message);
            newData = "<d></d>";
        }
        else
        {
            // The response bytes are decoded as ASCII.
            newData = System.Text.Encoding.ASCII.GetString(e.Result);
        }
    }
}
