using System.Collections.Generic;

/// <summary>
/// Stock design "HQ" (11x11 cells): The headquarters.
/// </summary>
public class Ship8 : ShipPlan {
	public static string shipName = "HQ";
	/// <summary>
	/// Centre cell of the 3x3 command module; the module's anchor is one less on each axis.
	/// </summary>
	public static int commandCenterX = 5;
	public static int commandCenterY = 5;
	/// <summary>
	/// Indexed [x, y]: each inner row is one column x, from y = 0 upward. 1 is HULL, 11 ARMOR.
	/// </summary>
	public static int[,] shipPlan = new int[,] {
		{  0,  0,  0,  1,  1,  1,  1,  1,  0,  0,  0 },
		{  0,  0,  0,  1,  1,  1,  1,  1,  0,  0,  0 },
		{  0,  0,  1,  1,  1,  1,  1,  1,  1,  0,  0 },
		{ 11,  1,  1,  1,  1,  1,  1,  1,  1,  1, 11 },
		{ 11,  1,  1,  1,  1,  1,  1,  1,  1,  1, 11 },
		{ 11,  1,  1,  1,  1,  1,  1,  1,  1,  1, 11 },
		{ 11,  1,  1,  1,  1,  1,  1,  1,  1,  1, 11 },
		{ 11,  1,  1,  1,  1,  1,  1,  1,  1,  1, 11 },
		{  0,  0,  1,  1,  1,  1,  1,  1,  1,  0,  0 },
		{  0,  0,  0,  1,  1,  1,  1,  1,  0,  0,  0 },
		{  0,  0,  0,  1,  1,  1,  1,  1,  0,  0,  0 },
	};

	public Ship8()
		: base((int[,])shipPlan.Clone(), commandCenterX, commandCenterY) {
		modules = GetDefaultModules();
	}

	/// <summary>
	/// Module anchors are the lowest x and y cell of each module's footprint.
	/// </summary>
	public static List<ShipPlan.ModulePlan> GetDefaultModules() {
		List<ShipPlan.ModulePlan> modules = new List<ShipPlan.ModulePlan>();
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.ENGINE, 0, 4));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.CARGODRONE, 4, 1));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.LATHE, 4, 7));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.TANK, 7, 4));
		return modules;
	}

	public override string GetDataName() {
		return "Ship8";
	}
}
