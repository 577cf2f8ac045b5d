using System.Collections.Generic;

/// <summary>
/// Stock design "CARRIER" (17x7 cells): A fighter base along its keel.
/// </summary>
public class Ship10 : ShipPlan {
	public static string shipName = "CARRIER";
	/// <summary>
	/// Centre cell of the 3x3 command module; the module's anchor is one less on each axis.
	/// </summary>
	public static int commandCenterX = 8;
	public static int commandCenterY = 4;
	/// <summary>
	/// Indexed [x, y]: each inner row is one column x, from y = 0 upward. 1 is HULL, 11 ARMOR.
	/// </summary>
	public static int[,] shipPlan = new int[,] {
		{ 11,  1,  1,  1,  1,  1,  0 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  1 },
		{ 11,  1,  1,  1,  1,  1,  0 },
	};

	public Ship10()
		: base((int[,])shipPlan.Clone(), commandCenterX, commandCenterY) {
		modules = GetDefaultModules();
	}

	/// <summary>
	/// Module anchors are the lowest x and y cell of each module's footprint.
	/// </summary>
	public static List<ShipPlan.ModulePlan> GetDefaultModules() {
		List<ShipPlan.ModulePlan> modules = new List<ShipPlan.ModulePlan>();
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.ENGINE, 0, 3));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.ENGINE, 3, 3));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.CANNON, 11, 3));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.CANNON, 13, 3));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.FIGHTERBASE, 1, 0));
		return modules;
	}

	public override string GetDataName() {
		return "Ship10";
	}
}
