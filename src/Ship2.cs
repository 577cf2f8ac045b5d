using System.Collections.Generic;

/// <summary>
/// Stock design "FRIGATE" (8x7 cells): Two missile launchers.
/// </summary>
public class Ship2 : ShipPlan {
	public static string shipName = "FRIGATE";
	/// <summary>
	/// Centre cell of the 3x3 command module; the module's anchor is one less on each axis.
	/// </summary>
	public static int commandCenterX = 3;
	public static int commandCenterY = 3;
	/// <summary>
	/// Indexed [x, y]: each inner row is one column x, from y = 0 upward. 1 is HULL, 11 ARMOR.
	/// </summary>
	public static int[,] shipPlan = new int[,] {
		{  0,  1,  1,  1,  1,  1,  0 },
		{  0,  1,  1,  1,  1,  1,  0 },
		{  1,  1,  1,  1,  1,  1,  1 },
		{  1,  1,  1,  1,  1,  1,  1 },
		{  1,  1,  1,  1,  1,  1,  1 },
		{  1,  1,  1,  1,  1,  1,  1 },
		{  0,  1,  1,  1,  1,  1,  0 },
		{  0,  1,  1,  1,  1,  1,  0 },
	};

	public Ship2()
		: base((int[,])shipPlan.Clone(), commandCenterX, commandCenterY) {
		modules = GetDefaultModules();
	}

	/// <summary>
	/// Module anchors are the lowest x and y cell of each module's footprint.
	/// </summary>
	public static List<ShipPlan.ModulePlan> GetDefaultModules() {
		List<ShipPlan.ModulePlan> modules = new List<ShipPlan.ModulePlan>();
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.ENGINE, 0, 2));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.MISSILELAUNCHER, 5, 1));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.MISSILELAUNCHER, 5, 4));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.SPACE, 7, 3));
		return modules;
	}

	public override string GetDataName() {
		return "Ship2";
	}
}
