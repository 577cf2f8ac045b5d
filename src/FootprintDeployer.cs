/*
 * Marks the grid cells a ship covers in GameSpace's shared occupancy map by adding one owner
 * object to, or removing it from, each cell's set. Each hull section's offset from the command
 * module cell is rotated by the given angle and added to the position to find its cell. The
 * deployer remembers its one deployed pose, so deploying again first removes the old footprint and
 * undeploying reuses the stored pose. float.MinValue marks that nothing is deployed, and the
 * stored pose is what gets saved and redeployed on load.
 */
using UnityEngine;
using NBT.Tags;
using System.Collections.Generic;

public class FootprintDeployer {
	private object obj;
	private ShipPlan shipPlan;

	private Vector3 deployedPosition = new Vector3(float.MinValue, float.MinValue, float.MinValue);
	private Vector3 deployedRotation = new Vector3(float.MinValue, float.MinValue, float.MinValue);

	public FootprintDeployer(object obj, ShipPlan shipPlan) {
		this.obj = obj;
		this.shipPlan = shipPlan;
	}

	public void UndeployFootprint() {
		if (deployedPosition.x > float.MinValue)
			DeployFootprint(deployedPosition, deployedRotation, false);
	}

	public void DeployFootprint(Vector3 pos, Vector3 rot, bool deploy = true) {
		// Redeploying first clears the old cells, and undeploying when nothing is deployed does
		// nothing.
		if (deploy && deployedPosition.x > float.MinValue) UndeployFootprint();
		else if (!deploy && deployedPosition.x == float.MinValue) return;

		if (deploy) {
			deployedPosition = pos;
			deployedRotation = rot;
		} else {
			deployedPosition = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			deployedRotation = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		}

		HullSection[,] hullSections = shipPlan.GetHullSections ();
		int bodyPlanWidth = shipPlan.GetHullWidth();
		int bodyPlanHeight = shipPlan.GetHullHeight();
		
		// Converts degrees to radians for the 2D rotation below.
		float rotRad = rot.z * Mathf.PI / 180;
		
		float sin = Mathf.Sin(rotRad);
		float cos = Mathf.Cos(rotRad);

		for (int j = 0; j < bodyPlanHeight; ++j)
		{
			for (int i = 0; i < bodyPlanWidth; ++i)
			{
				HullSection hs = hullSections[i, j];
				
				if (hs != null)
				{
					int relX = hs.bodyPlanX - shipPlan.commandModuleX;
					int relY = hs.bodyPlanY - shipPlan.commandModuleY;
					
					// Rotates the offset, scales it to world units, adds the position and divides
					// back to a cell index, truncating toward zero; at 90 degrees an offset of
					// (1,0) lands one cell above pos.
					int x = (int)((pos.x + (relX * cos - relY * sin) * GameSpace.GRID_SIZE) / GameSpace.GRID_SIZE);
					int y = (int)((pos.y + (relX * sin + relY * cos) * GameSpace.GRID_SIZE) / GameSpace.GRID_SIZE);
					
					// Cells off the grid are skipped.
					if (x >= 0 && y >= 0 && x < GameSpace.GRID_WIDTH && y < GameSpace.GRID_HEIGHT) {
						HashSet<object> set = GameSpace.instance.occupiedMap[x + y * GameSpace.GRID_WIDTH];
						if (deploy) {
							// Sets are created on first use, and removing the owner leaves an
							// empty set in place.
							if (set == null) {
								set = new HashSet<object>();
								GameSpace.instance.occupiedMap[x + y * GameSpace.GRID_WIDTH] = set;
							}
							set.Add(obj);
						} else {
							if (set != null) {
								set.Remove(obj);
							}
						}
					}
				}
			}
		}
	}

	public virtual void ReadData(Tag tag) {
		Vector3 p = (Vector3)tag["p"];
		Vector3 r = (Vector3)tag["r"];

		// A saved position of float.MinValue means nothing was deployed, so nothing is marked.
		if (p.x != float.MinValue) DeployFootprint(p, r);
	}

	public virtual TagCompound WriteData() {
		return new TagCompound () {
			{ "p", new TagVector3(deployedPosition) },
			{ "r", new TagVector3(deployedRotation) }
		};
	}
}
