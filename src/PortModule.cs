/*
 * Makes a ship module that links to other units through a PackSource created in Awake. While ports
 * mode is on and the module is built, each game update sets the connect distance from the fire
 * range and then hooks up. Turning ports mode off removes all paths. The connectable flag lives on
 * the PackSource and is saved as a byte.
 */
using NBT.Tags;
using UnityEngine;

public class PortModule : Module
{
	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.PORT);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.PORT);
	public const int FIRE_RANGE = 50;

	[System.NonSerialized]
	public PackSource packSource;
	
	public bool connectable
	{
		get
		{
			return this.packSource.connectable;
		}
		set
		{
			this.packSource.connectable = value;
		}
	}

	// For AMPGem
	public int ACTUAL_FIRE_RANGE
	{
		// Range in grid cells: 50, or 61 with an amp gem.
		get
		{
			int range = PortModule.FIRE_RANGE;

			if (commandModule.IsAmpGemInstalled())
			{
				range += 11;
			}

			return range;
		}
	}

	public override void Awake()
	{
		base.Awake();

		packSource = new PackSource(this);
	}

	/// <summary>
	/// Runs every frame, separately from GameUpdate, and only for non-enemy ports.
	/// </summary>
	public void Update()
	{
		if(packSource != null && !this.enemy)
		{
			packSource.HookupGhosts();
		}
	}

	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY)
	{
		this.footprintWidth = PortModule.WIDTH;
		this.footprintHeight = PortModule.HEIGHT;
		MAX_AMMO = 0;
		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.PORT];

		base.Init(shipPlan, anchorCellX, anchorCellY);
	}

	public override void GameUpdate()
	{
		base.GameUpdate();

		if (this.dead)
		{
			return;
		}

		if (this.packSource != null && !this.isBuilding && this.commandModule.portsMode)
		{
			UpdatePortConnectDistance();
			this.packSource.HookUp();
		}

		if (!this.commandModule.portsMode)
		{
			this.packSource.RemoveAllPaths();
		}

	}

	private void UpdatePortConnectDistance()
	{
		// Converts cells to world units, for example 61 cells times GRID_SIZE.
		packSource.PORT_CONNECT_DISTANCE = ACTUAL_FIRE_RANGE*GameSpace.GRID_SIZE;
	}

	public void ShowPaths()
	{
		this.packSource.ShowPaths();
	}

	public float GetEnergyOnShip()
	{
		return commandModule.energyStore;
	}

	/// <summary>
	/// Spends one unit of ship energy, clamping the store so it is never left below 0.
	/// </summary>
	public void UseEnergyOnShip()
	{
		CommandModule c = commandModule;
		c.energyStore--;
		if (c.energyStore < 0)
		{
			c.energyStore = 0;
		}
	}

	public override void DestroyModule(bool editMode = false)
	{
		if(packSource != null)
		{
			packSource.DestroyModule();
		}
		base.DestroyModule(editMode);
	}

	public override string GetDataName()
	{
		return ShipPlan.ModuleType.PORT.ToString();
	}

	public override void ReadData(Tag tag)
	{
		base.ReadData(tag);

		// C has no presence check, so it must be present. Hookup runs right away unless the module
		// is being built.
		this.connectable = ((byte)tag["C"] != 0);

		if (packSource != null && !this.isBuilding)
		{
			UpdatePortConnectDistance();
			this.packSource.HookUp();
		}
	}

	public override TagCompound WriteData()
	{
		TagCompound tag = base.WriteData();
		tag.Add("C", new TagByte(this.connectable ? (byte)1 : (byte)0));
		return tag;
	}
}
