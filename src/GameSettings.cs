/*
 * Keeps the game's options as static fields and stores them in a single GameSettings.xml file in
 * the application data directory. Read first resets most fields through DefaultData, then loads
 * and parses the file. If the file can't be read or isn't well-formed XML, those defaults stay in
 * place. Otherwise each element is read in its own try/catch, so a missing element or unparsable
 * value affects only that one field, which takes the value set in its catch. Write rebuilds the
 * whole document from the current field values and overwrites the file, using the same element
 * names that Read queries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;


/// <summary>
/// Everything here is static, so there is one set of settings per process, shared by every caller.
/// There are no instances to create.
/// </summary>
public class GameSettings
{
	public static List<int> dontShowAgainDialogIDs = new List<int>(); //MessageBox.DontShowAgainDialog need these before game settings has been read, so the get set here
	/// <summary>
	/// The settings path is built by plain string concatenation with "GameSettings.xml", so this
	/// directory string has to end with a path separator for the file to land inside it. It is
	/// evaluated once, when the class is first touched.
	/// </summary>
	static string fp = FileManager.GetAppDataDir();

	/// <summary>
	/// Results land in the static fields, not in a return value. Callers should run this before
	/// relying on any field other than dontShowAgainDialogIDs; until then the fields hold their
	/// type defaults (false, 0, null).
	/// </summary>
	public static void Read() {

		// Resetting before touching the file means that both the early return after a parse
		// failure and the skipped parse after a read failure leave every field that DefaultData
		// covers at a known value.
		DefaultData();

		// Load file
		string xmlString;
		try {
			// ReadAllText throws when the file or its directory is missing, or when access is
			// denied. On first run there is no file yet, so this path is the normal one.
			xmlString = File.ReadAllText(fp + "GameSettings.xml");
		}
		catch (Exception) {
			// A null string is the signal used below to skip parsing entirely.
			xmlString = null;
			DefaultData();
		}

		if (xmlString != null) {
			// Process file
			XmlDocument xmlDocument;
			try {
				xmlDocument = new XmlDocument();
				// LoadXml throws on malformed text, for example a truncated file. Returning at
				// this point keeps all the defaults and ignores any partly valid content.
				xmlDocument.LoadXml(xmlString);
			} 
			catch (Exception) {
				DefaultData();
				return;
			}


			// One node variable is reused for every lookup below. Each block reassigns it before
			// use, so clearing it between blocks does not change the outcome.
			XmlNode node;

			try {
				// SelectSingleNode returns null when no element matches the path, so reading
				// InnerText throws NullReferenceException and the catch supplies the value. Every
				// block below follows this same shape.
				node = xmlDocument.SelectSingleNode("/GameSettings/FullScreen");
				// Booleans are matched by exact, case-sensitive comparison with "True". Text such
				// as "true" or "1" raises no exception, so it yields false rather than the catch
				// value.
				fullScreen = (node.InnerText == "True");
			}
			catch (Exception) {
				// This catch value (true) differs from DefaultData's false. A file that parses but
				// lacks a FullScreen element therefore starts in full screen, while having no file
				// at all starts windowed.
				fullScreen = true;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/FullScreenRes");
				// Strings are taken verbatim. An empty element gives an empty string, not the
				// catch value.
				fullScreenRes = node.InnerText;
			}
			catch (Exception) {
				// When a parsed file lacks this element, the result is an empty string instead of
				// the "WIDTHxHEIGHT" text that DefaultData builds from the current resolution.
				fullScreenRes = String.Empty;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/DisplayNumber");
				// int.Parse throws FormatException for non-numeric text and OverflowException
				// outside the Int32 range; both fall to the catch. For example, "abc" and
				// "2147483648" both give 0.
				displayNumber = int.Parse(node.InnerText);
			}
			catch (Exception) {
				displayNumber = 0;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/WindowWidth");
				windowWidth = int.Parse(node.InnerText);
			}
			catch (Exception) {
				// The catch values 1024 here and 720 for the height match the small-screen branch
				// of DefaultData. A larger screen with the elements missing therefore gets 720
				// rather than 768.
				windowWidth = 1024;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/WindowHeight");
				windowHeight = int.Parse(node.InnerText);
			}
			catch (Exception) {
				windowHeight = 720;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/PointLights");
				pointLights = (node.InnerText == "True");
			}
			catch (Exception) {
				pointLights = true;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/Trails");
				trails = (node.InnerText == "True");
			}
			catch (Exception) {
				trails = true;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/SmallExplosions");
				smallExplosions = (node.InnerText == "True");
			}
			catch (Exception) {
				smallExplosions = true;
			}
			node = null;
			
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/GlobalVolume");
				// float.Parse uses the current culture's number format. The text must use the
				// decimal separator that culture expects, or the catch value of 1.0 applies.
				globalVolume = float.Parse(node.InnerText);
			}
			catch (Exception) {
				globalVolume = 1.0f;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/SoundEffectsVolume");
				soundEffectsVolume = float.Parse(node.InnerText);
			}
			catch (Exception) {
				soundEffectsVolume = 1.0f;
			}

			node = null;
		
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/MusicVolume");
				musicVolume = float.Parse(node.InnerText);
			}
			catch (Exception) {
				// The music fallback of 0.75 matches DefaultData, so a missing element and a
				// missing file give the same volume.
				musicVolume = 0.75f;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/Mute");
				mute = (node.InnerText == "True");
			}
			catch (Exception) {
				mute = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/CustomDataPath");
				customDataPath = node.InnerText;
			}
			catch (Exception) {
				customDataPath = String.Empty;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/DontShowAgainDialogIDs");
				// The parsed array is copied into a new list, replacing the list object rather
				// than refilling it. Code that grabbed the old list reference before Read keeps
				// seeing the old contents.
				dontShowAgainDialogIDs = new List<int>(XMLHelper.GetIntArrayFromCSV(node.InnerText));
			}
			catch (Exception) {
				// Any failure, including a missing element or bad CSV text, leaves an empty list.
				// A single bad entry therefore discards all stored IDs.
				dontShowAgainDialogIDs = new List<int>();
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/UserName");
				userName = node.InnerText;
			}
			catch (Exception) {
				userName = String.Empty;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/GroupName");
				groupName = node.InnerText;
			}
			catch (Exception) {
				groupName = String.Empty;
			}
			node = null;

			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/LastLoadFileDir");
				lastLoadFileDir = node.InnerText;
			}
			catch (Exception) {
				lastLoadFileDir = String.Empty;
			}
			node = null;


			

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/LicenseAccepted");
				// License and onboarding flags fall back to false, so a missing element counts as
				// not yet accepted or not yet seen.
				licenseAccepted = (node.InnerText == "True");
			}
			catch (Exception) {
				licenseAccepted = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/OnlineLicenseAccepted");
				onlineLicenseAccepted = (node.InnerText == "True");
			}
			catch (Exception) {
				onlineLicenseAccepted = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/DemoScreenSeen");
				demoScreenSeen = (node.InnerText == "True");
			}
			catch (Exception) {
				demoScreenSeen = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/CheckForUpdate");
				// CheckForUpdate is one of the few flags whose catch value is true.
				checkForUpdate = (node.InnerText == "True");
			}
			catch (Exception) {
				checkForUpdate = true;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/SkipSplash");
				skipSplash = (node.InnerText == "True");
			}
			catch (Exception) {
				skipSplash = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/NoTags");
				noTags = (node.InnerText == "True");
			}
			catch (Exception) {
				noTags = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/GameEventsMode");
				// Panel, mode and sort selections are read as plain integers. No range check
				// happens here, so any parsable value, negative ones included, is stored as
				// written.
				gameEventsMode = int.Parse(node.InnerText);
			}
			catch (Exception) {
				gameEventsMode = 0;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/MapEmail");
				mapEmail = node.InnerText;
			}
			catch (Exception) {
				mapEmail = String.Empty;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/MainMenuPanel");
				mainMenuPanel = int.Parse(node.InnerText);
			}
			catch (Exception) {
				mainMenuPanel = 0;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/StoryPanel");
				storyPanel = int.Parse(node.InnerText);
			}
			catch (Exception) {
				storyPanel = 0;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/InceptionPanel");
				inceptionPanel = int.Parse(node.InnerText);
			}
			catch (Exception) {
				inceptionPanel = 0;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/SimulacrumPanel");
				simulacrumPanel = int.Parse(node.InnerText);
			}
			catch (Exception) {
				simulacrumPanel = 0;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ExchangePanel");
				exchangePanel = int.Parse(node.InnerText);
			}
			catch (Exception) {
				exchangePanel = 0;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ExchangeGridView");
				exchangeGridView = (node.InnerText == "True");
			}
			catch (Exception) {
				exchangeGridView = false;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/SortLoadSave");
				sortLoadSave = int.Parse(node.InnerText);
			}
			catch (Exception) {
				sortLoadSave = 0;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/SortEditor");
				sortEditor = int.Parse(node.InnerText);
			}
			catch (Exception) {
				sortEditor = 0;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/SortFinalized");
				sortFinalized = int.Parse(node.InnerText);
			}
			catch (Exception) {
				sortFinalized = 0;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/SortShipEditor");
				sortShipEditor = int.Parse(node.InnerText);
			}
			catch (Exception) {
				sortShipEditor = 0;
			}
			node = null;

			try {
				// The lowercase names with prefixes are literal element names. XPath matching is
				// case-sensitive, so they must stay identical to the names passed to WriteNode in
				// Write.
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_favoriteFilter");
				mh_favoriteFilter = (node.InnerText == "True");
			}
			catch (Exception) {
				mh_favoriteFilter = false;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_inprogressFilter");
				mh_inprogressFilter = (node.InnerText == "True");
			}
			catch (Exception) {
				mh_inprogressFilter = false;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_completedFilter");
				mh_completedFilter = (node.InnerText == "True");
			}
			catch (Exception) {
				mh_completedFilter = false;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_notPlayedFilter");
				mh_notPlayedFilter = (node.InnerText == "True");
			}
			catch (Exception) {
				mh_notPlayedFilter = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_downloadedFilter");
				mh_downloadedFilter = (node.InnerText == "True");
			}
			catch (Exception) {
				mh_downloadedFilter = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_textFilter");
				// The filter bounds and counts below are kept as raw text, so only a missing
				// element triggers the empty-string fallback. Non-numeric text is stored as is.
				mh_textFilter = node.InnerText;
			}
			catch (Exception) {
				mh_textFilter = String.Empty;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_startNum");
				mh_startNum = node.InnerText;
			}
			catch (Exception) {
				mh_startNum = String.Empty;
			}
			node = null;
		
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_minWidth");
				mh_minWidth = node.InnerText;
			}
			catch (Exception) {
				mh_minWidth = String.Empty;
			}
			node = null;
		
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_maxWidth");
				mh_maxWidth = node.InnerText;
			}
			catch (Exception) {
				mh_maxWidth = String.Empty;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_minHeight");
				mh_minHeight = node.InnerText;
			}
			catch (Exception) {
				mh_minHeight = String.Empty;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_maxHeight");
				mh_maxHeight = node.InnerText;
			}
			catch (Exception) {
				mh_maxHeight = String.Empty;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_minRating");
				mh_minRating = node.InnerText;
			}
			catch (Exception) {
				mh_minRating = String.Empty;
			}
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_myRatingsFilter");
				mh_myRatingsFilter = (node.InnerText == "True");
			}
			catch (Exception) {
				mh_myRatingsFilter = false;
			}
			node = null;

			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_minNumRatings");
				mh_minNumRatings = node.InnerText;
			}
			catch (Exception) {
				mh_minNumRatings = String.Empty;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_sortBy");
				mh_sortBy = int.Parse(node.InnerText);
			}
			catch (Exception) {
				mh_sortBy = 0;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_reverseSort");
				mh_reverseSort = (node.InnerText == "True");
			}
			catch (Exception) {
				mh_reverseSort = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_mapTypeSim");
				mh_mapTypeSim = (node.InnerText == "True");
			}
			catch (Exception) {
				// Both map-type flags fall back to true, matching DefaultData, so a missing
				// element keeps that map type included.
				mh_mapTypeSim = true;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/mh_mapTypeCustom");
				mh_mapTypeCustom = (node.InnerText == "True");
			}
			catch (Exception) {
				mh_mapTypeCustom = true;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ms_favoriteFilter");
				ms_favoriteFilter = (node.InnerText == "True");
			}
			catch (Exception) {
				ms_favoriteFilter = false;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ms_inprogressFilter");
				ms_inprogressFilter = (node.InnerText == "True");
			}
			catch (Exception) {
				ms_inprogressFilter = false;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ms_completedFilter");
				ms_completedFilter = (node.InnerText == "True");
			}
			catch (Exception) {
				ms_completedFilter = false;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ms_notPlayedFilter");
				ms_notPlayedFilter = (node.InnerText == "True");
			}
			catch (Exception) {
				ms_notPlayedFilter = false;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ms_textFilter");
				ms_textFilter = node.InnerText;
			}
			catch (Exception) {
				ms_textFilter = String.Empty;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ms_startNum");
				ms_startNum = node.InnerText;
			}
			catch (Exception) {
				ms_startNum = String.Empty;
			}
			node = null;
		
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ms_minRating");
				ms_minRating = node.InnerText;
			}
			catch (Exception) {
				ms_minRating = String.Empty;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ms_myRatingsFilter");
				ms_myRatingsFilter = (node.InnerText == "True");
			}
			catch (Exception) {
				ms_myRatingsFilter = false;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ms_minNumRatings");
				ms_minNumRatings = node.InnerText;
			}
			catch (Exception) {
				ms_minNumRatings = String.Empty;
			}
			node = null;
			
			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ms_sortBy");
				ms_sortBy = int.Parse(node.InnerText);
			}
			catch (Exception) {
				ms_sortBy = 0;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ms_reverseSort");
				ms_reverseSort = (node.InnerText == "True");
			}
			catch (Exception) {
				ms_reverseSort = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/MissionMakerData");
				// Mission maker data is stored as one opaque string. Its content is not
				// interpreted here.
				missionMakerData = node.InnerText;
			}
			catch (Exception) {
				missionMakerData = String.Empty;
			}
			node = null;


			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/UIScale");
				// UI scale falls back to 1.0 and UI lean to -45, the same values DefaultData
				// assigns.
				uiscale = float.Parse(node.InnerText);
			}
			catch (Exception) {
				uiscale = 1.0f;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/UILean");
				uilean = float.Parse(node.InnerText);
			}
			catch (Exception) {
				uilean = -45f;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/Creepified");
				creepified = (node.InnerText == "True");
			}
			catch (Exception) {
				creepified = true;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/HealthColoring");
				healthColoring = (node.InnerText == "True");
			}
			catch (Exception) {
				healthColoring = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/DragDropButtons");
				dragDropButtons = (node.InnerText == "True");
			}
			catch (Exception) {
				dragDropButtons = false;
			}
			node = null;



			try {
				// Colors are looked up as children of the root element through XMLHelper rather
				// than by a direct XPath. The layout of a color element is defined by XMLHelper's
				// read and write pair.
				node = xmlDocument.SelectSingleNode("/GameSettings");
				if (XMLHelper.NodeExists(node, "cnPaintColor")) {
					cnPaintColor = XMLHelper.ReadColorNode(node, "cnPaintColor");
				}
				else {
					cnGridColor = Color.white;
				}
			} catch (Exception) {
				cnGridColor = Color.white;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings");
				// When the child is absent, the else branch gives the same green-grey (0.75, 0.8,
				// 0.7, alpha 1) as the catch. A missing color and an unreadable color therefore
				// end up identical.
				if (XMLHelper.NodeExists(node, "cnBackgroundColor")) {
					cnBackgroundColor = XMLHelper.ReadColorNode(node, "cnBackgroundColor");
				}
				else {
					cnBackgroundColor = new Color(0.75f, 0.8f, 0.7f, 1);
				}
			} catch (Exception) {
				cnBackgroundColor = new Color(0.75f, 0.8f, 0.7f, 1);
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings");
				if (XMLHelper.NodeExists(node, "cnGridColor")) {
					// The grid color falls back to black in both the absent and the failed case,
					// matching DefaultData.
					cnGridColor = XMLHelper.ReadColorNode(node, "cnGridColor");
				}
				else {
					cnGridColor = Color.black;
				}
			} catch (Exception) {
				cnGridColor = Color.black;
			}
			node = null;



			try {
				// Unlock flags fall back to false. A missing element, or any text other than
				// exactly "True", leaves that feature locked.
				node = xmlDocument.SelectSingleNode("/GameSettings/InceptionUnlocked");
				inceptionUnlocked = (node.InnerText == "True");
			}
			catch (Exception) {
				inceptionUnlocked = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/SimulacrumUnlocked");
				simulacrumUnlocked = (node.InnerText == "True");
			}
			catch (Exception) {
				simulacrumUnlocked = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ExchangeUnlocked");
				exchangeUnlocked = (node.InnerText == "True");
			}
			catch (Exception) {
				exchangeUnlocked = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/ShipEditorUnlocked");
				shipEditorUnlocked = (node.InnerText == "True");
			}
			catch (Exception) {
				shipEditorUnlocked = false;
			}
			node = null;

			try {
				node = xmlDocument.SelectSingleNode("/GameSettings/MissionEditorUnlocked");
				missionEditorUnlocked = (node.InnerText == "True");
			}
			catch (Exception) {
				missionEditorUnlocked = false;
			}
			node = null;





		}
	}

	/// <summary>
	/// These fields hold the most recently read or assigned values. Write serializes them as they
	/// are, without validation, so anything assigned elsewhere is persisted on the next Write.
	/// </summary>
	public static bool fullScreen;
	public static string fullScreenRes;
	public static int displayNumber;
	public static int windowWidth;
	public static int windowHeight;

	public static bool pointLights;
	public static bool trails;
	public static bool smallExplosions;

	public static float globalVolume;
	public static float soundEffectsVolume;
	public static float musicVolume;
	public static bool mute;
	
	public static string customDataPath;

	public static string userName;
	public static string groupName;

	public static string lastLoadFileDir;

	public static bool licenseAccepted;
	public static bool onlineLicenseAccepted;
	public static bool demoScreenSeen;
	public static bool checkForUpdate;

	public static bool skipSplash;

	public static bool noTags;

	public static int gameEventsMode;

	public static string mapEmail;

	public static int mainMenuPanel;
	public static int storyPanel;
	public static int inceptionPanel;
	public static int simulacrumPanel;
	public static int exchangePanel;
	public static bool exchangeGridView;
	public static int sortLoadSave;
	public static int sortShipEditor;
	public static int sortEditor;
	public static int sortFinalized;
	
	// MapHandler Filters
	public static bool mh_favoriteFilter;
	public static bool mh_inprogressFilter;
	public static bool mh_completedFilter;
	public static bool mh_notPlayedFilter;
	public static bool mh_downloadedFilter;
	public static string mh_textFilter;
	public static string mh_startNum;
	public static string mh_minWidth;
	public static string mh_maxWidth;
	public static string mh_minHeight;
	public static string mh_maxHeight;
	public static string mh_minRating;
	public static bool mh_myRatingsFilter;
	public static string mh_minNumRatings;
	public static int mh_sortBy;
	public static bool mh_reverseSort;
	public static bool mh_mapTypeSim;
	public static bool mh_mapTypeCustom;
	
	// Simulacrum Filters
	public static bool ms_favoriteFilter;
	public static bool ms_inprogressFilter;
	public static bool ms_completedFilter;
	public static bool ms_notPlayedFilter;
	public static string ms_textFilter;
	public static string ms_startNum;
	public static string ms_minRating;
	public static bool ms_myRatingsFilter;
	public static string ms_minNumRatings;
	public static int ms_sortBy;
	public static bool ms_reverseSort;
	
	public static float uiscale;
	public static float uilean;
	public static bool dragDropButtons;

	public static bool creepified;
	public static bool healthColoring;
	
	public static Color cnPaintColor;
	public static Color cnBackgroundColor;
	public static Color cnGridColor;

	public static string missionMakerData;

	//Unlockables
	public static bool inceptionUnlocked;
	public static bool simulacrumUnlocked;
	public static bool exchangeUnlocked;
	public static bool shipEditorUnlocked;
	public static bool missionEditorUnlocked;
	
	/// <summary>
	/// Assigns the baseline values. Fields it doesn't touch, such as displayNumber, mainMenuPanel,
	/// mapEmail, lastLoadFileDir and the boolean filter flags, keep whatever they held before. On
	/// first use that is the type default (0, null or false).
	/// </summary>
	private static void DefaultData() {

		fullScreen = false;
		// The text is built as width, "x", height. A 1920 by 1080 desktop gives "1920x1080".
		fullScreenRes = Screen.currentResolution.width+"x"+Screen.currentResolution.height;
		// Only the height depends on the screen. A 1024-wide screen gets 1024x720, while a
		// 1366-wide screen gets 1024x768.
		if (Screen.currentResolution.width <= 1024) {
			windowWidth = 1024;
			windowHeight = 720;
		}
		else {
			windowWidth = 1024;
			windowHeight = 768;
		}
		pointLights = true;
		trails = true;
		smallExplosions = true;

		globalVolume = 1.0f;
		soundEffectsVolume = 1.0f;
		musicVolume = 0.75f;
		mute = false;

		// Custom Data Settings
		customDataPath = string.Empty;

		// A new list replaces the one made by the static initializer, so IDs collected before Read
		// are dropped when defaults apply.
		dontShowAgainDialogIDs = new List<int>();

		userName = string.Empty;
		groupName = string.Empty;

		licenseAccepted = false;
		onlineLicenseAccepted = false;
		demoScreenSeen = false;
		checkForUpdate = true;

		skipSplash = false;

		noTags = false;

		gameEventsMode = 0;

		storyPanel = 0;
		inceptionPanel = 0;
		simulacrumPanel = 0;
		exchangePanel = 0;
		exchangeGridView = false;
		sortLoadSave = 0;
		sortShipEditor = 0;
		sortEditor = 0;
		sortFinalized = 0;

		missionMakerData = String.Empty;

		uiscale = 1.0f;
		uilean = -45f;
		dragDropButtons = false;
		creepified = true;
		healthColoring = false;


		// MapHandler Filters
		mh_textFilter = string.Empty;
		mh_startNum = string.Empty;
		mh_minWidth = string.Empty;
		mh_maxWidth = string.Empty;
		mh_minHeight = string.Empty;
		mh_maxHeight = string.Empty;
		mh_minRating = string.Empty;
		mh_minNumRatings = string.Empty;
		mh_mapTypeSim = true;
		mh_mapTypeCustom = true;
		
		// Simulacrum Filters
		ms_textFilter = string.Empty;
		ms_startNum = string.Empty;
		ms_minRating = string.Empty;
		ms_minNumRatings = string.Empty;
		
		// These three colors are the same values the color fallbacks in Read use, apart from the
		// paint color's else branch there.
		cnPaintColor = Color.white;
		cnBackgroundColor = new Color(0.75f, 0.8f, 0.7f, 1);
		cnGridColor = Color.black;

	}

	/// <summary>
	/// Builds a fresh document from every field on each call, so the file always reflects the full
	/// current state. Elements that were in an older file but aren't written here disappear.
	/// </summary>
	public static void Write() {

		XmlDocument xmlDocument = new XmlDocument();
		// The root must be named GameSettings, because every query in Read starts at
		// /GameSettings.
		XmlElement root = xmlDocument.CreateElement("GameSettings");
		xmlDocument.AppendChild(root);
		
		// Each element name passed to WriteNode must match the XPath segment Read uses for the
		// same field. A rename on one side only would make Read fall back to its catch value.
		XMLHelper.WriteNode(root, "FullScreen", fullScreen);
		XMLHelper.WriteNode(root, "FullScreenRes", fullScreenRes);
		XMLHelper.WriteNode(root, "DisplayNumber", displayNumber);
		XMLHelper.WriteNode(root, "WindowWidth", windowWidth);
		XMLHelper.WriteNode(root, "WindowHeight", windowHeight);
		
		XMLHelper.WriteNode(root, "PointLights", pointLights);
		XMLHelper.WriteNode(root, "Trails", trails);
		XMLHelper.WriteNode(root, "SmallExplosions", smallExplosions);

		XMLHelper.WriteNode(root, "GlobalVolume", globalVolume);
		XMLHelper.WriteNode(root, "SoundEffectsVolume", soundEffectsVolume);
		XMLHelper.WriteNode(root, "MusicVolume", musicVolume);
		XMLHelper.WriteNode(root, "Mute", mute);

		XMLHelper.WriteNode(root, "CustomDataPath", customDataPath);

		// The list is handed over as an array. Read parses this element back with
		// XMLHelper.GetIntArrayFromCSV, so the two helpers must agree on the CSV form.
		XMLHelper.WriteNode(root, "DontShowAgainDialogIDs", dontShowAgainDialogIDs.ToArray());

		XMLHelper.WriteNode(root, "UserName", userName);
		XMLHelper.WriteNode(root, "GroupName", groupName);

		XMLHelper.WriteNode(root, "LastLoadFileDir", lastLoadFileDir);

		XMLHelper.WriteNode(root, "LicenseAccepted", licenseAccepted);
		XMLHelper.WriteNode(root, "OnlineLicenseAccepted", onlineLicenseAccepted);
		XMLHelper.WriteNode(root, "DemoScreenSeen", demoScreenSeen);
		XMLHelper.WriteNode(root, "CheckForUpdate", checkForUpdate);
		
		XMLHelper.WriteNode(root, "SkipSplash", skipSplash);

		XMLHelper.WriteNode(root, "NoTags", noTags);

		XMLHelper.WriteNode(root, "GameEventsMode", gameEventsMode);

		XMLHelper.WriteNode(root, "MapEmail", mapEmail);

		XMLHelper.WriteNode(root, "MainMenuPanel", mainMenuPanel);
		XMLHelper.WriteNode(root, "StoryPanel", storyPanel);
		XMLHelper.WriteNode(root, "InceptionPanel", inceptionPanel);
		XMLHelper.WriteNode(root, "SimulacrumPanel", simulacrumPanel);
		XMLHelper.WriteNode(root, "ExchangePanel", exchangePanel);
		XMLHelper.WriteNode(root, "ExchangeGridView", exchangeGridView);
		XMLHelper.WriteNode(root, "SortLoadSave", sortLoadSave);
		XMLHelper.WriteNode(root, "SortShipEditor", sortShipEditor);
		XMLHelper.WriteNode(root, "SortEditor", sortEditor);
		XMLHelper.WriteNode(root, "SortFinalized", sortFinalized);

		// MapHandler Filters
		XMLHelper.WriteNode(root, "mh_favoriteFilter", mh_favoriteFilter);
		XMLHelper.WriteNode(root, "mh_inprogressFilter", mh_inprogressFilter);
		XMLHelper.WriteNode(root, "mh_completedFilter", mh_completedFilter);
		XMLHelper.WriteNode(root, "mh_notPlayedFilter", mh_notPlayedFilter);
		XMLHelper.WriteNode(root, "mh_downloadedFilter", mh_downloadedFilter);
		XMLHelper.WriteNode(root, "mh_textFilter", mh_textFilter);
		XMLHelper.WriteNode(root, "mh_startNum", mh_startNum);
		XMLHelper.WriteNode(root, "mh_minWidth", mh_minWidth);
		XMLHelper.WriteNode(root, "mh_maxWidth", mh_maxWidth);
		XMLHelper.WriteNode(root, "mh_minHeight", mh_minHeight);
		XMLHelper.WriteNode(root, "mh_maxHeight", mh_maxHeight);
		XMLHelper.WriteNode(root, "mh_minRating", mh_minRating);
		XMLHelper.WriteNode(root, "mh_myRatingsFilter", mh_myRatingsFilter);
		XMLHelper.WriteNode(root, "mh_minNumRatings", mh_minNumRatings);
		XMLHelper.WriteNode(root, "mh_sortBy", mh_sortBy);
		XMLHelper.WriteNode(root, "mh_reverseSort", mh_reverseSort);
		XMLHelper.WriteNode(root, "mh_mapTypeSim", mh_mapTypeSim);
		XMLHelper.WriteNode(root, "mh_mapTypeCustom", mh_mapTypeCustom);

		// Simulacrum Filters
		XMLHelper.WriteNode(root, "ms_favoriteFilter", ms_favoriteFilter);
		XMLHelper.WriteNode(root, "ms_inprogressFilter", ms_inprogressFilter);
		XMLHelper.WriteNode(root, "ms_completedFilter", ms_completedFilter);
		XMLHelper.WriteNode(root, "ms_notPlayedFilter", ms_notPlayedFilter);
		XMLHelper.WriteNode(root, "ms_textFilter", ms_textFilter);
		XMLHelper.WriteNode(root, "ms_startNum", ms_startNum);
		XMLHelper.WriteNode(root, "ms_minRating", ms_minRating);
		XMLHelper.WriteNode(root, "ms_myRatingsFilter", ms_myRatingsFilter);
		XMLHelper.WriteNode(root, "ms_minNumRatings", ms_minNumRatings);
		XMLHelper.WriteNode(root, "ms_sortBy", ms_sortBy);
		XMLHelper.WriteNode(root, "ms_reverseSort", ms_reverseSort);

		XMLHelper.WriteNode(root, "MissionMakerData", missionMakerData);

		XMLHelper.WriteNode(root, "UIScale", uiscale);
		XMLHelper.WriteNode(root, "UILean", uilean);
		XMLHelper.WriteNode(root, "DragDropButtons", dragDropButtons);
		XMLHelper.WriteNode(root, "Creepified", creepified);
		XMLHelper.WriteNode(root, "HealthColoring", healthColoring);

		// Colors are written with XMLHelper's color overload, in the form that
		// XMLHelper.ReadColorNode reads back in Read.
		XMLHelper.WriteNode(root, "cnPaintColor", cnPaintColor);
		XMLHelper.WriteNode(root, "cnBackgroundColor", cnBackgroundColor);
		XMLHelper.WriteNode(root, "cnGridColor", cnGridColor);

		XMLHelper.WriteNode(root, "InceptionUnlocked", inceptionUnlocked);
		XMLHelper.WriteNode(root, "SimulacrumUnlocked", simulacrumUnlocked);
		XMLHelper.WriteNode(root, "ExchangeUnlocked", exchangeUnlocked);
		XMLHelper.WriteNode(root, "ShipEditorUnlocked", shipEditorUnlocked);
		XMLHelper.WriteNode(root, "MissionEditorUnlocked", missionEditorUnlocked);

		
		// The document is serialized to a string in memory first, so the file is touched only
		// after the whole document has been built.
		StringWriter stringWriter = new StringWriter();
		xmlDocument.Save(stringWriter);
		string xmlString = stringWriter.ToString();

		try {
			// CreateDirectory does nothing if the directory already exists and creates any missing
			// parent directories. This makes the first save work before the directory exists.
			Directory.CreateDirectory(fp);
			// WriteAllText replaces the whole existing file with the new text.
			File.WriteAllText(fp + "GameSettings.xml", xmlString);
		}
		catch (Exception e) {
			// Only the stack trace is logged and the exception is not rethrown, so callers get no
			// signal that the save failed and the in-memory values remain the only copy.
			Debug.Log(e.StackTrace);
		}
	}
}
