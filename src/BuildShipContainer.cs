/*
 * A MonoBehaviour that exposes one BuildShipData through properties, so scene objects can hold and
 * edit a ship design; every property reads and writes that wrapped instance. Setting shipType to a
 * known type string resets the name, module plans, hull and command position to that type's
 * defaults, so set it before any custom values. The held data can be swapped with
 * AssignBuildShipData, copied out, or saved to and loaded from a file or bytes, each by calling
 * into BuildShipData.
 */
using System.Collections.Generic;
using NBT.Tags;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is just a wrapper around BuildShipData
/// </summary>
public class BuildShipContainer : MonoBehaviour {
	/// <summary>
	/// Starts as an empty BuildShipData, so its fields stay null until a type is set or data is
	/// loaded or assigned.
	/// </summary>
	private BuildShipData buildShipData = new BuildShipData();

	public List<ShipPlan.ModulePlan> modulePlans {
		get {
			return buildShipData.modulePlans;
		}
		set {
			buildShipData.modulePlans = value;
		}
	}

	// The core of a ship layout is defined by a .commandModuleLoc and a
	// .modulePlans. Then we can convert this into specific locations for
	// hull and other elements with ShipPlan.GenerateShipPlan.
	public IntPair commandModuleLoc {
		get {
			return buildShipData.commandModuleLoc;
		}
		set {
			buildShipData.commandModuleLoc = value;
		}
	}

	/// <summary>
	/// The setter stores whatever array it is given as is, without copying it.
	/// </summary>
	public int[,] hullPlan {
		get {
			return buildShipData.hullPlan;
		}
		set {
			buildShipData.hullPlan = value;
		}
	}

	public virtual string shipName {
		get {
			return buildShipData.shipName;
		}
		set {
			buildShipData.shipName = value;
		}
	}

	/// <summary>
	/// Any other string, null included, sets only the type and leaves the other fields unchanged.
	/// </summary>
	public virtual string shipType {
		get {
			return buildShipData.shipType;
		}
		set {
			buildShipData.shipType = value;

			// Do a "rebuild" of the default modulePlans
			if (buildShipData.shipType == "Ship0") {
				shipName = Ship0.shipName;
				modulePlans = Ship0.GetDefaultModules();
				hullPlan = Ship0.shipPlan;
				// The command position is the type's command centre minus one on each axis; a
				// centre at (3, 2) gives (2, 1).
				commandModuleLoc = new IntPair(
					Ship0.commandCenterX - 1,
					Ship0.commandCenterY - 1);
			} else if (buildShipData.shipType == "Ship1") {
				shipName = Ship1.shipName;
				modulePlans = Ship1.GetDefaultModules();
				hullPlan = Ship1.shipPlan;
				commandModuleLoc = new IntPair(
					Ship1.commandCenterX - 1,
					Ship1.commandCenterY - 1);
			} else if (buildShipData.shipType == "Ship2") {
				shipName = Ship2.shipName;
				modulePlans = Ship2.GetDefaultModules();
				hullPlan = Ship2.shipPlan;
				commandModuleLoc = new IntPair(
					Ship2.commandCenterX - 1,
					Ship2.commandCenterY - 1);
			} else if (buildShipData.shipType == "Ship3") {
				shipName = Ship3.shipName;
				modulePlans = Ship3.GetDefaultModules();
				hullPlan = Ship3.shipPlan;
				commandModuleLoc = new IntPair(
					Ship3.commandCenterX - 1,
					Ship3.commandCenterY - 1);
			} else if (buildShipData.shipType == "Ship4") {
				shipName = Ship4.shipName;
				modulePlans = Ship4.GetDefaultModules();
				hullPlan = Ship4.shipPlan;
				commandModuleLoc = new IntPair(
					Ship4.commandCenterX - 1,
					Ship4.commandCenterY - 1);
			} else if (buildShipData.shipType == "Ship5") {
				shipName = Ship5.shipName;
				modulePlans = Ship5.GetDefaultModules();
				hullPlan = Ship5.shipPlan;
				commandModuleLoc = new IntPair(
					Ship5.commandCenterX - 1,
					Ship5.commandCenterY - 1);
			} else if (buildShipData.shipType == "Ship6") {
				shipName = Ship6.shipName;
				modulePlans = Ship6.GetDefaultModules();
				hullPlan = Ship6.shipPlan;
				commandModuleLoc = new IntPair(
					Ship6.commandCenterX - 1,
					Ship6.commandCenterY - 1);
			} else if (buildShipData.shipType == "Ship7") {
				shipName = Ship7.shipName;
				modulePlans = Ship7.GetDefaultModules();
				hullPlan = Ship7.shipPlan;
				commandModuleLoc = new IntPair(
					Ship7.commandCenterX - 1,
					Ship7.commandCenterY - 1);
			} else if (buildShipData.shipType == "Ship8") {
				shipName = Ship8.shipName;
				modulePlans = Ship8.GetDefaultModules();
				hullPlan = Ship8.shipPlan;
				commandModuleLoc = new IntPair(
					Ship8.commandCenterX - 1,
					Ship8.commandCenterY - 1);
			} else if (buildShipData.shipType == "Ship9") {
				shipName = Ship9.shipName;
				modulePlans = Ship9.GetDefaultModules();
				hullPlan = Ship9.shipPlan;
				commandModuleLoc = new IntPair(
					Ship9.commandCenterX - 1,
					Ship9.commandCenterY - 1);
			} else if (buildShipData.shipType == "Ship10") {
				shipName = Ship10.shipName;
				modulePlans = Ship10.GetDefaultModules();
				hullPlan = Ship10.shipPlan;
				commandModuleLoc = new IntPair(
					Ship10.commandCenterX - 1,
					Ship10.commandCenterY - 1);
			} else if (buildShipData.shipType == "Ship99") {
				shipName = Ship99.shipName;
				modulePlans = Ship99.GetDefaultModules();
				hullPlan = Ship99.shipPlan;
				commandModuleLoc = new IntPair(
					Ship99.commandCenterX - 1,
					Ship99.commandCenterY - 1);
			}
		}
	}

