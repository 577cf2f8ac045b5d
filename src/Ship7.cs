using System.Collections.Generic;

/// <summary>
/// Stock design "DEFENDER" (10x9 cells): A shield and two cannons, in armor.
/// </summary>
public class Ship7 : ShipPlan {
	public static string shipName = "DEFENDER";
	/// <summary>
	/// Centre cell of the 3x3 command module; the module's anchor is one less on each axis.
	/// </summary>
	public static int commandCenterX = 3;
	public static int commandCenterY = 4;
	/// <summary>
	/// Indexed [x, y]: each inner row is one column x, from y = 0 upward. 1 is HULL, 11 ARMOR.
	/// </summary>
	public static int[,] shipPlan = new int[,] {
		{  0,  1,  1,  1,  1,  1,  1,  1,  0 },
		{  0,  1,  1,  1,  1,  1,  1,  1,  0 },
		{ 11,  1,  1,  1,  1,  1,  1,  1, 11 },
		{ 11,  1,  1,  1,  1,  1,  1,  1, 11 },
		{ 11,  1,  1,  1,  1,  1,  1,  1, 11 },
		{ 11,  1,  1,  1,  1,  1,  1,  1, 11 },
		{ 11,  1,  1,  1,  1,  1,  1,  1, 11 },
		{ 11,  1,  1,  1,  1,  1,  1,  1, 11 },
		{ 11,  1,  1,  1,  1,  1,  1,  1, 11 },
		{ 11,  1,  1,  1,  1,  1,  1,  1, 11 },
	};

	public Ship7()
		: base((int[,])shipPlan.Clone(), commandCenterX, commandCenterY) {
		modules = GetDefaultModules();
	}

	/// <summary>
	/// Module anchors are the lowest x and y cell of each module's footprint.
	/// </summary>
	public static List<ShipPlan.ModulePlan> GetDefaultModules() {
		List<ShipPlan.ModulePlan> modules = new List<ShipPlan.ModulePlan>();
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.ENGINE, 0, 1));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.ENGINE, 0, 5));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.SHIELD, 5, 3));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.CANNON, 8, 1));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.CANNON, 8, 6));
		return modules;
	}

	public override string GetDataName() {
		return "Ship7";
	}
}
