/*
 * Previews where a unit would be placed and tints itself green when the spot is allowed and red
 * when not. UpdateLegalStatus turns the ghost's position into a grid cell. Only when that cell
 * changes, or a recheck is forced, does it pick a rule set: structures ask the game controls, land
 * units apply their own source rules plus CheckLegalLand, and every other kind is allowed. The
 * result goes into isLegal, whose setter applies the tint.
 */
using UnityEngine;
using System;

public class UnitGhost : MonoBehaviour {

	public bool isStructure;
    public bool isLandUnit;
    private bool _isLegal;
    public bool isLegal {
        get { return _isLegal; }
        set {
            _isLegal = value;
            if (tkSprite == null) {
                tkSprite = GetComponent<tk2dSprite>();
            }
            tkSprite.color = _isLegal ? new Color(0.5f, 1f, 0.5f) : Color.red;
        }
    }
    private tk2dSprite tkSprite;

    [NonSerialized]
	public string unitType;
    [NonSerialized]
    public int unitWidth;
    [NonSerialized]
    public int unitHeight;

    /// <summary>
    /// Starting at int.MinValue makes the first call recompute, since no real cell matches it.
    /// </summary>
    private int lastCellX = int.MinValue;
    private int lastCellY = int.MinValue;

	/// <summary>
	/// The int cast truncates toward zero, so a position of 2.5 grid sizes maps to cell 2.
	/// </summary>
	public int cellX { get { return (int) (transform.position.x / GameSpace.GRID_SIZE); } }
	public int cellY { get { return (int) (transform.position.y / GameSpace.GRID_SIZE); } }

	public bool UpdateLegalStatus(bool force = false) {
        if (force || lastCellX != cellX || lastCellY != cellY) {
            lastCellX = cellX;
            lastCellY = cellY;
            if (isStructure) {
                EnergyMine prospectiveParentMine;
                isLegal = GameSpace.instance.gameControls.IsLegalStructureLocation(cellX, cellY, out prospectiveParentMine);
            } else if (isLandUnit) {
                isLegal = true;

                if (unitType == "LandEnergyMine") {
                    // Landmines must be built on src
                    LandEnergySource src = null;
                    foreach (LandEnergySource s in GameSpace.instance.landEnergySources) {
                        if (cellX == s.gameSpaceX && cellY == s.gameSpaceY && s.landEnergyMine == null) {
                            src = s;
                            break;
                        }
                    }
                    isLegal = src != null;
                } else if (unitType == "LandEnergySource") {
                    // sources must be built 3 tiles away from other sources
                    foreach (UnitManager um in GameSpace.instance.units) {
                        // Any other source within three cells on both axes blocks placement; with
                        // a source at (10,10), cell (13,7) is illegal and (14,10) is legal.
                        if (um is LandEnergySource && Mathf.Abs(cellX - um.gameSpaceX) <= 3 && Mathf.Abs(cellY - um.gameSpaceY) <= 3) {
                            isLegal = false;
                            break;
                        }
                    }
                }
                // The footprint check runs even when the rule above already failed, and both must
                // pass.
                isLegal = CheckLegalLand(unitType, cellX, cellY, unitWidth) && isLegal;
            } else {
                isLegal = true;
            }
		}
		return isLegal;
	}

    public static bool CheckLegalLand(string unitType, int cellX, int cellY, int unitWidth) {
        // The checked square spans 2 * (unitWidth / 2) + 1 cells per side, so widths 2 and 3 both
        // test 3x3 cells and width 1 tests a single cell.
        int footprintOffset = (unitWidth) / 2;
        int tileType = -1;
        // If any cell in any tile in this position is illegal, this is also an illegal
        for (int y = -footprintOffset; y <= footprintOffset; y++) {
            for (int x = -footprintOffset; x <= footprintOffset; x++) {

                int cellXAdj = cellX + x;
                int cellYAdj = cellY + y;

                if (cellXAdj < 0 || cellYAdj < 0 || cellXAdj >= GameSpace.GRID_WIDTH || cellYAdj >= GameSpace.GRID_HEIGHT) {
                    return false;
                }

                int thisTileType = Land.instance.GetLand(cellXAdj, cellYAdj);
                // The first cell's land type sets the type that every other cell must share.
                if (tileType == -1) {
                    tileType = thisTileType;
                }

                if (thisTileType != tileType) {
                    return false;
                }

                LandUnitManager landUnit = Land.instance.landUnits[cellXAdj + cellYAdj * GameSpace.GRID_WIDTH];
                if (landUnit != null) {
                    // A LandEnergyMine may cover a LandEnergySource; any other existing land unit
                    // blocks placement.
                    if (!(unitType == "LandEnergyMine" && landUnit is LandEnergySource)) {
                        return false;
                    }
                }

                int footprintCount = GameSpace.instance.unitFootprintCounts[cellXAdj + cellYAdj * GameSpace.GRID_WIDTH];
                if (footprintCount > 0) {
                    return false;
                }
            }
        }
        return true;
    }
}
