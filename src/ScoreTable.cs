using System;
using System.Net;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using UnityEngine.UI;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

/// <summary>
/// Controls the high score list. This list comes from our webserver and tracks the best
/// times for each mission, for both recent submissions and all-time. The user has the
/// option to report their high score on any of these lists using a simple POST request
/// with obfuscated content. While this means that anyone can in theory hack around and post scores to the list,
/// on the flipside it doesn't require any registration or login system.
/// </summary>
public class ScoreTable : MonoBehaviour
{
    /// <summary>
    /// Helper class to store a single row of scores.
    /// </summary>
    public class ScoreEntry
    {
        /// <summary>
        /// The rank. A lower number is better.
        /// </summary>
        public int rank;
        /// <summary>
        /// The user.
        /// </summary>
        public String user;
        /// <summary>
        /// The time in seconds. Note that the actual play time, which can be displayed elsewhere,
        /// has a resolution of 30 fps so it actually has more precision then this. This is just score
        /// boards and we like people to have times in whole seconds!
        /// </summary>
        public int time;
        /// <summary>
        /// The number of plays this user as in this scoreboard
        /// </summary>
        public int plays;

        /// <summary>
        /// Constructor for a ScoreEntry
        /// </summary>
        /// <param name="rank">The rank in the scoreboard</param>
        /// <param name="user">The username</param>
        /// <param name="time">The time they achieved</param>
        /// <param name="plays">The number of plays this user has had of this scoreboard</param>
        public ScoreEntry(int rank, String user, int time, int plays)
        {
            this.rank = rank;
            this.user = user;
            this.time = time;
            this.plays = plays;
        }
    }
    /// <summary>
    /// The score row prefab
    /// </summary>
    public GameObject scoreRowPrefab;
    /// <summary>
    /// The container object which holds the score rows (with a vertical layout group, probably)
    /// </summary>
    public Transform scoreRowsContainer;

    /// <summary>
    /// The panel which is the user input panel
    /// </summary>
    public GameObject submitScoreGO;

    /// <summary>
    /// The input field where the user's name is entered
    /// </summary>
    public InputField submitNameInputField;
    /// <summary>
    /// The input field where the user's group is entered
    /// </summary>
    public InputField submitGroupInputField;

    /// <summary>
    /// The input field where we can filter scores to the specified user
    /// </summary>
    public InputField filterNameInputField;

    /// <summary>
    /// The input field where we can filter scores to members of the same specified group
    /// </summary>
    public InputField filterGroupInputField;

    /// <summary>
    /// The object which represents the 'all time' button
    /// </summary>
    public GameObject timeButtonAll;
    /// <summary>
    /// The object which represents the 'recent' button
    /// </summary>
    public GameObject timeButtonRecent;

    /// <summary>
    /// The toolbar object (we need it so we can move it around)
    /// </summary>
    public GameObject controlBarGO;

    /// <summary>
    /// The table view (we need it so we can move around with the inset if we need to)
    /// </summary>
    public GameObject scoreTableGO;

    /// <summary>
    /// This is set to be true when the user successfully submits, so the score data is updated.
    /// </summary>
    private bool callRetrieveScoresAfterSubmit;

    /// <summary>
    /// The message panel container.
    /// </summary>
    public GameObject messagePanelContainer;
    /// <summary>
    /// The component with the message inside the message panel.
    /// </summary>
    public Text message;

    /// <summary>
    /// The time filter is "all" or "recent"
    /// </summary>
    private int _timeFilter = 0;

