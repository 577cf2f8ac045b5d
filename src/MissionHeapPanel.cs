/*
 * Browses a remote catalogue of user maps: it fetches a gzip-compressed XML map list, turns each
 * record into a MapEntry, keeps the ones that pass the filter controls, sorts them and shows one
 * page at a time in either a grid or a carousel. Filter and sort state lives in the UI toggles and
 * input fields behind wrapper properties, and is copied from GameSettings on Show and back to it
 * when filters are applied. Rebuilding the list only sets mapListDirty, and Update redraws the
 * page on the next frame. Thumbnails and map files go through two queues that Update drains, with
 * at most one download of each kind running, and the results are cached on disk under the mission
 * heap directory.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ICSharpCode.SharpZipLib.GZip;

public class MissionHeapPanel : MonoBehaviour, ICarouselPanelDataProvider 
{
	/// <summary>
	/// Decoded thumbnails keyed by map guid. A value can be null when the stored file could not be
	/// read; because the key then exists, the refresh methods do not queue that map again.
	/// </summary>
	private Dictionary<string, Texture2D> thumbnailCache = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Maps waiting for a thumbnail. Update takes at most one per frame, and every enqueue checks
	/// Contains first, so a map is never queued twice.
	/// </summary>
	private Queue<MapEntry> thumbnailRetrievalQueue = new Queue<MapEntry>();
	/// <summary>
	/// Pending map downloads as (guid, id string): the guid is sent to the server and the id names
	/// the local file.
	/// </summary>
	private Queue<KeyValuePair<string, string>> mapRetrievalQueue = new Queue<KeyValuePair<string, string>>();
	/// <summary>
	/// True while a thumbnail download coroutine runs; the queue starts no new download until it is
	/// cleared.
	/// </summary>
	private bool loadThumbnail = false;
	/// <summary>
	/// True while a map download coroutine runs; the map queue waits on it the same way.
	/// </summary>
	private bool loadMap = false;
	/// <summary>
	/// Entry being downloaded. It is reset to the default pair (null Key) when the download ends,
	/// and IsMapCurrentlyDownloading relies on that reset.
	/// </summary>
	private KeyValuePair<string, string> currentMapDownloading;

	/// <summary>
	/// Last parsed map list. Filter and sort changes rebuild from it without a new request; it is
	/// null until the first successful fetch, and both apply methods do nothing while it is null.
	/// </summary>
	private XDocument metaData;
	/// <summary>
	/// Filtered and sorted entries for display. Null before the first fetch, which the page count
	/// and panel data methods treat as an empty list.
	/// </summary>
	private List<MapEntry> mapList;
	private bool mapListDirty = false; //true if we need to update the carouse because the filter changed.

	/// <summary>
	/// One map record from the metadata, together with the filter tests that decide whether it is
	/// listed.
	/// </summary>
	public class MapEntry
	{
		public int id;
		public int ts;
		public string guid;
		public string author;
		public string title;
		public int width;
		public int height;
		public string desc;
		public int downloads;
		public int scores;
		public int mediantime;
		public float rating;
		public int numRatings;
		public string topic;
		public int tnSize;
		public int mapSize;
		/// <summary>
		/// The first eleven values come in already converted by the caller. Rating, number of
		/// ratings, thumbnail size and map size come in as raw strings and fall back to 0 when they
		/// don't parse, so a record with "" or "abc" in those fields still loads.
		/// </summary>
		public MapEntry(int id, int ts, string guid, string author, string title, int width, int height, string desc, int downloads, int scores, int mediantime, string rating, string numRatings, string topic, string tnSize, string mapSize){
			this.id = id;
			this.ts = ts;
			this.guid = guid;
			this.author = author;
			this.title = title;
			this.width = width;
			this.height = height;
			this.desc = desc;
			this.downloads = downloads;
			this.scores = scores;
			this.mediantime = mediantime;
			if (!float.TryParse(rating, out this.rating)) this.rating = 0;
			if (!int.TryParse(numRatings, out this.numRatings)) this.numRatings = 0;
			this.topic = topic;
			if (!int.TryParse(tnSize, out this.tnSize)) this.tnSize = 0;
			if (!int.TryParse(mapSize, out this.mapSize)) this.mapSize = 0;
		}

		/// <summary>
		/// Tests one search term. A term with a colon after its first character is split on colons
		/// and only the text right after the first colon is used: AUTHOR needs the whole trimmed
		/// author name to be equal ignoring case, TAG looks for "#" plus the text in the
		/// description, and DESC searches only the description. An unknown prefix, or a colon at
		/// position 0, falls through to a case-insensitive substring search of description, author
		/// and title with the whole term. Example: "tag:rush" matches a description containing
		/// "#Rush".
		/// </summary>
		bool MatchesText(string t){
			if (t.IndexOf(":") > 0){
				string[] x = t.Split(':');
				string f = x[0].ToUpper();
				if(f=="AUTHOR") {
					return author.Trim().ToUpper() == x[1].Trim().ToUpper();
				}
				if (f == "TAG") {
					return (desc.IndexOf("#"+x[1], System.StringComparison.OrdinalIgnoreCase) >= 0);
				}
				if (f == "TITLE") {
					// The search uses the text after the prefix, so "title:foo" matches a title
					// that contains "foo".
					return (title.IndexOf(x[1], System.StringComparison.OrdinalIgnoreCase) >= 0);
				}
				if (f == "DESC") {
					return (desc.IndexOf(x[1], System.StringComparison.OrdinalIgnoreCase) >= 0);
				}
			}
			return (desc.IndexOf(t, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
			        author.IndexOf(t, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
			        title.IndexOf(t, System.StringComparison.OrdinalIgnoreCase) >= 0);
		}

		/// <summary>
		/// An empty or null filter passes. A filter that starts with lowercase "author:" is tested
		/// as one term, so an author name with spaces stays whole. Any other filter is split on
		/// single spaces and every word must match, so "red fleet" needs both words somewhere. Two
		/// spaces in a row give an empty word, which matches any entry because IndexOf of ""
		/// returns 0.
		/// </summary>
		bool MatchesTextFilter(string textFilter){
			if (textFilter == null || textFilter == string.Empty) return true;

			//check the entire filter first, will facilitate searching for things with multiple words in quotes
			if (textFilter.StartsWith("author:")){
				if (!MatchesText(textFilter)) return false;
			}
			else {
				string[] words = textFilter.Split(' ');
				foreach (string word in words ){
					if (!MatchesText(word)) return false;
				}
			}

			return true;
		}
		
		/// <summary>
		/// A map size of 512 or less counts as a sim map. A size that failed to parse is 0, so it
		/// also counts as one.
		/// </summary>
		public bool IsSimMap(){
			return (mapSize <= 512);
		}

		/// <summary>
		/// All tests are combined with AND. The text fields parse leniently: an unparsable start
		/// number means no upper id limit, width and height default to the range 0..9999, and
		/// minimum rating and minimum number of ratings default to 0. hidden must not be null;
		/// favorites is read only when favoriteFilter is on. The three completion toggles are ORed
		/// with one another.
		/// </summary>
		public bool MeetsFilterCriteria(HashSet<string> hidden,
		                                bool hiddenFilter,
		                                HashSet<string> favorites, 
		                                bool favoriteFilter,
		                                bool inprogressFilter, 
		                                bool completedFilter, 
		                                bool notPlayedFilter, 
		                                bool downloadedFilter, 
		                                string textFilter, 
		                                string startNum, 
		                                string minWidth, 
		                                string maxWidth, 
		                                string minHeight, 
		                                string maxHeight,
		                                string minRating,
		                                bool myRatingsFilter,
		                                string minNumRatings,
		                                bool mapTypeSim,
                                        bool mapTypeCustom){
			//hidden filter
			bool h;
			// With view-hidden on, only hidden maps pass; with it off, only the others pass, so
			// one list never mixes the two.
			if (hiddenFilter){
				h = hidden.Contains(guid);
			}
			else {
				h = !hidden.Contains(guid);
			}

			//favorites filter
			bool fav = (!favoriteFilter || 
			            (favoriteFilter && favorites.Contains(guid)));

			//text filter
			bool text = MatchesTextFilter(textFilter);

			//completion status filter
			bool completed = false;
			bool inprogress = false;
			bool notPlayed = false;
			// In progress means completion data exists but the mission is not complete. It is
			// computed only when a toggle needs it, because not-played is derived from it.
			if (inprogressFilter || notPlayedFilter){
				inprogress = !MissionCompletionStats.IsMissionComplete(guid) && MissionCompletionStats.GetData(guid) != null;
			}
			bool ipf = (inprogressFilter ? inprogress : false);
			bool cf = (completedFilter ? MissionCompletionStats.IsMissionComplete(guid) : false);
			// Not played means neither in progress nor complete. Example: a map with stats data
			// that is not complete is in progress, so it fails not-played.
			bool npf = (notPlayedFilter ? !(inprogress || MissionCompletionStats.IsMissionComplete(guid)) : false);

			//downloaded filter
			bool dl = (downloadedFilter ? IsMapDownloaded( id.ToString() ) : true);

			//map type filter
			bool isSimMap = IsSimMap();
			// With no map type ticked, both are treated as ticked, so unticking both doesn't empty
			// the list. Only the parameters change; the toggles keep their state.
			if (!mapTypeSim && !mapTypeCustom) {
				mapTypeSim = true;
				mapTypeCustom = true;
			}
			// A type flag that is off excludes only maps of that type. With only sim ticked,
			// mapTypeCustomF is false for a map above 512.
			bool mapTypeSimF = mapTypeSim ? true : !isSimMap;
			bool mapTypeCustomF = mapTypeCustom ? true : isSimMap;

			//completion filter final
			if (!inprogressFilter && !completedFilter && !notPlayedFilter){
				completed = true;
			}
			else completed = (ipf || cf || npf);

			//start number filter
			int num;
			// The start number is an upper bound on id. "500" keeps maps with id up to 500; a
			// blank or non-numeric value keeps all of them.
			if (!int.TryParse(startNum, out num)) num = int.MaxValue;

			//min and max width filter
			int minw;
			if (!int.TryParse(minWidth, out minw)) minw = 0;
			int maxw;
			if (!int.TryParse(maxWidth, out maxw)) maxw = 9999;
			
			//min and max height filter
			int minh;
			if (!int.TryParse(minHeight, out minh)) minh = 0;
			int maxh;
			if (!int.TryParse(maxHeight, out maxh)) maxh = 9999;

			bool s = (num >= this.id);
			bool w = (this.width >= minw && this.width <= maxw);
			bool hit = (this.height >= minh && this.height <= maxh);

			//rating
			float mr;
			if (!float.TryParse(minRating, out mr)) mr = 0;

			//minimum number of ratings
			float nr;
			// Parsed as a float, so "2.5" in effect requires at least 3 ratings.
			if (!float.TryParse(minNumRatings, out nr)) nr = 0;

			//my ratings filter
			bool mrFiltered = true;
			// With my-ratings on, the minimum applies to the player's own rating from the
			// completion stats. A map with no stats gets -1, so it fails even at the default
			// minimum of 0. Example: with minimum "3", own rating 4 passes and no stats fails.
			// With the toggle off, the catalogue rating is used.
			if (myRatingsFilter){
				float r = -1;
				MissionCompletionStats.MissionCompletionData mcsFilter = MissionCompletionStats.GetData(guid);
				if (mcsFilter != null) r = mcsFilter.rating;
				mrFiltered = r >= mr;
			}
			else {
				mrFiltered = this.rating >= mr;
			}

			//range check
			bool rng = (this.numRatings >= nr);

			return mapTypeSimF && mapTypeCustomF && h && fav && completed && dl && text && s && w && hit && mrFiltered && rng;
		}
	}

	public MainMenu mainMenu;
	public Carousel carousel;
	public GameObject gridMissionHeapBoxPrefab;
	public GameObject exchangeSpinnerPanelPrefab;
	public StoryPanelSpinner pannelSpinner;
	public RectTransform boxContainer;

	public MissionHeapFilters missionHeapFilters;
	public MissionHeapMapTypes missionHeapMapTypes;
	public MissionHeapSort missionHeapSort;
	private HashSet<string> hidden;
	private HashSet<string> favorites;
	private HashSet<string> reports;

	public GameObject gridViewerPanel;
	public GridMissionHeapDetailPanel gridMissionHeapDetailPanel;
	public GridMissionHeapTimesPanel gridMissionHeapTimesPanel;
	public GridMissionHeapReportPanel gridMissionHeapReportPanel;

	public GameObject navGO;
	public Button newestMissionsButton;
	public Button newerJumpMissionsButton;
	public Button newerMissionsButton;
	public Button olderMissionsButton;
	public Button olderJumpMissionsButton;
	public Button oldestMissionsButton;
	public Text pageText;
	public GameObject loadingText;
	
	/// <summary>
	/// Entries per page in carousel mode; the grid works out its own count from the layout.
	/// </summary>
	private int PAGESIZE = 20;
	private int _currentPage;
	/// <summary>
	/// Setting the page also shows or hides the newer buttons (hidden on page 0) and the older
	/// buttons (hidden on the last page or when there are no pages), and writes a 1-based
	/// "page/count" label. It doesn't clamp or redraw. Example: 45 carousel entries at 20 per page
	/// give 3 pages; page index 2 shows "3/3" and hides the older buttons.
	/// </summary>
	public int currentPage {
		get{
			return _currentPage;
		}
		set{
			_currentPage = value;

			//enable/disable nav buttons
			if (currentPage == 0){
				if (newestMissionsButton.gameObject.activeSelf) newestMissionsButton.gameObject.SetActive(false);
				if (newerJumpMissionsButton.gameObject.activeSelf) newerJumpMissionsButton.gameObject.SetActive(false);
				if (newerMissionsButton.gameObject.activeSelf) newerMissionsButton.gameObject.SetActive(false);
			}
			else {
				if (!newestMissionsButton.gameObject.activeSelf) newestMissionsButton.gameObject.SetActive(true);
				if (!newerJumpMissionsButton.gameObject.activeSelf) newerJumpMissionsButton.gameObject.SetActive(true);
				if (!newerMissionsButton.gameObject.activeSelf) newerMissionsButton.gameObject.SetActive(true);
			}

			int pageCnt = 0;
			if (carousel == null){
				int numX, numY;
				float boxWidth, boxHeight;
				GetPageMetrics(out numX, out numY, out boxWidth, out boxHeight, out pageCnt);
			}
			else {
				pageCnt = GetPageCount();
			}

			if (currentPage >= pageCnt-1){
				if (oldestMissionsButton.gameObject.activeSelf) oldestMissionsButton.gameObject.SetActive(false);
				if (olderJumpMissionsButton.gameObject.activeSelf)olderJumpMissionsButton.gameObject.SetActive(false);
				if (olderMissionsButton.gameObject.activeSelf) olderMissionsButton.gameObject.SetActive(false);
			}
			else {
				if (!oldestMissionsButton.gameObject.activeSelf) oldestMissionsButton.gameObject.SetActive(true);
				if (!olderJumpMissionsButton.gameObject.activeSelf) olderJumpMissionsButton.gameObject.SetActive(true);
				if (!olderMissionsButton.gameObject.activeSelf) olderMissionsButton.gameObject.SetActive(true);
			}

			if (pageCnt == 0) pageText.text = string.Empty;
			else pageText.text = (currentPage+1).ToString() + "/" + pageCnt.ToString();
		}
	}

	/// <summary>
	/// These properties read and write the filter controls directly, so the controls hold the only
	/// live copy; GameSettings is synced from them on Show and to them in SaveFilters.
	/// </summary>
	bool favoriteFilter {
		get{return missionHeapFilters.favoritesToggle.isOn;}
		set{missionHeapFilters.favoritesToggle.isOn = value;}
	}
	bool inprogressFilter {
		get{return missionHeapFilters.inProgressToggle.isOn;}
		set{missionHeapFilters.inProgressToggle.isOn = value;}
	}
	bool completedFilter {
		get{return missionHeapFilters.completedToggle.isOn;}
		set{missionHeapFilters.completedToggle.isOn = value;}
	}
	bool notPlayedFilter {
		get{return missionHeapFilters.notPlayedToggle.isOn;}
		set{missionHeapFilters.notPlayedToggle.isOn = value;}
	}
	bool downloadedFilter {
		get{return missionHeapFilters.downloadedToggle.isOn;}
		set{missionHeapFilters.downloadedToggle.isOn = value;}
	}
	string textFilter {
		get{return missionHeapFilters.textInput.text;}
		set{missionHeapFilters.textInput.text = value;}
	}
	string startNum {
		get{return missionHeapFilters.startNumInput.text;}
		set{missionHeapFilters.startNumInput.text = value;}
	}
	string minWidth {
		get{return missionHeapFilters.minWidthInput.text;}
		set{missionHeapFilters.minWidthInput.text = value;}
	}
	string maxWidth {
		get{return missionHeapFilters.maxWidthInput.text;}
		set{missionHeapFilters.maxWidthInput.text = value;}
	}
	string minHeight {
		get{return missionHeapFilters.minHeightInput.text;}
		set{missionHeapFilters.minHeightInput.text = value;}
	}
	string maxHeight {
		get{return missionHeapFilters.maxHeightInput.text;}
		set{missionHeapFilters.maxHeightInput.text = value;}
	}
	string minRating {
		get{return missionHeapFilters.minRatingInput.text;}
		set{missionHeapFilters.minRatingInput.text = value;}
	}
	bool myRatingsFilter {
		get{return missionHeapFilters.myRatingsToggle.isOn;}
		set{missionHeapFilters.myRatingsToggle.isOn = value;}
	}
	string minNumRatings {
		get{return missionHeapFilters.numRatingsInput.text;}
		set{missionHeapFilters.numRatingsInput.text = value;}
	}
	bool hiddenFilter {
		get{return missionHeapFilters.viewHiddenToggle.isOn;}
		set{missionHeapFilters.viewHiddenToggle.isOn = value;}
	}

	bool mapTypeSim {
		get{return missionHeapMapTypes.simToggle.isOn;}
		set{missionHeapMapTypes.simToggle.isOn = value;}
	}
	bool mapTypeCustom {
		get{return missionHeapMapTypes.customToggle.isOn;}
		set{missionHeapMapTypes.customToggle.isOn = value;}
	}

	/// <summary>
	/// The first checked toggle wins, in the order newest, rating, plays, size, random, median
	/// time; with none checked the result is 0. The setter only switches on the matching toggle and
	/// ignores values outside 0..5.
	/// </summary>
	int sortBy 
	{
		get{
			if (missionHeapSort.newestToggle.isOn) return 0;
			if (missionHeapSort.ratingToggle.isOn) return 1;
			if (missionHeapSort.playsToggle.isOn) return 2;
			if (missionHeapSort.sizeToggle.isOn) return 3;
			if (missionHeapSort.randomToggle.isOn) return 4;
			if (missionHeapSort.medianTimeToggle.isOn) return 5;
			return 0;
		}
		set{
			switch (value){
				case 0: missionHeapSort.newestToggle.isOn = true; break;
				case 1: missionHeapSort.ratingToggle.isOn = true; break;
				case 2: missionHeapSort.playsToggle.isOn = true; break;
				case 3: missionHeapSort.sizeToggle.isOn = true; break;
				case 4: missionHeapSort.randomToggle.isOn = true; break;
				case 5: missionHeapSort.medianTimeToggle.isOn = true; break;
				default: break;
			}
		}
	}
	bool reverseSort
	{
		get{return missionHeapSort.reverseToggle.isOn;}
		set{missionHeapSort.reverseToggle.isOn = value;}
	}

	bool retrievingMetaData = false;


	/// <summary>
	/// Data callbacks for the carousel. An index out of range or a missing list gives null or 0
	/// instead of throwing.
	/// </summary>
	public object GetPanelData(int i){
		if (mapList == null) return null;
		if (i < 0 || i >= mapList.Count) return null;
		return mapList[i];
	}
	public int GetPanelDataCount(){
		if (mapList == null) return 0;
		return mapList.Count;
	}

	public bool IsFavorite(MapEntry me){
		if (favorites == null) return false;
		return favorites.Contains(me.guid);
	}

	/// <summary>
	/// get the thumbnail from the cache, or place it in the thumbnail retrieval queue
	/// </summary>
	/// <returns>The thumbnail.</returns>
	/// <param name="me">Me.</param>
	/// <param name="retrieveIfNotFound">If set to <c>true</c> retrieve if not found.</param>
	public Texture2D GetThumbnailCache(MapEntry me, bool retrieveIfNotFound = false){
		//cache first
		Texture2D result = null;
		// Returns null when the thumbnail is absent. It queues a retrieval only when asked to and
		// when the map is not already queued; a cached null value counts as found.
		bool found = thumbnailCache.TryGetValue(me.guid, out result);
		if (retrieveIfNotFound && !found && !thumbnailRetrievalQueue.Contains(me)) {
			thumbnailRetrievalQueue.Enqueue(me);
		}
		return result;
	}

	/// <summary>
	/// get the width, height, num x, num y, and page count for our grid view
	/// </summary>
	/// <param name="numX">Number x.</param>
	/// <param name="numY">Number y.</param>
	/// <param name="boxWidth">Box width.</param>
	/// <param name="boxHeight">Box height.</param>
	/// <param name="pageCount">Page count.</param>
	private void GetPageMetrics(out int numX, out int numY, out float boxWidth, out float boxHeight, out int pageCount){
		// Columns and rows are floored from the available space. Example: a width of 1010 minus 10
		// gives 1000, and with cell 180 plus spacing 20 that makes 5 columns; a height of 620 with
		// cell 280 plus 20 makes 2 rows, so 10 per page.
		GridLayoutGroup glg = boxContainer.GetComponent<GridLayoutGroup>();
		Vector2 cs = glg.cellSize;
		Vector2 spacing = glg.spacing;
		float w = rectTransform.GetWidth() - 10;
		float h = boxContainer.GetHeight();
		boxWidth = cs.x + spacing.x;
		boxHeight = cs.y + spacing.y;
		numX = (int)(w / boxWidth);
		numY = (int)(h / boxHeight);
		int numPerPage = numX * numY;
		if (mapList == null) pageCount = 0;
		else{
			// Ceiling division: 45 maps at 10 per page give 4 + 1 = 5 pages.
			pageCount = ((int)(mapList.Count / numPerPage) + (mapList.Count % numPerPage == 0 ? 0 : 1));
		}
	}
	/// <summary>
	/// get the page count for carousel display
	/// </summary>
	/// <returns>The page count.</returns>
	private int GetPageCount(){
		if (mapList == null) return 0;
		else {
			return ((int)(mapList.Count / PAGESIZE) + (mapList.Count % PAGESIZE == 0 ? 0 : 1));
		}
	}

	#region monobehaviour methods

	RectTransform rectTransform; //our rect transform, will be used to calculate page size
	void Awake(){
		rectTransform = this.GetComponent<RectTransform>();
	}

	int exchangePanelIDToReturnTo;
	/// <summary>
	/// Captured before Show so the view can reopen at the map the player came from; the refresh
	/// methods reset it to 0 once they have a list to search.
	/// </summary>
	void OnEnable(){
		exchangePanelIDToReturnTo = GameSettings.exchangePanel;
		this.Show(true);
	}

	/// <summary>
	/// Starting at -1 makes the first grid-mode Update see a change and lay out the page.
	/// </summary>
	float lastContainerWidth = -1;
	float lastContainerHeight = -1;
	/// <summary>
	/// Runs the two download queues each frame, keeps the loading indicator in line with
	/// retrievingMetaData, and redraws when the list was rebuilt or the grid's size changed.
	/// </summary>
	void Update(){
		ProcessThumbnailRetrievalList();
		ProcessMapRetrievalList();

		if (loadingText.activeSelf != retrievingMetaData) loadingText.SetActive(retrievingMetaData);

		//the grid's page size follows the panel's size, so a resize lays the page out again
		if (carousel == null && (rectTransform.GetWidth() != lastContainerWidth || boxContainer.GetHeight() != lastContainerHeight)){
			lastContainerWidth = rectTransform.GetWidth();
			lastContainerHeight = boxContainer.GetHeight();
			mapListDirty = true;
		}

		if (mapListDirty){
			mapListDirty = false;
			// Assigning the page to itself runs the setter, so the nav buttons and label match the
			// new list length before the page is drawn.
			currentPage = currentPage; //refresh the nav buttons and page count for the new list
			RefreshMapView();
		}
	}

	#endregion

	#region ui implementation
	public void PlayMission(MapEntry me){
		LoadingScreen.LoadGame(GetMapFile(me.id.ToString()), false, false, GameSpace.CATEGORY.HEAP, me.id);
	}
	
	/// <summary>
	/// The same map may be queued more than once; maps already on disk are skipped when they are
	/// dequeued.
	/// </summary>
	public void DownloadMap(MapEntry me){
		mapRetrievalQueue.Enqueue(new KeyValuePair<string, string>(me.guid, me.id.ToString()));
	}
	
	/// <summary>
	/// The detail, times and report views and the grid viewer are shown one at a time: each of
	/// these methods hides the other three.
	/// </summary>
	public void ShowDetail(MapEntry me){
		gridViewerPanel.SetActive(false);
		gridMissionHeapTimesPanel.Hide();
		gridMissionHeapReportPanel.Hide();
		gridMissionHeapDetailPanel.Show(me);
	}
	
	public void ShowTimes(MapEntry me){
		gridViewerPanel.SetActive(false);
		gridMissionHeapDetailPanel.Hide();
		gridMissionHeapReportPanel.Hide();
		gridMissionHeapTimesPanel.Show(me);
	}
	
	public void ShowReport(MapEntry me){
		gridViewerPanel.SetActive(false);
		gridMissionHeapDetailPanel.Hide();
		gridMissionHeapTimesPanel.Hide();
		gridMissionHeapReportPanel.Show(me);
	}
	
	public void ShowViewer(){
		gridViewerPanel.SetActive(true);
		gridMissionHeapDetailPanel.Hide();
		gridMissionHeapTimesPanel.Hide();
		gridMissionHeapReportPanel.Hide();
	}


	#endregion

	public void OnOlderMissionsClick(int amt){
		int numX, numY;
		float boxWidth, boxHeight;
		int pageCount;
		GetPageMetrics(out numX, out numY, out boxWidth, out boxHeight, out pageCount);
		int numPerPage = numX * numY;
		int tempPage = currentPage;
		tempPage += amt;
		// Clamps to the last page index. Example: on page 3 of 5 pages with amt 10, 13 becomes 4.
		if (tempPage >= pageCount) tempPage = pageCount-1;
		currentPage = tempPage;
		RefreshMapView();
	}
	
	public void OnNewerMissionsClick(int amt){
		int tempPage = currentPage;
		tempPage -= amt;
		if (tempPage < 0) tempPage = 0;
		currentPage = tempPage;
		RefreshMapView();
	}

	/// <summary>
	/// Saves the filters to settings, then rebuilds from the cached metaData without a network
	/// request and returns to the first page; Update redraws because the rebuild sets mapListDirty.
	/// </summary>
	public void ApplyFilters(){
		if (metaData == null) return;
		SaveFilters();
		GetMapListFromMetadata(metaData);
		currentPage = 0;
	}

	/// <summary>
	/// The map type toggles are saved separately because SaveFilters leaves them out.
	/// </summary>
	public void ApplyMapTypeFilter(){
		if (metaData == null) return;
		SaveMapTypeFilter();
		GetMapListFromMetadata(metaData);
		currentPage = 0;
	}

	/// <summary>
	/// 0 means no random seed has been chosen yet.
	/// </summary>
	int randomOrderSeed = 0;
	/// <summary>
	/// A new seed on each click gives a new order; ApplyFilters then stores sortBy 4 in settings.
	/// </summary>
	public void RandomSort(){
		randomOrderSeed = System.Guid.NewGuid().GetHashCode();
		sortBy = 4;
		ApplyFilters();
	}
	
	/// <summary>
	/// Loads the set on first use and saves the whole set on each change. The list is not rebuilt,
	/// unlike in HideMap.
	/// </summary>
	public void SetFavorite(MapEntry me, bool val){
		if (favorites == null) {
			favorites = SaveGameManager.LoadFavorites();
		}
		if (val) favorites.Add(me.guid);
		else {
			favorites.Remove(me.guid);
		}
		SaveGameManager.SaveFavorites(favorites);
	}
	
	/// <summary>
	/// Rebuilds the list because the map now drops out of the current view, or shows up in it when
	/// view-hidden is on.
	/// </summary>
	public void HideMap(MapEntry me, bool val){
		if (hidden == null) {
			hidden = SaveGameManager.LoadHidden();
		}
		if (val) hidden.Add(me.guid);
		else {
			hidden.Remove(me.guid);
		}
		SaveGameManager.SaveHidden(hidden);
		//we hid something from view, so update the map list
		GetMapListFromMetadata(metaData);
	}

	public bool IsMapHidden(MapEntry me){
		if (hidden == null) return false;
		return hidden.Contains(me.guid);
	}

	/// <summary>
	/// Reason for the report being sent; ReportMapCo reads it when it builds its form.
	/// </summary>
	private string reportReason;
	/// <summary>
	/// The local report set is saved in both cases, but only a new report contacts the server.
	/// StartCoroutine runs ReportMapCo up to its first yield at once, so its form picks up this
	/// call's reason before the method returns.
	/// </summary>
	public void ReportMap(MapEntry me, bool val, string reportReason){
		Debug.Log("ReportMap: "+me.guid+" "+val+" "+reportReason);
		this.reportReason = reportReason;
		if (reports == null) {
			reports = SaveGameManager.LoadReports();
		}
		if (val){
			reports.Add(me.guid);
			ReportMap(me.guid);
		}
		else {
			reports.Remove(me.guid);
		}
		SaveGameManager.SaveReports(reports);
	}
	
	public bool IsMapReported(MapEntry me){
		if (reports == null) return false;
		return reports.Contains(me.guid);
	}

	public void RefreshMapView(){
		if (carousel == null) RefreshMapViewGrid();
		else RefreshMapViewCarousel();
	}

	public void RefreshMapViewCarousel(){
		int defaultPanel = 0;
		// Passes the map id itself, not its list position, as the default panel, or 0 when no
		// entry matches. The id is cleared only once a list exists, so a refresh before the fetch
		// keeps it.
		if (exchangePanelIDToReturnTo != 0){
			//find the panel that exchangePanelIDToReturnTo corresponds to
			if (mapList != null){
				foreach(MapEntry me in mapList){
					if (me.id == exchangePanelIDToReturnTo){
						defaultPanel = exchangePanelIDToReturnTo;
						break;
					}
				}
				exchangePanelIDToReturnTo = 0;
			}
		}
		// Reassigned on every refresh so the carousel reads its pages through GetPanelData and
		// GetPanelDataCount.
		carousel.dataProvider = this;
		carousel.Refresh(defaultPanel);
	}

	/// <summary>
	/// Spinner layout: fixed PAGESIZE pages, one spinner panel per entry, starting at the first
	/// panel.
	/// </summary>
	public void RefreshMapViewOLD2(){
		if (mapList == null) return;

		//number of maps per page
		int PAGESIZE = this.PAGESIZE;
		
		// Example: page 2 covers entries 40 to 59, clipped at the end of the list.
		int iStart = currentPage * PAGESIZE;
		int iEnd = iStart + PAGESIZE;
		
		//remove current exchange panels
		foreach (Transform child in pannelSpinner.transform){
			GameObject.Destroy(child.gameObject);
		}
		
		List<RectTransform> childPanels = new List<RectTransform>();
		for (int i = iStart; i < iEnd; i++){
			if (i >= mapList.Count) break;
			
			MapEntry me = mapList[i];
			
			GameObject go = GameObject.Instantiate(exchangeSpinnerPanelPrefab);
			go.transform.SetParent(pannelSpinner.transform);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
			childPanels.Add(go.transform as RectTransform);
			
			MissionHeapBox mhb = go.GetComponentInChildren<MissionHeapBox>();
			mhb.missionHeapPanel = this;
			mhb.mapEntry = me;
			
			if (!thumbnailCache.ContainsKey(me.guid) && !thumbnailRetrievalQueue.Contains(me)){
				thumbnailRetrievalQueue.Enqueue(me);
			}
		}

		pannelSpinner.panels = childPanels.ToArray();
		pannelSpinner.RefreshPanels();
		pannelSpinner.InitPanels(0);
	}

	public void RefreshMapViewGrid() {

		// Children are destroyed before the null check, so a missing list still clears the page.
		// Destroy takes effect at the end of the frame.
		foreach (Transform child in boxContainer.transform){
			GameObject.Destroy( child.gameObject );
		}
		if (mapList == null) return;

		int pageCount, numX, numY;
		float boxWidth, boxHeight;
		GetPageMetrics(out numX, out numY, out boxWidth, out boxHeight, out pageCount);
		int numPerPage = numX * numY;

		//content width must adapt to children
		boxContainer.SetWidth(numX * boxWidth);

		if (exchangePanelIDToReturnTo != 0){
			//find the panel that exchangePanelIDToReturnTo corresponds to
			int i = 0;
			foreach(MapEntry me in mapList){
				if (me.id == exchangePanelIDToReturnTo){
					// Example: the id at index 23 with 10 per page lands on page 2; assigning it
					// runs the setter, so the nav buttons follow.
					currentPage = (int)(i / numPerPage);
					break;
				}
				i++;
			}
			exchangePanelIDToReturnTo = 0;
		}

		// Page slice: page 2 with 10 per page covers 20 to 29, and the loop stops at the end of
		// the list.
		int iStart = currentPage * numPerPage;
		int iEnd = iStart+numPerPage;

		for (int i = iStart; i < iEnd; i++){
			if (i >= mapList.Count) break;
			
			MapEntry me = mapList[i];

			GameObject go = GameObject.Instantiate(gridMissionHeapBoxPrefab);
			GridMissionHeapBox gmhb = go.GetComponentInChildren<GridMissionHeapBox>();
			// The GridMissionHeapBox component's own transform is the one parented to the
			// container.
			gmhb.transform.SetParent(boxContainer);
			gmhb.transform.localScale = Vector3.one;
			gmhb.transform.localPosition = Vector3.zero;
			gmhb.missionHeapPanel = this;
			gmhb.mapEntry = me;

			// Each visible box queues its thumbnail if it isn't cached; Update fetches one per
			// frame.
			if (!thumbnailCache.ContainsKey(me.guid) && !thumbnailRetrievalQueue.Contains(me)){
				thumbnailRetrievalQueue.Enqueue(me);
			}
		}

		// A rebuild creates new MapEntry objects, so an open detail panel is rebound to the entry
		// with the same id; if that id was filtered out, the panel keeps its old entry.
		if (gridMissionHeapDetailPanel != null && gridMissionHeapDetailPanel.gameObject.activeSelf){
			MapEntry mapEntry = gridMissionHeapDetailPanel.GetMapEntry();
			foreach(MapEntry me in mapList){
				if (me.id==mapEntry.id){
					ShowDetail(me);
					break;
				}
			}
		}
	}

	public void Show(bool show){
		this.gameObject.SetActive(show);
		// A download coroutine stopped by deactivation never reaches its reset, so the flag is
		// cleared here to keep the queue from stalling.
		this.loadThumbnail = false;
		//load filters
		favoriteFilter = GameSettings.mh_favoriteFilter;
		inprogressFilter = GameSettings.mh_inprogressFilter;
		completedFilter = GameSettings.mh_completedFilter;
		notPlayedFilter = GameSettings.mh_notPlayedFilter;
		downloadedFilter = GameSettings.mh_downloadedFilter;
		// Null becomes "" so the text input is never given null.
		if (GameSettings.mh_textFilter == null) {
			GameSettings.mh_textFilter = string.Empty;
			Debug.Log("NULL TEXT FILTER");
		}
		textFilter = GameSettings.mh_textFilter;
		startNum = GameSettings.mh_startNum;
		minWidth = GameSettings.mh_minWidth;
		maxWidth = GameSettings.mh_maxWidth;
		minHeight = GameSettings.mh_minHeight;
		maxHeight = GameSettings.mh_maxHeight;
		minRating = GameSettings.mh_minRating;
		myRatingsFilter = GameSettings.mh_myRatingsFilter;
		minNumRatings = GameSettings.mh_minNumRatings;
		sortBy = GameSettings.mh_sortBy;
		reverseSort = GameSettings.mh_reverseSort;
		mapTypeSim = GameSettings.mh_mapTypeSim;
		mapTypeCustom = GameSettings.mh_mapTypeCustom;

		// Only showing resets to the first page and fetches the metadata; Show(false) still copies
		// the settings into the controls.
		if (show) {
			currentPage = 0;
			RetrieveMetadata();
		}
	}

	//one thumbnail at a time
	private void ProcessThumbnailRetrievalList(){
		// At most one thumbnail is handled per frame, and none while a download runs.
		if (loadThumbnail) return;
		if (thumbnailRetrievalQueue.Count > 0){
			MapEntry me = thumbnailRetrievalQueue.Dequeue();
			// A valid disk copy is loaded at once without setting loadThumbnail; otherwise a
			// download starts.
			if (IsThumbnailCached(me)){
				thumbnailCache[me.guid] = GetThumbnailTexture(me.guid);
			}
			else {
				RetrieveThumbnail(me.guid);
			}
		}
	}

	//one map at a time
	private void ProcessMapRetrievalList(){
		if (loadMap) return;
		if (mapRetrievalQueue.Count > 0){
			KeyValuePair<string, string> kv = mapRetrievalQueue.Dequeue();
			// Already downloaded maps are dropped without a request.
			if (!IsMapDownloaded(kv.Value)){
				currentMapDownloading = kv;
				RetrieveMap(kv.Key, kv.Value);
			}
		}
	}


	/// <summary>
	/// The path is &lt;heap dir&gt;thumbnails/&lt;first two guid characters&gt;/&lt;guid&gt;; for
	/// example "ab12…" goes under thumbnails/ab/. A guid shorter than two characters makes
	/// Substring throw.
	/// </summary>
	private string GetThumbnailFile(string guid){
		//get the base directory
		string b = guid.Substring(0, 2);
		string root = Path.GetFullPath(FileManager.GetMissionHeapDir()+"thumbnails/");
		string dir = FileManager.GetMissionHeapDir()+"thumbnails/"+b+"/";
		string filename = dir + guid;
		// A guid whose resolved path leaves the thumbnails folder, such as one containing "../",
		// throws IOException before any directory is created; GetThumbnailData turns that into
		// null.
		if (!IsInsideFolder(root, dir) || !IsInsideFolder(root, filename)){
			throw new IOException("Invalid thumbnail name: " + guid);
		}
		Directory.CreateDirectory(dir);
		return filename;
	}

	/// <summary>
	/// Ordinal prefix test on the resolved path, and the path must be strictly longer, so the root
	/// itself does not count as inside.
	/// </summary>
	private static bool IsInsideFolder(string root, string path){
		string full = Path.GetFullPath(path);
		return full.Length > root.Length && full.StartsWith(root, System.StringComparison.Ordinal);
	}

	private bool IsThumbnailCached(MapEntry me){
		string filename = GetThumbnailFile(me.guid);
		if (File.Exists(filename)){
			//a file with this name exists, but is it the correct file?
			FileInfo fi = new FileInfo(filename);
			// A file's existence alone is not enough: its byte length must equal tnSize from the
			// metadata, so a partial or changed thumbnail is downloaded again. When tnSize failed
			// to parse it is 0, and a non-empty file never matches.
			long size = fi.Length;
			return (size == me.tnSize);
		}
		return false;
	}


	/// <summary>
	/// get the thumbnail from local storage
	/// </summary>
	/// <returns>The thumbnail data.</returns>
	/// <param name="guid">Guid.</param>
	private byte[] GetThumbnailData(string guid){
		// Any failure, including a missing file or a rejected guid, gives null instead of an
		// exception.
		try{
			string filename = GetThumbnailFile(guid);
			return File.ReadAllBytes( filename );
		}
		catch (System.Exception){
		}
		return null;
	}

	private Texture2D GetThumbnailTexture(string guid){
		byte[] data = GetThumbnailData(guid);
		if (data != null){
			// The 4x4 size is only a start; LoadImage replaces the size and pixels with the
			// decoded image.
			Texture2D tn = new Texture2D(4, 4);
			tn.LoadImage(data);
			return tn;
		}
		return null;
	}

	/// <summary>
	/// retrieves the thumbnail, store to local storage and put in our cache
	/// </summary>
	/// <param name="guid">Guid.</param>
	private void RetrieveThumbnail(string guid){
		loadThumbnail = true;
		StartCoroutine(RetrieveThumbnailCo(guid));
	}
	
	/// <summary>
	/// Posts a thumbnail query with the guid and treats the raw response bytes as the image file.
	/// </summary>
	private IEnumerator RetrieveThumbnailCo(string guid){
		string url = "http://maps.example/particlefleet/queryMaps.php";
		WWWForm form = new WWWForm();
		form.AddField ("query", "thumbnail");
		form.AddField ("guid", guid);
		
		WWW www = new WWW(url, form);
		yield return www;
		
		try{
			byte[] data = www.bytes;
			if (data != null && data.Length > 0){
				SaveThumbnail(guid, data);
				// The bytes are saved first and then reloaded from disk, so the cache matches what
				// IsThumbnailCached will find later. An empty reply caches nothing.
				thumbnailCache[guid] = GetThumbnailTexture(guid);
			}
		}
		catch (System.Exception e){
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
		}

		// Cleared after the try block, so a failed download still lets the queue move on.
		loadThumbnail = false;
	}
	
	private void SaveThumbnail(string guid, byte[] data){
		string filename = GetThumbnailFile(guid);
		File.WriteAllBytes( filename, data);
	}
	
	/// <summary>
	/// Linear scan of the pending queue by guid; the download in progress is not included.
	/// </summary>
	public bool IsMapQueued(string guid){
		foreach (KeyValuePair<string,string> kv in mapRetrievalQueue){
			if (kv.Key == guid){
				return true;
			}
		}
		return false;
	}
	
	public bool IsMapCurrentlyDownloading(string guid){
		return currentMapDownloading.Key == guid;
	}
	
	
	private void RetrieveMap(string guid, string id){
		loadMap = true;
		StartCoroutine(RetrieveMapCo(guid, id));
	}
	
	/// <summary>
	/// Posts a map query with the guid and saves the response bytes under the id.
	/// </summary>
	private IEnumerator RetrieveMapCo(string guid, string id){
		string url = "http://maps.example/particlefleet/queryMaps.php";
		WWWForm form = new WWWForm();
		form.AddField ("query", "map");
		form.AddField ("guid", guid);
		
		WWW www = new WWW(url, form);
		yield return www;
		
		try{
			byte[] data = www.bytes;
			if (data != null && data.Length > 0){
				SaveMap(id, data);
			}
		}
		catch (System.Exception e){
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
		}
		// Cleared whatever the outcome; the default pair has a null Key.
		currentMapDownloading = new KeyValuePair<string, string>();
		loadMap = false;
	}

	private static string GetBaseMapFile(string id, bool suppressCreate = false){
		//get the base directory
		int m = 0;
		int.TryParse(id, out m);
		// Files are grouped in folders of a hundred: "1234" gives maps/1200/1234 and "57" gives
		// maps/0/57. A non-numeric id goes to folder 0.
		m = (m / 100) * 100;
		string dir = FileManager.GetMissionHeapDir()+"maps/"+m.ToString()+"/";
		if (!suppressCreate){
			Directory.CreateDirectory(dir);
		}
		string filename = dir + id;
		return filename;
	}
	
	private static string GetMapFile(string id){
		return GetBaseMapFile(id) + ".pf1";
	}
	
	/// <summary>
	/// Checks existence only, with no size check. Through GetMapFile it also creates the hundreds
	/// folder.
	/// </summary>
	public static bool IsMapDownloaded(string id){
		string filename = GetMapFile(id);
		return (File.Exists(filename));
	}
	
	private void SaveMap(string id, byte[] data){
		string filename = GetMapFile(id);
		File.WriteAllBytes( filename, data);
	}

	private void ReportMap(string guid){
		StartCoroutine(ReportMapCo(guid));
	}

	/// <summary>
	/// Posts the guid, reason, hashed key, user name and group name, and only logs the reply.
	/// </summary>
	private IEnumerator ReportMapCo(string guid){
		Debug.Log("ReportMapCo");
		string url = "http://maps.example/particlefleet/reportMap.php";
		WWWForm form = new WWWForm();
		form.AddField ("guid", guid);
		form.AddField ("reason", reportReason);
		form.AddField ("key", SimpleMD5.Hash(FileManager.GetKey()));
		form.AddField ("user", GameSettings.userName);
		form.AddField ("group", GameSettings.groupName);
		
		WWW www = new WWW(url, form);
		yield return www;
		
		try{
			string result = www.text;
			Debug.Log(result);
		}
		catch (System.Exception e){
			Debug.Log(e.Message);
			Debug.Log(e.StackTrace);
		}
	}

	/// <summary>
	/// 	Do everything related to retreiving the meta data.
	/// 	This includes clearing out our display,
	/// </summary>
	public void RetrieveMetadata(){
		// While a fetch is running, further calls do nothing, so repeated Show calls don't stack
		// requests. The grid boxes are removed so the old page doesn't stay up during loading.
		if (!retrievingMetaData) {

			retrievingMetaData = true;
		
			//remove exchange map panels
			foreach (Transform child in boxContainer.transform){
				GameObject.Destroy( child.gameObject );
			}
		
			try{
				// Hosted on mainMenu, so the coroutine keeps running if this panel's GameObject is
				// deactivated. The catch resets the flag only when starting the coroutine fails at
				// once.
				mainMenu.StartCoroutine(RetrieveMetadataCo());
			}
			catch (System.Exception) {
				retrievingMetaData = false;
			}
		}
	}

	/// <summary>
	/// Set from a reply that starts with '2'; it holds the text from the third character on.
	/// </summary>
	string illegitimateMessage;

	/// <summary>
	/// Posts a map list query with a hash of the local key, then decompresses the reply.
	/// </summary>
	private IEnumerator RetrieveMetadataCo(){
		string url = "http://maps.example/particlefleet/queryMaps.php";
		WWWForm form = new WWWForm();
		form.AddField ("query", "maplist");
		form.AddField ("hash", SimpleMD5.Hash(FileManager.GetKey()));
		WWW www = new WWW(url, form);
		yield return www;
		
		try{
			byte[] data = www.bytes;
			string result = Decompress(data);
			// A reply that starts with '2' is not parsed as XML. metaData, the saved copy and the
			// list stay as they were.
			if (result.Length > 0 && result[0] == '2') {
				illegitimateMessage = result.Substring(2);
			} else {
				metaData = System.Xml.Linq.XDocument.Parse(result);
				// The compressed bytes are written, and only after the XML parsed. Any failure,
				// such as bad gzip data or bad XML, is logged and leaves the old list in place.
				File.WriteAllBytes( FileManager.GetMissionHeapDir()+"LastMetaData", data);
				GetMapListFromMetadata(metaData);
			}
		}
		catch (System.Exception e){
			Debug.Log(e.ToString());
			Debug.Log(e.StackTrace);
		}
		// Cleared after success or failure; Update hides the loading text from this flag.
		retrievingMetaData = false;
	}

	/// <summary>
	/// populates the map list from 
	/// </summary>
	/// <param name="xdoc">Xdoc.</param>
	private void GetMapListFromMetadata(XDocument xdoc){
		// Each call starts a new list, so its contents and order depend only on metaData and the
		// current filter and sort controls.
		mapList = new List<MapEntry>();
		IEnumerable<XElement> recs = xdoc.Descendants("m");
		// Every "m" element must have all sixteen child elements; a missing one makes .Value
		// throw. Select is lazy, so the reading happens inside the foreach.
		IEnumerable<MapRecord<string,string,string,string,string,string,string,string,string,string,string,string,string,string,string,string>> recData = 
			recs.Select ( rec => new MapRecord<string,string,string,string,string,string,string,string,string,string,string,string,string,string,string,string>(
				rec.Element("i").Value,
				rec.Element("t").Value,
				rec.Element("g").Value,
				rec.Element("a").Value,
				rec.Element("l").Value,
				rec.Element("w").Value,
				rec.Element("h").Value,
				rec.Element("e").Value,
				rec.Element("o").Value,
				rec.Element("s").Value,
				rec.Element("d").Value,
				rec.Element("r").Value,
				rec.Element("n").Value,
				rec.Element("p").Value,
				rec.Element("u").Value,
				rec.Element("f").Value));
		// Element i is the id, t ts, g guid, a author, l title, w width, h height, e description,
		// o downloads, s scores and d median time, all parsed with int.Parse, which throws on
		// non-numeric text. r, n, p, u and f go in raw for rating, number of ratings, topic,
		// thumbnail size and map size.
		foreach (var rec in recData ){
			MapEntry me = new MapEntry(
				int.Parse(rec.i),
				int.Parse(rec.t),
				rec.g,
				rec.a,
				rec.l,
				int.Parse(rec.w),
				int.Parse(rec.h),
				rec.e,
				int.Parse(rec.o),
				int.Parse(rec.s),
				int.Parse(rec.d),
				rec.r,
				rec.n,
				rec.p,
				rec.u,
				rec.f
			);
			//when using fav filter we want to grab the favorites list first
			if (favoriteFilter && favorites == null){
				// Loaded once and only when the favorites filter needs it; hidden is always loaded
				// because every entry is tested against it.
				favorites = SaveGameManager.LoadFavorites();
			}
			//always grab hidden
			if (hidden == null){
				hidden = SaveGameManager.LoadHidden();
			}
				
			if (me.MeetsFilterCriteria( hidden, 
			                           hiddenFilter, 
			                           favorites, 
			                           favoriteFilter, 
			                           inprogressFilter,
			                           completedFilter,
			                           notPlayedFilter, 
			                           downloadedFilter,
			                           textFilter, 
			                           startNum, 
			                           minWidth, 
			                           maxWidth, 
			                           minHeight, 
			                           maxHeight, 
			                           minRating, 
			                           myRatingsFilter, 
			                           minNumRatings,
			                           mapTypeSim,
			                           mapTypeCustom  ))
				mapList.Add(me);
		}
		// Sort 0, or any other value not handled below, keeps the document order.
		if (sortBy == 1){
			mapList.Sort(delegate(MapEntry me1, MapEntry me2) {
				if (me1.rating == me2.rating){
					return me2.id > me1.id ? 1 : (me2.id == me1.id ? 0 : -1);
				}
				// Highest rating first; equal ratings put the higher id first. Plays below use the
				// same rule with scores.
				return me2.rating > me1.rating ? 1 : -1;
			});
		}
		else if (sortBy == 2){
			mapList.Sort(delegate(MapEntry me1, MapEntry me2) {
				if (me1.scores == me2.scores){
					return me2.id > me1.id ? 1 : (me2.id == me1.id ? 0 : -1);
				}
				return me2.scores > me1.scores ? 1 : -1;
			});
		}
		else if (sortBy == 3){
			// Largest width times height first, with the same id tie-break.
			mapList.Sort(delegate(MapEntry me1, MapEntry me2) {
				int sa = me2.width * me2.height;
				int sb = me1.width * me1.height;
				if (sb == sa){
					return me2.id > me1.id ? 1 : (me2.id == me1.id ? 0 : -1);
				}
				return sa > sb ? 1 : -1;
			});
		}
		else if (sortBy == 4){
			// A seed is chosen once, so rebuilds of the same filtered list (filter changes, hiding
			// a map) keep the same order until RandomSort picks a new seed.
			if (randomOrderSeed == 0) randomOrderSeed = System.Guid.NewGuid().GetHashCode();
			Shuffle<MapEntry>(mapList);
		}
		else if (sortBy == 5){
			mapList.Sort(delegate(MapEntry me1, MapEntry me2) {
				if (me1.mediantime == me2.mediantime){
					return me2.id > me1.id ? 1 : (me2.id == me1.id ? 0 : -1);
				}
				// Shortest median time first; equal times put the higher id first.
				return me2.mediantime < me1.mediantime ? 1 : -1;
			});
		}

		// Reversing after the sort turns every order around, including the id tie-breaks and the
		// shuffle.
		if (reverseSort){
			mapList.Reverse();
		}

		// Nothing is redrawn here; Update sees the flag and redraws on the next frame.
		mapListDirty = true;
	}

	/// <summary>
	/// shuffles an array with a seeded random number generator, so that the order
	/// will consistently be the same for a given seed.  This way we can display random content
	/// but keep it ordered consistently when moving to different pages.
	/// </summary>
	/// <param name="list">List.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public void Shuffle<T>(IList<T> list) {
		System.Random rng = new System.Random(randomOrderSeed);
		int n = list.Count;
		while (n > 1) {
			n--;
			// k is drawn from 0..n inclusive and swapped into position n, which shrinks each pass.
			// For a given seed and list the result is always the same.
			int k = rng.Next(n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	/// <summary>
	/// Stores every filter and sort value except the map type toggles, then writes the settings.
	/// </summary>
	private void SaveFilters(){
		GameSettings.mh_favoriteFilter = favoriteFilter;
		GameSettings.mh_inprogressFilter = inprogressFilter;
		GameSettings.mh_completedFilter = completedFilter;
		GameSettings.mh_notPlayedFilter = notPlayedFilter;
		GameSettings.mh_downloadedFilter = downloadedFilter;
		GameSettings.mh_textFilter = textFilter;
		GameSettings.mh_startNum = startNum;
		GameSettings.mh_minWidth = minWidth;
		GameSettings.mh_maxWidth = maxWidth;
		GameSettings.mh_minHeight = minHeight;
		GameSettings.mh_maxHeight = maxHeight;
		GameSettings.mh_minRating = minRating;
		GameSettings.mh_myRatingsFilter = myRatingsFilter;
		GameSettings.mh_minNumRatings = minNumRatings;
		GameSettings.mh_sortBy = sortBy;
		GameSettings.mh_reverseSort = reverseSort;
		GameSettings.Write();
	}

	private void SaveMapTypeFilter(){
		GameSettings.mh_mapTypeSim = mapTypeSim;
		GameSettings.mh_mapTypeCustom = mapTypeCustom;
		GameSettings.Write();
	}

	private string Decompress(byte[] gzip)
	{
		// Create a GZIP stream with decompression mode.
		// ... Then create a buffer and write into while reading from the GZIP stream.
		MemoryStream ms = new MemoryStream (gzip);
		// SharpZipLib's gzip reader. Input that is not gzip throws, and RetrieveMetadataCo catches
		// it.
		GZipInputStream stream = new GZipInputStream(ms);
		StreamReader sr = new StreamReader(stream);
		string result = sr.ReadToEnd();
		return result;
	}
}
