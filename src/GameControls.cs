/*
 * Keeps the player's and the editor's input state in one place and turns it into changes to units,
 * ships and grid layers. Build buttons call BuildUnitClicked or BuildShip, which first call
 * Cancel(false) and then spawn a ghost. Later creates at the mouse cell are refused while that
 * ghost reports an illegal spot. Painting methods turn the mouse cell into a list of flat cell
 * indices (x + y * GRID_WIDTH) and write into the Struc, Land, Plasma and Fields grids. Setting
 * selectedUnit picks the editor pane, and Update shows or hides the control panels every frame
 * from the current selection.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// The in-game and editor UI controller. It holds the build, move and selection state that
/// InputManager reads each frame, the editor brush settings, and the methods that create units and
/// paint fields, terrain, land, structures and terraform marks at the mouse cell.
/// </summary>
public class GameControls : MonoBehaviour
{
    /// <summary>
    /// The selectedUnit setter casts these values to int and shows editorPanes[value - 1], so NONE
    /// must stay 0 and reordering the list changes which pane opens. For example SHIPSPAWNER is 5,
    /// so it shows editorPanes[4].
    /// </summary>
    public enum EDITOR_PANES
    {
        /// <summary>
        /// Also means no editor pane is open, and that is the only case in which Update shows the
        /// normal structure control panels.
        /// </summary>
        NONE,
        COMMONUNIT,
        EMITTER,
        ENERGYSOURCE,
        LANDENERGYSOURCE,
        SHIPSPAWNER,
        DOPPELSPAWNER,
        STUNNERSPAWNER,
        MIRESPAWNER,
        AMPGEM,
        AMPGEMFACTORY,
        INFOPICKUP,
        SHIPPICKUP
    }

    // UI objects
    public GameObject menuPanel;
    public GameObject editLoadoutPanel;
    /// <summary>
    /// Cancel closes this, terraformPanel and techPanel only when called with closePanels true.
    /// </summary>
    public GameObject strucPanel;
    public GameObject terraformPanel;
    public GameObject techPanel;
    /// <summary>
    /// Cancel hides this object whenever it is active.
    /// </summary>
    public GameObject telepadDeployerObject;
    public GameObject editStrucButton;
    public GameObject editTerraformButton;
    public GameObject omniBuildButton;
    public GameObject omniMaxBuiltText;
    public GameObject addStructuresPanel;
    public GameObject setMissionDataPanel;
    public GameObject generalSettingsPanel;
    public GameObject infoPanel;
    public MissionCompletePanel missionCompletePanel;
    public FinalMissionCompletePanel finalMissionCompletePanel;
    public SpecialMissionCompletePanel specialMissionCompletePanel;
    public OpeningPanel openingPanel;
    public ShipControlPanel shipControlPanel;
    /// <summary>
    /// Update shows each of these panels only while the selected unit is of the matching kind and
    /// no editor pane is open.
    /// </summary>
    public EnergyMineControlPanel energyMineControlPanel;
    public LandEnergyMineControlPanel landEnergyMineControlPanel;
    public LandOmniControlPanel landOmniControlPanel;
    public LandHarvesterControlPanel landHarvesterControlPanel;
    public EmitterControlPanel emitterControlPanel;
    public AmpGemFactoryControlPanel ampGemFactoryControlPanel;
    public AmpGemControlPanel ampGemControlPanel;
    public Text omnisAvailableText;
    public Text landBogAmtText;
    public Text landHarvesterAmtText;
    public Text landLatheAmtText;
    public Text landOmniAmtText;
    public Text landPhalanxAmtText;
    public Text landRelayAmtText;
    /// <summary>
    /// When no toggle is assigned, redBuildStrucVisible reads as true.
    /// </summary>
    public Toggle redBuildStrucVisibleToggle;
    // The editor's unit panes, one for each EDITOR_PANES after NONE, in that order.
    public GameObject[] editorPanes;

    // Ghosts
    [NonSerialized]
    public PieceGhost pieceGhost;
    /// <summary>
    /// Set by BuildUnitClicked and destroyed by Cancel. While it exists, GetBuildCell refuses any
    /// cell the ghost does not report as legal.
    /// </summary>
    [NonSerialized]
    public UnitGhost unitGhost;
    /// <summary>
    /// Created by BuildShip. Cancel removes it through DestroyShipGhost rather than Destroy.
    /// </summary>
    [NonSerialized]
    public ShipGhostDisplay shipBuildGhost;

    // Selection state
    private UnitManager _selectedUnit;
    /// <summary>
    /// Cancel clears this module's selected flag before dropping the reference.
    /// </summary>
    [NonSerialized]
    public Module selectedModule;
    /// <summary>
    /// AddSelectedLandUnit keeps this list free of duplicates. UnselectAllLandUnits clears each
    /// unit's flag and then empties it.
    /// </summary>
    [NonSerialized]
    public List<LandUnitManager> selectedLandUnits = new List<LandUnitManager>();
    /// <summary>
    /// Holds no duplicates. PositionWaypoints moves these, and UnselectAllWaypoints empties the
    /// list without moving anything.
    /// </summary>
    [NonSerialized]
    public List<LandUnitManager.MoveTarget> selectedWaypoints = new List<LandUnitManager.MoveTarget>();
    [NonSerialized]
    public bool multiSelectKeyDown = false;
    [NonSerialized]
    public bool waypointKeyDown = false;

    // Build and move state
    [NonSerialized]
    public string buildUnitType = null;
    /// <summary>
    /// Null when no ship is being placed. BuildShip sets it together with buildShipButton, and
    /// Cancel clears both.
    /// </summary>
    [NonSerialized]
    public string buildShipType = null;
    [NonSerialized]
    public BuildShipButton buildShipButton = null;
    [NonSerialized]
    public string buildPieceType = null;
    [NonSerialized]
    public bool destroyPiece = false;
    /// <summary>
    /// Reset to 0 both by BuildShip and by Cancel.
    /// </summary>
    [NonSerialized]
    public float buildShipAngle = 0;
    /// <summary>
    /// -1 on both axes means no press has been recorded. Cancel restores -1 for the build and the
    /// move coordinates alike.
    /// </summary>
    [NonSerialized]
    public int buildShipDownX = -1;
    [NonSerialized]
    public int buildShipDownY = -1;
    [NonSerialized]
    public int moveShipDownX = -1;
    [NonSerialized]
    public int moveShipDownY = -1;
    [NonSerialized]
    public bool manualRotateShip = false;
    /// <summary>
    /// The float.MinValue pair marks that no selection click has started. Cancel restores this same
    /// value.
    /// </summary>
    [NonSerialized]
    public Vector2 initialShipSelectClick = new Vector2(float.MinValue, float.MinValue);
    [NonSerialized]
    public Vector2 initialShipSelectClickDelta;
    [NonSerialized]
    public Vector2 initialUnitSelectClickDelta;
    [NonSerialized]
    public bool setTargetPoint = false;
    [NonSerialized]
    public bool chooseEmergentRallyPoint = false;
    [NonSerialized]
    public Vector3 newEmergentRallyPointPosition;
    /// <summary>
    /// Only the selectedUnit setter writes this, through GetEditorPane.
    /// </summary>
    [NonSerialized]
    public EDITOR_PANES showingEditorPane = EDITOR_PANES.NONE;

    // Editor brushes
    public bool editFields = false;
    public bool editTerrain = false;
    public bool editLand = false;
    public bool editStruc = false;
    public bool editTerraform = false;
    public bool eraseFields = false;
    public bool eraseTerrain = false;
    public bool eraseLand = false;
    public bool paintPlasmaUnderLand = false;
    /// <summary>
    /// These sizes go to GetBrushCells as widths less one. For example, a landSize of 1 paints a
    /// 2x2 square.
    /// </summary>
    public int fieldSize = 1;
    public int landSize = 1;
    public int landHeight = 1;
    public int strucSize = 2;
    public int terraformSize = 2;
    public int terrainSize = 2;
    /// <summary>
    /// Uses the same values as CreateTerrains, where 0 is none, 1 is player and 11 is enemy.
    /// </summary>
    public int terrainType = 1;
    // A 5-column pad: 0-2, 5, 7 and 10-12 are the 8 arrow directions, 3/4 point fields, 8/9
    // circular fields, 13 follow field.
    public int selectedDrawField = 1;
    public int selectedFieldStrength = 2;
    /// <summary>
    /// The target cell that CreatePointFields and CreateCircularFields aim at or circle around.
    /// </summary>
    [NonSerialized]
    public int fieldPointX = 0;
    [NonSerialized]
    public int fieldPointY = 0;
    /// <summary>
    /// int.MinValue on either axis means there is no previous stroke cell, so CreateFollowFields
    /// returns without painting.
    /// </summary>
    [NonSerialized]
    public int lastFollowFieldX = int.MinValue;
    [NonSerialized]
    public int lastFollowFieldY = int.MinValue;

    /// <summary>
    /// Backing store for fieldsVisible. Writing the property also shows or hides the Fields object.
    /// </summary>
    private bool _fieldsVisible = true;
    /// <summary>
    /// Three separate flags, so that leaving one kind of panel does not clear the state of another.
    /// IsOverUI ORs all of them.
    /// </summary>
    private bool overUI = false;
    private bool overMenuUI = false;
    private bool overEditUI = false;

    // The game speeds the speed keys step through.
    private static readonly float[] SPEEDS = new float[] { 0.5f, 1f, 2f, 4f };

    public UnitManager selectedUnit
    {
        get { return _selectedUnit; }
        set
        {
            _selectedUnit = value;
            // GetEditorPane returns NONE outside edit mode or for a null unit. In that case no
            // index matches and every pane ends up off.
            showingEditorPane = GetEditorPane(value);
            // Only the pane of the selected unit's kind shows, turned off and on so that it reads the new unit.
            for (int i = 0; i < editorPanes.Length; i++)
            {
                editorPanes[i].SetActive(false);
                // With showingEditorPane SHIPSPAWNER (5), only i = 4 passes, so editorPanes[4] is
                // the one pane left active.
                editorPanes[i].SetActive(i + 1 == (int)showingEditorPane);
            }
        }
    }

    public bool fieldsVisible
    {
        get { return _fieldsVisible; }
        set
        {
            _fieldsVisible = value;
            // Only the Fields game object is toggled. Without a GameSpace instance or its fields,
            // just the flag is stored.
            if (GameSpace.instance != null && GameSpace.instance.fields != null)
            {
                GameSpace.instance.fields.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Whether the enemy's unbuilt structure is drawn: the state of its toggle.
    /// </summary>
    public bool redBuildStrucVisible
    {
        // A missing toggle counts as visible, so the enemy's unbuilt structure stays drawn.
        get { return redBuildStrucVisibleToggle == null || redBuildStrucVisibleToggle.isOn; }
    }

    /// <summary>
    /// The first matching is-test wins, so a class that derives from two listed types gets the
    /// earlier pane. GravityWell is the type that maps to EMITTER.
    /// </summary>
    static EDITOR_PANES GetEditorPane(UnitManager um)
    {
        if (um == null || !GameSpace.editMode) return EDITOR_PANES.NONE;
        if (um is CommonUnit) return EDITOR_PANES.COMMONUNIT;
        if (um is GravityWell) return EDITOR_PANES.EMITTER;
        if (um is EnergySource) return EDITOR_PANES.ENERGYSOURCE;
        if (um is LandEnergySource) return EDITOR_PANES.LANDENERGYSOURCE;
        if (um is ShipSpawner) return EDITOR_PANES.SHIPSPAWNER;
        if (um is DoppelSpawner) return EDITOR_PANES.DOPPELSPAWNER;
        if (um is StunnerSpawner) return EDITOR_PANES.STUNNERSPAWNER;
        if (um is MireSpawner) return EDITOR_PANES.MIRESPAWNER;
        if (um is AmpGem) return EDITOR_PANES.AMPGEM;
        if (um is AmpGemFactory) return EDITOR_PANES.AMPGEMFACTORY;
        if (um is InfoPickup) return EDITOR_PANES.INFOPICKUP;
        if (um is ShipPickup) return EDITOR_PANES.SHIPPICKUP;
        return EDITOR_PANES.NONE;
    }

    /// <summary>
    /// The menu button: opens or closes the in-game menu, its save/load list on this mission's saves.
    /// </summary>
    public void MenuButtonClicked()
    {
        // Init runs on every click, when opening and when closing. It passes this mission's GUID,
        // launch category and heap ID, so the list always points at the current mission.
        menuPanel.GetComponent<MenuManager>().saveLoadPanel.GetComponent<SaveLoadMenuManager>().Init(GameSpace.instance.GUID, GameSpace.launchCategory, GameSpace.heapID);
        menuPanel.SetActive(!menuPanel.activeSelf);
    }

    // The ship control panel shows while ships are selected, a structure's panel while it is the
    // selected unit (in the editor, a unit with an editor pane shows that pane instead).
    void Update()
    {
        // Ship selection is read from GameSpace.selectedShips, not from selectedUnit. This lets
        // the ship panel show alongside a structure panel.
        bool ships = GameSpace.instance != null && GameSpace.instance.selectedShips.Count > 0;
        ShowPanel(shipControlPanel, ships);
        // While an editor pane is open, unit is null and every structure panel closes. For
        // example, editing a GravityWell shows the EMITTER pane and hides emitterControlPanel.
        UnitManager unit = showingEditorPane == EDITOR_PANES.NONE ? selectedUnit : null;
        ShowPanel(energyMineControlPanel, unit is EnergyMine);
        ShowPanel(landEnergyMineControlPanel, unit is LandEnergyMine);
        ShowPanel(landOmniControlPanel, unit is LandOmni);
        ShowPanel(landHarvesterControlPanel, unit is LandHarvester);
        ShowPanel(emitterControlPanel, unit is GravityWell);
        ShowPanel(ampGemFactoryControlPanel, unit is AmpGemFactory);
    }

    /// <summary>
    /// Skips null panels, and calls SetActive only when the state really differs. Repeating this
    /// every frame therefore leaves panels already in the right state untouched.
    /// </summary>
    static void ShowPanel(Component panel, bool show)
    {
        if (panel != null && panel.gameObject.activeSelf != show)
            panel.gameObject.SetActive(show);
    }

    #region Pointer over UI

    // The scene's pointer-enter and pointer-exit events call these. Panels that close under the
    // pointer call OutUI and OutMenuUI themselves, since no exit event comes then.
    public void OverUI() { overUI = true; }
    public void OutUI() { overUI = false; }
    public void OverMenuUI() { overMenuUI = true; }
    public void OutMenuUI() { overMenuUI = false; }
    public void OverEditUI() { overEditUI = true; }
    public void OutEditUI() { overEditUI = false; }

    /// <summary>
    /// True when the pointer is over any of the three kinds of UI. The menu and edit checks below
    /// read one flag each.
    /// </summary>
    public bool IsOverUI()
    {
        return overUI || overMenuUI || overEditUI;
    }

    public bool IsOverMenuUI()
    {
        return overMenuUI;
    }

    public bool IsOverEditUI()
    {
        return overEditUI;
    }

    #endregion

    #region Mouse cells and queries

    /// <summary>
    /// Floors the world position divided by GRID_SIZE. With a GRID_SIZE of g, a world x of 2.5g
    /// gives cell 2. Positions left of or below the map give negative cells, so callers check the
    /// bounds themselves.
    /// </summary>
    public void GetMouseCell(out int x, out int y)
    {
        Vector3 pos = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);
        x = Mathf.FloorToInt(pos.x / GameSpace.GRID_SIZE);
        y = Mathf.FloorToInt(pos.y / GameSpace.GRID_SIZE);
    }

    /// <summary>
    /// Piece cells are PIECESIZE grid cells wide, so this is a coarser grid than the one
    /// GetMouseCell uses.
    /// </summary>
    public void GetMousePieceCell(out int x, out int y)
    {
        Vector3 pos = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);
        float pieceSize = GameSpace.GRID_SIZE * GameSpace.PIECESIZE;
        x = Mathf.FloorToInt(pos.x / pieceSize);
        y = Mathf.FloorToInt(pos.y / pieceSize);
    }

    /// <summary>
    /// Returns the world centre of that piece cell: the cell's corner plus half a piece size on
    /// each axis.
    /// </summary>
    public void GetMousePieceCellCenter(out float px, out float py)
    {
        int x, y;
        GetMousePieceCell(out x, out y);
        float pieceSize = GameSpace.GRID_SIZE * GameSpace.PIECESIZE;
        px = x * pieceSize + pieceSize / 2f;
        py = y * pieceSize + pieceSize / 2f;
    }

    /// <summary>
    /// The command module whose hull covers the cell (or whose centre is within one cell of it);
    /// the nearest one when several do. Null if none.
    /// </summary>
    public CommandModule GetCommandModuleNearCell(int x, int y)
    {
        CommandModule best = null;
        float bestDist = float.MaxValue;
        // World centre of the queried cell. This is compared with each module's transform
        // position.
        float px = x * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
        float py = y * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
        foreach (CommandModule cm in GameSpace.instance.commandModules)
        {
            if (cm == null || cm.dead)
            {
                continue;
            }
            // The offset is measured in cells, so the one-cell test below does not depend on
            // GRID_SIZE.
            float dx = (px - cm.transform.position.x) / GameSpace.GRID_SIZE;
            float dy = (py - cm.transform.position.y) / GameSpace.GRID_SIZE;
            // A squared distance, used only to compare modules against each other.
            float dist = dx * dx + dy * dy;
            // Anything within one cell of the module's centre on both axes counts as a hit, which
            // covers the 3x3 command module itself.
            bool hit = Mathf.Abs(dx) <= 1.0f && Mathf.Abs(dy) <= 1.0f;
            if (!hit && cm.shipPlan != null && cm.shipPlan.hullPlan != null)
            {
                // Turn the offset back into the hull's own axes and look the cell up in the plan.
                float angle = cm.transform.eulerAngles.z * Mathf.Deg2Rad;
                float c = Mathf.Cos(angle);
                float s = Mathf.Sin(angle);
                // Undoes the ship's z rotation and adds the plan's command module cell to get hull
                // indices. At 90 degrees (c 0, s 1), a world offset of (0, 2) becomes hull offset
                // (2, 0) from the command module.
                int hx = Mathf.RoundToInt(dx * c + dy * s) + cm.shipPlan.commandModuleX;
                int hy = Mathf.RoundToInt(-dx * s + dy * c) + cm.shipPlan.commandModuleY;
                // Offsets that fall outside the plan leave hit false, so hullPlan is never indexed
                // out of range.
                if (hx >= 0 && hy >= 0 && hx < cm.shipPlan.GetHullWidth() && hy < cm.shipPlan.GetHullHeight())
                {
                    // Any positive plan value counts, so both hull and armour cells are hits.
                    hit = cm.shipPlan.hullPlan[hx, hy] > 0;
                }
            }
            // When several modules cover the cell, the one whose centre is closest wins.
            if (hit && dist < bestDist)
            {
                best = cm;
                bestDist = dist;
            }
        }
        return best;
    }

    /// <summary>
    /// A structure needs a free space cell inside the reach of a player energy mine; the nearest
    /// such mine becomes its parent. In edit mode the nearest player mine is used at any distance.
    /// </summary>
    public bool IsLegalStructureLocation(int x, int y, out EnergyMine parentMine)
    {
        parentMine = null;
        // Off-map cells are refused before any grid lookup.
        if (x < 0 || y < 0 || x >= GameSpace.GRID_WIDTH || y >= GameSpace.GRID_HEIGHT)
        {
            return false;
        }
        // Any unit footprint on the cell blocks a structure.
        if (GameSpace.instance.unitFootprintCounts[x + y * GameSpace.GRID_WIDTH] > 0)
        {
            return false;
        }
        // Any nonzero land blocks the cell. If there is no Land instance, this check is skipped.
        if (Land.instance != null && Land.instance.GetLand(x, y) != 0)
        {
            return false;
        }
        float px = x * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
        float py = y * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
        float bestDist = float.MaxValue;
        foreach (EnergyMine em in GameSpace.instance.energyMines)
        {
            // Only the player's living mines can become the parent.
            if (em == null || em.dead || em.enemy)
            {
                continue;
            }
            float dx = px - em.transform.position.x;
            float dy = py - em.transform.position.y;
            // A true distance in world units, since it is compared with the mine's range. In edit
            // mode the range test is skipped, but the nearest mine is still chosen.
            float dist = Mathf.Sqrt(dx * dx + dy * dy);
            if (!GameSpace.editMode && dist > em.GetDeterminedRange())
            {
                continue;
            }
            if (dist < bestDist)
            {
                bestDist = dist;
                parentMine = em;
            }
        }
        // Fails when no player mine qualifies. parentMine is then null.
        return parentMine != null;
    }

    /// <summary>
    /// Screen pixels of a corner (0-3) of the ship control panel's button with that name, (0,0) if
    /// there is no such button.
    /// </summary>
    public Vector2 GetControlPanelButtonScreenCoord(string buttonName, int type)
    {
        if (shipControlPanel == null || buttonName == null)
        {
            return new Vector2(0, 0);
        }
        // Searches the whole panel depth first and takes the first object with that name. The
        // found object must also be a RectTransform.
        Transform button = FindDescendant(shipControlPanel.transform, buttonName);
        if (button == null || !(button is RectTransform))
        {
            return new Vector2(0, 0);
        }
        // Values outside 0 to 3 are clamped rather than refused. GetWorldCorners fills the corners
        // starting at bottom-left and going clockwise.
        int corner = Mathf.Clamp(type, 0, 3);
        Vector3[] corners = new Vector3[4];
        (button as RectTransform).GetWorldCorners(corners);
        RectTransform canvasObj = GameSpace.instance.flatCanvas.transform as RectTransform;
        // Projects the world corner through the UI camera to the screen, then into the flat
        // canvas's local space, which is measured from the canvas pivot.
        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(GameSpace.instance.uiPerspectiveCamera, corners[corner]);
        Vector2 objectCoords;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasObj, screenPoint, GameSpace.instance.flatCanvasCamera, out objectCoords);
        // Adding half the canvas size moves the origin from a centred pivot to the lower-left
        // corner.
        return new Vector2(objectCoords.x + canvasObj.GetWidth() / 2, objectCoords.y + canvasObj.GetHeight() / 2);
    }

    /// <summary>
    /// Checks each child, then that child's own subtree, before moving on to the next sibling.
    /// </summary>
    static Transform FindDescendant(Transform parent, string childName)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == childName)
            {
                return child;
            }
            Transform found = FindDescendant(child, childName);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    #endregion

    #region Commands

    /// <summary>
    /// Ends every build, move and pick mode and clears the selection. closePanels (the Cancel key
    /// and the cancel mouse button) also closes the structure, terraform and tech panels.
    /// </summary>
    public void Cancel(bool closePanels = true)
    {
        // Ghosts are removed first, so no preview of an abandoned build stays on screen.
        if (shipBuildGhost != null)
        {
            shipBuildGhost.DestroyShipGhost();
            shipBuildGhost = null;
        }
        if (unitGhost != null)
        {
            Destroy(unitGhost.gameObject);
            unitGhost = null;
        }
        if (pieceGhost != null)
        {
            Destroy(pieceGhost.gameObject);
            pieceGhost = null;
        }
        // Resets every build, move and target-pick field to the same starting values the field
        // declarations use.
        buildUnitType = null;
        buildShipType = null;
        buildShipButton = null;
        buildPieceType = null;
        destroyPiece = false;
        buildShipAngle = 0;
        buildShipDownX = -1;
        buildShipDownY = -1;
        moveShipDownX = -1;
        moveShipDownY = -1;
        manualRotateShip = false;
        setTargetPoint = false;
        chooseEmergentRallyPoint = false;
        initialShipSelectClick = new Vector2(float.MinValue, float.MinValue);
        if (telepadDeployerObject != null && telepadDeployerObject.activeSelf)
        {
            telepadDeployerObject.SetActive(false);
        }

        // Loops over a copy, so the loop is unaffected if clearing a ship's flag edits
        // selectedShips.
        foreach (CommandModule cm in GameSpace.instance.selectedShips.ToArray())
        {
            cm.selected = false;
        }
        if (selectedModule != null)
        {
            selectedModule.selected = false;
            selectedModule = null;
        }
        UnselectAllWaypoints();
        UnselectAllLandUnits();
        // Also loops over a copy of the unit list, and clears every unit still flagged as
        // selected.
        foreach (UnitManager um in new List<UnitManager>(GameSpace.instance.units))
        {
            if (um != null && um.selected)
            {
                um.selected = false;
            }
        }
        // Going through the setter closes any open editor pane too.
        selectedUnit = null;

        if (closePanels)
        {
            if (strucPanel != null && strucPanel.activeSelf) strucPanel.SetActive(false);
            if (terraformPanel != null && terraformPanel.activeSelf) terraformPanel.SetActive(false);
            if (techPanel != null && techPanel.activeSelf) techPanel.SetActive(false);
        }
    }

    public void IncreaseSpeed()
    {
        SetSpeedIndex(GetSpeedIndex() + 1);
    }

    public void DecreaseSpeed()
    {
        SetSpeedIndex(GetSpeedIndex() - 1);
    }

    // The HUD's play/pause button, as the Pause key.
    public void PlayPauseButtonClicked()
    {
        // Toggling does nothing while speed control is disabled. SetPlayPauseButton is what
        // changes the button's sprite.
        if (!GameSpace.instance.SPEED_CONTROL_DISABLED)
        {
            GameSpace.instance.paused = !GameSpace.instance.paused;
        }
    }

    // A HUD speed button: its step of the speed keys (0.5, 1, 2, 4).
    public void SpeedButtonClicked(int i)
    {
        // i is clamped in SetSpeedIndex. For example, button 3 selects 4x speed.
        if (!GameSpace.instance.SPEED_CONTROL_DISABLED)
        {
            SetSpeedIndex(i);
        }
    }

    /// <summary>
    /// Returns the first step at or above the current multiple; a multiple above 4 gives the last
    /// step. For example, 1.5 gives index 2 (2x), so IncreaseSpeed jumps to 4x and DecreaseSpeed to
    /// 1x.
    /// </summary>
    int GetSpeedIndex()
    {
        for (int i = 0; i < SPEEDS.Length; i++)
        {
            if (GameSpace.instance.SPEED_MULTIPLE <= SPEEDS[i])
            {
                return i;
            }
        }
        return SPEEDS.Length - 1;
    }

    void SetSpeedIndex(int i)
    {
        // Clamping makes IncreaseSpeed at 4x and DecreaseSpeed at 0.5x leave the speed where it
        // is.
        i = Mathf.Clamp(i, 0, SPEEDS.Length - 1);
        GameSpace.instance.SPEED_MULTIPLE = SPEEDS[i];
    }

    public void MuteButtonClicked()
    {
        // The setting is saved straight away. Unmuting restores the saved music volume rather than
        // a fixed value.
        GameSettings.mute = !GameSettings.mute;
        GameSettings.Write();
        SoundManager.SetMusicVolume(GameSettings.mute ? 0f : GameSettings.musicVolume);
        // The sprite only changes when the mute button and its Image exist.
        Image image = GameSpace.instance.muteButton != null ? GameSpace.instance.muteButton.GetComponent<Image>() : null;
        if (image != null)
        {
            image.sprite = GameSettings.mute ? GameSpace.instance.soundOffSprite : GameSpace.instance.soundOnSprite;
        }
    }

    public void SetPlayPauseButton()
    {
        // Shows the play sprite while the game is paused and the pause sprite while it runs.
        Image image = GameSpace.instance.playPauseButton != null ? GameSpace.instance.playPauseButton.GetComponent<Image>() : null;
        if (image != null)
        {
            image.sprite = GameSpace.instance.paused ? GameSpace.instance.playSprite : GameSpace.instance.pauseSprite;
        }
    }

    /// <summary>
    /// Shows or hides the build panel and the info panel together. Either one may be missing.
    /// </summary>
    public void ShowGameUI(bool show)
    {
        if (GameSpace.instance.buildPanel != null)
        {
            GameSpace.instance.buildPanel.gameObject.SetActive(show);
        }
        if (infoPanel != null)
        {
            infoPanel.SetActive(show);
        }
    }

    public void BuildLandOmniClicked()
    {
        // Outside edit mode, placing an omni does not even start once the omni cap is reached.
        if (!GameSpace.editMode && GameSpace.instance.GetCurrentOmniCount() >= GameSpace.instance.maxOmnis)
        {
            return;
        }
        BuildUnitClicked("LandOmni");
    }

    /// <summary>
    /// Starts placing a unit of the type: a ghost of it follows the mouse and a click (held, for
    /// land units) builds it there. The editor's add buttons call this.
    /// </summary>
    public void BuildUnitClicked(string unitType)
    {
        // Clears any earlier build, move or selection state but keeps the structure, terraform and
        // tech panels open.
        Cancel(false);
        GameObject prefab = GetGhostPrefab(unitType);
        // An unknown type ends here, after the cancel, leaving no build mode active.
        if (prefab == null)
        {
            return;
        }
        buildUnitType = unitType;
        unitGhost = ((GameObject)Instantiate(prefab)).GetComponent<UnitGhost>();
        if (unitGhost != null)
        {
            unitGhost.unitType = unitType;
            // Land units get a square footprint of their UNIT_WIDTH. Every other type gets 1.
            unitGhost.unitWidth = GetLandUnitWidth(unitType);
            unitGhost.unitHeight = unitGhost.unitWidth;
            int cellX, cellY;
            GetMouseCell(out cellX, out cellY);
            // Snaps the ghost to the centre of the mouse cell and keeps the prefab's z.
            unitGhost.transform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, unitGhost.transform.position.z);
            unitGhost.UpdateLegalStatus(true);
        }
    }

    /// <summary>
    /// Maps build type strings to ghost prefabs. Any string not listed gives null, which
    /// BuildUnitClicked treats as nothing to build.
    /// </summary>
    static GameObject GetGhostPrefab(string unitType)
    {
        GameSpace gs = GameSpace.instance;
        switch (unitType)
        {
            case "CommonUnit": return gs.ghostCommonUnitPrefab;
            case "Doppel": return gs.ghostDoppelPrefab;
            case "Emitter": return gs.ghostEmitterPrefab;
            case "Progenitor": return gs.ghostProgenitorPrefab;
            case "MireSpawner": return gs.ghostMireSpawnerPrefab;
            case "TiconParticleBurst": return gs.ghostTiconParticleBurstPrefab;
            case "TiconGun": return gs.ghostTiconGunPrefab;
            case "DoppelSpawner": return gs.ghostDoppelSpawnerPrefab;
            case "StunnerSpawner": return gs.ghostStunnerSpawnerPrefab;
            case "ShipSpawner": return gs.ghostShipSpawnerPrefab;
            case "EnergySource": return gs.ghostEnergySourcePrefab;
            case "EnergyMine": return gs.ghostEnergyMinePrefab;
            case "Pickup": return gs.ghostPickupPrefab;
            case "ShipPickup": return gs.ghostShipPickupPrefab;
            case "OmniPickup": return gs.ghostOmniPickupPrefab;
            case "InfoPickup": return gs.ghostInfoPickupPrefab;
            case "ModulePickup": return gs.ghostModulePickupPrefab;
            case "AmpGem": return gs.ghostAmpGemPrefab;
            case "TechGem": return gs.ghostTechGemPrefab;
            case "AmpGemFactory": return gs.ghostAmpGemFactoryPrefab;
            case "Totem": return gs.ghostTotemPrefab;
            case "PhasicMine": return gs.ghostPhasicMinePrefab;
            case "TelepadStructure": return gs.ghostTelepadStructurePrefab;
            case "Range": return gs.ghostRangeStructurePrefab;
            case "EnergyCompression": return gs.ghostEnergyCompressionStructurePrefab;
            case "Phalanx": return gs.ghostPhalanxStructurePrefab;
            case "ProductionAmp": return gs.ghostProductionAmpStructurePrefab;
            case "LandEnergySource": return gs.ghostLandEnergySourcePrefab;
            case "LandEnergyMine": return gs.ghostLandEnergyMinePrefab;
            case "LandEnergyPod": return gs.ghostLandEnergyPodPrefab;
            case "StrucNode": return gs.ghostStrucNodePrefab;
            case "LandRoad": return gs.ghostLandRoadPrefab;
            case "LandReactor": return gs.ghostLandReactorPrefab;
            case "LandPhalanx": return gs.ghostLandPhalanxPrefab;
            case "LandMuni": return gs.ghostLandMuniPrefab;
            case "LandBog": return gs.ghostLandBogPrefab;
            case "LandOmni": return gs.ghostLandOmniPrefab;
            case "LandRelay": return gs.ghostLandRelayPrefab;
            case "LandLathe": return gs.ghostLandLathePrefab;
            case "LandHarvester": return gs.ghostLandHarvesterPrefab;
        }
        return null;
    }

    /// <summary>
    /// Only land units have a footprint width here. All other types fall through to 1.
    /// </summary>
    static int GetLandUnitWidth(string unitType)
    {
        switch (unitType)
        {
            case "LandEnergySource": return LandEnergySource.UNIT_WIDTH;
            case "LandEnergyMine": return LandEnergyMine.UNIT_WIDTH;
            case "LandEnergyPod": return LandEnergyPod.UNIT_WIDTH;
            case "StrucNode": return StrucNode.UNIT_WIDTH;
            case "LandRoad": return LandRoad.UNIT_WIDTH;
            case "LandReactor": return LandReactor.UNIT_WIDTH;
            case "LandPhalanx": return LandPhalanx.UNIT_WIDTH;
            case "LandMuni": return LandMuni.UNIT_WIDTH;
            case "LandBog": return LandBog.UNIT_WIDTH;
            case "LandOmni": return LandOmni.UNIT_WIDTH;
            case "LandRelay": return LandRelay.UNIT_WIDTH;
            case "LandLathe": return LandLathe.UNIT_WIDTH;
            case "LandHarvester": return LandHarvester.UNIT_WIDTH;
        }
        return 1;
    }

    /// <summary>
    /// Starts placing the button's ship: a ghost of its plan follows the mouse, and InputManager
    /// builds it where the mouse is released.
    /// </summary>
    public void BuildShip(BuildShipButton b)
    {
        Cancel(false);
        // An unknown ship type ends here, after the cancel, with no ghost.
        ShipPlan shipPlan = ShipPlan.CreateShipPlan(b.shipType);
        if (shipPlan == null)
        {
            return;
        }
        // The same copy InputManager makes when it builds the ship, so the ghost has its shape.
        if (b.hullPlan != null && b.commandModuleLoc != null)
        {
            shipPlan.hullPlan = b.hullPlan;
            // The button stores the command module's anchor, which is one cell less than its
            // centre on each axis. An anchor of (2, 2) gives a centre of (3, 3).
            shipPlan.commandModuleX = b.commandModuleLoc.x + 1;
            shipPlan.commandModuleY = b.commandModuleLoc.y + 1;
        }
        shipPlan.customTexture = b.customTexture;
        shipPlan.customBumpMapTexture = b.customBumpMapTexture;
        if (b.modulePlans != null)
        {
            shipPlan.SetModulePlans(b.modulePlans);
        }
        buildShipButton = b;
        buildShipType = b.shipType;
        buildShipAngle = 0;
        // The ghost is built from the plan just assembled, so custom hulls, textures and modules
        // show as they will be built.
        shipBuildGhost = ((GameObject)Instantiate(GameSpace.instance.shipGhostPrefab)).GetComponent<ShipGhostDisplay>();
        shipBuildGhost.Init(shipPlan, true);
        int cellX, cellY;
        GetMouseCell(out cellX, out cellY);
        // Snaps the ghost's offset transform to the centre of the mouse cell.
        shipBuildGhost.offsetTransform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);
        shipBuildGhost.SetValidLocationColor();
    }

    public void AddChosenCustomShipToInventory(BuildShipItem bsi)
    {
        // The loadout editor then holds the inventory's button, not the browser's row: a refresh
        // destroys the row, and the browser would choose (and add) a first row again.
        BuildPanel panel = GameSpace.instance.buildPanel;
        // If AddBuildButton fails, the loadout editor keeps its earlier container.
        int slot = panel.FindOpenBuildSlot();
        if (panel.AddBuildButton(bsi.GetBuildShipData(), slot))
            editLoadoutPanel.GetComponent<EditLoadoutPanel>().buildShipContainer = panel.GetBuildSlot(slot).buildShipButton;
    }

    /// <summary>
    /// Edit-mode delete: removes the selected units, or the unit under the mouse when none is
    /// selected.
    /// </summary>
    public void DeleteObject()
    {
        // Targets are collected first and destroyed afterwards, so GameSpace.units is never
        // changed while it is being enumerated.
        List<UnitManager> toDelete = new List<UnitManager>();
        foreach (UnitManager um in GameSpace.instance.units)
        {
            if (um != null && !um.dead && um.selected)
            {
                toDelete.Add(um);
            }
        }
        // When nothing is selected, only the first unit found under the mouse is taken.
        if (toDelete.Count == 0)
        {
            foreach (UnitManager um in GameSpace.instance.units)
            {
                if (um != null && !um.dead && um.IsMouseOver())
                {
                    toDelete.Add(um);
                    break;
                }
            }
        }
        foreach (UnitManager um in toDelete)
        {
            um.selected = false;
            // Passes GameSpace.editMode through, so units deleted in the editor are flagged as
            // such.
            um.DestroyUnit(GameSpace.editMode);
        }
    }

    /// <summary>
    /// Destroys the selected unit and the selected land units.
    /// </summary>
    public void DestroyUnit()
    {
        // selectedUnit can also be one of the selected land units; the Contains check keeps it
        // from being destroyed twice.
        List<UnitManager> toDestroy = new List<UnitManager>();
        if (selectedUnit != null)
        {
            toDestroy.Add(selectedUnit);
        }
        foreach (LandUnitManager lum in selectedLandUnits)
        {
            if (!toDestroy.Contains(lum))
            {
                toDestroy.Add(lum);
            }
        }
        foreach (UnitManager um in toDestroy)
        {
            // Units already dead or destroyed are skipped.
            if (um == null || um.dead)
            {
                continue;
            }
            // In play only what the player builds may be destroyed: land units, structures and
            // energy mines of the player's side.
            if (!GameSpace.editMode && (um.enemy || !(um is LandUnitManager || um is StructureManager || um is EnergyMine)))
            {
                continue;
            }
            um.selected = false;
            um.DestroyUnit(GameSpace.editMode);
        }
    }

    public void DestroySelectedShips()
    {
        // Loops over a copy. Outside edit mode enemy ships are skipped, so the player can only
        // scrap their own ships.
        foreach (CommandModule cm in GameSpace.instance.selectedShips.ToArray())
        {
            if (cm == null || (cm.enemy && !GameSpace.editMode))
            {
                continue;
            }
            cm.selected = false;
            cm.DestroyModule(GameSpace.editMode);
        }
    }

    #endregion

    #region Selection

    public void AddSelectedLandUnit(LandUnitManager lum)
    {
        if (!selectedLandUnits.Contains(lum))
        {
            selectedLandUnits.Add(lum);
        }
    }

    public void RemoveSelectedLandUnit(LandUnitManager lum)
    {
        selectedLandUnits.Remove(lum);
    }

    /// <summary>
    /// Clears each unit's flag from a copy of the list, then empties the list whatever the flags
    /// did.
    /// </summary>
    public void UnselectAllLandUnits()
    {
        foreach (LandUnitManager lum in selectedLandUnits.ToArray())
        {
            lum.selected = false;
        }
        selectedLandUnits.Clear();
    }

    public void AddSelectedWaypoint(LandUnitManager.MoveTarget mt)
    {
        if (!selectedWaypoints.Contains(mt))
        {
            selectedWaypoints.Add(mt);
        }
    }

    public void RemoveSelectedWaypoint(LandUnitManager.MoveTarget mt)
    {
        selectedWaypoints.Remove(mt);
    }

    /// <summary>
    /// Drops the picked-up waypoints where they are. Returns true if there were any.
    /// </summary>
    public bool UnselectAllWaypoints()
    {
        // Captured before Clear, because the return value reports whether anything was picked up.
        bool any = selectedWaypoints.Count > 0;
        selectedWaypoints.Clear();
        return any;
    }

    /// <summary>
    /// Moves the picked-up waypoints to free spots around the cell.
    /// </summary>
    public void PositionWaypoints(int cellX, int cellY)
    {
        // placements and rangeHint are shared across all the waypoints, so each waypoint parks on
        // a spot the earlier ones did not take.
        HashSet<int> placements = new HashSet<int>();
        int rangeHint = 0;
        foreach (LandUnitManager.MoveTarget mt in selectedWaypoints.ToArray())
        {
            if (mt.dead)
            {
                continue;
            }
            Vector2 spot = LandUnitManager.ParkUnit(mt.lum, cellX, cellY, ref rangeHint, ref placements, false);
            // A negative coordinate means no free spot was found, and that waypoint keeps its old
            // cell.
            if (spot.x >= 0 && spot.y >= 0)
            {
                mt.cell = (int)spot.x + (int)spot.y * GameSpace.GRID_WIDTH;
            }
        }
    }

    /// <summary>
    /// Parks the move ghosts of the selected movable land units around the cell.
    /// </summary>
    public void PositionLandUnitGhosts(int cellX, int cellY)
    {
        List<LandUnitManager> movable = new List<LandUnitManager>();
        foreach (LandUnitManager lum in selectedLandUnits)
        {
            // Only units that already have a temporary move target are parked. The rest of the
            // selection is left where it is.
            if (lum != null && lum.tempMoveTarget != null)
            {
                movable.Add(lum);
            }
        }
        if (movable.Count > 0)
        {
            LandUnitManager.ParkUnits(cellX, cellY, movable);
        }
    }

    #endregion

    #region Unit creation at a cell

    UnitManager CreateAtCell(string unitName, int cellX, int cellY)
    {
        // An unknown name gives null, and the caller gets null back.
        UnitManager um = UnitManager.CreateUnit(unitName);
        if (um != null)
        {
            // Places the unit at the centre of the cell and keeps the z its prefab set.
            um.transform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, um.transform.position.z);
        }
        return um;
    }

    UnitManager CreateStructureAtCell(string unitName, int cellX, int cellY)
    {
        EnergyMine parentMine;
        // Returns null without creating anything when the cell is taken, on land, or out of reach
        // of any player mine.
        if (!IsLegalStructureLocation(cellX, cellY, out parentMine))
        {
            return null;
        }
        UnitManager um = CreateAtCell(unitName, cellX, cellY);
        // The mine found by the legality check becomes the parent only for StructureManager units.
        if (um is StructureManager)
        {
            (um as StructureManager).energyMine = parentMine;
        }
        return um;
    }

    /// <summary>
    /// These take a cell directly, with no ghost check. Only the structure path runs a legality
    /// test, and none of these use it.
    /// </summary>
    public UnitManager CreateAmpGem(int cellX, int cellY) { return CreateAtCell("AmpGem", cellX, cellY); }
    public UnitManager CreateAmpGemFactory(int cellX, int cellY) { return CreateAtCell("AmpGemFactory", cellX, cellY); }
    public UnitManager CreateCommonUnit(int cellX, int cellY) { return CreateAtCell("CommonUnit", cellX, cellY); }
    public UnitManager CreateDoppel(int cellX, int cellY) { return CreateAtCell("Doppel", cellX, cellY); }
    public UnitManager CreateDoppelSpawner(int cellX, int cellY) { return CreateAtCell("DoppelSpawner", cellX, cellY); }
    public UnitManager CreateEmitter(int cellX, int cellY) { return CreateAtCell("Emitter", cellX, cellY); }
    public UnitManager CreateEnergyMine(int cellX, int cellY) { return CreateAtCell("EnergyMine", cellX, cellY); }
    public UnitManager CreateEnergySource(int cellX, int cellY) { return CreateAtCell("EnergySource", cellX, cellY); }
    public UnitManager CreateInfoPickup(int cellX, int cellY) { return CreateAtCell("InfoPickup", cellX, cellY); }
    public UnitManager CreateLandEnergyPod(int cellX, int cellY) { return CreateAtCell("LandEnergyPod", cellX, cellY); }
    public UnitManager CreateMireSpawner(int cellX, int cellY) { return CreateAtCell("MireSpawner", cellX, cellY); }
    public UnitManager CreateOmniPickup(int cellX, int cellY) { return CreateAtCell("OmniPickup", cellX, cellY); }
    public UnitManager CreateProgenitor(int cellX, int cellY) { return CreateAtCell("Progenitor", cellX, cellY); }
    public UnitManager CreateShipPickup(int cellX, int cellY) { return CreateAtCell("ShipPickup", cellX, cellY); }
    public UnitManager CreateShipSpawner(int cellX, int cellY) { return CreateAtCell("ShipSpawner", cellX, cellY); }
    public UnitManager CreateStunnerSpawner(int cellX, int cellY) { return CreateAtCell("StunnerSpawner", cellX, cellY); }
    public UnitManager CreateTiconGun(int cellX, int cellY) { return CreateAtCell("TiconGun", cellX, cellY); }
    public UnitManager CreateTiconParticleBurst(int cellX, int cellY) { return CreateAtCell("TiconParticleBurst", cellX, cellY); }
    public UnitManager CreateTotem(int cellX, int cellY) { return CreateAtCell("Totem", cellX, cellY); }

    #endregion

    #region Unit creation at the mouse cell

    /// <summary>
    /// The mouse cell, if a unit may be built there: inside the map and, while a ghost is shown,
    /// where the ghost says it is legal.
    /// </summary>
    bool GetBuildCell(out int cellX, out int cellY)
    {
        GetMouseCell(out cellX, out cellY);
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
        {
            return false;
        }
        // Asks the ghost for its legality at the moment of the call, so the answer matches the
        // current mouse cell.
        if (unitGhost != null && !unitGhost.UpdateLegalStatus(true))
        {
            return false;
        }
        return true;
    }

    void CreateAtMouse(string unitName)
    {
        int cellX, cellY;
        if (GetBuildCell(out cellX, out cellY))
        {
            CreateAtCell(unitName, cellX, cellY);
        }
    }

    void CreateStructureAtMouse(string unitName)
    {
        int cellX, cellY;
        if (GetBuildCell(out cellX, out cellY))
        {
            CreateStructureAtCell(unitName, cellX, cellY);
        }
    }

    /// <summary>
    /// These create at the mouse cell only after GetBuildCell has checked the map bounds and the
    /// ghost.
    /// </summary>
    public void CreateAmpGem() { CreateAtMouse("AmpGem"); }
    public void CreateAmpGemFactory() { CreateAtMouse("AmpGemFactory"); }
    public void CreateCommonUnit() { CreateAtMouse("CommonUnit"); }
    public void CreateDoppel() { CreateAtMouse("Doppel"); }
    public void CreateDoppelSpawner() { CreateAtMouse("DoppelSpawner"); }
    public void CreateEmitter() { CreateAtMouse("Emitter"); }
    public void CreateEnergyMine() { CreateAtMouse("EnergyMine"); }
    public void CreateEnergySource() { CreateAtMouse("EnergySource"); }
    public void CreateInfoPickup() { CreateAtMouse("InfoPickup"); }
    public void CreateLandBog() { CreateAtMouse("LandBog"); }
    public void CreateLandEnergyMine() { CreateAtMouse("LandEnergyMine"); }
    public void CreateLandEnergyPod() { CreateAtMouse("LandEnergyPod"); }
    public void CreateLandEnergySource() { CreateAtMouse("LandEnergySource"); }
    public void CreateLandHarvester() { CreateAtMouse("LandHarvester"); }
    public void CreateLandLathe() { CreateAtMouse("LandLathe"); }
    public void CreateLandMuni() { CreateAtMouse("LandMuni"); }
    public void CreateLandPhalanx() { CreateAtMouse("LandPhalanx"); }
    public void CreateLandReactor() { CreateAtMouse("LandReactor"); }
    public void CreateLandRelay() { CreateAtMouse("LandRelay"); }
    public void CreateLandRoad() { CreateAtMouse("LandRoad"); }
    public void CreateMireSpawner() { CreateAtMouse("MireSpawner"); }
    public void CreateModulePickup() { CreateAtMouse("ModulePickup"); }
    public void CreateOmniPickup() { CreateAtMouse("OmniPickup"); }
    public void CreatePhasicMine() { CreateAtMouse("PhasicMine"); }
    public void CreatePickup() { CreateAtMouse("Pickup"); }
    public void CreateProgenitor() { CreateAtMouse("Progenitor"); }
    public void CreateShipPickup() { CreateAtMouse("ShipPickup"); }
    public void CreateShipSpawner() { CreateAtMouse("ShipSpawner"); }
    public void CreateStrucNode() { CreateAtMouse("StrucNode"); }
    public void CreateStunnerSpawner() { CreateAtMouse("StunnerSpawner"); }
    public void CreateTechGem() { CreateAtMouse("TechGem"); }
    public void CreateTiconGun() { CreateAtMouse("TiconGun"); }
    public void CreateTiconParticleBurst() { CreateAtMouse("TiconParticleBurst"); }
    public void CreateTotem() { CreateAtMouse("Totem"); }
    /// <summary>
    /// Structures also need a player energy mine in reach; the mine found becomes their parent.
    /// </summary>
    public void CreateEnergyCompressionStructure() { CreateStructureAtMouse("EnergyCompressionStructure"); }
    public void CreatePhalanxStructure() { CreateStructureAtMouse("PhalanxStructure"); }
    public void CreateProductionAmpStructure() { CreateStructureAtMouse("ProductionAmpStructure"); }
    public void CreateRangeStructure() { CreateStructureAtMouse("RangeStructure"); }
    public void CreateTelepadStructure() { CreateStructureAtMouse("TelepadStructure"); }

    /// <summary>
    /// Outside edit mode only maxOmnis omnis may stand; placing ends once that many do.
    /// </summary>
    public void CreateLandOmni()
    {
        // Placing ends as soon as the cap is reached. With maxOmnis 3 and 2 standing, this click
        // builds the third and the second check then cancels.
        if (!GameSpace.editMode && GameSpace.instance.GetCurrentOmniCount() >= GameSpace.instance.maxOmnis)
        {
            Cancel(false);
            return;
        }
        CreateAtMouse("LandOmni");
        if (!GameSpace.editMode && GameSpace.instance.GetCurrentOmniCount() >= GameSpace.instance.maxOmnis)
        {
            Cancel(false);
        }
    }

    #endregion

    #region Painting

    /// <summary>
    /// Brush sizes are widths less one: size s covers s+1 cells a side, starting s/2 cells left of
    /// and below the centre cell.
    /// </summary>
    List<int> GetBrushCells(int centerX, int centerY, int size, bool round)
    {
        List<int> cells = new List<int>();
        if (size < 0)
        {
            size = 0;
        }
        // Integer halving sets the brush's start. Size 2 covers offsets -1 to +1, and size 3
        // covers -1 to +2, so even widths extend one cell further up and right.
        int start = size / 2;
        // The round test measures from the brush's true middle, which for even widths falls
        // between cells.
        float half = size / 2f;
        for (int j = 0; j <= size; j++)
        {
            for (int i = 0; i <= size; i++)
            {
                if (round)
                {
                    float dx = i - half;
                    float dy = j - half;
                    // Keeps cells within half + 0.5 of the middle. At size 4 the radius is 2.5, so
                    // the corner (offset -2, -2, squared 8) is dropped while (-2, -1, squared 5)
                    // stays.
                    if (dx * dx + dy * dy > (half + 0.5f) * (half + 0.5f))
                    {
                        continue;
                    }
                }
                int x = centerX - start + i;
                int y = centerY - start + j;
                // Off-map cells are dropped, so a brush near the edge returns fewer cells, and
                // none when it lies fully outside.
                if (x < 0 || y < 0 || x >= GameSpace.GRID_WIDTH || y >= GameSpace.GRID_HEIGHT)
                {
                    continue;
                }
                cells.Add(x + y * GameSpace.GRID_WIDTH);
            }
        }
        return cells;
    }

    List<int> GetMouseBrushCells(int size, bool round)
    {
        int cellX, cellY;
        GetMouseCell(out cellX, out cellY);
        return GetBrushCells(cellX, cellY, size, round);
    }

    /// <summary>
    /// The field brush slider counts odd widths: slider value n gives a brush of 2n+1 cells.
    /// </summary>
    public int GetAdjustedFieldSize(int sliderSize)
    {
        if (sliderSize < 0)
        {
            sliderSize = 0;
        }
        // Slider value 2 gives size 4, which GetBrushCells paints 5 cells wide.
        return sliderSize * 2;
    }

    /// <summary>
    /// Paints structure of one side. In edit mode the value is written as given and the other
    /// side's structure is cleared; in play, cells holding the other side's structure or the same
    /// structure (built or not) are left alone.
    /// </summary>
    public void CreateStrucs(bool enemy, int value, int size, bool erase)
    {
        Struc struc = enemy ? GameSpace.instance.redStruc : GameSpace.instance.blueStruc;
        Struc other = enemy ? GameSpace.instance.blueStruc : GameSpace.instance.redStruc;
        foreach (int cell in GetMouseBrushCells(size, false))
        {
            // Recovers the grid coordinates from the flat index.
            int x = cell % GameSpace.GRID_WIDTH;
            int y = cell / GameSpace.GRID_WIDTH;
            int current = struc.GetStruc(x, y);
            if (erase)
            {
                // Erasing clears only this side's structure and leaves the other side's untouched.
                if (current != 0)
                {
                    struc.SetStruc(x, y, 0);
                }
            }
            else if (GameSpace.editMode)
            {
                // The editor overwrites: the other side's structure goes first, then the value is
                // written unless it is already there.
                if (other.GetStruc(x, y) != 0)
                {
                    other.SetStruc(x, y, 0);
                }
                if (current != value)
                {
                    struc.SetStruc(x, y, value);
                }
            }
            else if (other.GetStruc(x, y) == 0 && (current == 0 || current % 1000 != value % 1000))
            {
                struc.SetStruc(x, y, value);
            }
        }
    }

    /// <summary>
    /// A one-cell ring of structure at the radius. Without erase it only fills empty cells, so
    /// calling it every tick leaves already built cells as they are; erase clears the ring.
    /// </summary>
    public void CreateCircleOfStrucs(int cellX, int cellY, int radius, bool enemy, int value, bool erase)
    {
        Struc struc = enemy ? GameSpace.instance.redStruc : GameSpace.instance.blueStruc;
        Struc other = enemy ? GameSpace.instance.blueStruc : GameSpace.instance.redStruc;
        // Scans a square one cell wider than the radius on each side, so every cell of the ring is
        // visited.
        for (int j = -radius - 1; j <= radius + 1; j++)
        {
            for (int i = -radius - 1; i <= radius + 1; i++)
            {
                float dist = Mathf.Sqrt(i * i + j * j);
                // Keeps cells whose distance lies in [radius - 0.5, radius + 0.5). For radius 2,
                // (2, 0) and (2, 1) at 2.24 are kept, while (2, 2) at 2.83 and (1, 1) at 1.41 are
                // not. Radius 0 gives just the centre.
                if (dist < radius - 0.5f || dist >= radius + 0.5f)
                {
                    continue;
                }
                int x = cellX + i;
                int y = cellY + j;
                if (x < 0 || y < 0 || x >= GameSpace.GRID_WIDTH || y >= GameSpace.GRID_HEIGHT)
                {
                    continue;
                }
                int current = struc.GetStruc(x, y);
                if (erase)
                {
                    if (current != 0)
                    {
                        struc.SetStruc(x, y, 0);
                    }
                }
                else if (current == 0 && other.GetStruc(x, y) == 0)
                {
                    struc.SetStruc(x, y, value);
                }
            }
        }
    }

    /// <summary>
    /// Mode 1 marks land cells for terraforming away, mode 0 clears the marks. circular makes the
    /// brush round.
    /// </summary>
    public void CreateTerraforms(int mode, int size, bool circular)
    {
        foreach (int cell in GetMouseBrushCells(size, circular))
        {
            int x = cell % GameSpace.GRID_WIDTH;
            int y = cell / GameSpace.GRID_WIDTH;
            // Any mode other than 1 clears the mark.
            GameSpace.instance.land.SetTerraformData(x, y, mode == 1 ? 1 : 0);
        }
    }

    /// <summary>
    /// Paints plasma terrain (0 none, 1 player, 11 enemy); cells under land only when
    /// paintPlasmaUnderLand.
    /// </summary>
    public void CreateTerrains(int terrainType, int size, bool paintPlasmaUnderLand)
    {
        foreach (int cell in GetMouseBrushCells(size, false))
        {
            int x = cell % GameSpace.GRID_WIDTH;
            int y = cell / GameSpace.GRID_WIDTH;
            // Any land above 0 keeps plasma off the cell unless painting under land is switched
            // on.
            if (!paintPlasmaUnderLand && GameSpace.instance.land.GetLand(x, y) > 0)
            {
                continue;
            }
            GameSpace.instance.plasma.SetTerrain(x, y, terrainType);
        }
    }

    public void CreateLands(int height, int size)
    {
        foreach (int cell in GetMouseBrushCells(size, false))
        {
            // Writes the height to every brush cell, whatever was there before.
            GameSpace.instance.land.SetLand(cell % GameSpace.GRID_WIDTH, cell / GameSpace.GRID_WIDTH, height);
        }
    }

    public void CreateField(int cellX, int cellY, Vector3 vec)
    {
        // Off-map cells are ignored. Only the painted field is written, not the invisible or
        // module fields.
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
        {
            return;
        }
        GameSpace.instance.fields.forceVectorField[cellX + cellY * GameSpace.GRID_WIDTH] = vec;
    }

    public void CreateFields(Vector3 vec, int size)
    {
        foreach (int cell in GetMouseBrushCells(size, false))
        {
            CreateField(cell % GameSpace.GRID_WIDTH, cell / GameSpace.GRID_WIDTH, vec);
        }
    }

    /// <summary>
    /// Fields pointing at the chosen target point (fieldPointX/Y), or away from it.
    /// </summary>
    public void CreatePointFields(float strength, int size, bool toward)
    {
        foreach (int cell in GetMouseBrushCells(size, false))
        {
            int x = cell % GameSpace.GRID_WIDTH;
            int y = cell / GameSpace.GRID_WIDTH;
            // Points from the cell to the target, in cell units. A cell at (0, 0) with target (3,
            // 4) and strength 2 gets (1.2, 1.6), and away gets (-1.2, -1.6). The target cell
            // itself gets zero.
            Vector3 d = new Vector3(fieldPointX - x, fieldPointY - y, 0.0f);
            Vector3 vec = d.magnitude > 0 ? d.normalized * strength : Vector3.zero;
            CreateField(x, y, toward ? vec : -vec);
        }
    }

    /// <summary>
    /// Fields circling the chosen target point, counter-clockwise or clockwise.
    /// </summary>
    public void CreateCircularFields(float strength, int size, bool counterClockwise)
    {
        foreach (int cell in GetMouseBrushCells(size, false))
        {
            int x = cell % GameSpace.GRID_WIDTH;
            int y = cell / GameSpace.GRID_WIDTH;
            Vector3 d = new Vector3(x - fieldPointX, y - fieldPointY, 0.0f);
            // (-d.y, d.x) is the offset turned a quarter turn counter-clockwise. A cell one to the
            // right of the target gets a vector pointing straight up, and the target cell gets
            // zero.
            Vector3 tangent = new Vector3(-d.y, d.x, 0.0f);
            Vector3 vec = tangent.magnitude > 0 ? tangent.normalized * strength : Vector3.zero;
            CreateField(x, y, counterClockwise ? vec : -vec);
        }
    }

    /// <summary>
    /// Fields along the stroke: pointing from the last painted cell to the mouse cell. The first
    /// cell of a stroke paints nothing.
    /// </summary>
    public void CreateFollowFields(float strength, int size)
    {
        if (lastFollowFieldX == int.MinValue || lastFollowFieldY == int.MinValue)
        {
            return;
        }
        int cellX, cellY;
        GetMouseCell(out cellX, out cellY);
        // Direction from the last stroke cell to the mouse cell. From (5, 5) to (6, 6) with
        // strength 1 this is about (0.71, 0.71).
        Vector3 d = new Vector3(cellX - lastFollowFieldX, cellY - lastFollowFieldY, 0.0f);
        // Nothing is painted while the mouse stays in the same cell, since the direction would be
        // zero.
        if (d.magnitude == 0)
        {
            return;
        }
        // The whole brush around the mouse gets this one vector.
        CreateFields(d.normalized * strength, size);
    }

    #endregion
}
