using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The loadout screen shown before a mission starts: the build slots can be filled and their
/// designs edited in elop, and the total cost of the slots is shown. While it is open the game
/// does not update. In the editor it also opens elop for the design of a selected ship pickup or
/// spawner, and writes the design back when elop closes.
/// </summary>
public class OpeningPanel : MonoBehaviour
{
    public EditLoadoutPanel elop;
    public Text currentCostText;

    // The unit whose design elop is editing, and whether this panel was opened for that.
    private UnitManager designTarget = null;
    private bool openedForDesign = false;
    private bool listening = false;
    private bool closePending = false;

    public void Init()
    {
        UpdateCurrentCost();
    }

    public void UpdateCurrentCost()
    {
        currentCostText.text = GameSpace.instance.buildPanel.GetBuildSlotsTotalCost().ToString();
    }

    /// <summary>
    /// Closes the panel and starts play.
    /// </summary>
    public void StartClicked()
    {
        if (elop.gameObject.activeSelf)
        {
            elop.gameObject.SetActive(false);
        }
        gameObject.SetActive(false);
        GameSpace.instance.gameControls.OutUI();
        GameSpace.instance.gameControls.OutMenuUI();
        GameSpace.instance.paused = false;
    }

    public void ShowShipEditorForShipPickup()
    {
        ShowShipEditorFor(GameSpace.instance.gameControls.selectedUnit as ShipPickup);
    }

    public void ShowShipEditorForShipDesign()
    {
        UnitManager unit = GameSpace.instance.gameControls.selectedUnit;
        ShowShipEditorFor((unit is ShipSpawner || unit is DoppelSpawner) ? unit : null);
    }

    void ShowShipEditorFor(UnitManager target)
    {
        designTarget = target;
        if (!listening)
        {
            if (elop.onDisabled == null)
            {
                elop.onDisabled = new EditLoadoutPanel.OnDisableEvent();
            }
            elop.onDisabled.AddListener(OnShipEditorClosed);
            listening = true;
        }
        if (!gameObject.activeSelf)
        {
            openedForDesign = true;
            gameObject.SetActive(true);
        }
        elop.mode = EditLoadoutPanel.MODE.FULL;
        elop.gameObject.SetActive(true);
    }

    void OnShipEditorClosed()
    {
        UnitManager target = designTarget;
        designTarget = null;
        if (target != null && !target.dead)
        {
            BuildShipData design = elop.GetBuildShipData().GetCopy();
            if (target is ShipPickup)
            {
                (target as ShipPickup).bsc.AssignBuildShipData(design);
            }
            else if (target is ShipSpawner)
            {
                (target as ShipSpawner).bsd = design;
            }
            else if (target is DoppelSpawner)
            {
                (target as DoppelSpawner).bsd = design;
            }
        }
        if (openedForDesign)
        {
            // Closed on the next frame: elop is being disabled right now.
            openedForDesign = false;
            closePending = true;
        }
    }

    void Update()
    {
        if (closePending)
        {
            closePending = false;
            gameObject.SetActive(false);
        }
    }
}
