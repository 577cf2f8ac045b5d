using UnityEngine;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Xml.Linq;

/// <summary>
/// The list of Simulacrum missions shared online. RetrieveRecords asks the server in the
/// background; when the reply has been read into records, queryPending turns false (OnlinePanel
/// polls it). A reply that cannot be read falls back to the copy saved by the last good query.
/// </summary>
public static class SimulacrumOnlineCache
{
    const string url = "http://games.example/game/simulacrumQuery.php";

    public static volatile bool queryPending = false;

    /// <summary>
    /// Keyed by mission code, in the order the server lists them; a mission listed twice is kept
    /// once.
    /// </summary>
    public static OrderedDictionaryG<string, Record> records = new OrderedDictionaryG<string, Record>();

    public class Record
    {
        public int id;
        public string name;
        /// <summary>
        /// The mission code, Base64.
        /// </summary>
        public string code;
        public int ts;
        public string author;
        public float rating;
        public int numRatings;
    }

    /// <summary>
    /// Starts a query unless one is already running.
    /// </summary>
    public static void RetrieveRecords()
    {
        if (queryPending)
            return;
        queryPending = true;

        WebClient client = new WebClient();
        client.UploadValuesCompleted += new UploadValuesCompletedEventHandler(RetrieveRecordsCallback);
        NameValueCollection nvc = new NameValueCollection();
        nvc.Add("gameUID", "");
        try
        {
            client.UploadValuesAsync(new Uri(url), "POST", nvc);
        }
        catch (Exception e)
        {
            Debug.Log("WWW Error: " + e.Message);
            LoadFromCache();
            queryPending = false;
        }
    }

    private static void RetrieveRecordsCallback(object sender, UploadValuesCompletedEventArgs e)
    {
        try
        {
            if (e.Error != null)
            {
                Debug.Log("WWW Error: " + e.Error.Message);
                LoadFromCache();
                return;
            }
            string response = Encoding.UTF8.GetString(e.Result);
            try
            {
                records = ParseRecords(response);
                // Only a reply that parsed is kept for offline use.
                SaveGameManager.SaveSimulacrumOnlineCache(response);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
                LoadFromCache();
            }
        }
        finally
        {
            queryPending = false;
        }
    }

    private static void LoadFromCache()
    {
        Debug.Log("SimulacrumOnlineCache fallback to cached results.");
        string cachedData = SaveGameManager.LoadSimulacrumOnlineCache();
        if (cachedData == null || cachedData.Length == 0)
            return;
        try
        {
            records = ParseRecords(cachedData);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }
    }

    /// <summary>
    /// Reads records &lt;r&gt;&lt;i/&gt;&lt;n/&gt;&lt;c/&gt;&lt;t/&gt;&lt;e/&gt;&lt;a/&gt;&lt;m/&gt;&lt;/r&gt;: id, name, code,
    /// timestamp, author, rating and number of ratings. A rating or count that does not parse is 0.
    /// </summary>
    private static OrderedDictionaryG<string, Record> ParseRecords(string xml)
    {
        OrderedDictionaryG<string, Record> ret = new OrderedDictionaryG<string, Record>();
        XDocument xdoc = XDocument.Parse(xml);
        foreach (XElement rec in xdoc.Descendants("r"))
        {
            Record r = new Record();
            r.id = int.Parse(rec.Element("i").Value);
            r.name = rec.Element("n").Value;
            r.code = rec.Element("c").Value;
            r.ts = int.Parse(rec.Element("t").Value);
            r.author = rec.Element("e").Value;
            if (!float.TryParse(rec.Element("a").Value, out r.rating))
                r.rating = 0;
            if (!int.TryParse(rec.Element("m").Value, out r.numRatings))
                r.numRatings = 0;
            if (!ret.ContainsKey(r.code))
                ret[r.code] = r;
        }
        return ret;
    }
}
