/*
 * Draws weapon range circles for a ship, either from its live modules or from the module entries
 * of a ship plan. Both refresh methods feed each module through SetCircles, which uses
 * GetModuleData to reduce a module or plan entry to a type, a position relative to the command
 * module and a range in grid cells. SetCircles then adds one coloured circle per qualifying weapon
 * to the shared CombinedCircles. A refresh does nothing unless dirtyRanges is true: it clears the
 * circles, adds them all, renders, and clears the flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModuleRangeIndicator : MonoBehaviour {
	/// <summary>
	/// Receives every circle; each refresh clears it, fills it through SetCircles and then renders
	/// it.
	/// </summary>
	public CombinedCircles combinedCircles;

	/// <summary>
	/// Gate for both refresh methods: they rebuild only while this is true and reset it afterwards,
	/// so a caller must set it to true whenever modules, modes or ranges change. NonSerialized
	/// keeps Unity from saving it, so each new instance starts dirty.
	/// </summary>
	[System.NonSerialized]
	public bool dirtyRanges = true;
	
	/// <summary>
	/// Common shape for live modules and plan entries: type picks the colour and category in
	/// SetCircles, FIRE_RANGE is in grid cells and localPosition is relative to the command module.
	/// </summary>
	class ModuleData {
		public System.Type type;
		public Vector2 localPosition;
		public int FIRE_RANGE;
	}

	public void SetHide(bool val) {
		combinedCircles.SetHide(val);
	}

	public void Show() {
		combinedCircles.Show();
	}

	/// <summary>
	/// Returns null for anything that is neither a Module nor a ModulePlan, but SetCircles only
	/// calls it for those two. A live module keeps its runtime type and reads ACTUAL_FIRE_RANGE, so
	/// range bonuses apply. A live module whose type is not listed here keeps FIRE_RANGE 0.
	/// </summary>
	ModuleData GetModuleData(object m, ShipPlan shipPlan = null) {
		ModuleData md = null;

		if (m is Module) {
			md = new ModuleData();

			md.type = m.GetType();
			md.localPosition = (m as Module).GetLocalPosition();

			if (m is CannonModule) {
				md.FIRE_RANGE = (m as CannonModule).ACTUAL_FIRE_RANGE;
			} else if (m is ParticleBeamModule) {
				md.FIRE_RANGE = (m as ParticleBeamModule).ACTUAL_FIRE_RANGE;
			} else if (m is MissileLauncherModule) {
				md.FIRE_RANGE = (m as MissileLauncherModule).ACTUAL_FIRE_RANGE;
			} else if (m is SpaceModule) {
				md.FIRE_RANGE = (m as SpaceModule).ACTUAL_FIRE_RANGE;
			} else if (m is LatheModule) {
				md.FIRE_RANGE = (m as LatheModule).ACTUAL_FIRE_RANGE;
			} else if (m is FighterBaseModule) {
				md.FIRE_RANGE = (m as FighterBaseModule).ACTUAL_FIRE_RANGE;
			} else if (m is MK7Module) {
				md.FIRE_RANGE = (m as MK7Module).ACTUAL_FIRE_RANGE;
			} else if (m is DischargeModule) {
				md.FIRE_RANGE = (m as DischargeModule).ACTUAL_FIRE_RANGE;
			} else if (m is PortModule) {
				md.FIRE_RANGE = (m as PortModule).ACTUAL_FIRE_RANGE;
			}

		} else if (m is ShipPlan.ModulePlan) {
			// A plan entry has no live module, so its range is a fixed cell count here, except the
			// particle beam, which takes its base constant with no bonus. An unlisted moduleType
			// leaves type null, and SetCircles then draws nothing for it.
			md = new ModuleData();

			if (((ShipPlan.ModulePlan)m).moduleType == ShipPlan.ModuleType.CANNON) {
				md.type = typeof(CannonModule);
				md.FIRE_RANGE = 40;
			} else if (((ShipPlan.ModulePlan)m).moduleType == ShipPlan.ModuleType.PARTICLEBEAM) {
				md.type = typeof(ParticleBeamModule);
				md.FIRE_RANGE = ParticleBeamModule.FIRE_RANGE;
			} else if (((ShipPlan.ModulePlan)m).moduleType == ShipPlan.ModuleType.MISSILELAUNCHER) {
				md.type = typeof(MissileLauncherModule);
				md.FIRE_RANGE = 45;
			} else if (((ShipPlan.ModulePlan)m).moduleType == ShipPlan.ModuleType.SPACE) {
				md.type = typeof(SpaceModule);
				md.FIRE_RANGE = 30;
			} else if (((ShipPlan.ModulePlan)m).moduleType == ShipPlan.ModuleType.LATHE) {
				md.type = typeof(LatheModule);
				md.FIRE_RANGE = 20;
			} else if (((ShipPlan.ModulePlan)m).moduleType == ShipPlan.ModuleType.FIGHTERBASE) {
				md.type = typeof(FighterBaseModule);
				md.FIRE_RANGE = 80;
			} else if (((ShipPlan.ModulePlan)m).moduleType == ShipPlan.ModuleType.MK7) {
				md.type = typeof(MK7Module);
				md.FIRE_RANGE = 60;
			} else if (((ShipPlan.ModulePlan)m).moduleType == ShipPlan.ModuleType.DISCHARGE) {
				md.type = typeof(DischargeModule);
				md.FIRE_RANGE = 40;
			}  else if (((ShipPlan.ModulePlan)m).moduleType == ShipPlan.ModuleType.PORT) {
				md.type = typeof(PortModule);
				md.FIRE_RANGE = 50;
			}

			// shipPlan must not be null on this path, because the position is measured from its
			// command module cell.
			md.localPosition = GetModulePlanLocalPosition((ShipPlan.ModulePlan)m, shipPlan);
		}

		return md;
	}

	/// <summary>
	/// Gives the centre of the module footprint relative to the command module. For example, a
	/// 1-wide module in the command module's column gives (0+1)*G + G/2 - 1.5G = 0, and a 2-wide
	/// one gives G + G - 1.5G = 0.5G, where G is GRID_SIZE.
	/// </summary>
	public static Vector2 GetModulePlanLocalPosition(ShipPlan.ModulePlan mp, ShipPlan shipPlan) {
		return new Vector2((mp.locX - shipPlan.commandModuleX+1) * GameSpace.GRID_SIZE + ShipPlan.GetModuleWidth(mp.moduleType) * GameSpace.GRID_SIZE/2.0f - GameSpace.GRID_SIZE*1.5f,
							(mp.locY - shipPlan.commandModuleY+1) * GameSpace.GRID_SIZE + ShipPlan.GetModuleHeight(mp.moduleType) * GameSpace.GRID_SIZE/2.0f - GameSpace.GRID_SIZE*1.5f);
	}

	/// <summary>
	/// Plan version: passes a null command module, so every weapon circle is drawn whatever the
	/// fire modes are.
	/// </summary>
	public void RefreshModulePlanRangeIndicators(List<ShipPlan.ModulePlan> mps, ShipPlan shipPlan) {
		if (dirtyRanges) {
			combinedCircles.ClearCircles(false);
			
			foreach (object m in mps) {
				SetCircles(m, null, shipPlan);
			}
			
			combinedCircles.RenderCircles(false);
			
			dirtyRanges = false;
		}
	}


	/// <summary>
	/// Live version: passes a null shipPlan because live modules report their own positions, and
	/// the command module's modes filter the circles.
	/// </summary>
	public void RefreshModuleRangeIndicators(List<Module> scannedModules, CommandModule commandModule) {
		if (dirtyRanges) {
			combinedCircles.ClearCircles(false);
			
			foreach (object m in scannedModules) {
				SetCircles(m, commandModule, null);
			}

			combinedCircles.RenderCircles(false);
			
			dirtyRanges = false;
		}
	}
	
	void SetCircles(object m, CommandModule commandModule, ShipPlan shipPlan) {
		// Modules still under construction get no circle; plan entries always qualify.
		if ((m is Module && !(m as Module).isBuilding) || m is ShipPlan.ModulePlan) {
			ModuleData md = GetModuleData(m, shipPlan);
			
			// The radius is the range in cells times GRID_SIZE, so a plan cannon at 40 cells gets
			// a radius of 40*GRID_SIZE. With no command module (plan mode) each weapon is drawn;
			// otherwise a weapon is drawn only when its matching mode is not OFF, or is true.
			if (md.type == typeof(CannonModule)) {
				if (commandModule == null || (commandModule.cannonsMode != CannonModule.FIRE_MODE.OFF)) {
					combinedCircles.AddCircle(md.localPosition.x, md.localPosition.y, md.FIRE_RANGE*GameSpace.GRID_SIZE, new Color(1.0f, 0.5f, 0.0f), ShipPlan.ModuleType.CANNON);
				}
			} else if (md.type == typeof(ParticleBeamModule)) {
				if (commandModule == null || (commandModule.lasersMode)) {
					combinedCircles.AddCircle(md.localPosition.x, md.localPosition.y, md.FIRE_RANGE*GameSpace.GRID_SIZE, new Color(1.0f, 0.0f, 0.0f), ShipPlan.ModuleType.PARTICLEBEAM);
				}
			} else if (md.type == typeof(MissileLauncherModule)) {
				if (commandModule == null || commandModule.missilesMode) {
					combinedCircles.AddCircle(md.localPosition.x, md.localPosition.y, md.FIRE_RANGE*GameSpace.GRID_SIZE, new Color(1.0f, 1.0f, 0.0f), ShipPlan.ModuleType.MISSILELAUNCHER);
				}
			} else if (md.type == typeof(SpaceModule)) {
				if (commandModule == null || (commandModule.particleBeamsMode != SpaceModule.FIRE_MODE.OFF)) {
					combinedCircles.AddCircle(md.localPosition.x, md.localPosition.y, md.FIRE_RANGE*GameSpace.GRID_SIZE, new Color(0.0f, 1.0f, 1.0f), ShipPlan.ModuleType.SPACE);
				}
			} else if (md.type == typeof(LatheModule)) {
				if (commandModule == null || (commandModule.latheMode != LatheWeapon.FIRE_MODE.OFF)) {
					combinedCircles.AddCircle(md.localPosition.x, md.localPosition.y, md.FIRE_RANGE*GameSpace.GRID_SIZE, new Color(1.0f, 0.5f, 0.5f), ShipPlan.ModuleType.LATHE);
				}
			} else if (md.type == typeof(FighterBaseModule)) {
				if (commandModule == null || commandModule.fightersMode) {
					combinedCircles.AddCircle(md.localPosition.x, md.localPosition.y, md.FIRE_RANGE*GameSpace.GRID_SIZE, new Color(0.5f, 0.5f, 1.0f), ShipPlan.ModuleType.FIGHTERBASE);
				}
			} else if (md.type == typeof(MK7Module)) {
				if (commandModule == null || (commandModule.mk7sMode != MK7Module.FIRE_MODE.OFF)) {
					combinedCircles.AddCircle(md.localPosition.x, md.localPosition.y, md.FIRE_RANGE*GameSpace.GRID_SIZE, new Color(1.0f, 1.0f, 1.0f), ShipPlan.ModuleType.MK7);
				}
			} else if (md.type == typeof(DischargeModule)) {
				if (commandModule == null || commandModule.dischargeMode) {
					combinedCircles.AddCircle(md.localPosition.x, md.localPosition.y, md.FIRE_RANGE*GameSpace.GRID_SIZE, new Color(1.0f, 0.5f, 1.0f), ShipPlan.ModuleType.DISCHARGE);
				}
			} else if (md.type == typeof(PortModule)) {
				if (commandModule == null || commandModule.portsMode) {
					combinedCircles.AddCircle(md.localPosition.x, md.localPosition.y, md.FIRE_RANGE*GameSpace.GRID_SIZE, new Color(0.0f, 1.0f, 0.0f), ShipPlan.ModuleType.PORT);
				}
			}
		}
	}
}
