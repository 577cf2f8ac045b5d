/*
 * Lists ship designs in a paged panel and hands the chosen one to the loadout editor or the
 * in-game inventory. The stock view builds one row per embedded ship in a single list. The custom
 * view reads every .dat file in the ships directory, keeps those that pass the size and module
 * toggles, sorts them by the saved setting and shows one page at a time, with the page size taken
 * from the scroll view height. Rows are ShipEntry objects that call back into ShipRowClicked and
 * DeleteShip. Refreshes on enable and on view switches are deferred with Invoke, and size changes
 * are batched into LateUpdate.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions; // regex
using System.IO;

public class ShipBrowserPanel : MonoBehaviour
{
	/// <summary>
	/// Instantiated only in opening-panel mode, to hold a copy of the clicked stock ship.
	/// </summary>
	public GameObject buildShipContainerPrefab;
	public GameObject scrollView;
	public GameObject shipEntryPrefab;
	public GameObject shipFilePanel;
	public GameObject stockControlPanel;
	public GameObject customControlPanel;
	public GameObject pageControls;

	public Text pageText;

	public InputField createShipText;

	public ShipBrowserModalPanel modalPanel;

	/// <summary>
	/// Loadout editor that receives the selected ship through its buildShipContainer; several
	/// methods auto-select a ship when that field is null.
	/// </summary>
	public EditLoadoutPanel elop;

	/// <summary>
	/// When this is set, a clicked ship is added to the inventory, and closing the panel calls
	/// OutUI and OutMenuUI on it.
	/// </summary>
	public GameControls gameControls;

	public MODE mode;

	/// <summary>
	/// Inspector value, copied through the viewMode setter in Awake so the page controls match it
	/// from the start.
	/// </summary>
	public VIEWMODE viewModeUE;
	private VIEWMODE _viewMode;
	public VIEWMODE viewMode
	{
		get { return _viewMode; }
		// Page controls are hidden only in the stock view, which lists every stock ship without
		// paging.
		set
		{
			_viewMode = value;
			if (_viewMode == VIEWMODE.STOCK) 
				pageControls.SetActive(false);
			else
				pageControls.SetActive(true);
		}
	}

	/// <summary>
	/// Size toggles; RefreshShipList combines the ones that are on into a single hull-count range.
	/// </summary>
	public Toggle filterSizeSmall;
	public Toggle filterSizeMedium;
	public Toggle filterSizeLarge;
	public Toggle filterSizeHuge;
	/// <summary>
	/// Module toggles; each one that is on adds a module type the ship must contain.
	/// </summary>
	public Toggle filterEngine;
	public Toggle filterLathe;
	public Toggle filterLaser;
	public Toggle filterCannon;
	public Toggle filterMissile;
	public Toggle filterParticleBeam;
	public Toggle filterTank;
	public Toggle filterPort;
	public Toggle filterGuppy;
	public Toggle filterShield;
	public Toggle filterFighters;
	public Toggle filterGrabber;
	public Toggle filterMK7;
	public Toggle filterDischarge;

	[NonSerialized]
	public BuildShipContainer tempBuildShipContainer; // populated when a ship is chosen from the opening panel.

	public enum VIEWMODE
	{
		STOCK,
		CUSTOM,
		ONLINE
	}

	public enum MODE
	{
		OPENINGPANEL,
		SHIPEDITOR,
		MAPEDITOR
	}

	/// <summary>
	/// Set by OnRectTransformDimensionsChange and cleared in LateUpdate, so several resizes in one
	/// frame cause one recalculation.
	/// </summary>
	private bool dirtySize;

	/// <summary>
	/// Custom ships that passed the filters, in display order; the page methods index into this
	/// list.
	/// </summary>
	private List<Tuple<FileInfo, BuildShipData>> shipsViewing = new List<Tuple<FileInfo, BuildShipData>>();

	/// <summary>
	/// Starting value only; UpdateShipsPerPage replaces it with the number of 40-unit rows that fit
	/// in the scroll view.
	/// </summary>
	private int SHIPS_PER_PAGE = 5;

	private int pageCount;
	private int _currentPage;
	/// <summary>
	/// Assigning the page also recomputes pageCount and the label. For example, 12 ships at 5 per
	/// page give 3 pages, and page index 0 shows "1 of 3"; an empty list shows "1 of 0".
	/// </summary>
	private int currentPage
	{
		get { return _currentPage; }
		set
		{
			_currentPage = value;
			pageCount = Mathf.CeilToInt((float)shipsViewing.Count / (float)SHIPS_PER_PAGE);

			if (pageText != null)
				pageText.text = (_currentPage + 1).ToString() + " of " + pageCount;
		}
	}

	/// <summary>
	/// Upper-case names, each matching a stock case in GetShipData.
	/// </summary>
	public static string[] shipNames = {
        "LATHE",
        "DESTROYER",
        "JOVEN",
        "CRUISER",
        "MICROTANK",
        "TANKER",
        "GRABBER",
        "HAMMER",
        "WOLF",
        "MARAUDER",
        "DISCHARGER",
        "BIGNOSE",
        "CCLASS",
        "CARRIER",
        "VARRO"
    };

	public void Awake()
	{
		viewMode = viewModeUE;
	}
	private void LateUpdate()
	{
		if (dirtySize)
		{
			dirtySize = false;

			UpdateShipsPerPage();
		}
	}
	void UpdateShipsPerPage()
	{
		// Floors the height to whole 40-unit rows, so a height of 215 gives 5 ships per page.
		SHIPS_PER_PAGE = (int)Mathf.FloorToInt(scrollView.GetComponent<RectTransform>().GetHeight() / 40f);

		// Returns to the first page, because the old page index may not exist at the new size.
		currentPage = 0;

		// Only the custom view is paged, so only that view is redrawn here.
		if (viewMode == VIEWMODE.CUSTOM)
			ShowShipPage();
	}
	void OnRectTransformDimensionsChange()
	{
		dirtySize = true;
	}
	public void OnEnable()
	{
		// The list is rebuilt 0.05 seconds later rather than during enable.
		this.Invoke("RefreshShipList", 0.05f);

		// The editor's close button is shown only in map-editor mode.
		if (mode == MODE.MAPEDITOR)
			elop.closeButton.SetActive(true);
		else
			elop.closeButton.SetActive(false);
	}

	public void OnDisable()
	{
		// Removes the temporary stock-ship copy made in opening-panel mode, so it is not left in
		// the scene once the panel is disabled.
		if (tempBuildShipContainer != null)
		{
			Destroy(tempBuildShipContainer.gameObject);
			tempBuildShipContainer = null;
		}
	}

    public void OnCloseClicked()
    {
		if (gameControls != null)
		{
			gameControls.OutUI();
			gameControls.OutMenuUI();
		}

        // Disabling runs OnDisable, which destroys any temporary container.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Stock mode Ship Row clicked. This is populated the ShipEntry.bsi.
    /// Copy in the sample ship data and apply it to the current Ship Editor session.
    /// </summary>
    /// <param name="shipEntry"></param>
    public void ShipRowClicked(ShipEntry shipEntry)
	{
		// The row's item holds ship data already loaded by ShipEntry.Start or by the auto-select
		// code.
		BuildShipItem bsi = shipEntry.GetComponent<BuildShipItem>();

        if (elop != null)
        {
            // Here the editor gets a copy inside a fresh container from the prefab. Any earlier
            // temporary container is destroyed first, so only one exists at a time.
            if (mode == MODE.OPENINGPANEL) // Create a Temporary one to carry over to the Ship Editor
            {
                if (tempBuildShipContainer != null)
                {
                    Destroy(tempBuildShipContainer.gameObject);
                    tempBuildShipContainer = null;
                }

                tempBuildShipContainer = Instantiate(buildShipContainerPrefab).GetComponent<BuildShipContainer>();
                elop.buildShipContainer = bsi.GetCopy(tempBuildShipContainer);
            }
            else
            {
                // In the editors, the row's own item is handed over, so the editor and the row
                // share it.
                elop.buildShipContainer = bsi;
            }
        }

        // In game - add the chosen ship to the inventory
        if (gameControls != null)
        {
            gameControls.AddChosenCustomShipToInventory(bsi);
        }
    }
	public void DeleteShip(ShipEntry shipEntry)
	{
		// The entry travels through the dialog as its data argument and comes back in
		// DeleteShipCallback.
		modalPanel.ShowMessage("Delete Ship?", ShipBrowserModalPanel.DIALOG_MODE.YESNO, shipEntry, DeleteShipCallback);
    }
	void DeleteShipCallback(int state, object data)
	{
		// Only state 1 deletes the file; any other value leaves it in place.
		if (state == 1)
		{
			// The row's label is the file name without its extension (see ShipEntry.file), so
			// appending .dat rebuilds the path.
			string path = FileManager.GetShipsDir() + (data as ShipEntry).text.text + ".dat";

			File.Delete(path);

			// In the stock and custom views, refreshing marks the old rows dead and queues their
			// destruction. They stay in the hierarchy until the frame ends, which is why the
			// search below skips dead entries.
			RefreshShipList();

            // If the editor was showing the deleted ship, it switches to the first live row of the
            // new list, loaded from that row's file.
            if (elop.buildShipContainer == (data as ShipEntry).bsi)
            {
				// Find the first ship entry and set it as the current one in the ship Editor.
				ShipEntry[] sEA = shipFilePanel.transform.GetComponentsInChildren<ShipEntry>();

				foreach(ShipEntry sE in sEA)
				{
					if (!sE.dead)
					{
						BuildShipItem bsi = sE.GetComponent<BuildShipItem>();

						bsi.Init(sE.file);
						elop.buildShipContainer = bsi;
						break;
					}
				}
			}

        }
    }

	public void CreateShipButtonClicked()
	{
		string text = createShipText.text;
		
		text = text.Trim();
		
		// A name that is empty or only whitespace is ignored.
		if (text.Length <= 0)
			return;

		string path = FileManager.GetShipsDir() + text + ".dat";

		if (File.Exists(path))
		{
			modalPanel.ShowMessage("Ship Already Exists", ShipBrowserModalPanel.DIALOG_MODE.OK);
		}
		else
		{
			// Creates an empty file and closes it at once, so no handle stays open and the refresh
			// below lists it.
			FileStream fs = File.Create(path);

			if (fs != null)
				fs.Close();

			RefreshShipList();

			ShipEntry[] seA = GetComponentsInChildren<ShipEntry>(); // gets all said ship entries - some have destroy on queue

			FileInfo newFileInfo = new FileInfo(path);

			// Find and select the ship entry we just created.
			foreach (ShipEntry se in seA)
			{
				// Old rows hold files from the previous list, so only a new row can match. That
				// happens only when the new file passes the filters and lands on the first page;
				// under the time sort it is listed first as the newest file.
				if (se.file.FullName == newFileInfo.FullName)
				{
					if (elop != null)
					{
						BuildShipItem bsi = se.GetComponent<BuildShipItem>();

						// Loads the new, empty file into the row's item before the editor takes
						// it.
						bsi.Init(newFileInfo);

						elop.buildShipContainer = bsi;
					}

					break;
				}
			}

			// Set the ShipDetails input fields
			string nm = Path.GetFileNameWithoutExtension(newFileInfo.FullName);

            // The name is cut to 10 characters, so "Interceptor01" becomes "Intercepto".
            if (nm.Length > 10)
                nm = nm.Substring(0, 10);

            elop.nameInputField.text = nm;
            elop.OnNameEditFinished(nm);   // the ship takes the name, as a name typed in the field does
			elop.ApplyButtonClicked();
		}
	}

	#region Ships
	public static bool IsDestroyed(GameObject gameObject)
	{
		// Unity's overloaded == reports a destroyed object as null while the reference itself is
		// not null, so this returns true only for destroyed objects and not for real null
		// references.
		return gameObject == null && !ReferenceEquals(gameObject, null);
	}

	List<Tuple<string, byte[]>> stockShips;
	/// <summary>
	/// RefreshShipList calls this only while stockShips is null, so each embedded ship is read
	/// once; the order here is the order of the stock rows.
	/// </summary>
	void LoadStockShips()
	{
		stockShips = new List<Tuple<string, byte[]>>();
		stockShips.Add(new Tuple<string, byte[]>("Lathe", SaveGameManager.ReadDataEmbedded("ship_lathe")));
		stockShips.Add(new Tuple<string, byte[]>("Destroyer", SaveGameManager.ReadDataEmbedded("ship_destroyer")));
		stockShips.Add(new Tuple<string, byte[]>("Joven", SaveGameManager.ReadDataEmbedded("ship_joven")));
		stockShips.Add(new Tuple<string, byte[]>("Cruiser", SaveGameManager.ReadDataEmbedded("ship_cruiser")));
        stockShips.Add(new Tuple<string, byte[]>("MicroTank", SaveGameManager.ReadDataEmbedded("ship_relay")));
        stockShips.Add(new Tuple<string, byte[]>("Tanker", SaveGameManager.ReadDataEmbedded("ship_tanker")));
        stockShips.Add(new Tuple<string, byte[]>("Grabber", SaveGameManager.ReadDataEmbedded("ship_grabber")));
        stockShips.Add(new Tuple<string, byte[]>("Hammer", SaveGameManager.ReadDataEmbedded("ship_hammer")));
        stockShips.Add(new Tuple<string, byte[]>("Wolf", SaveGameManager.ReadDataEmbedded("ship_wolf")));
        stockShips.Add(new Tuple<string, byte[]>("Marauder", SaveGameManager.ReadDataEmbedded("ship_marauder")));
        stockShips.Add(new Tuple<string, byte[]>("Discharger", SaveGameManager.ReadDataEmbedded("ship_discharger")));
		stockShips.Add(new Tuple<string, byte[]>("BigNose", SaveGameManager.ReadDataEmbedded("ship_bignose")));
		stockShips.Add(new Tuple<string, byte[]>("C. Class", SaveGameManager.ReadDataEmbedded("ship_cclass")));
		stockShips.Add(new Tuple<string, byte[]>("Carrier", SaveGameManager.ReadDataEmbedded("ship_carrier")));
		stockShips.Add(new Tuple<string, byte[]>("Varro", SaveGameManager.ReadDataEmbedded("ship_varro")));
	}

    /// <summary>
    /// Called by the ship editor to rebuild the internal mechanical ship state from the stored BuildShipData
    /// </summary>
    /// <param name="shipName"></param>
    /// <param name="hullPlan"></param>
    /// <param name="centerX"></param>
    /// <param name="centerY"></param>
    public static BuildShipData GetShipData(string shipName, out int[,] hullPlan, out int centerX, out int centerY)
	{
		BuildShipData bsd = null;

		// Matching ignores case. CUSTOM and any unknown name return null with an empty 0 by 0 hull
		// plan and a centre of 0,0.
		switch (shipName.ToUpper())
		{
			case "CUSTOM":
				hullPlan = new int[0,0];
				centerX = 0;
				centerY = 0;
				break;
			case "LATHE":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_lathe"));
                hullPlan = bsd.hullPlan;
                // The centre is the command-module location plus one on each axis, so a module at
                // 4,6 gives a centre of 5,7.
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
			case "DESTROYER":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_destroyer"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
			case "JOVEN":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_joven"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
            case "HAMMER":
                bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_hammer"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
            case "CRUISER":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_cruiser"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
            case "MICROTANK":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_relay"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
            case "TANKER":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_tanker"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
            case "GRABBER":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_grabber"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
            case "WOLF":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_wolf"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
            case "MARAUDER":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_marauder"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
            case "DISCHARGER":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_discharger"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
			case "BIGNOSE":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_bignose"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
			case "CCLASS":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_cclass"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
			case "CARRIER":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_carrier"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
			case "VARRO":
				bsd = new BuildShipData(SaveGameManager.ReadDataEmbedded("ship_varro"));
                hullPlan = bsd.hullPlan;
                centerX = bsd.commandModuleLoc.x + 1;
                centerY = bsd.commandModuleLoc.y + 1;
                break;
			case "HQ":
                // HQ is built from Ship8 rather than from embedded data, and its BuildShipData is
                // assembled from Ship8's plan and default modules.
                hullPlan = Ship8.shipPlan;
                centerX = Ship8.commandCenterX;
                centerY = Ship8.commandCenterY;

                bsd = new BuildShipData();
				bsd.hullPlan = Ship8.shipPlan;
				// Stored as one less than the centre, matching the +1 the other cases add when
				// reading.
				bsd.commandModuleLoc = new IntPair(Ship8.commandCenterX - 1, Ship8.commandCenterY - 1);
				bsd.modulePlans = Ship8.GetDefaultModules();
				bsd.shipType = "Ship99";
				bsd.shipName = "HQ";
                break;
			default:
				hullPlan = new int[0,0];
				centerX = 0;
				centerY = 0;
				break;
		}

        return bsd;
    }
	public void RefreshAllIcons()
	{
		ShipEntry[] shipEntries = shipFilePanel.GetComponentsInChildren<ShipEntry>();

		foreach (ShipEntry shipEntry in shipEntries)
		{
			shipEntry.RefreshIcon();
		}
	}
	public void RefreshShipList()
	{
		// Stock rows come from embedded bytes and are not paged, while custom rows are filtered,
		// sorted and paged. In the ONLINE view neither branch runs, so the list is left as it is.
		if (viewMode == VIEWMODE.STOCK)
		{
			// Destroy entries
			ShipEntry[] shipEntries = shipFilePanel.GetComponentsInChildren<ShipEntry>();

			foreach (ShipEntry shipEntry in shipEntries)
			{
				shipEntry.DestroyShipEntry();
			}

			if (stockShips == null)
				LoadStockShips();

			// Create new entries
			ShipEntry first = null;
			foreach (Tuple<string, byte[]> se in stockShips)
			{
				GameObject shipEntryGameObject = (GameObject)Instantiate(shipEntryPrefab, Vector3.zero, Quaternion.identity);
				ShipEntry shipEntry = shipEntryGameObject.GetComponent<ShipEntry>();

				// Delete buttons are hidden whenever a GameSpace instance exists.
				if (GameSpace.instance != null)
				{
					shipEntry.deleteButton.SetActive(false);
				}

				if (first == null)
				{
					first = shipEntry;
				}

				// Stock rows get bytes and no file, so ShipEntry.Start initializes them from data,
				// and the date label is hidden.
				shipEntry.data = se.Item2;
				shipEntry.text.text = se.Item1;

				shipEntry.dateText.gameObject.SetActive(false);

				shipEntryGameObject.transform.SetParent(shipFilePanel.transform);
				shipEntryGameObject.transform.localScale = new Vector3(1f, 1f, 1f);
				shipEntryGameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
			}

			// When the editor has no ship yet, the first row is loaded right away, before its own
			// Start runs, and then selected.
			if (elop != null && elop.buildShipContainer == null && first != null)
			{
				BuildShipItem bsi = first.GetComponent<BuildShipItem>();
				bsi.Init(first.data);
				ShipRowClicked(first);
			}
		}
		else if (viewMode == VIEWMODE.CUSTOM)
		{
			// read file
			string path = FileManager.GetShipsDir();
			DirectoryInfo directoryInfo = new DirectoryInfo(path);

			// Every file is parsed on each refresh, because the filters need its hull count and
			// module types.
			FileInfo[] fileInfos = directoryInfo.GetFiles("*.dat");

			shipsViewing.Clear();

			foreach (FileInfo fileInfo in fileInfos)
			{
				BuildShipData bsd = new BuildShipData();
				bsd.LoadShip(fileInfo.FullName);

				bool include = false;

				// The size toggles widen one range: the first toggle that is on sets the lower
				// bound and the last one sets the upper bound. Small and Large give 0 to 300, and
				// Medium alone gives 75 to 150. With no toggle on, the range -1 to int.MaxValue
				// passes any non-negative count.
				int minSize = -1;
				int maxSize = int.MaxValue;

				if (filterSizeSmall != null && filterSizeSmall.isOn) { minSize = 0; maxSize = 75; }
				if (filterSizeMedium != null && filterSizeMedium.isOn) { if (minSize < 0) minSize = 75; maxSize = 150; }
				if (filterSizeLarge != null && filterSizeLarge.isOn) { if (minSize < 0) minSize = 150; maxSize = 300; }
				if (filterSizeHuge != null && filterSizeHuge.isOn) { if (minSize < 0) minSize = 300; maxSize = int.MaxValue; }
				// Fail test?
				int hullCount = bsd.GetFilterHullCount();
				// A count outside the range (lower bound excluded, upper bound included) sets
				// include, which here means rejected. With Small on, 75 passes, while 76 and 0
				// fail.
				if (hullCount <= minSize || hullCount > maxSize) include = true;
				
				// Each module toggle that is on ANDs in a check, so a ship must have every
				// selected module type; with none on, every ship passes.
				bool include2 = true;
				if (filterEngine != null && filterEngine.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.ENGINE); }
				if (filterLathe != null && filterLathe.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.LATHE); }
				if (filterLaser != null && filterLaser.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.PARTICLEBEAM); }
				if (filterCannon != null && filterCannon.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.CANNON); }
				if (filterMissile != null && filterMissile.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.MISSILELAUNCHER); }
				if (filterParticleBeam != null && filterParticleBeam.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.SPACE); }
				if (filterTank != null && filterTank.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.TANK); }
				if (filterPort != null && filterPort.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.PORT); }
				if (filterGuppy != null && filterGuppy.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.CARGODRONE); }
				if (filterShield != null && filterShield.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.SHIELD); }
				if (filterFighters != null && filterFighters.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.FIGHTERBASE); }
				if (filterGrabber != null && filterGrabber.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.PARTICLEGRABBER); }
				if (filterMK7 != null && filterMK7.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.MK7); }
				if (filterDischarge != null && filterDischarge.isOn) { include2 = include2 && bsd.HasFilterModuleType(ShipPlan.ModuleType.DISCHARGE); }

				// A ship is kept only when the size test did not reject it and all module checks
				// passed.
				if (include == false && include2 == true)
				{
					shipsViewing.Add(new Tuple<FileInfo, BuildShipData>(fileInfo, bsd));
				}
			}

			int sort = GameSettings.sortShipEditor;

			// A setting of 0 puts the newest write time first; any other value sorts by file name,
			// ignoring case.
			if (sort == 0)
				shipsViewing.Sort((f1,f2)=>{ return f2.Item1.LastWriteTime.CompareTo(f1.Item1.LastWriteTime);});
			else
				shipsViewing.Sort((f1, f2) => { return f1.Item1.Name.ToUpper().CompareTo(f2.Item1.Name.ToUpper()); });

			// Jump to the first page
			currentPage = 0;
            ShowShipPage();
		}
	}
	void ShowShipPage()
	{
            // Destroy entries
            ShipEntry[] shipEntries = shipFilePanel.GetComponentsInChildren<ShipEntry>();

            foreach (ShipEntry shipEntry in shipEntries)
            {
                shipEntry.DestroyShipEntry();
            }

            // Add the ones for the current page
            ShipEntry first = null;

            // Picks the slice for this page. Page 1 at 5 per page with 7 ships gives begin 5 and
            // an end clamped from 10 to 7, so items 5 and 6 are shown.
            int begin = currentPage * SHIPS_PER_PAGE;
            int end = begin + SHIPS_PER_PAGE;

            if (end > shipsViewing.Count)
                end = shipsViewing.Count;

            for (int i = begin; i < end; i++)
            {
                Tuple<FileInfo, BuildShipData> t = shipsViewing[i];

                GameObject shipEntryGameObject = (GameObject)Instantiate(shipEntryPrefab, Vector3.zero, Quaternion.identity);
                ShipEntry shipEntry = shipEntryGameObject.GetComponent<ShipEntry>();

                if (GameSpace.instance != null)
                {
                    shipEntry.deleteButton.SetActive(false);
                }

                if (first == null)
                {
                    first = shipEntry;
                }

                // Setting file fills the name and date labels; the row's item is loaded later in
                // its Start.
                shipEntry.file = t.Item1;

                shipEntryGameObject.transform.SetParent(shipFilePanel.transform);
                shipEntryGameObject.transform.localScale = new Vector3(1f, 1f, 1f);
                shipEntryGameObject.transform.localPosition = new Vector3(0f, 0f, 0f);
            }

            // As in the stock view, an editor with no ship gets the first row of the page.
            if (elop != null && elop.buildShipContainer == null && first != null)
            {
                BuildShipItem bsi = first.GetComponent<BuildShipItem>();
                bsi.Init(first.file);
                ShipRowClicked(first);
            }
    }
	public void BoundsCheckPage()
	{
		// Handles a list that may have shrunk. With 10 ships at 5 per page there are 2 pages, so a
		// page index of 2 moves back to 1 and the page is redrawn.
		pageCount = Mathf.CeilToInt((float)shipsViewing.Count / (float)SHIPS_PER_PAGE);

		// With an empty list pageCount is 0, so the first check clamps the page to 0.
		if (currentPage > pageCount - 1) { currentPage = Mathf.Max(pageCount - 1, 0);	ShowShipPage(); }
		if (currentPage < 0) { currentPage = 0; ShowShipPage(); }
	}
	public void IncreasePage()
	{
		// pageCount is recomputed so a list changed by a refresh is respected; the last valid
		// index is pageCount - 1.
		pageCount = Mathf.CeilToInt((float)shipsViewing.Count / (float)SHIPS_PER_PAGE);

		if (currentPage < pageCount - 1)
		{
			currentPage++;
			ShowShipPage();
		}
	}
	public void DecreasePage()
	{
		if (currentPage > 0)
		{
			currentPage--;
			ShowShipPage();
		}
	}
	public void TimeSortClicked()
	{
		// The choice is saved in GameSettings, and the list is rebuilt with it.
		GameSettings.sortShipEditor = 0;

		GameSettings.Write();

		RefreshShipList();
	}
	public void NameSortClicked()
	{
		GameSettings.sortShipEditor = 1;

		GameSettings.Write();

		RefreshShipList();
	}
	public void StockClicked()
	{
		stockControlPanel.SetActive(true);
		customControlPanel.SetActive(false);

		// Setting the view hides the page controls, and the stock list is rebuilt at once.
		viewMode = VIEWMODE.STOCK;

		RefreshShipList();
	}
	public void CustomClicked()
	{
		stockControlPanel.SetActive(false);
		customControlPanel.SetActive(true);
		
        viewMode = VIEWMODE.CUSTOM;

        // The refresh is delayed by 1/30 of a second and runs through DelayedRefreshShipList.
        this.Invoke("DelayedRefreshShipList", 1f / 30f);
	}
	public void OnlineClicked()
	{
		stockControlPanel.SetActive(false);
		customControlPanel.SetActive(true);

		// This shows the custom controls, but RefreshShipList has no branch for the ONLINE view.
		viewMode = VIEWMODE.ONLINE;

        this.Invoke("DelayedRefreshShipList", 1f / 30f);
    }
    void DelayedRefreshShipList()
	{
        // Rows per page are recomputed from the scroll view height before the list is rebuilt.
        UpdateShipsPerPage();

        RefreshShipList();
	}
	#endregion
}
