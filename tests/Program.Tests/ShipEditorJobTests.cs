using System.IO;
using UnityEngine;
using Xunit;

// Issue 13, J14: the ship editor run from the start as a player runs it.
public class ShipEditorJobTests
{
    const string Browser = "Canvas/ShipEditorPanel";
    const string Loadout = Browser + "/EditLoadoutPanel";

    [Fact]
    public void Explore()
    {
        StartHarness.Start("frames 60\ncall MainMenu ShowShipEditor true\nframes 5\ncall " + Browser + " CustomClicked\nframes 3\n" +
            "set " + Browser + "/createShipText Zed\ncall " + Browser + " CreateShipButtonClicked\nframes 3\n" +
            "call " + Loadout + "/hullEditPanel OnEditHullToggle true\ncall " + Loadout + "/hullEditPanel OnHullButtonClicked FULL");
        EditLoadoutPanel elop = Object.FindObjectOfType<EditLoadoutPanel>();
        foreach (InventoryModule m in elop.inventoryModules)
            System.Console.Error.WriteLine("DBG module " + m.moduleType + " " + m.GetCellPosition().x + "," + m.GetCellPosition().y);
        System.Console.Error.WriteLine("DBG hull " + elop.hullWidth + "x" + elop.hullHeight + " panel " + elop.hullPanel.transform.position);
        foreach (string p in new string[] { "0 0", "100 100", "300 300", "500 500" })
        {
            StartHarness.Run("mouse " + p);
            IntPair c = elop.hullEditPanel.selectedHullPiece.GetCellPosition();
            System.Console.Error.WriteLine("DBG mouse " + p + " -> " + c.x + "," + c.y);
        }
    }
}