    /// <summary>
    /// Gets or sets the time filter.
    /// </summary>
    /// <value>zero for all, 1 for recent.</value>
    private int timeFilter
    {
        get
        {
            return _timeFilter;
        }
        // A value of 1 highlights the Recent button. Any other value highlights All. Highlighting
        // works by switching the Outline alpha between 1 and 0.
        set
        {
            _timeFilter = value;
            if (timeFilter == 1)
            {
                timeButtonRecent.GetComponentInChildren<Outline>().effectColor = new Color(1, 1, 1, 1);
                timeButtonAll.GetComponentInChildren<Outline>().effectColor = new Color(1, 1, 1, 0);
            }
            else
            {
                timeButtonRecent.GetComponentInChildren<Outline>().effectColor = new Color(1, 1, 1, 0);
                timeButtonAll.GetComponentInChildren<Outline>().effectColor = new Color(1, 1, 1, 1);
            }
        }
    }

    /// <summary>
    /// Gets the user filter.
    /// </summary>
    /// <value>The user filter.</value>
    private string userFilter
    {
        // The value is trimmed and sent as-is, so an empty field sends an empty filter.
        get
        {
            return filterNameInputField.text.Trim();
        }
    }

    /// <summary>
    /// Gets the group filter.
    /// </summary>
    /// <value>The group filter.</value>
    private string groupFilter
    {
        get
        {
            return filterGroupInputField.text.Trim();
        }
    }

    /// <summary>
    /// Optional field for the mission GUID to override the GUID in the gameSpace object's
    /// GUIDCombined property. I think this is used when we are displaying score tables in 
    /// the editor and don't want to load the entire mission.
    /// </summary>
    [System.NonSerialized]
    public String guidOverride; // used when we just want to fetch scores from the GUID but don't want to actually load the game

    /// <summary>
    /// The mission GUID we are requesting scores for.
    /// </summary>
    private String missionGUID;

    /// <summary>
    /// The list of scores.
    /// </summary>
    private List<ScoreEntry> scoreList;
    /// <summary>
    /// Are the score rows dirty?
    /// </summary>
    private bool scoreListDirty;

    /// <summary>
    /// Should we refresh the scores when this object is started?
    /// </summary>
    public bool refreshOnStart = true;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        // This is a process-wide setting and must be made before requests are created. Without it,
        // WebClient POSTs send an Expect: 100-continue header and wait for the server's interim
        // reply.
        ServicePointManager.Expect100Continue = false;

