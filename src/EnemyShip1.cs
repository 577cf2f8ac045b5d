using System.Collections.Generic;

/// <summary>
/// Stock design "ENEMY SPINNER" (9x9 cells): The stock enemy turret that spins in place (CommandModule turns it).
/// </summary>
public class EnemyShip1 : ShipPlan {
	public static string shipName = "ENEMY SPINNER";
	/// <summary>
	/// Centre cell of the 3x3 command module; the module's anchor is one less on each axis.
	/// </summary>
	public static int commandCenterX = 4;
	public static int commandCenterY = 4;
	/// <summary>
	/// Indexed [x, y]: each inner row is one column x, from y = 0 upward. 1 is HULL, 11 ARMOR.
	/// </summary>
	public static int[,] shipPlan = new int[,] {
		{  0,  0,  0,  1,  1,  1,  0,  0,  0 },
		{  0,  0,  0,  1,  1,  1,  0,  0,  0 },
		{  0,  0,  0,  1,  1,  1,  0,  0,  0 },
		{  1,  1,  1,  1,  1,  1,  1,  1,  1 },
		{  1,  1,  1,  1,  1,  1,  1,  1,  1 },
		{  1,  1,  1,  1,  1,  1,  1,  1,  1 },
		{  0,  0,  0,  1,  1,  1,  0,  0,  0 },
		{  0,  0,  0,  1,  1,  1,  0,  0,  0 },
		{  0,  0,  0,  1,  1,  1,  0,  0,  0 },
	};

	public EnemyShip1()
		: base((int[,])shipPlan.Clone(), commandCenterX, commandCenterY) {
		modules = GetDefaultModules();
	}

	/// <summary>
	/// Module anchors are the lowest x and y cell of each module's footprint.
	/// </summary>
	public static List<ShipPlan.ModulePlan> GetDefaultModules() {
		List<ShipPlan.ModulePlan> modules = new List<ShipPlan.ModulePlan>();
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.CANNON, 0, 3));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.CANNON, 7, 4));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.CANNON, 4, 7));
		modules.Add(new ShipPlan.ModulePlan(ShipPlan.ModuleType.CANNON, 3, 0));
		return modules;
	}

	public override string GetDataName() {
		return "EnemyShip1";
	}
}
