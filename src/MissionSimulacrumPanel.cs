/*
 * Lists community Simulacrum maps in a carousel. A coroutine posts a query and parses the XML
 * reply, falling back to the last cached reply on any failure. GetMapListFromMetadata then builds
 * MapEntry objects, keeps those passing the filter widgets, sorts them and sets mapListDirty, so
 * Update refreshes the carousel, which pulls entries back through GetPanelData. Filter and sort
 * state lives in the UI widgets: Show copies it in from GameSettings and SaveFilters writes it
 * back on each ApplyFilters. Favorites, hidden and reported sets are keyed by each entry's guid,
 * loaded lazily and saved on every change. Thumbnail and map queues drain one item per frame,
 * guarded by locks that their coroutines clear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine.UI;

public class MissionSimulacrumPanel : MonoBehaviour, ICarouselPanelDataProvider {

	public Carousel carousel;
	public MissionMakerManager missionMakerManager;
	public MissionSimulacrumFilters missionSimulacrumFilters;
	public MissionSimulacrumSort missionSimulacrumSort;

	/// <summary>
	/// Text node that shows current page number and total number
	/// </summary>
	public Text pageText;

	/// <summary>
	/// Animation spinner
	/// </summary>
	public GameObject loadingText;

	/// <summary>
	/// Previews keyed by map guid, filled either by rendering the map code in GetThumbnailCache or
	/// by loading image bytes from disk or the server.
	/// </summary>
	private Dictionary<string, Texture2D> thumbnailCache = new Dictionary<string, Texture2D>();

	/// <summary>
	/// Set while a thumbnail coroutine runs so ProcessThumbnailRetrievalList starts no second
	/// download; loadMap plays the same role for the map queue.
	/// </summary>
	private bool loadThumbnail = false;
	private bool loadMap = false;

	// queue of thumbnails that need to be retrieved from the internet
	private Queue<MapEntry> thumbnailRetrievalQueue = new Queue<MapEntry>();
	/// <summary>
	/// Pairs of guid and id: the guid is posted to the server, and the id names the file the map is
	/// saved under and is checked for.
	/// </summary>
	private Queue<KeyValuePair<string, string>> mapRetrievalQueue = new Queue<KeyValuePair<string, string>>();

	// when active downloading a map from the internet
	private KeyValuePair<string, string> currentMapDownloading;

	private XDocument metaData;
	private List<MapEntry> mapList;
	/// <summary>
	/// Set after each rebuild of mapList; Update consumes it, so the carousel is refreshed once on
	/// the next frame however many rebuilds happened.
	/// </summary>
	private bool mapListDirty;

	/// <summary>
	/// Null means not yet loaded from SaveGameManager, and the Is... queries treat null as empty;
	/// each set is written back after every change.
	/// </summary>
	private HashSet<string> hidden;
	private HashSet<string> favorites;
	private HashSet<string> reports;

    /// <summary>
    /// Blocks a second metadata request while one is in flight and drives the loading spinner in
    /// Update.
    /// </summary>
    private bool retrievingMetaData = false;

	private string illegitimateMessage;

	/// <summary>
	/// Each filter property reads and writes its UI widget directly, so the widgets are the live
	/// filter state and GameSettings holds the persisted copy.
	/// </summary>
	bool favoriteFilter
	{
		get { return missionSimulacrumFilters.favoritesToggle.isOn; }
		set { missionSimulacrumFilters.favoritesToggle.isOn = value; }
	}

	bool inprogressFilter
	{
		get { return missionSimulacrumFilters.inProgressToggle.isOn; }
		set { missionSimulacrumFilters.inProgressToggle.isOn = value; }
	}

	bool completedFilter
	{
		get { return missionSimulacrumFilters.completedToggle.isOn; }
		set { missionSimulacrumFilters.completedToggle.isOn = value; }
	}

	bool notPlayedFilter
	{
		get { return missionSimulacrumFilters.notPlayedToggle.isOn; }
		set { missionSimulacrumFilters.notPlayedToggle.isOn = value; }
	}

	bool downloadedFilter
	{
		get { return missionSimulacrumFilters.downloadedToggle.isOn; }
		set { missionSimulacrumFilters.downloadedToggle.isOn = value; }
	}

	string textFilter
	{
		get { return missionSimulacrumFilters.textInput.text; }
		set { missionSimulacrumFilters.textInput.text = value; }
	}

	string startNum
	{
		get { return missionSimulacrumFilters.startNumInput.text; }
		set { missionSimulacrumFilters.startNumInput.text = value; }
	}

	string minRating
	{
		get { return missionSimulacrumFilters.minRatingInput.text; }
		set { missionSimulacrumFilters.minRatingInput.text = value; }
	}

	bool myRatingsFilter
	{
		get { return missionSimulacrumFilters.myRatingsToggle.isOn; }
		set { missionSimulacrumFilters.myRatingsToggle.isOn = value; }
	}

	string minNumRatings
	{
		get { return missionSimulacrumFilters.numRatingsInput.text; }
		set { missionSimulacrumFilters.numRatingsInput.text = value; }
	}

	bool hiddenFilter
	{
		get { return missionSimulacrumFilters.viewHiddenToggle.isOn; }
		set { missionSimulacrumFilters.viewHiddenToggle.isOn = value; }
	}

	/// <summary>
	/// The first toggle found on wins, in the order checked here; with none on the code is 0.
	/// </summary>
	int sortBy
	{
		get
		{
			if (missionSimulacrumSort.newestToggle.isOn) return 0;
			if (missionSimulacrumSort.ratingToggle.isOn) return 1;
			if (missionSimulacrumSort.playsToggle.isOn) return 2;
			if (missionSimulacrumSort.sizeToggle.isOn) return 3;
			if (missionSimulacrumSort.randomToggle.isOn) return 4;
			if (missionSimulacrumSort.medianTimeToggle.isOn) return 5;
			return 0;
		}
		set
		{
			// Setting only switches the chosen toggle on; values outside 0 to 5 change nothing.
			switch (value)
			{
				case 0: missionSimulacrumSort.newestToggle.isOn = true; break;
				case 1: missionSimulacrumSort.ratingToggle.isOn = true; break;
				case 2: missionSimulacrumSort.playsToggle.isOn = true; break;
				case 3: missionSimulacrumSort.sizeToggle.isOn = true; break;
				case 4: missionSimulacrumSort.randomToggle.isOn = true; break;
				case 5: missionSimulacrumSort.medianTimeToggle.isOn = true; break;
			}
		}
	}

	bool reverseSort
	{
		get { return missionSimulacrumSort.reverseToggle.isOn; }
		set { missionSimulacrumSort.reverseToggle.isOn = value; }
	}

	#region ICarouselPanelDataProvider

	/// <summary>
	/// Retrieve the nth panel data model.
	/// </summary>
	/// <param name="i"></param>
	/// <returns></returns>
	public object GetPanelData(int i)
	{
		// Null is returned both before any metadata has loaded and for an index outside the list.
		if (mapList == null)
		{
			return null;
		}
		if (i < 0 || i >= mapList.Count)
		{
			return null;
		}
		return mapList[i];
	}

	/// <summary>
	/// How many panel data models in total does the provider contain?  Used for clamping the panel scrolling.
	/// </summary>
	/// <returns></returns>
	public int GetPanelDataCount()
	{
		if (mapList == null)
		{
			return 0;
		}
		return mapList.Count;
	}
	#endregion

	#region MissionPanel
	public bool IsFavorite(MapEntry me) 
	{
		if (favorites == null)
			return false;
		return favorites.Contains(me.guid);
	}

	/// <summary>
	/// On a miss the preview is rendered from the map's encoded code through a temporary
	/// ProceduralMap, not read from disk, and stored under the guid so later calls reuse it.
	/// </summary>
	public Texture2D GetThumbnailCache(MapEntry me, bool retrieveIfNotFound = false)
	{
		Texture2D tex = null;
		bool found = thumbnailCache.TryGetValue(me.guid, out tex);
		if (!found)
		{
            var tempMap = new ProceduralMap(missionMakerManager);
            tempMap.settings.ReadEncodingData(me.code);
            tempMap.Refresh();
            tex = tempMap.GeneratePreviewTexture(FilterMode.Trilinear);
            thumbnailCache[me.guid] = tex;
		}
		return tex;
	}
	#endregion

	void Awake()
	{
		rectTransform = gameObject.GetComponent<RectTransform>();
	}

	void OnEnable()
	{
		Show(true);
	}
	public void Show(bool show)
	{
		gameObject.SetActive(show);
		// A coroutine stopped mid-download when the panel was disabled leaves the lock set.
		loadThumbnail = false;
		// The saved settings go into the widgets before the fetch, so the list built from the
		// reply uses the restored filters.
		favoriteFilter = GameSettings.ms_favoriteFilter;
		inprogressFilter = GameSettings.ms_inprogressFilter;
		completedFilter = GameSettings.ms_completedFilter;
		notPlayedFilter = GameSettings.ms_notPlayedFilter;
		textFilter = GameSettings.ms_textFilter;
		startNum = GameSettings.ms_startNum;
		minRating = GameSettings.ms_minRating;
		myRatingsFilter = GameSettings.ms_myRatingsFilter;
		minNumRatings = GameSettings.ms_minNumRatings;
		sortBy = GameSettings.ms_sortBy;
		reverseSort = GameSettings.ms_reverseSort;
		// Only showing starts a fetch, and RetrieveMetadata ignores the call while one is already
		// running.
		if (show)
			RetrieveMetadata();
	}

    int updateCount = 0;

    RectTransform rectTransform;
    float lastContainerWidth = -1;
    float lastContainerHeight = -1;
	void Update()
	{
		// Each queue advances by at most one item per frame, and only while its lock is clear.
		ProcessThumbnailRetrievalList();
		ProcessMapRetrievalList();
        
        if (retrievingMetaData)
        {
            if (!loadingText.activeSelf)
                loadingText.SetActive(true);
        }
        else
        {
            if (loadingText.activeSelf)
                loadingText.SetActive(false);
        }

		if (mapListDirty)
		{
			mapListDirty = false;
			RefreshMapView();
		}
        updateCount++;
	}
    string reportReason;

	/// <summary>
	/// The mission code goes into the maker, which launches it as its own Launch button does.
	/// </summary>
	public void PlayMission(MapEntry me)
	{
		// MapEntry keeps the code as raw bytes; the maker takes it as Base64 text.
		missionMakerManager.SetData(Convert.ToBase64String(me.code));
		missionMakerManager.SetMapName(me.title);
		missionMakerManager.LaunchClicked();
	}

	public void ApplyFilters()
	{
		// Before the first metadata reply there is nothing to filter, so the settings are not
		// saved either.
		if (metaData == null)
			return;
		SaveFilters();
		GetMapListFromMetadata(metaData);
	}

	int randomOrderSeed;
	public void RandomSort()
	{
		// A fresh seed per click gives a new order; later rebuilds reuse the seed, so shuffling
		// the same list repeats the same order.
		randomOrderSeed = System.Guid.NewGuid().GetHashCode();
		sortBy = 4;
		ApplyFilters();
	}

	public void SetFavorite(MapEntry me, bool val)
	{
		// Loaded on first use so an existing saved set is extended rather than replaced.
		if (favorites == null)
			favorites = SaveGameManager.LoadFavorites();

		if (val)
			favorites.Add(me.guid);
		else
			favorites.Remove(me.guid);

		SaveGameManager.SaveFavorites(favorites);
	}

	public void HideMap(MapEntry me, bool val)
	{
		if (hidden == null)
			hidden = SaveGameManager.LoadHidden();

		if (val)
			hidden.Add(me.guid);
		else
			hidden.Remove(me.guid);

		SaveGameManager.SaveHidden(hidden);
		// Hiding changes which maps pass the filter, so the list is rebuilt at once.
		GetMapListFromMetadata(metaData);
	}

	public bool IsMapHidden(MapEntry me)
	{
		if (hidden == null)
			return false;
		return hidden.Contains(me.guid);
	}

	public void ReportMap(MapEntry me, bool val, string reportReason)
	{
		Debug.Log ("ReportMap: " + me.guid + " " + val + " " + reportReason);
		// Kept in a field for ReportMapCo's form; Unity runs a coroutine up to its first yield
		// inside StartCoroutine, so the form is built before this method returns.
		this.reportReason = reportReason;
		if (reports == null)
			reports = SaveGameManager.LoadReports();

		// Only a new report is sent to the server; clearing one changes just the local set.
		if (val) {
			reports.Add (me.guid);
			ReportMap (me.guid);
		} else
			reports.Remove (me.guid);

		SaveGameManager.SaveReports(reports);
	}

	public bool IsMapReported(MapEntry me)
	{
		if (reports == null)
			return false;
		return reports.Contains(me.guid);
    }

	public void RefreshMapView()
	{
        Debug.Log("RefreshMapView");
		// The provider is assigned here, so the carousel reads from this panel from the first
		// refresh on.
		carousel.dataProvider = this;
		carousel.Refresh(-1);
	}
	#region RetrieveThumbnail

	// One thumbnail at a time; one on disk is read instead of fetched.
	private void ProcessThumbnailRetrievalList()
	{
		// A thumbnail already on disk is loaded in the same frame without taking the lock.
		if (loadThumbnail || thumbnailRetrievalQueue.Count == 0)
			return;
		MapEntry me = thumbnailRetrievalQueue.Dequeue();
		if (IsThumbnailCached(me))
			thumbnailCache[me.guid] = GetThumbnailTexture(me.guid);
		else
			RetrieveThumbnail(me.guid);
	}

	// One map at a time; one already downloaded is skipped.
	private void ProcessMapRetrievalList()
	{
		if (loadMap || mapRetrievalQueue.Count == 0)
			return;
		KeyValuePair<string, string> kvp = mapRetrievalQueue.Dequeue();
		// A map whose file already exists is dropped without a download; the next pair waits for
		// the following frame.
		if (!IsMapDownloaded(kvp.Value))
		{
			currentMapDownloading = kvp;
			RetrieveMap(kvp.Key, kvp.Value);
		}
	}

	// FILES

	private string GetThumbnailFile(string guid)
	{
		// Thumbnails are grouped by the first two characters of the guid, so a guid starting "ab"
		// lands in thumbnails/ab/; a guid shorter than two characters makes Substring throw. The
		// folder is created even when the caller only checks existence.
		string dir1 = guid.Substring(0, 2);
		string path = FileManager.GetMissionHeapDir() + "thumbnails/" + dir1 + "/";
		Directory.CreateDirectory(path);
		string missionFile = path + guid;
		return missionFile;
	}

	private bool IsThumbnailCached(MapEntry me)
	{
		return File.Exists(GetThumbnailFile(me.guid));
	}

	private byte[] GetThumbnailData(string guid)
	{
		// Any read failure, a missing file included, yields null instead of throwing.
		try
		{
			string missionFile = GetThumbnailFile(guid);
			return File.ReadAllBytes(missionFile);
		}
		catch (Exception)
		{
		}
		return null;
	}

	private Texture2D GetThumbnailTexture(string guid)
	{
		byte[] data = GetThumbnailData(guid);
		if (data != null)
		{
			// The 4x4 size is only a start; LoadImage resizes the texture to the decoded image.
			Texture2D tex = new Texture2D(4, 4);
			tex.LoadImage(data);
			return tex;
		}
		return null;
	}

	// INTERNET

	private void RetrieveThumbnail(string guid)
	{
		loadThumbnail = true;
		StartCoroutine(RetrieveThumbnailCo(guid));
	}

	IEnumerator RetrieveThumbnailCo(string guid)
	{
		// Start a download of the given URL
		string url = "http://games.example/particlefleet/queryMaps.php";
		WWWForm form = new WWWForm();
		form.AddField("query", "thumbnail");
		form.AddField("guid", guid);

		WWW www = new WWW(url, form);
		yield return www;
		try
		{
			// Any non-empty body is written to disk and then loaded back from the file, so cache
			// and disk hold the same image.
			byte[] data = www.bytes;
			if (data != null && data.Length > 0)
			{
				SaveThumbnail(guid, data);
				thumbnailCache[guid] = GetThumbnailTexture(guid);
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
		}
		// Cleared after errors too, so the queue keeps moving.
		loadThumbnail = false;
	}

	private void SaveThumbnail(string guid, byte[] data)
	{
		File.WriteAllBytes(GetThumbnailFile(guid), data);
	}
	#endregion

	#region RetrieveMap

	public bool IsMapQueued(string guid)
	{
		foreach (KeyValuePair<string, string> kvp in mapRetrievalQueue)
		{
			if (kvp.Key == guid)
				return true;
		}
		return false;
	}

	public bool IsMapCurrentlyDownloading(string guid)
	{
		// After a download ends currentMapDownloading is reset to its default, whose Key is null.
		return currentMapDownloading.Key == guid;
	}

	private void RetrieveMap(string guid, string id)
	{
		loadMap = true;
		StartCoroutine(RetrieveMapCo(guid, id));
	}

	IEnumerator RetrieveMapCo(string guid, string id)
	{
		// Start a download of the given URL
		string url = "http://games.example/particlefleet/queryMaps.php";
		WWWForm form = new WWWForm();
		form.AddField("query", "map");
		form.AddField("guid", guid);

		// Make sure Unity has downloaded the map data.
		WWW www = new WWW(url, form);
		yield return www;
		try
		{
			byte[] data = www.bytes;
			if (data != null && data.Length > 0)
			{
				SaveMap(id, data);
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
		}
		currentMapDownloading = new KeyValuePair<string, string>();
		loadMap = false;
	}

	// FILE FUNCTIONS

	private static string GetBaseMapFile(string id, bool suppressCreate = false)
	{
		int id_int = 0;
		int.TryParse(id, out id_int);
		// Integer division groups ids by hundreds: id "1234" gives 1200, so the file is
		// maps/1200/1234; an id that fails to parse counts as 0 and goes to maps/0/.
		int dir = id_int / 100 * 100;
		string path = FileManager.GetMissionHeapDir() +"maps/" + dir +"/";
		if (!suppressCreate)
		{
			Directory.CreateDirectory(path);
		}
		string missionFile = path + id;
		
		return missionFile;
	}
	private static string GetMapFile(string id)
	{
		return GetBaseMapFile(id)+".pf1";
	}
	/// <summary>
	/// Checks by numeric id, the same name RetrieveMapCo saves under.
	/// </summary>
	public static bool IsMapDownloaded(string id)
	{
		string missionFile = GetMapFile(id);
		return File.Exists(missionFile);
	}
	private void SaveMap(string id, byte[] data)
	{
		File.WriteAllBytes(GetMapFile(id), data);
	}

	private void ReportMap(string guid)
	{
		StartCoroutine(ReportMapCo(guid));
	}

	IEnumerator ReportMapCo(string guid)
	{
        Debug.Log("ReportMapCo");
		// Start a download of the given URL
		string url = "http://games.example/particlefleet/reportMap.php";
		// The report carries the guid, the stored reason, a hash of the local key and the player's
		// user and group names.
		WWWForm form = new WWWForm();
		form.AddField("guid", guid);
		form.AddField("reason", reportReason);
		form.AddField("key", SimpleMD5.Hash(FileManager.GetKey()));
		form.AddField("user", GameSettings.userName);
		form.AddField("group", GameSettings.groupName);

		WWW www = new WWW(url, form);
		yield return www;
		try
		{
			// The server reply is only logged.
			string response = www.text;
            Debug.Log(response);
		}
		catch (Exception e)
		{
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
		}
	}
	#endregion

	public void RetrieveMetadata()
    {
        if (!retrievingMetaData)
        {
            retrievingMetaData = true;
            StartCoroutine(RetrieveMetadataCo());
        }
	}

	IEnumerator RetrieveMetadataCo()
	{
        Debug.Log("RetrieveMetadataCo");
		// Start a download of the given URL
		string url = "http://games.example/particlefleet/simulacrumQuery.php";
		WWWForm form = new WWWForm();
		form.AddField("gameUID", "");

		WWW www = new WWW(url, form);
		yield return www;
		try
		{
			string response = www.text;

			// Loading into XmlDocument first, with external resolution off, makes a malformed
			// reply throw into the catch before it can overwrite the saved cache.
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(response);

			if (response.Length == 0)
			{
				illegitimateMessage = "Error retrieving Simulacrum maps";
			}
			else
			{
                // Only a reply that parsed is saved, so the fallback below reuses the last reply
                // that parsed.
                SaveGameManager.SaveSimulacrumOnlineCache(response);
				metaData = XDocument.Parse(response);
				GetMapListFromMetadata(metaData);
			}
		}
		catch (Exception e)
		{
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
            // failed to retrieve maps, try using cache
            Debug.Log("SimulacrumOnlineCache fallback to cached results.");
            // Network, parsing and list-building failures all end here and rebuild from the saved
            // reply; a second failure is only logged.
            string cachedData = SaveGameManager.LoadSimulacrumOnlineCache();
            if (cachedData != null && cachedData.Length > 0)
            {
                try 
                {
		            metaData = XDocument.Parse(cachedData);
		            GetMapListFromMetadata(metaData);
                }
		        catch (Exception ee)
		        {
			        Debug.Log(ee.Message);
			        Debug.Log(ee.StackTrace);
                }
            }
		}
		// Cleared on every path, so RetrieveMetadata can start again and Update hides the spinner.
		retrievingMetaData = false;
	}

	private void GetMapListFromMetadata(XDocument xdoc)
	{
        Debug.Log("GetMapListFromMetadata");
		mapList = new List<MapEntry>();
		IEnumerable<XElement> records = xdoc.Descendants("r");
		// Each r record supplies its fields from child elements; a missing child makes Value
		// throw, and a non-numeric i or t or bad Base64 in c throws inside the loop and ends the
		// rebuild.
		var cols = from rec in records
				   select new
				   {
					   id = rec.Element("i").Value,
					   title = rec.Element("n").Value,
					   code = rec.Element("c").Value,
					   ts = rec.Element("t").Value,
					   author = rec.Element("e").Value,
					   rat = rec.Element("a").Value,
					   num = rec.Element("m").Value,
				   };
		foreach (var col in cols)
		{
			MapEntry me = new MapEntry(int.Parse(col.id),
				col.title,
				Convert.FromBase64String(col.code),
				int.Parse(col.ts),
				col.author,
				col.rat,
				col.num);

			// if any filter requires favorites, need to pull them down if we haven't yet		
			if ((favoriteFilter) && (favorites == null))
				favorites = SaveGameManager.LoadFavorites();
				
			// hidden is always needed for hidden filter or MeetsFilterCriteria calculation
			if (hidden == null)
				hidden = SaveGameManager.LoadHidden();

			if (me.MeetsFilterCriteria(hidden, hiddenFilter, favorites, favoriteFilter, inprogressFilter, completedFilter, notPlayedFilter, textFilter, startNum, minRating, myRatingsFilter, minNumRatings))
				mapList.Add(me);
		}

		// Higher ratings come first and ties go to the higher id: ratings 4.5 and 3.0 give 4.5
		// first, and two maps rated 4.0 with ids 10 and 7 give 10 first.
		if (sortBy == 1)
			mapList.Sort((me1, me2) => me1.rating == me2.rating ? me2.id > me1.id ? 1 : me2.id == me1.id ? 0 : -1 : me2.rating > me1.rating ? 1 : -1);
		else if (sortBy == 4)
		{
			// A seed of 0 means none has been chosen yet, so the first random sort picks one.
			if (randomOrderSeed == 0)
				randomOrderSeed = System.Guid.NewGuid().GetHashCode();
			Shuffle(mapList);
		}
		// Reversal applies after whichever order was produced, including the record order when no
		// sort ran.
		if (reverseSort)
			mapList.Reverse();
		mapListDirty = true;

	}

	/// <summary>
	/// Fisher-Yates shuffle with a seeded Random: walking n down from Count, each step swaps slot n
	/// with a random slot from 0 to n. The same seed and list give the same order; lists of 0 or 1
	/// items stay as they are.
	/// </summary>
	public void Shuffle<T>(IList<T> list)
	{
		System.Random rng = new System.Random(randomOrderSeed);
		int n = list.Count;
		while (n > 1)
		{
			n--;
			int k = rng.Next(n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	/// <summary>
	/// Runs before each rebuild in ApplyFilters, and GameSettings.Write persists the copied values.
	/// </summary>
	private void SaveFilters()
	{
		GameSettings.ms_favoriteFilter = favoriteFilter;
		GameSettings.ms_inprogressFilter = inprogressFilter;
		GameSettings.ms_completedFilter = completedFilter;
		GameSettings.ms_notPlayedFilter = notPlayedFilter;
		GameSettings.ms_textFilter = textFilter;
		GameSettings.ms_startNum = startNum;
		GameSettings.ms_minRating = minRating;
		GameSettings.ms_myRatingsFilter = myRatingsFilter;
		GameSettings.ms_minNumRatings = minNumRatings;
		GameSettings.ms_sortBy = sortBy;
		GameSettings.ms_reverseSort = reverseSort;

		GameSettings.Write();
	}

    /// <summary>
    /// Inflates a whole GZip payload in memory and returns it decoded as text by StreamReader's
    /// default encoding.
    /// </summary>
    private string Decompress(byte[] gzip)
    {
        // Create a GZIP stream with decompression mode.
        // ... Then create a buffer and write into while reading from the GZIP stream.
        MemoryStream ms = new MemoryStream(gzip);
        GZipInputStream compressedzipStream = new GZipInputStream(ms);
        StreamReader decompressionReader = new StreamReader(compressedzipStream);
        string s = decompressionReader.ReadToEnd();
        return s;
    }	

	public class MapEntry
	{
		public int id;
		public int ts;
		public string guid;
		public string author;
		public string title;
		public float rating;
		public int numRatings;
		public byte[] code;

		public MapEntry(int id,
						string title,
						byte[] code,
						int ts,
						string author,
						string rating,
						string numRatings)
		{
			this.id = id;
			this.ts = ts;
			this.code = code;
			// The guid comes from the code bytes, so identical code yields the same guid whatever
			// the id; favorites, hidden, reports, thumbnails and completion stats all key on it.
			this.guid = ProceduralMap.CalculateMissionGUID(code);
			this.author = author;
			this.title = title;
			// Rating or count strings that fail to parse become 0.
			if (!float.TryParse(rating, out this.rating))
				this.rating = 0;
			if (!int.TryParse(numRatings, out this.numRatings))
				this.numRatings = 0;
		}

		private bool MatchesText(string t)
		{
			// A colon after the first character makes a field query: "author" needs an exact,
			// trimmed, case-insensitive name, and "title" a substring; only the text between the
			// first and second colon is used. Other prefixes, or a leading colon, fall through to
			// a substring test of the whole term.
			if (t.IndexOf(":") > 0)
			{
				string[] split = t.Split(':');
				string prefs = split[0].ToUpper();
				if (prefs == "AUTHOR")
				{
					return author.Trim().ToUpper() == split[1].Trim().ToUpper();
				}
				else if (prefs == "TITLE")
				{
					return title.IndexOf(split[1].Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
				}
			}
			return author.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0 || title.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private bool MatchesTextFilter(string textFilter)
		{
			if (textFilter == null || textFilter == string.Empty)
				return true;

			// A filter starting with lowercase "author:" stays one term, so names with spaces
			// match. Anything else splits on single spaces and every word must match; empty pieces
			// from double spaces match everything, as IndexOf of an empty string returns 0.
			if (textFilter.StartsWith("author:"))
			{
				if (!MatchesText(textFilter))
					return false;
			}
			else
			{
				string[] t = textFilter.Split(' ');
				for (int i = 0; i < t.Length; i++)
				{
					if (!MatchesText(t[i]))
						return false;
				}
			}
			return true;
		}

		public bool MeetsFilterCriteria(HashSet<string> hidden, bool hiddenFilter, HashSet<string> favorites, bool favoriteFilter, bool inprogressFilter, bool completedFilter, bool notPlayedFilter, string textFilter, string startNum, string minRating, bool myRatingsFilter, string minNumRatings)
		{
			bool hiddenFilterSuccess = false;
			if (hiddenFilter)
				hiddenFilterSuccess = hidden.Contains(guid);
			else
				hiddenFilterSuccess = !hidden.Contains(guid);
			
			// favorites is read only when this filter is on, which is when GetMapListFromMetadata
			// loads it.
			bool favoriteFilterSuccess = (!favoriteFilter || (favoriteFilter && favorites.Contains(guid)));

			bool textFilterSuccess = MatchesTextFilter(textFilter);

			bool completionFilterSuccess = false;
			bool inprogress = false;
			// In progress means stats exist but the mission is incomplete; not played means
			// neither. With none of the three toggles on every map passes, and with several on a
			// map passes if it fits any.
			if (inprogressFilter || notPlayedFilter)
			{
				inprogress = !MissionCompletionStats.IsMissionComplete(guid) && (MissionCompletionStats.GetData(guid) != null);
			}
			bool inProgressAndFilterSuccess = inprogressFilter ? inprogress : false;
			bool completedAndFilterSuccess = completedFilter ? MissionCompletionStats.IsMissionComplete(guid) : false;
			bool notPlayedAndFilterSuccess = notPlayedFilter ? !(inprogress || MissionCompletionStats.IsMissionComplete(guid)) : false;
			if (!inprogressFilter && !completedFilter && !notPlayedFilter)
				completionFilterSuccess = true;
			else
				completionFilterSuccess = (inProgressAndFilterSuccess || completedAndFilterSuccess || notPlayedAndFilterSuccess);

			int startNum_int;
			// An empty or non-numeric start number becomes int.MaxValue, so every id passes; "500"
			// keeps ids up to 500.
			if (!int.TryParse(startNum, out startNum_int))
				startNum_int = int.MaxValue;
			bool idFilterSuccess = (startNum_int >= id);

			float minRating_float;
			if (!float.TryParse(minRating, out minRating_float))
				minRating_float = 0;

			float minNumRatings_float;
			if (!float.TryParse(minNumRatings, out minNumRatings_float))
				minNumRatings_float = 0;
			
			bool ratingsFilterSuccess = true;
			// With my-ratings on, the player's own rating is compared instead; a map without stats
			// counts as -1 and fails even a minimum of 0.
			if (myRatingsFilter)
			{
				float myRating = -1;
				MissionCompletionStats.MissionCompletionData d = MissionCompletionStats.GetData(guid);
				if (d != null)
					myRating = d.rating;
				ratingsFilterSuccess = myRating >= minRating_float;
			}
			else
				ratingsFilterSuccess = this.rating >= minRating_float;

			bool numRatingsFilterSuccess = this.numRatings >= minNumRatings_float;

			return hiddenFilterSuccess &&
				favoriteFilterSuccess &&
				completionFilterSuccess &&
				textFilterSuccess &&
				idFilterSuccess &&
				ratingsFilterSuccess &&
				numRatingsFilterSuccess;
		}
	}
}
