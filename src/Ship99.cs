using System.Collections.Generic;

/// <summary>
/// Stock design "CUSTOM" (3x3 cells): The blank design that custom ships start from: a command module alone.
/// </summary>
public class Ship99 : ShipPlan {
	public static string shipName = "CUSTOM";
	/// <summary>
	/// Centre cell of the 3x3 command module; the module's anchor is one less on each axis.
	/// </summary>
	public static int commandCenterX = 1;
	public static int commandCenterY = 1;
	/// <summary>
	/// Indexed [x, y]: each inner row is one column x, from y = 0 upward. 1 is HULL, 11 ARMOR.
	/// </summary>
	public static int[,] shipPlan = new int[,] {
		{  1,  1,  1 },
		{  1,  1,  1 },
		{  1,  1,  1 },
	};

	public Ship99()
		: base((int[,])shipPlan.Clone(), commandCenterX, commandCenterY) {
		modules = GetDefaultModules();
	}

	/// <summary>
	/// Module anchors are the lowest x and y cell of each module's footprint.
	/// </summary>
	public static List<ShipPlan.ModulePlan> GetDefaultModules() {
		List<ShipPlan.ModulePlan> modules = new List<ShipPlan.ModulePlan>();
		return modules;
	}

	public override string GetDataName() {
		return "Ship99";
	}
}