	public byte[] customTexture {
		get {
			return buildShipData.customTexture;
		}
		set {
			buildShipData.customTexture = value;
		}
	}
	public byte[] customBumpMapTexture {
		get {
			return buildShipData.customBumpMapTexture;
		}
		set {
			buildShipData.customBumpMapTexture = value;
		}
	}

	/// <summary>
	/// Returns the held instance itself, so changes made through it show up in this container.
	/// BuildShipButton overrides this to return a copy.
	/// </summary>
	public virtual BuildShipData GetBuildShipData() {
		return buildShipData;
	}

	/// <summary>
	/// Replaces the held data by reference, so the caller's object is now shared with this
	/// container.
	/// </summary>
	public void AssignBuildShipData(BuildShipData bsd) {
		this.buildShipData = bsd;
	}

	/// <summary>
	/// Make a copy of the BuildShipData represented by bsc using our
	/// internal buildShipData's GetCopy method
	/// </summary>
	/// <param name="bsc">BuildShipContainer to copy the BuildShipData of - cannot be null</param>
	/// <returns></returns>
	public BuildShipContainer GetCopy(BuildShipContainer bsc) {
		// Copies this container's data into bsc's existing BuildShipData through
		// BuildShipData.GetCopy, then returns the same bsc.
		this.buildShipData.GetCopy(bsc.buildShipData);

		return bsc;
	}

	/// <summary>
	/// Save the ship to a file,
	/// using our internal buildShipData's SaveShip() method
	/// </summary>
	public void SaveShip(string fullName) {
		this.buildShipData.SaveShip(fullName);
	}

	/// <summary>
	/// Load the ship from file, using our
	/// internal buildShipData's LoadShip() method
	/// </summary>
	public bool LoadShip(string fullName) {
		// Returns BuildShipData's success flag. If reading fails partway, the fields read before
		// the failure keep their new values.
		return this.buildShipData.LoadShip(fullName);
	}

	public bool LoadShip(byte[] data) {
		return this.buildShipData.LoadShip(data);
	}
}