        // GameSettings names must be non-null here, because Trim is called on them.
        filterNameInputField.text = GameSettings.userName.Trim();
        submitNameInputField.text = GameSettings.userName.Trim();
        submitGroupInputField.text = GameSettings.groupName.Trim();
    }

    /// <summary>
    /// Start this instance, refreshing scores.
    /// </summary>
    void Start()
    {
        if (refreshOnStart)
        {
            RefreshScores();
        }
    }

    /// <summary>
    /// Update this instance. When score data is retrieved, it is accumulated in a list and then
    /// later applied to the scene during the Update.
    /// </summary>
    void Update()
    {
        // The submit callback may run off Unity's main thread. It only sets this flag, and the
        // Unity calls happen here.
        if (callRetrieveScoresAfterSubmit)
        {
            callRetrieveScoresAfterSubmit = false;

            // so that we show the score from the table
            MissionCompletionStats.SetSubmittedScore(GameSpace.instance.CombinedGUID, true);

            // Copying the submitted name into the filter makes the refreshed table show, and
            // highlight, the user's own rows.
            filterNameInputField.text = submitNameInputField.text.Trim(); // the name that we are using to submit
            RefreshScores();
        }

        // The coroutine only fills scoreList and sets the dirty flag; the rows are built here.
        if (scoreListDirty)
        {
            scoreListDirty = false;
            // scoreList is null until the first response arrives.
            if (scoreList != null)
            { // important
                CreateTableRows();
            }
        }
    }

    /// <summary>
    /// Creates the table rows.
    /// </summary>
    private void CreateTableRows()
    {
        // Destroy is deferred to the end of the frame, so removing children while iterating the
        // transform is allowed.
        foreach (Transform t in scoreRowsContainer)
        { // remove old rows
            Destroy(t.gameObject);
        }

        int index = 0;
        foreach (ScoreEntry se in scoreList)
        {
            GameObject go = (GameObject)Instantiate(scoreRowPrefab);
            ScoreRow scoreRow = go.GetComponent<ScoreRow>();

            // Only rows whose user exactly matches the trimmed filter name are highlighted, and
            // special is set before rank.
            if (filterNameInputField.text.Trim() == se.user)
            {
                scoreRow.special = true;
            }

            // Server ranks are 0-based, so server rank 0 is displayed as 1.
            scoreRow.rank = se.rank + 1;
            scoreRow.name = se.user;
            scoreRow.time = se.time;

            // SetParent keeps world position by default, so the local scale, position and rotation
            // are reset afterwards.
            go.transform.SetParent(scoreRowsContainer);

            go.transform.localScale = new Vector3(1, 1, 1);
            go.transform.localPosition = new Vector3(0, 0, 0);
            go.transform.localRotation = Quaternion.identity;

            index++;

            // The check runs after the increment, so at most 501 rows are created.
            if (index > 500)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Raises the submit score event. This will take the user name out of the user name field,
    /// make sure it is valid and then submit it.
    /// </summary>
    public void OnSubmitScore()
    {
        String enteredText = submitNameInputField.text.Trim();
        // The name is required and must be space to tilde only (0x20 to 0x7E). The group is
        // optional, but if given it must follow the same rule.
        if (enteredText == null || enteredText == string.Empty)
        {
            message.text = "Name must not be empty";
            messagePanelContainer.SetActive(true);
            return;
        }

        if (!Regex.IsMatch(enteredText, @"^[ -~]+$"))
        {
            message.text = "Name must only contain printable ASCII characters.";
            messagePanelContainer.SetActive(true);
            return;
        }

        String groupText = submitGroupInputField.text.Trim();
        if (groupText != null && groupText != string.Empty && !Regex.IsMatch(groupText, @"^[ -~]+$"))
        {
            message.text = "Group must only contain printable ASCII characters.";
            messagePanelContainer.SetActive(true);
            return;
        }

        // The name and group are saved before the completion data is checked, so they persist even
        // when nothing is submitted.
        GameSettings.userName = enteredText;
        GameSettings.groupName = groupText;
        GameSettings.Write();

        int playCount = 0;
        long lastPlayed = 0;

        MissionCompletionStats.MissionCompletionData data = MissionCompletionStats.GetData(GameSpace.instance.CombinedGUID);
        if (data != null)
        {
            playCount = data.playCount;
            lastPlayed = data.lastPlayed;
        }
        else
        {
            // With no completion data for this mission, submission stops silently and no message
            // is shown.
            return;
        }

        SubmitScore(GameSpace.instance.CombinedGUID, GameSpace.instance.title, MainMenu.VERSION, FileManager.GetKey(),
                   enteredText, groupText, data.lastCompletionTime, playCount, lastPlayed);

        // The panel is hidden as soon as the request is queued, before its outcome is known.
        showSubmitScore = false;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the "submit score" part of the table
    /// should be visible or not.
    /// </summary>
    /// <value><c>true</c> if "submit scores" should be visible otherwise, <c>false</c>.</value>
    private bool _showSubmitScore = true;


    public bool showSubmitScore
    {
        get
        {
            return _showSubmitScore;
        }
        // The offset pairs must move together. When shown, the control bar top is at -50 and the
        // table top at -80. When hidden, they are 0 and -27, leaving the 26-high bar plus 1 unit
        // above the table.
        set
        {
            _showSubmitScore = value;

            submitScoreGO.SetActive(showSubmitScore);

            RectTransform rect = (RectTransform)controlBarGO.transform;

            rect.offsetMax = new Vector2(rect.offsetMax.x, showSubmitScore ? -50 : 0);
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, 26);

            // move the table top a bit, just set it to the height of the filter bar .
            rect = (RectTransform)scoreTableGO.transform;
            rect.offsetMax = new Vector2(rect.offsetMax.x, showSubmitScore ? -80 : -27);
        }
    }

    /// <summary>
    /// Raised when the filter name has changed.
    /// </summary>
    public void OnFilterNameChanged()
    {
        RefreshScores();
    }

    /// <summary>
    /// Raised when the filter group has changed.
    /// </summary>
    public void OnFilterGroupChanged()
    {
        RefreshScores();
    }

    /// <summary>
    /// Raised when we click the recent button.
    /// </summary>
    public void OnTimeRecent()
    {
        timeFilter = 1;
        RefreshScores();
    }

    /// <summary>
    /// Raises when we click the all button.
    /// </summary>
    public void OnTimeAll()
    {
        timeFilter = 0;
        RefreshScores();
    }

    /// <summary>
    /// Clears the score rows and resets the score data.
    /// </summary>
    public void RefreshScores()
    {
        // A coroutine cannot start on an inactive object, so the refresh is skipped entirely and
        // existing rows stay.
        if (!gameObject.activeSelf)
        {
            return;
        }

        foreach (Transform t in scoreRowsContainer)
        { // remove old rows
            Destroy(t.gameObject);
        }

        // A non-empty guidOverride takes precedence over the loaded mission's GUID.
        if (guidOverride != null && guidOverride != string.Empty)
        {
            RetrieveScores(guidOverride);
        }
        else
        {
            RetrieveScores(GameSpace.instance.CombinedGUID);
        }
    }

    /// <summary>
    /// Retrieves the scores.
    /// </summary>
    /// <param name="missionGUID">The UID of the game to retrieve scores for.</param>
    public void RetrieveScores(string missionGUID)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        this.missionGUID = missionGUID;
        // In-flight requests are never cancelled. If several overlap, whichever finishes last
        // replaces scoreList.
        StartCoroutine(RetrieveScoresCo());
    }

    /// <summary>
    /// Co-routine to retrieve scores.
    /// Connects to our webserver and then gets back an XML document
    /// which we then read to create the score list. We get back basically a ranking (no guarantee
    /// of skipping numbers when there are ties), a username and a time. The time is always an integer,
    /// whereas the through-the-game time is always a float and can be accurate to framerate precision.
    /// </summary>
    /// <returns>The scores co.</returns>
    private IEnumerator RetrieveScoresCo()
    {
        // The query posts the GUID, the time filter (0 or 1) and the trimmed user and group
        // filters.
        string url = "http://scores.example/particlefleet/scoreQuery.php";

        WWWForm form = new WWWForm();
        form.AddField("gameUID", missionGUID);
        form.AddField("timefilter", this.timeFilter);
        form.AddField("userfilter", userFilter);
        form.AddField("groupfilter", groupFilter);

        WWW www = new WWW(url, form);
        yield return www;

        // The list is replaced before parsing. On any failure the dirty flag stays unset, so the
        // table stays empty, because RefreshScores already removed the rows.
        scoreList = new List<ScoreEntry>();

        try
        {
            // parse the data (actually use LoadXML on the returned text)
            string result = www.text;

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs or entities named in the response are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(result);

            // A missing records element makes root null here, which throws. The throw lands in the
            // catch below, possibly after some entries were added.
            ParseScores(doc);

            // this is dumb but there is no guaranteed order with the coroutine and update
            scoreListDirty = true;
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
            Debug.Log(e.StackTrace);
        }
    }

    /// <summary>
    /// Parses the scores out of an XML document
    /// </summary>
    /// <param name="doc">Document.</param>
    private void ParseScores(XmlDocument doc)
    {
        // The response is expected to be a records element with one child per entry, each holding
        // rank, user, time and plays.
        XmlNode root = doc.SelectSingleNode("/records");
        foreach (XmlNode node in root.ChildNodes)
        {
            ScoreEntry se = new ScoreEntry(XMLHelper.ReadIntNode(node, "rank"),
                                          XMLHelper.ReadStringNode(node, "user"),
                                          XMLHelper.ReadIntNode(node, "time"),
                                          XMLHelper.ReadIntNode(node, "plays"));

            scoreList.Add(se);
        }
    }

    /// <summary>
    /// Helper for calculating a hash.
    /// </summary>
    /// <returns>The bytes.</returns>
    /// <param name="str">String we are getting bytes of.</param>
    private static byte[] GetBytes(string str)
    {
        // Copies the raw UTF-16 code units, two bytes per char, so "ab" gives 4 bytes. This is not
        // the same as Encoding.UTF8.
        byte[] bytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    /// <summary>
    /// Attempt to submit the score. We do this with a POST request, which is a bit more complex than
    /// a WWW request but is common enough and can include more data than WWW can provide.
    /// </summary>
    /// <param name="missionGUID">Mission GUID.</param>
    /// <param name="title">Title of the mission.</param>
    /// <param name="version">Game version.</param>
    /// <param name="key">User id key (in player prefs to ensure we get one user).</param>
    /// <param name="user">User name.</param>
    /// <param name="grp">Group name.</param>
    /// <param name="time">Time the player achieved in game units.</param>
    /// <param name="playCount">Number of plays this player has had of this mission.</param>
    /// <param name="lastPlayed">Time they last played in unix time format.</param>
    private void SubmitScore(string missionGUID, string title, string version, string key, string user, string grp, int time, int playCount, long lastPlayed)
    {
        // Runs of non-ASCII characters are removed before hashing, so "Café" is sent and hashed as
        // "Caf".
        title = Regex.Replace(title, @"[^\u0000-\u007F]+", string.Empty);

        // The payload is a leading "1" line followed by the nine fields, each ending in a newline.
        // The field order and separators determine the hash, so any change alters it.
        String contentToHash = "1";
        contentToHash += "\n";
        contentToHash += missionGUID;
        contentToHash += "\n";
        contentToHash += title;
        contentToHash += "\n";
        contentToHash += version;
        contentToHash += "\n";
        contentToHash += key;
        contentToHash += "\n";
        contentToHash += user;
        contentToHash += "\n";
        contentToHash += grp;
        contentToHash += "\n";
        contentToHash += time;
        contentToHash += "\n";
        contentToHash += playCount;
        contentToHash += "\n";
        contentToHash += lastPlayed;
        contentToHash += "\n";

        // The MD5 covers the UTF-8 bytes up to and including the final newline. The hash text is
        // then appended with no separator.
        string hash = SimpleMD5.Hash(Encoding.UTF8.GetBytes(contentToHash));
        contentToHash = contentToHash + hash;

        // The whole string, hash included, is enciphered with RC4 and hex-encoded into the single
        // scoredata field.
        byte[] contentToHashBytes = RC4.Cipher("SCORE_CIPHER_KEY_PLACEHOLDER", contentToHash);

        string zscoredata = RC4.GetHexFromBytes(contentToHashBytes);

        WebClient client = new WebClient();
        client.UploadValuesCompleted += new UploadValuesCompletedEventHandler(SubmitScoreCallback);
        Uri uri = new Uri("https://scores.example/particlefleet/submitScore.php");
        NameValueCollection nvc = new NameValueCollection();
        nvc.Add("scoredata", zscoredata);
        // This returns at once; the outcome arrives in SubmitScoreCallback.
        client.UploadValuesAsync(uri, "POST", nvc);
    }

    /// <summary>
    /// Submit scores the callback. This is raised when we have completed the POST request.
    /// We log an error and also give them the "score submit" view again if the submit
    /// failed
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">The event arguments.</param>
    private void SubmitScoreCallback(object sender, UploadValuesCompletedEventArgs e)
    {
        if (e.Error != null)
        {
            Debug.Log("WWW Error: " + e.Error.Message);

            if (showSubmitScore)
            { // keep it showing so user knows
                showSubmitScore = true;
            }
        }
        else
        {
            // Only success schedules the refresh in Update; errors are just logged.
            callRetrieveScoresAfterSubmit = true;
        }
    }

}
