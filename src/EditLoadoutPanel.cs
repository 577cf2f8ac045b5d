/*
 * Runs a ship-loadout editor: it loads the hull grid and module placements of one
 * BuildShipContainer into editable UI, lets the player paint hull cells and drag modules on a cell
 * grid, and writes the result back on Apply. Assigning buildShipContainer is the entry point: it
 * rebuilds hullEditDict (hull images keyed by cell) and inventoryModules (placed modules), and
 * centers them in a maximum-size working area. Edits set buildShipContainerDirty, which
 * RefreshCosts turns into visible Apply/Cancel buttons and which makes switching or closing go
 * through confirmPanel first. Apply shrinks the grid to the hull's bounds, saves it, then expands
 * it again for editing. In RESTRICTED mode, placing and removing modules moves counts through the
 * build panel's unapplied inventory; Apply merges those counts and Cancel clears them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class EditLoadoutPanel: BuildShipContainer
{
	/// <summary>
	/// Pixel size of one grid cell. It converts between cell coordinates and local UI positions in
	/// the hull, module and selected-piece panels.
	/// </summary>
	static public int cellSize = 14;
	
	public GameObject coverPanel;

	public GameObject confirmCancelPanel;

	[Serializable]
	public class OnDisableEvent: UnityEngine.Events.UnityEvent
	{
		
	}
	
	/// <summary>
	/// FULL shows the hull editing and export controls and keeps every inventory button usable.
	/// RESTRICTED hides them, enables only buttons whose stock is nonzero, and charges placed
	/// modules against unapplied inventory.
	/// </summary>
	public enum MODE
	{
		FULL,
		RESTRICTED
	}
	
	public MODE mode = MODE.FULL;
	
	public GameObject fileBrowserPanelPrefab;
	
	/// <summary>
	/// Pause state found in OnEnable, so OnDisable only unpauses a game that this panel paused.
	/// </summary>
	bool alreadyPaused = false;

	public OnDisableEvent onDisabled;

	public Camera renderingCamera;
	
	public ShipBrowserPanel shipBrowserPanel;
	
	public Sprite LOCOMMANDSprite;
	public Sprite LOCANNONSprite;
	public Sprite LOLASERSprite;
	public Sprite LOMISSILELAUNCHERSprite;
	public Sprite LOPARTICLEBEAMSprite;
	public Sprite LODISCHARGESprite;
	public Sprite LOENGINESprite;
	public Sprite LOTANKSprite;
	public Sprite LOCARGODRONESprite;
	public Sprite LOPORTSprite;
	public Sprite LOLATHESprite;
	public Sprite LOFIGHTERBASESprite;
	public Sprite LOPARTICLEMAKERSprite;
	public Sprite LOSHIELDSprite;
	public Sprite LOINFECTORSprite;
	public Sprite LOREACTORSprite;
	public Sprite LOHEADQUARTERSSprite;
	public Sprite LOPARTICLEGRABBERSprite;
	public Sprite LOMK7Sprite;
	
	public Button engineInventoryButton;
	public Button latheInventoryButton;
	public Button laserInventoryButton;
	public Button cannonInventoryButton;
	public Button missileLauncherInventoryButton;
	public Button particleBeamInventoryButton;
	public Button dischargeInventoryButton;
	public Button tankInventoryButton;
	public Button portInventoryButton;
	public Button cargoDroneInventoryButton;
	public Button shieldInventoryButton;
	public Button reactorInventoryButton;
	public Button fighterBaseInventoryButton;
	public Button particleGrabberInventoryButton;
	public Button mk7InventoryButton;
	public GameObject applyButton;
	public GameObject cancelButton;
	public GameObject externalButton;
	public GameObject closeButton;
	public GameObject editShipsButton;
	
	public GameObject editBackgroundPanel;
	/// <summary>
	/// Point in the parent's anchored space that SetHullPanelSizeandLoc keeps the hull panel
	/// centered on.
	/// </summary>
	float HULL_CENTERX = 265.0f;
	float HULL_CENTERY = 268.0f;

	public GameObject modulePanel;
	
	
	public GameObject hullPanel;
	public GameObject selectedHullPiecePanel;
	
	public GameObject hullSectionImagePrefab;
	public GameObject hullEditButton;
	public GameObject hullAxisPanel;
	public Sprite hullFull;
	public Sprite hullHalf;
	public Sprite hullQuarter;
	public Sprite hullFullBorder;
	public Sprite hullHalfBorder;
	public Sprite hullQuarterBorder;
	public Sprite hullArmor;
	public GameObject inventoryModulePrefab;
	public GameObject exportPRPLButton;
	public GameObject customGraphicsButton;
	public OpeningPanel openingPanel;
	
	public HullEditPanel hullEditPanel;

	public GameObject customGraphicsPanel;
	public GameObject inventoryCover;

	public GameObject appliedText;
	public GameObject infoText;
	public GameObject statusText;

	public Text commandModuleCostText;
	public Text hullCostText;
	public Text modulesCostText;
	public Text totalCostText;
	public InputField nameInputField;

	public InventoryConfirm confirmPanel;

	/// <summary>
	/// Hull cells being edited, keyed by cell (x, y), with cells holding NONE left out. Lookups
	/// build new Tuple keys, so they depend on Tuple comparing by its x and y values.
	/// </summary>
	public Dictionary<Tuple<int, int>, HullSectionImage> hullEditDict = null;

	/// <summary>
	/// Command module cell recorded when modules are rebuilt from the saved plan.
	/// </summary>
	private IntPair commandModuleInitialPosition;

	[NonSerialized]
	public Dictionary<ShipPlan.ModuleType, IntPair> moduleCounts = new Dictionary<ShipPlan.ModuleType, IntPair>();

	[NonSerialized]
	public HashSet<InventoryModule> inventoryModules = new HashSet<InventoryModule>();
	
	/// <summary>
	/// Grid width in cells. Setting it resizes and moves all three panels through
	/// SetHullPanelSizeandLoc, which also marks the container dirty.
	/// </summary>
	private int _hullWidth = 0;
	public int hullWidth
	{
		get { return _hullWidth; }
		set 
		{ 
			_hullWidth = value; 
			SetHullPanelSizeandLoc();
		}
	}
	
	private int _hullHeight = 0;
	public int hullHeight
	{
		get { return _hullHeight; }
		set 
		{ 
			_hullHeight = value; 
			SetHullPanelSizeandLoc();
		}
	}
	
	/// <summary>
	/// Turning hull editing on first sends any module held on the cursor back to inventory, then
	/// shows inventoryCover over the inventory buttons.
	/// </summary>
	private bool _editHull = false;
	public bool editHull
	{
		get { return _editHull; }
		set 
		{ 
			_editHull = value;
			if (grabbedInventoryModule != null)
			{
				ReturnInventoryModule(grabbedInventoryModule);
				grabbedInventoryModule = null;
			}
			inventoryCover.SetActive(_editHull);
		}
	}
	
	[NonSerialized]
	public ShipPlan shipPlan = null;
	
	/// <summary>
	/// The module that follows the mouse in Update. Setting it clears the grabbed flag on the
	/// previous module, raises the new one to the top of the draw order, and refreshes the
	/// Apply/Cancel buttons.
	/// </summary>
	private InventoryModule _grabbedInventoryModule = null;
	public InventoryModule grabbedInventoryModule
	{
		get { return _grabbedInventoryModule; }
		set 
		{ 
			if (_grabbedInventoryModule != null)
			{
				_grabbedInventoryModule.grabbed = false;
			}
			_grabbedInventoryModule = value; 
			if (_grabbedInventoryModule != null)
			{
				_grabbedInventoryModule.grabbed = true;
				_grabbedInventoryModule.transform.SetAsLastSibling();
			}
			RefreshCosts();
		}
	}
	
	
	[NonSerialized]
	public bool buildShipContainerDirty = false;
	
	/// <summary>
	/// Switching containers while edits are unapplied does not switch at all. It passes the
	/// requested container to confirmPanel and leaves the current one in place. Otherwise it
	/// reverts the old container's pending edits, moves the yellow highlight, and rebuilds hull and
	/// modules from the new container's saved plan. CenterHull marks the container dirty, so the
	/// flag is cleared only after it. A null container leaves the editor empty and shows
	/// coverPanel.
	/// </summary>
	private BuildShipContainer _buildShipContainer = null;
	public BuildShipContainer buildShipContainer
	{
		get { return _buildShipContainer; }
		set 
		{ 
			if (buildShipContainerDirty && _buildShipContainer != null)
			{
				confirmPanel.buildShipContainer = value;
				confirmPanel.Show(true);
			}
			else
			{
				if (_buildShipContainer != null)
				{
					CancelButtonClicked();
				}
				
				if (_buildShipContainer is BuildShipButton)
				{
					HighlightBuildShipButton(_buildShipContainer as BuildShipButton, false);
				}
				_buildShipContainer = value;
				if (_buildShipContainer is BuildShipButton)
				{
					HighlightBuildShipButton(_buildShipContainer as BuildShipButton, true);
					if (_buildShipContainer != null)
					{
						_buildShipContainer.GetComponent<Graphic>().color = Color.yellow;
					}
				}
				
				ClearHullPanel();
				if (_buildShipContainer != null)
				{
					CreateHull();
					CreateInventoryModules();
				}
				
				CenterHull();
				
				if (_buildShipContainer != null)
				{
					nameInputField.text = _buildShipContainer.shipName;
				}
				
				buildShipContainerDirty = false;
				RefreshCosts();
			}
			coverPanel.SetActive(_buildShipContainer == null);
			
		}
	}
	
	/// <summary>
	/// Makes the panel edit its own BuildShipContainer data instead of a build-panel button's.
	/// </summary>
	public void AssignSelfBSC()
	{
		buildShipContainer = this;
	}
	
	/// <summary>
	/// Pauses the game unless it was already paused, sets mode-dependent controls, then picks what
	/// to edit. The order is: the selected command module's button, then the game controls' current
	/// build button, then the first build button if nothing is loaded yet; if a button is already
	/// loaded, it is highlighted again.
	/// </summary>
	public void OnEnable()
	{
		if (GameSpace.instance != null)
		{
			alreadyPaused = GameSpace.instance.paused;
		}
		
		if (!alreadyPaused && GameSpace.instance != null)
		{
			GameSpace.instance.paused = true;
		}
		
		if (mode == MODE.FULL)
		{
			hullEditButton.SetActive(true);
			hullAxisPanel.SetActive(true);
			exportPRPLButton.SetActive(true);
		}
		else
		{
			hullEditButton.SetActive(false);
			hullAxisPanel.SetActive(false);
			exportPRPLButton.SetActive(false);
		}
		if (GameSpace.instance != null)
		{
			Module module = GameSpace.instance.gameControls.selectedModule;
			BuildShipButton buildShipButton = GameSpace.instance.gameControls.buildShipButton;
			if (mode == MODE.RESTRICTED)
			{
				// RESTRICTED mode cancels the current game-control action, after the selected
				// module and button have already been read above.
				GameSpace.instance.gameControls.Cancel(false);
			}

			RefreshPanels(true);
			RefreshInventoryTotals();

			appliedText.SetActive(false);
			if (module != null && module is CommandModule && (module as CommandModule).buildShipButton != null)
			{
				buildShipContainer = (module as CommandModule).buildShipButton;
			}
			else if (buildShipButton != null)
			{
				buildShipContainer = buildShipButton;
			}
			else if (buildShipContainer == null)
			{
				BuildShipButton firstBuildShipButton = GameSpace.instance.buildPanel.GetFirstBuildShipButton();
				if (firstBuildShipButton != null)
				{
					buildShipContainer = firstBuildShipButton;
				}
			}
			else if (buildShipContainer is BuildShipButton)
			{
				HighlightBuildShipButton(buildShipContainer as BuildShipButton, true);
			}
		}
		
		RefreshCosts();
	}
	
	/// <summary>
	/// Listeners run even without a GameSpace. With one, the panel unpauses the game if it paused
	/// it, discards unapplied edits, and removes the button highlight.
	/// </summary>
	public void OnDisable()
	{
		if (onDisabled != null)
		{
			onDisabled.Invoke();
		}
		if (GameSpace.instance == null)
		{
			return;
		}
		if (!alreadyPaused)
		{
			GameSpace.instance.paused = false;
			alreadyPaused = false;
		}
		
		CancelButtonClicked();
		RefreshPanels(false);
		if (buildShipContainer is BuildShipButton)
		{
			HighlightBuildShipButton(buildShipContainer as BuildShipButton, false);
		}
		
		if (GameSpace.instance != null)
		{
			GameSpace.instance.gameControls.OutUI();
			GameSpace.instance.gameControls.OutMenuUI();
		}
	}
	
	/// <summary>
	/// Removes every module except the command module. The loop goes over a copy of the set, so it
	/// is unaffected if destroying a module alters inventoryModules. In RESTRICTED mode each
	/// removed module's type is given back to unapplied stock.
	/// </summary>
	public void RemoveAllModulesButtonClicked()
	{
		InventoryModule[] tempArray = new InventoryModule[inventoryModules.Count];
		inventoryModules.CopyTo(tempArray);
		foreach (InventoryModule inventoryModule in tempArray)
		{
			if (inventoryModule.moduleType != ShipPlan.ModuleType.COMMAND)
			{
				if (GameSpace.instance != null && mode == MODE.RESTRICTED)
				{
					GameSpace.instance.buildPanel.IncrementUnappliedModuleInventory(inventoryModule.moduleType);
				}
				inventoryModule.DestroyInventoryModule();
			}
		}
		buildShipContainerDirty = true;
		RefreshInventoryTotals();
	}
	
	/// <summary>
	/// A name change counts as an unapplied edit, so the Apply/Cancel buttons appear.
	/// </summary>
	public void OnNameEditFinished(string val)
	{
		if (buildShipContainer != null)
		{
			buildShipContainer.shipName = val;
			buildShipContainerDirty = true;
			RefreshCosts();
		}
	}
	
	public void CustomGraphicsButtonClicked()
	{
		customGraphicsPanel.SetActive(true);
	}
	
	/// <summary>
	/// With unapplied edits, the confirm panel is given a null target, so confirming closes the
	/// editor instead of switching to another container.
	/// </summary>
	public void CloseClicked()
	{
		if (buildShipContainerDirty)
		{
			confirmPanel.buildShipContainer = null;
			confirmPanel.Show(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Compares the edit state with the container's saved plan. A BuildShipItem whose file does not
	/// exist reports no changes. The grid is tightened first so edited coordinates share the saved
	/// plan's origin. Modules are matched in both directions by type and cell, skipping the command
	/// module. Hull cells are compared both ways as well: an edited cell outside the saved array
	/// counts as a change, and a saved cell missing from the edits counts as 0.
	/// </summary>
	private bool HasUnappliedChanges()
	{
		if (buildShipContainer is BuildShipItem && !(buildShipContainer as BuildShipItem).FileExists())
		{
			return false;
		}
		
		// This shifts and resizes the live grid as a side effect, not just the comparison.
		TightenSizeAroundHull();
		foreach (InventoryModule inventoryModule in inventoryModules)
		{
			if (inventoryModule.moduleType == ShipPlan.ModuleType.COMMAND)
			{
				continue;
			}
			if (!HasModulePlan(inventoryModule))
			{
				return true;
			}
		}
		
		if (buildShipContainer != null)
		{
			foreach (ShipPlan.ModulePlan modulePlan in buildShipContainer.modulePlans)
			{
				if (modulePlan.moduleType == ShipPlan.ModuleType.COMMAND)
				{
					continue;
				}
				if (!HasInventoryModule(modulePlan))
				{
					return true;
				}
			}
		}
		
		if (hullEditDict != null)
		{
			foreach (KeyValuePair<Tuple<int, int>, HullSectionImage> keyValuePair in hullEditDict)
			{
				int x = keyValuePair.Key.x;
				int y = keyValuePair.Key.y;
				if (x >= buildShipContainer.hullPlan.GetLength(0))
				{
					return true;
				}
				if (y >= buildShipContainer.hullPlan.GetLength(1))
				{
					return true;
				}
				if (buildShipContainer.hullPlan[x, y] != (int)keyValuePair.Value.hullType)
				{
					return true;
				}
			}
			
			for (int j = 0; j < buildShipContainer.hullPlan.GetLength(1); j++)
			{
				for (int i = 0; i < buildShipContainer.hullPlan.GetLength(0); i++)
				{
					int savedType = buildShipContainer.hullPlan[i, j];
					
					HullSectionImage hullSectionImage = null;
					hullEditDict.TryGetValue(new Tuple<int, int>(i, j), out hullSectionImage);
					
					int editedType = 0;
					if (hullSectionImage != null)
					{
						editedType = (int)hullSectionImage.hullType;
					}
					
					if (editedType != savedType)
					{
						return true;
					}
				}
			}
		}
	
		return false;
	}
	
	/// <summary>
	/// True when some saved module plan has this module's type and exact cell. Duplicates are not
	/// counted, so two identical modules both match one plan.
	/// </summary>
	private bool HasModulePlan(InventoryModule imod)
	{
		foreach (ShipPlan.ModulePlan modulePlan in buildShipContainer.modulePlans)
		{
			IntPair cellPosition = imod.GetCellPosition();
			if (modulePlan.moduleType == imod.moduleType && modulePlan.locX == cellPosition.x && modulePlan.locY == cellPosition.y)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Reverse of HasModulePlan: true when some placed module matches the plan's type and cell.
	/// </summary>
	private bool HasInventoryModule(ShipPlan.ModulePlan mp)
	{
		foreach (InventoryModule imod in inventoryModules)
		{
			IntPair cellPosition = imod.GetCellPosition();
			if (mp.moduleType == imod.moduleType && mp.locX == cellPosition.x && mp.locY == cellPosition.y)
			{
				return true;
			}
		}
		return false;
	}
	
	private void HighlightBuildShipButton(BuildShipButton bsb, bool on)
	{
		if (bsb == null)
		{
			return;
		}
		if (on)
		{
			bsb.GetComponent<Graphic>().color = Color.yellow;
		}
		else
		{
			bsb.GetComponent<Graphic>().color = Color.white;
		}
	}
	
	/// <summary>
	/// Alt+C spawns a HEADQUARTERS module. While a module is held it snaps to the grid under the
	/// mouse. While a hull piece is selected, that piece snaps the same way.
	/// </summary>
	public void Update()
	{
		if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
		{
			if (Input.GetKeyDown(KeyCode.C))
			{
				BuildInventoryModuleButtonClicked("HEADQUARTERS");
			}
		}
		
		if (grabbedInventoryModule != null)
		{
			int moduleWidth = ShipPlan.GetModuleWidth(grabbedInventoryModule.moduleType);
			int moduleHeight = ShipPlan.GetModuleHeight(grabbedInventoryModule.moduleType);
			Vector2 vector;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(modulePanel.transform as RectTransform, Input.mousePosition, renderingCamera, out vector);
			// Moves the cursor point back by half the module's size in whole cells so the cursor
			// sits near its middle. With width 3, 3/2 = 1 cell = 14 px.
			vector -= new Vector2(moduleWidth / 2 * cellSize, moduleHeight / 2 * cellSize);
			// The cast truncates toward zero and negative results are then lowered by one. For
			// example, local x = -20 gives (int)(-1.43) = -1, then -2, so the module sits at -28
			// px; x = -5 gives 0 and stays at 0.
			Vector2 newCellPosition = new Vector2((int)(vector.x / cellSize), (int)(vector.y / cellSize));
			if (newCellPosition.x < 0f)
			{
				newCellPosition.x--;
			}
			if (newCellPosition.y < 0f)
			{
				newCellPosition.y--;
			}
			grabbedInventoryModule.transform.localPosition = new Vector3(newCellPosition.x * cellSize, newCellPosition.y * cellSize);
			grabbedInventoryModule.UpdateLegalPosition();
		}
		if (hullEditPanel != null && hullEditPanel.selectedHullPiece != null && hullEditPanel.selectedHullPiece.gameObject.activeSelf)
		{
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(hullPanel.transform as RectTransform, Input.mousePosition, renderingCamera, out localPoint);
			// Same snapping as above, without the half-size offset, in the hull panel's space.
			Vector2 newCellPosition2 = new Vector2((int)(localPoint.x / cellSize), (int)(localPoint.y / cellSize));
			if (newCellPosition2.x < 0f)
			{
				newCellPosition2.x--;
			}
			if (newCellPosition2.y < 0f)
			{
				newCellPosition2.y--;
			}
			hullEditPanel.selectedHullPiece.transform.localPosition = new Vector3(newCellPosition2.x * cellSize, newCellPosition2.y * cellSize);
			hullEditPanel.selectedHullPiece.UpdateLegalPosition();
		}
	}
	
	public void RefreshPanels(bool visible)
	{
		if (gameObject != null && editShipsButton != null)
		{
		}
	}

	/// <summary>
	/// Does nothing but refresh costs when there is no GameSpace. Otherwise each inventory button's
	/// AmtText child shows the combined inventory count for its type. In FULL mode every button
	/// stays clickable; in RESTRICTED mode a button is disabled once its count is 0.
	/// </summary>
	public void RefreshInventoryTotals()
	{
		if (GameSpace.instance == null)
		{
			RefreshCosts();
			return;
		}

		int engines = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.ENGINE);
		int engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.ENGINE);
		engineInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = engines.ToString();
		engineInventoryButton.interactable = (mode == MODE.FULL || engines != 0);
		
		int lathe = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.LATHE);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.LATHE);
		latheInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = lathe.ToString();
		latheInventoryButton.interactable = (mode == MODE.FULL || lathe != 0);
		
		int laser = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.PARTICLEBEAM);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.PARTICLEBEAM);
		laserInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = laser.ToString();
		laserInventoryButton.interactable = (mode == MODE.FULL || laser != 0);
		
		int cannon = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.CANNON);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.CANNON);
		cannonInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = cannon.ToString();
		cannonInventoryButton.interactable = (mode == MODE.FULL || cannon != 0);

		int missileLauncher = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.MISSILELAUNCHER);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.MISSILELAUNCHER);
		missileLauncherInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = missileLauncher.ToString();
		missileLauncherInventoryButton.interactable = (mode == MODE.FULL || missileLauncher != 0);
		
		int particleBeam = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.SPACE);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.SPACE);
		particleBeamInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = particleBeam.ToString();
		particleBeamInventoryButton.interactable = (mode == MODE.FULL || particleBeam != 0);
		
		int dischargeBay = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.DISCHARGE);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.DISCHARGE);
		dischargeInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = dischargeBay.ToString();
		dischargeInventoryButton.interactable = (mode == MODE.FULL || dischargeBay != 0);
		
		int tank = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.TANK);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.TANK);
		tankInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = tank.ToString();
		tankInventoryButton.interactable = (mode == MODE.FULL || tank != 0);
		
		int port = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.PORT);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.PORT);
		portInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = port.ToString();
		portInventoryButton.interactable = (mode == MODE.FULL || port != 0);
		
		int cargoDrone = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.CARGODRONE);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.CARGODRONE);
		cargoDroneInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = cargoDrone.ToString();
		cargoDroneInventoryButton.interactable = (mode == MODE.FULL || cargoDrone != 0);
		
		int shield = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.SHIELD);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.SHIELD);
		shieldInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = shield.ToString();
		shieldInventoryButton.interactable = (mode == MODE.FULL || shield != 0);
		
		int reactor = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.REACTOR);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.REACTOR);
		reactorInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = reactor.ToString();
		reactorInventoryButton.interactable = (mode == MODE.FULL || reactor != 0);
		
		int fighterBase = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.FIGHTERBASE);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.FIGHTERBASE);
		fighterBaseInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = fighterBase.ToString();
		fighterBaseInventoryButton.interactable = (mode == MODE.FULL || fighterBase != 0);
		
		int particleGrabber = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.PARTICLEGRABBER);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.PARTICLEGRABBER);
		particleGrabberInventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = particleGrabber.ToString();
		particleGrabberInventoryButton.interactable = (mode == MODE.FULL || particleGrabber != 0);
		
		int mk7 = GameSpace.instance.buildPanel.GetCombinedModuleInventory(ShipPlan.ModuleType.MK7);
		engineTotal = GameSpace.instance.buildPanel.GetModuleTotal(ShipPlan.ModuleType.MK7);
		mk7InventoryButton.transform.FindChild("AmtText").GetComponent<Text>().text = mk7.ToString();
		mk7InventoryButton.interactable = (mode == MODE.FULL || mk7 != 0);
		RefreshCosts();
	}
	
	/// <summary>
	/// Shows the external button only while a container is loaded, and clears all cost texts if no
	/// ship plan has been built yet. Apply and Cancel are shown only when the container is dirty.
	/// </summary>
	public void RefreshCosts()
	{
		if (externalButton != null)
		{
			if (_buildShipContainer != null)
			{
				externalButton.SetActive(true);
			}
			else
			{
				externalButton.SetActive(false);
			}
		}
		
		if (shipPlan == null)
		{
			commandModuleCostText.text = string.Empty;
			hullCostText.text = string.Empty;
			modulesCostText.text = string.Empty;
			totalCostText.text = string.Empty;
			
			return;
		}
		
		if (buildShipContainerDirty && buildShipContainer != null)
		{
			if (applyButton != null)
			{
				applyButton.SetActive(true);
			}
			if (cancelButton != null)
			{
				cancelButton.SetActive(true);
			}
		}
		else
		{
			if (applyButton != null)
			{
				applyButton.SetActive(false);
			}
			if (cancelButton != null)
			{
				cancelButton.SetActive(false);
			}
		}
		
		int commandModuleBuildCost = ShipPlan.GetCommandModuleBuildCost2(hullEditDict);
		float hullCost;
		int hullSize;
		ShipPlan.GetHullSizeAndCost2(out hullSize, out hullCost, hullEditDict);
		int modulesCost = ShipPlan.GetModulesCost(inventoryModules);
		// The bracketed figure uses integer division: a cost of 201 shows "CM = 201 (100 s)".
		commandModuleCostText.text = "CM = " + commandModuleBuildCost + " (" + commandModuleBuildCost / 2 + " s)";
		hullCostText.text = "Hull = " + (int)hullCost;
		modulesCostText.text = "Modules = " + modulesCost;
		// The total is summed as a float and truncated once, so fractions of the hull cost can
		// carry into it.
		totalCostText.text = "TOTAL = " + (int)(commandModuleBuildCost + hullCost + modulesCost);
		
		// Finds the hull's bounding box for the size label. For keys with x from 2 to 9 the width
		// is 9 - 2 + 1 = 8. With no hull cells the minima reset to 0 and the maxima stay 0, so the
		// label shows 1 x 1.
		int maxX = 0;
		int minX = Int32.MaxValue;
		int maxY = 0;
		int minY = Int32.MaxValue;
		
		foreach (KeyValuePair<Tuple<int, int>, HullSectionImage> keyValuePair in hullEditDict)
		{
			if (keyValuePair.Key.x > maxX)
			{
				maxX = keyValuePair.Key.x;
			}
			if (keyValuePair.Key.y > maxY)
			{
				maxY = keyValuePair.Key.y;
			}
			if (keyValuePair.Key.x < minX)
			{
				minX = keyValuePair.Key.x;
			}
			if (keyValuePair.Key.y < minY)
			{
				minY = keyValuePair.Key.y;
			}
		}
		if (minX == Int32.MaxValue)
		{
			minX = 0;
		}
		if (minY == Int32.MaxValue)
		{
			minY = 0;
		}
		
		hullEditPanel.UpdateHullSizeText(maxX - minX + 1, maxY - minY + 1);
	}
	
	public void RefreshInventoryModulesLegalPosition()
	{
		foreach (InventoryModule inventoryModule in inventoryModules)
		{
			inventoryModule.UpdateLegalPosition();
		}
	}
	
	/// <summary>
	/// Spawns a module of the given type at the module panel's origin. The scale is reset after
	/// SetParent because Unity keeps the world transform by default when reparenting.
	/// </summary>
	public InventoryModule CreateInventoryModule(ShipPlan.ModuleType moduleType)
	{
		InventoryModule component = ((GameObject)Instantiate(inventoryModulePrefab, Vector3.zero, Quaternion.identity)).GetComponent<InventoryModule>();
		component.elop = this;
		component.transform.SetParent(modulePanel.transform);
		component.transform.SetAsLastSibling();
		component.transform.localScale = new Vector3(1f, 1f, 1f);
		component.transform.localPosition = new Vector3(0f, 0f, 0f);
		component.moduleType = moduleType;
		return component;
	}
	
	public void ApplyButtonClicked()
	{
		Apply();
	}
	
	/// <summary>
	/// Refuses to save hull that does not connect to the command module. It then tightens the grid
	/// to the hull's bounds so the saved origin is (0, 0). If the command module's spot is illegal
	/// there, the grid is re-expanded and the save is refused. Otherwise it writes the hull, sends
	/// illegally placed modules back, rebuilds modulePlans from module cells (the command module
	/// goes to commandModuleLoc instead), and pushes the result to the button's command module or
	/// saves the item file. Finally it expands the grid again for further editing.
	/// </summary>
	public bool Apply()
	{
		if (!IsHullContiguous())
		{
			statusText.SetActive(true);
			Text textComponent = statusText.GetComponentInChildren<Text>();
			textComponent.text = "ALL HULL MUST CONNECT TO THE COMMAND MODULE";
			return false;
		}
		TightenSizeAroundHull();
		
		foreach (InventoryModule inventoryModule in inventoryModules)
		{
			if (inventoryModule.moduleType == ShipPlan.ModuleType.COMMAND)
			{
				if (!inventoryModule.IsLegalPosition())
				{
					statusText.SetActive(true);
					Text textComponent2 = statusText.GetComponentInChildren<Text>();
					textComponent2.text = "COMMAND MODULE MUST BE IN A LEGAL POSITION!";
					ExpandHullContainer();
					return false;
				}
			}
		}
		UpdateHull();
		ReturnIllegallyParkedModules();
		// Plans are rebuilt from scratch, so a module returned just above is not saved.
		buildShipContainer.modulePlans.Clear();
		
		foreach (InventoryModule inventoryModule in inventoryModules)
		{
			IntPair cellPosition = inventoryModule.GetCellPosition();
			if (inventoryModule.moduleType == ShipPlan.ModuleType.COMMAND)
			{
				buildShipContainer.commandModuleLoc = new IntPair(cellPosition.x, cellPosition.y);
			}
			else
			{
				ShipPlan.ModulePlan modulePlan = new ShipPlan.ModulePlan(inventoryModule.moduleType, cellPosition.x, cellPosition.y);
				buildShipContainer.modulePlans.Add(modulePlan);
			}
		}
		
		if (GameSpace.instance != null)
		{
			// Makes the stock changes from RESTRICTED-mode placements permanent.
			GameSpace.instance.buildPanel.MergeAllUnappliedModuleInventory();
		}
		appliedText.SetActive(true);
		
		if (buildShipContainer is BuildShipButton)
		{
			if (buildShipContainer != null)
			{
				(buildShipContainer as BuildShipButton).RefreshIcon();
			}
			
			if (openingPanel != null)
			{
				openingPanel.UpdateCurrentCost();
			}
			
			if (buildShipContainer != null && (buildShipContainer as BuildShipButton).commandModule != null)
			{
				(buildShipContainer as BuildShipButton).commandModule.ApplyNewModules(buildShipContainer.modulePlans, buildShipContainer.commandModuleLoc);
			}
		}
		else if (buildShipContainer is BuildShipItem)
		{
			(buildShipContainer as BuildShipItem).SaveShip();
		}
		
		// Expanding and centering marks the container dirty, so the flag is cleared after it.
		ExpandHullContainer();
		buildShipContainerDirty = false;
		RefreshCosts();
		if (shipBrowserPanel != null)
		{
			shipBrowserPanel.RefreshAllIcons();
		}
		return true;
	}
	
	/// <summary>
	/// Rebuilds hull and modules from the saved plan, throwing away edits. Misplaced modules are
	/// returned before the rebuild, and the unapplied inventory those returns changed is cleared
	/// afterwards, so stock counts are reset as well.
	/// </summary>
	public void CancelButtonClicked()
	{
		ClearHullPanel();
		CreateHull();
		ReturnIllegallyParkedModules();
		CreateInventoryModules();
		if (GameSpace.instance != null)
		{
			GameSpace.instance.buildPanel.ClearAllUnappliedInventory();
		}
		RefreshInventoryTotals();
		ExpandHullContainer();
		buildShipContainerDirty = false;
		RefreshCosts();
	}
	
	/// <summary>
	/// Copies the container's base64 ship data through a temporary TextEditor, Unity's way of
	/// reaching the system clipboard.
	/// </summary>
	public void B64ButtonClicked()
	{
		if (buildShipContainer != null)
		{
			string value = buildShipContainer.GetBuildShipData().SaveShipBase64();
			TextEditor textEditor = new TextEditor();
			textEditor.content = new GUIContent(value);
			textEditor.SelectAll();
			textEditor.Copy();
			textEditor.Paste();
		}
	}
	
	/// <summary>
	/// Writes hullEditDict into a new array sized to its largest x and y. Cells not present in the
	/// dictionary stay 0. Apply runs TightenSizeAroundHull first, so the array starts at the hull's
	/// minimum corner. The same array is shared with shipPlan.
	/// </summary>
	private void UpdateHull()
	{
		int maxX = 0;
		int maxY = 0;
		foreach (KeyValuePair<Tuple<int, int>, HullSectionImage> keyValuePair in hullEditDict)
		{
			if (keyValuePair.Key.x > maxX)
			{
				maxX = keyValuePair.Key.x;
			}
			if (keyValuePair.Key.y > maxY)
			{
				maxY = keyValuePair.Key.y;
			}
		}
		buildShipContainer.hullPlan = new int[maxX + 1, maxY + 1];
		foreach (KeyValuePair<Tuple<int, int>, HullSectionImage> keyValuePair in hullEditDict)
		{
			buildShipContainer.hullPlan[keyValuePair.Key.x, keyValuePair.Key.y] = (int)keyValuePair.Value.hullType;
		}
		if (shipPlan != null)
		{
			shipPlan.hullPlan = buildShipContainer.hullPlan;
		}
	}
	
	/// <summary>
	/// Grows the grid to the HullEditPanel maximum and recenters, which gives the player room to
	/// build around the hull.
	/// </summary>
	public void ExpandHullContainer()
	{
		hullWidth = HullEditPanel.MAX_HULL_WIDTH;
		hullHeight = HullEditPanel.MAX_HULL_HEIGHT;
		CenterHull();
	}
	
	/// <summary>
	/// Shifts hull and modules so the hull's bounding box sits at the middle of the grid. For a
	/// 40-wide grid and hull x from 3 to 10, deltaX = 20 - 3 - 3 = 14, which moves the hull to
	/// 17..24. Always marks the container dirty.
	/// </summary>
	public void CenterHull()
	{
		if (hullEditDict == null)
		{
			return;
		}
		
		int maxX = 0;
		int minX = Int32.MaxValue;
		int maxY = 0;
		int minY = Int32.MaxValue;
		foreach (KeyValuePair<Tuple<int, int>, HullSectionImage> keyValuePair in hullEditDict)
		{
			if (keyValuePair.Key.x > maxX)
			{
				maxX = keyValuePair.Key.x;
			}
			if (keyValuePair.Key.y > maxY)
			{
				maxY = keyValuePair.Key.y;
			}
			if (keyValuePair.Key.x < minX)
			{
				minX = keyValuePair.Key.x;
			}
			if (keyValuePair.Key.y < minY)
			{
				minY = keyValuePair.Key.y;
			}
		}
		int deltaX = hullWidth / 2 - ((maxX - minX) / 2) - minX;
		int deltaY = hullHeight / 2 - ((maxY - minY) / 2) - minY;
		ShiftHull(deltaX, deltaY);
		
		buildShipContainerDirty = true;
	}
	
	/// <summary>
	/// Moves every hull cell and module by whole cells. Hull images that end up outside the grid
	/// are destroyed and left out of the rebuilt dictionary. A new dictionary is built because keys
	/// cannot be changed during enumeration.
	/// </summary>
	public void ShiftHull(int deltaX, int deltaY)
	{
		Dictionary<Tuple<int, int>, HullSectionImage>.Enumerator enumerator = hullEditDict.GetEnumerator();
		Dictionary<Tuple<int, int>, HullSectionImage> dictionary = new Dictionary<Tuple<int, int>, HullSectionImage>();
		while (enumerator.MoveNext())
		{
			HullSectionImage hullSectionImage = enumerator.Current.Value;
			int x;
			int y;
			x = enumerator.Current.Key.x;
			y = enumerator.Current.Key.y;
			x += deltaX;
			y += deltaY;
			
			if (x >= 0 && y >= 0 && x < hullWidth && y < hullHeight)
			{
				dictionary[new Tuple<int, int>(x, y)] = hullSectionImage;
				hullSectionImage.image.GetComponent<RectTransform>().anchoredPosition = new Vector2(x * cellSize + hullSectionImage.offset.x, y * cellSize + hullSectionImage.offset.y);
			}
			else
			{
				Destroy(hullSectionImage.image);
			}
		}
		hullEditDict = dictionary;
		foreach (InventoryModule inventoryModule in inventoryModules)
		{
			IntPair cellPosition = inventoryModule.GetCellPosition();
			int newCellX = cellPosition.x + deltaX;
			int newCellY = cellPosition.y + deltaY;
			// The command module is clamped to x and y between 0 and the grid size minus 4, so in
			// a 40-wide grid it stays within 0..36. Other modules may move off the grid and are
			// checked by RefreshInventoryModulesLegalPosition.
			if (inventoryModule.moduleType == ShipPlan.ModuleType.COMMAND)
			{
				if (newCellX < 0)
				{
					newCellX = 0;
				}
				if (newCellY < 0)
				{
					newCellY = 0;
				}
				if (newCellX > hullWidth - 4)
				{
					newCellX = hullWidth - 4;
				}
				if (newCellY > hullHeight - 4)
				{
					newCellY = hullHeight - 4;
				}
			}
			inventoryModule.SetCellPosition(newCellX, newCellY);
		}
		RefreshInventoryModulesLegalPosition();
		buildShipContainerDirty = true;
	}
	
	/// <summary>
	/// Breadth-first flood over 4-connected hull cells, starting at the command module's cell. It
	/// returns false when there is no command module, or when some hull cell is never reached.
	/// Example: command at (5,5) and hull at (5,5), (6,5), (8,5) reaches (6,5) but not (8,5), so
	/// the result is false. The start cell is counted as reached even if it has no hull.
	/// </summary>
	private bool IsHullContiguous()
	{
		Tuple<int, int> commandModuleTuple = new Tuple<int, int>(-1, -1);
		foreach (InventoryModule inventoryModule in inventoryModules)
		{
			if (inventoryModule.moduleType == ShipPlan.ModuleType.COMMAND)
			{
				IntPair cellPosition = inventoryModule.GetCellPosition();
				commandModuleTuple = new Tuple<int, int>(cellPosition.x, cellPosition.y);
			}
		}
		if (commandModuleTuple.x < 0)
		{
			return false;
		}

		HashSet<Tuple<int, int>> hashSet = new HashSet<Tuple<int, int>>();
		Queue<Tuple<int, int>> queue = new Queue<Tuple<int, int>>();
		queue.Enqueue(commandModuleTuple);
		hashSet.Add(commandModuleTuple);
		
		// Caps the flood at 100000 dequeues. Each cell is queued once, because the visited set is
		// updated when a cell is enqueued.
		int safetyCheck = 0;
		do
		{
			safetyCheck++;
			Tuple<int, int> intPair = queue.Dequeue();
			Tuple<int, int> tempPair = new Tuple<int, int>(intPair.x + 1, intPair.y);
			if (!hashSet.Contains(tempPair) && hullEditDict.ContainsKey(tempPair))
			{
				hashSet.Add(tempPair);
				queue.Enqueue(tempPair);
			}
			tempPair = new Tuple<int, int>(intPair.x - 1, intPair.y);
			if (!hashSet.Contains(tempPair) && hullEditDict.ContainsKey(tempPair))
			{
				hashSet.Add(tempPair);
				queue.Enqueue(tempPair);
			}
			tempPair = new Tuple<int, int>(intPair.x, intPair.y + 1);
			if (!hashSet.Contains(tempPair) && hullEditDict.ContainsKey(tempPair))
			{
				hashSet.Add(tempPair);
				queue.Enqueue(tempPair);
			}
			tempPair = new Tuple<int, int>(intPair.x, intPair.y - 1);
			if (!hashSet.Contains(tempPair) && hullEditDict.ContainsKey(tempPair))
			{
				hashSet.Add(tempPair);
				queue.Enqueue(tempPair);
			}
		}
		while (queue.Count > 0 && safetyCheck < 100000);
		foreach (KeyValuePair<Tuple<int, int>, HullSectionImage> keyValuePair in hullEditDict)
		{
			if (!hashSet.Contains(keyValuePair.Key))
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Moves the hull so its minimum corner is at (0, 0) and shrinks the grid to its bounding box.
	/// For hull x from 5 to 12 it shifts by -5 and sets the width to 8. The shift happens before
	/// resizing, so it is still checked against the old, larger grid.
	/// </summary>
	private void TightenSizeAroundHull()
	{
		if (hullEditDict == null)
		{
			return;
		}
		
		int maxX = 0;
		int minX = Int32.MaxValue;
		int maxY = 0;
		int minY = Int32.MaxValue;
		foreach (KeyValuePair<Tuple<int, int>, HullSectionImage> keyValuePair in hullEditDict)
		{
			if (keyValuePair.Key.x > maxX)
			{
				maxX = keyValuePair.Key.x;
			}
			if (keyValuePair.Key.y > maxY)
			{
				maxY = keyValuePair.Key.y;
			}
			if (keyValuePair.Key.x < minX)
			{
				minX = keyValuePair.Key.x;
			}
			if (keyValuePair.Key.y < minY)
			{
				minY = keyValuePair.Key.y;
			}
		}
		if (minX > 0 || minY > 0)
		{
			ShiftHull(-minX, -minY);
		}
		hullWidth = maxX - minX + 1;
		hullHeight = maxY - minY + 1;
	}
	
	/// <summary>
	/// Sends back every non-command module that is not in a legal spot. It goes over a copy of the
	/// set because returning a module destroys it.
	/// </summary>
	private void ReturnIllegallyParkedModules()
	{
		InventoryModule[] array = new InventoryModule[inventoryModules.Count];
		inventoryModules.CopyTo(array);
		foreach (InventoryModule inventoryModule in array)
		{
			if (inventoryModule.moduleType != ShipPlan.ModuleType.COMMAND && !inventoryModule.IsLegalPosition())
			{
				ReturnInventoryModule(inventoryModule);
				buildShipContainerDirty = true;
			}
		}
	}
	
	/// <summary>
	/// These five type names are ignored and no module is spawned for them. Other names must match
	/// a ShipPlan.ModuleType member, or Enum.Parse throws. The new module is attached to the cursor
	/// at once, and in RESTRICTED mode one unit is taken from unapplied stock.
	/// </summary>
	public void BuildInventoryModuleButtonClicked(string moduleTypeString)
	{
		if (moduleTypeString == "CARGODRONE" || moduleTypeString == "SHIELD" || moduleTypeString == "REACTOR" || moduleTypeString == "FIGHTERBASE" || moduleTypeString == "MK7")
		{
			return;
		}
		ShipPlan.ModuleType newModuleType = (ShipPlan.ModuleType)Enum.Parse(typeof(ShipPlan.ModuleType), moduleTypeString);
		InventoryModule inventoryModule = CreateInventoryModule(newModuleType);
		grabbedInventoryModule = inventoryModule;
		if (GameSpace.instance != null && mode == MODE.RESTRICTED)
		{
			GameSpace.instance.buildPanel.DecrementUnappliedModuleInventory(newModuleType);
		}
		RefreshInventoryTotals();
	}
	
	/// <summary>
	/// Changes the build panel's real module stock by one and redraws the counts. Unknown names
	/// throw in Enum.Parse.
	/// </summary>
	public void IncreaseInventoryModuleButtonClicked(string moduleTypeString)
	{
		ShipPlan.ModuleType moduleType = (ShipPlan.ModuleType)Enum.Parse(typeof(ShipPlan.ModuleType), moduleTypeString);
		if (GameSpace.instance != null)
		{
			GameSpace.instance.buildPanel.IncrementModuleInventory(moduleType);
		}
		RefreshInventoryTotals();
	}
	
	public void DecreaseInventoryModuleButtonClicked(string moduleTypeString)
	{
		ShipPlan.ModuleType moduleType = (ShipPlan.ModuleType)Enum.Parse(typeof(ShipPlan.ModuleType), moduleTypeString);
		if (GameSpace.instance != null)
		{
			GameSpace.instance.buildPanel.DecrementModuleInventory(moduleType);
		}
		RefreshInventoryTotals();
	}
	
	/// <summary>
	/// Returns NONE when no plan is loaded, for cells outside the grid, and for empty cells.
	/// </summary>
	public HullSection.HullType GetHullSection(int cellX, int cellY)
	{
		if (shipPlan == null)
		{
			return HullSection.HullType.NONE;
		}
		if (cellX < 0 || cellY < 0 || cellX >= hullWidth || cellY >= hullHeight)
		{
			return HullSection.HullType.NONE;
		}
		HullSectionImage hullSectionImage = null;
		hullEditDict.TryGetValue(new Tuple<int, int>(cellX, cellY), out hullSectionImage);
		if (hullSectionImage != null)
		{
			return hullSectionImage.hullType;
		}
		
		return HullSection.HullType.NONE;
	}
	
	/// <summary>
	/// Releases the cursor grab first, so the grabbed setter does not keep a reference to the
	/// destroyed module.
	/// </summary>
	public void ReturnInventoryModule(InventoryModule imod)
	{
		if (grabbedInventoryModule == imod)
		{
			grabbedInventoryModule = null;
		}
		
		if (GameSpace.instance != null && mode == MODE.RESTRICTED)
		{
			// In restricted mode, the returned module's type goes back to unapplied stock.
			GameSpace.instance.buildPanel.IncrementUnappliedModuleInventory(imod.moduleType);
		}
		
		imod.DestroyInventoryModule();
		RefreshInventoryTotals();
		buildShipContainerDirty = true;
	}
	
	/// <summary>
	/// Destroys the current modules and recreates them from the saved plan. The command module
	/// comes first, is marked not deletable, and its starting cell is remembered.
	/// </summary>
	private void CreateInventoryModules()
	{
		InventoryModule[] array = new InventoryModule[inventoryModules.Count];
		inventoryModules.CopyTo(array);
		foreach (InventoryModule inventoryModule in array)
		{
			inventoryModule.DestroyInventoryModule();
		}

		inventoryModules.Clear();
		
		if (buildShipContainer != null)
		{
			InventoryModule inventoryModule2 = CreateInventoryModule(ShipPlan.ModuleType.COMMAND);
			
			inventoryModule2.SetCellPosition(buildShipContainer.commandModuleLoc.x, buildShipContainer.commandModuleLoc.y);
			inventoryModule2.deletable = false;
			commandModuleInitialPosition = inventoryModule2.GetCellPosition();
			foreach (ShipPlan.ModulePlan modulePlan in buildShipContainer.modulePlans)
			{
				InventoryModule inventoryModule3 = CreateInventoryModule(modulePlan.moduleType);
				inventoryModule3.SetCellPosition(modulePlan.locX, modulePlan.locY);
			}
		}
	}
	
	/// <summary>
	/// Loads the saved hull plan into a fresh dictionary. The grid is expanded before cells are
	/// placed, because SetHullEditImg drops cells outside hullWidth/hullHeight. Only values 0 to 19
	/// are turned into hull types; other values are skipped.
	/// </summary>
	public void CreateHull()
	{
		if (buildShipContainer != null)
		{
			hullEditDict = new Dictionary<Tuple<int, int>, HullSectionImage>();
			
			shipPlan = ShipPlan.CreateShipPlan(buildShipContainer.shipType);
			int[,] hPlan = buildShipContainer.hullPlan;
			
			hullWidth = hPlan.GetLength(0);
			hullHeight = hPlan.GetLength(1);
			ExpandHullContainer();
			
			for (int k = 0; k < hPlan.GetLength(1); k++)
			{
				for (int m = 0; m < hPlan.GetLength(0); m++)
				{
					int hullValue = hPlan[m, k];
					if (hullValue >= 0 && hullValue <= 19)
					{
						HullSection.HullType hullType = (HullSection.HullType)hullValue;
						SetHullEditImg(m, k, hullType);
					}
				}
			}
		}
		else
		{
			Debug.Log("CreateHull: No BuildShipContainer set");
		}
	}
	
	/// <summary>
	/// Gives the hull, selected-piece and module panels the same size and position, so one cell
	/// coordinate means the same spot in all three. For a grid 10 cells wide, 140 px, the left edge
	/// is 265 - 70 = 195. Modules then recompute their position from their cell.
	/// </summary>
	private void SetHullPanelSizeandLoc()
	{
		float panelWidth = hullWidth * cellSize;
		float panelHeight = hullHeight * cellSize;
		(hullPanel.transform as RectTransform).sizeDelta = new Vector2(panelWidth, panelHeight);
		(hullPanel.transform as RectTransform).anchoredPosition = new Vector3(HULL_CENTERX - panelWidth / 2, HULL_CENTERY - panelHeight / 2);
		(selectedHullPiecePanel.transform as RectTransform).sizeDelta = new Vector2(panelWidth, panelHeight);
		(selectedHullPiecePanel.transform as RectTransform).anchoredPosition = (hullPanel.transform as RectTransform).anchoredPosition;
		(modulePanel.transform as RectTransform).sizeDelta = new Vector2(panelWidth, panelHeight);
		(modulePanel.transform as RectTransform).anchoredPosition = (hullPanel.transform as RectTransform).anchoredPosition;
		
		foreach (InventoryModule inventoryModule in inventoryModules)
		{
			inventoryModule.RefreshCellPosition();
		}
		buildShipContainerDirty = true;
	}
	
	/// <summary>
	/// Sets one cell's hull type, ignoring cells outside the grid. A different type first clears
	/// the cell through the NONE branch and then places a new image. Placing the same type again
	/// changes nothing but the dirty flag. NONE destroys the image and removes the key. Every call,
	/// even a no-op, marks the container dirty.
	/// </summary>
	public void SetHullEditImg(int i, int j, HullSection.HullType hullType)
	{
		if (i < 0 || j < 0 || i >= hullWidth || j >= hullHeight)
		{
			return;
		}
		float x = i * cellSize;
		float y = j * cellSize;
		
		if (hullType != HullSection.HullType.NONE)
		{
			HullSectionImage oldTemp2 = null;
			hullEditDict.TryGetValue(new Tuple<int, int>(i, j), out oldTemp2);
			if (oldTemp2 == null || oldTemp2.hullType != hullType)
			{
				SetHullEditImg(i, j, HullSection.HullType.NONE);
				HullSectionImage temp = GetHullSectionImage(hullType);
				if (temp != null)
				{
					hullEditDict[new Tuple<int, int>(i, j)] = temp;
					temp.image.GetComponent<RectTransform>().anchoredPosition = new Vector2(x + temp.offset.x, y + temp.offset.y);
				}
				RefreshCosts();
			}
		}
		else
		{
			HullSectionImage tempColor = null;
			hullEditDict.TryGetValue(new Tuple<int, int>(i, j), out tempColor);
		
			if (tempColor != null)
			{
				Destroy(tempColor.image);
				hullEditDict.Remove(new Tuple<int, int>(i, j));
				RefreshCosts();
			}
		}
		buildShipContainerDirty = true;
	}
	
	/// <summary>
	/// Creates an image for a hull type, or returns null for NONE. Each pair of types picks a full,
	/// half or quarter sprite and a rotation. The offset, added to the cell's corner wherever the
	/// image is placed, goes with the rotation: 90 degrees uses (14, 0), 180 degrees uses (14, 14),
	/// and -90 degrees uses (0, 14). Types not listed here get the full sprite with no rotation.
	/// </summary>
	private HullSectionImage GetHullSectionImage(HullSection.HullType hullType)
	{
		Vector2 offset;
		if (hullType == HullSection.HullType.NONE)
		{
			offset = Vector2.zero;
			return null;
		}
		else
		{
			HullSectionImage temp = Instantiate(hullSectionImagePrefab).GetComponent<HullSectionImage>();
			
			temp.hullType = hullType;
			
			temp.transform.SetParent(hullPanel.transform);
			temp.transform.localScale = new Vector3(1f, 1f, 1f);
			temp.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			
			if (hullType == HullSection.HullType.HULL || hullType == HullSection.HullType.ARMOR)
			{
				temp.image.sprite = hullFull;
				offset = new Vector2(0f, 0f);
				temp.transform.eulerAngles = new Vector3(0f, 0f, 0f);
			}
			else if (hullType == HullSection.HullType.HULL1 || hullType == HullSection.HullType.ARMOR1)
			{
				temp.image.sprite = hullHalf;
				offset = new Vector2(0f, 0f);
				temp.transform.eulerAngles = new Vector3(0f, 0f, 0f);
			}
			else if (hullType == HullSection.HullType.HULL2 || hullType == HullSection.HullType.ARMOR2)
			{
				temp.image.sprite = hullHalf;
				offset = new Vector2(cellSize, 0);
				temp.transform.eulerAngles = new Vector3(0f, 0f, 90f);
			}else if (hullType == HullSection.HullType.HULL3 || hullType == HullSection.HullType.ARMOR3)
			{
				temp.image.sprite = hullHalf;
				offset = new Vector2(cellSize, cellSize);
				temp.transform.eulerAngles = new Vector3(0f, 0f, 180f);
			}
			else if (hullType == HullSection.HullType.HULL4 || hullType == HullSection.HullType.ARMOR4)
			{
				temp.image.sprite = hullHalf;
				offset = new Vector2(0f, cellSize);
				temp.transform.eulerAngles = new Vector3(0f, 0f, -90f);
			}
			else if (hullType == HullSection.HullType.HULL5 || hullType == HullSection.HullType.ARMOR5)
			{
				temp.image.sprite = hullQuarter;
				offset = new Vector2(0f, 0f);
				temp.transform.eulerAngles = new Vector3(0f, 0f, 0f);
			}else if (hullType == HullSection.HullType.HULL6 || hullType == HullSection.HullType.ARMOR6)
			{
				temp.image.sprite = hullQuarter;
				offset = new Vector2(cellSize, 0);
				temp.transform.eulerAngles = new Vector3(0f, 0f, 90f);
			}
			else if (hullType == HullSection.HullType.HULL7 || hullType == HullSection.HullType.ARMOR7)
			{
				temp.image.sprite = hullQuarter;
				offset = new Vector2(cellSize, cellSize);
				temp.transform.eulerAngles = new Vector3(0f, 0f, 180f);
			}
			else if (hullType == HullSection.HullType.HULL8 || hullType == HullSection.HullType.ARMOR8)
			{
				temp.image.sprite = hullQuarter;
				offset = new Vector2(0f, cellSize);
				temp.transform.eulerAngles = new Vector3(0f, 0f, -90f);
			}
			else
			{
				temp.image.sprite = hullFull;
				offset = new Vector2(0f, 0f);
			}

			// Hull type values of 11 and above are tinted gray.
			if ((int)hullType >= 11) 
			{
				temp.image.color = new Color(0.7f, 0.7f, 0.7f);
			}
			
			temp.offset = offset;
			return temp;
		}
	}
	
	/// <summary>
	/// Destroys hull images under the hull panel but keeps children whose names start with "axis".
	/// Unity destroys objects at the end of the frame. hullEditDict is not cleared here; CreateHull
	/// replaces it.
	/// </summary>
	private void ClearHullPanel()
	{
		foreach (Transform child in hullPanel.transform)
		{
			if (child.name.StartsWith("axis") == false)
			{
				Destroy(child.gameObject);
			}
		}
	}

	/// <summary>
	/// Draws the saved hull plan, not the unapplied edits, at 16 px per cell. The local cellSize
	/// and size variables hide the class members of the same names. The pixel buffer is written
	/// twice, one copy above the other, into a texture twice as tall: a 10 x 8 plan gives two 160 x
	/// 128 halves in a 160 x 256 PNG.
	/// </summary>
	public byte[] GetShipFlatTexture()
	{
		int cellSize = 16;
		int hullWidth = buildShipContainer.hullPlan.GetLength(0);
		int hullHeight = buildShipContainer.hullPlan.GetLength(1);
		
		int textureWidth = (hullWidth)*cellSize;
		int textureHeight = (hullHeight)*cellSize;
		
		Color32[] colors = new Color32[textureWidth*textureHeight];
		
		for (int j = 0; j < hullHeight; j++)
		{
			for (int i = 0; i < hullWidth; i++)
			{
				ShipPlan.DrawTextureShape(cellSize, buildShipContainer.hullPlan, colors, textureWidth, textureHeight, i, j);
			}
		}
		
		Color32[] colors2 = new Color32[colors.Length*2];
		colors.CopyTo(colors2, 0);
		colors.CopyTo(colors2, colors.Length);
	
		Texture2D img = new Texture2D(hullWidth * cellSize, hullHeight * cellSize * 2, TextureFormat.ARGB32, true);
		
		img.wrapMode = TextureWrapMode.Clamp;
		img.filterMode = FilterMode.Point;
		
		img.SetPixels32(colors2);
		
		return img.EncodeToPNG();
	}
}
