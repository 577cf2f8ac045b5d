/*
 * Drives the harvester's drone through a loop of four states: docked on its owner, flying out to a
 * target cell, orbiting that cell while it harvests, and flying back. FindTargetCell picks a cell,
 * and SetState registers it with Land.AddRemnantTarget; every path that drops a target calls
 * RemoveRemnantTarget. Harvested energy is kept as a stack of loads, and energyStore mirrors the
 * number of loads, not their energy. While docked, loads are handed to the owner through
 * TransferRemnant. The drone destroys itself when its owner is missing or dead. The owner link is
 * saved as a UID and resolved in ReadDataLate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LandHarvesterDrone : UnitManager
{

	public enum STATE
	{
		DOCKED,
		FLYING_OUT,
		HARVESTING,
		FLYING_IN
	}

	private const float HARVEST_ORBIT_DIST = 10f;

	/// <summary>
	/// Energy per remnant level harvested, and also the scale in the harvest time formula.
	/// </summary>
	private const float ENERGY_MULTIPLE = 5f;

	[System.NonSerialized]
	public LandHarvester owner;

	[System.NonSerialized]
	public STATE currentState;

	[System.NonSerialized]
	public int HARVEST_RANGE = 40;

	[System.NonSerialized]
	public int HARVEST_TIME = 30;

	/// <summary>
	/// Capacity in loads; Awake copies it to MAX_ENERGY, matching energyStore being the load count.
	/// </summary>
	[System.NonSerialized]
	public int CARGO_SIZE = 10;

	private float targetPixelX = 0;
	private float targetPixelY = 0;
	private float angleMoveSpeed = 0.15f;
	private int harvestCounter = 0;

	/// <summary>
	/// A value of -1 means no target is held or registered with Land.
	/// </summary>
	private int targetCell = -1;

	private Stack<float> cargo = new Stack<float>();

	public override void Awake()
	{
		MAX_ENERGY = CARGO_SIZE;
		moveSpeed = 2;
		energyBarX = -4f;
		energyBarY = -6;
		energyBarWidth = 8f;
		rotateWhenMoving = false;
		base.Awake();
		this.isBuilding = false;
	}

	public override void Start()
	{
		base.Start();
		energyBar.sortingOrder = 5;
	}


	public override void GameUpdate()
	{
		base.GameUpdate();

		if (dead)
		{
			return;
		}

		if (owner == null || owner.dead)
		{
			DestroyUnit();
			return;
		}

		switch (currentState)
		{
			case STATE.DOCKED:
				// Pins the drone onto the owner with a small z offset.
				this.transform.position = owner.transform.position + new Vector3(0, 0, -0.1f);
				// Unloads at most one load per tick; any part the owner has no room for goes back
				// on the stack, so docking waits until the owner has taken it all.
				if (cargo.Count > 0)
				{
					float drained = cargo.Pop();
					float taken = owner.TransferRemnant(drained);
					float rest = drained - taken;
					if (rest > 0)
					{
						cargo.Push(rest); //keep the rest
					}
					energyStore = cargo.Count;
				}
				else if (owner.currentLandUnitState == LandUnitManager.LAND_UNIT_STATE.LANDED && owner.unitEnabled)
				{
					SetState(STATE.FLYING_OUT);
				}
				break;
			case STATE.FLYING_OUT:
				// Releases any held target before turning back, so the cell is not left
				// registered.
				if (targetCell < 0 || !owner.unitEnabled)
				{
					if (targetCell >= 0)
					{
						Land.instance.RemoveRemnantTarget(targetCell);
					}
					SetState(STATE.FLYING_IN);
				}
				else
				{
					float xd = this.targetPixelX - this.transform.position.x;
					float yd = this.targetPixelY - this.transform.position.y;
					float distSq = xd * xd + yd * yd;
					// Compares squared distances to avoid a square root; arrival within one move
					// step starts the orbit.
					if (distSq <= moveSpeed * moveSpeed)
					{
						SetState(STATE.HARVESTING);
					}
					else
					{
						MoveToPixel(this.targetPixelX, this.targetPixelY);
					}
				}
				RotateInDirectionOfMotion();
				break;
			case STATE.HARVESTING:
				if (!owner.unitEnabled)
				{
					if (targetCell >= 0)
					{
						Land.instance.RemoveRemnantTarget(targetCell);
					}
					SetState(STATE.FLYING_IN);
				}
				else if (targetCell < 0)
				{
					SetState(STATE.FLYING_OUT);
				}
				else
				{
					int level = 0;
					// level is fixed at 0 here, so the harvest time is always HARVEST_TIME, 30
					// ticks.
					int harvestTime = HARVEST_TIME - (int)(level*(float)ENERGY_MULTIPLE);
					if (targetCell >= 0)
					{
						int tx = targetCell % GameSpace.GRID_WIDTH;
						int ty = targetCell / GameSpace.GRID_WIDTH;

						LandCollectionEffectPack repairPack = LandCollectionEffectPack.GetPack(this);
						repairPack.transform.position = new Vector3(tx * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, ty * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, 0f);
					}
					// The counter counts up from 0, so a harvest completes on the 31st tick spent
					// in this state.
					if (harvestCounter >= harvestTime)
					{
						harvestCounter = 0;
						int tx = targetCell % GameSpace.GRID_WIDTH;
						int ty = targetCell / GameSpace.GRID_WIDTH;
						int remnant = Land.instance.GetLand(tx, ty);
						// A remnant of 3 adds a load of 5 × 2 = 10 and lowers the land to 2; a
						// remnant of 1 adds no load but is still cleared to 0.
						if (remnant > 1)
						{
							cargo.Push(ENERGY_MULTIPLE*(remnant-1));
							energyStore = cargo.Count;
						}
						if (remnant > 0)
						{
							remnant--; //pop the remnant
							Land.instance.SetLand(tx, ty, remnant);
						}
						if (targetCell >= 0)
						{
							Land.instance.RemoveRemnantTarget(targetCell);
						}
						// A full hold ends the trip; otherwise SetState searches for the next
						// cell.
						if (cargo.Count >= CARGO_SIZE)
						{
							targetCell = -1;
							SetState(STATE.FLYING_IN);
						}
						else
						{
							SetState(STATE.FLYING_OUT);
						}
					}
					else
					{
						harvestCounter++;
					}
				}
				RotateInDirectionOfMotion();
				break;
			case STATE.FLYING_IN:
				MoveToPixel(owner.transform.position.x, owner.transform.position.y);
				RotateInDirectionOfMotion();
				break;
		}
	}

	private void SetState(STATE state)
	{
		STATE lastState = currentState;
		this.currentState = state;
		if (state == STATE.FLYING_OUT)
		{
			// When no cell is found, a drone leaving the dock stays docked, and one already out
			// heads home.
			targetCell = FindTargetCell();
			if (targetCell < 0)
			{
				if (lastState == STATE.DOCKED)
				{
					SetState(STATE.DOCKED);
				}
				else
				{
					SetState(STATE.FLYING_IN);
				}
			}
			else
			{
				Land.instance.AddRemnantTarget(targetCell);
				float cx;
				float cy;
				GetTargetCellPixelLocation(out cx, out cy);
				float xd = cx - this.transform.position.x;
				float yd = cy - this.transform.position.y;
				float angle = Mathf.Atan2(yd, xd);
				// Stops on the near side of the cell at the orbit radius, e.g. a drone directly
				// left of the cell gets angle 0 and a target 10 units left of the cell's center.
				this.targetPixelX = cx - Mathf.Cos(angle) * HARVEST_ORBIT_DIST;
				this.targetPixelY = cy - Mathf.Sin(angle) * HARVEST_ORBIT_DIST;
			}
		}
		else if (state == STATE.FLYING_IN)
		{
			MoveToPixel(owner.transform.position.x, owner.transform.position.y);
		}
		else if (state == STATE.DOCKED)
		{
		}
		else if (state == STATE.HARVESTING)
		{
			// Starts the orbit; AtDestination keeps it going by calling AngleMove again.
			AngleMove(angleMoveSpeed);
		}
	}


	public override void BuildComplete()
	{
		base.BuildComplete();
	}

	/// <summary>
	/// A full energy bar cancels the current move and sends the drone home.
	/// </summary>
	public override void EnergyFilled()
	{
		base.EnergyFilled();
		CancelMove();
		SetState(STATE.FLYING_IN);
	}

	private void GetTargetCellPixelLocation(out float px, out float py)
	{
		// Cell indices are row-major: column is the remainder and row is the quotient of
		// GRID_WIDTH.
		int tx = targetCell % GameSpace.GRID_WIDTH;
		int ty = targetCell / GameSpace.GRID_WIDTH;
		px = tx * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
		py = ty * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
	}

	protected override void AtDestination()
	{
		base.AtDestination();
		if (currentState == STATE.FLYING_OUT)
		{
		}
		else if (currentState == STATE.FLYING_IN)
		{
			SetState(STATE.DOCKED);
		}
		else if (currentState == STATE.HARVESTING)
		{
			AngleMove(angleMoveSpeed);
		}
	}

	private void RotateInDirectionOfMotion()
	{
		Vector3 motionVector = this.transform.position-lastPosition;
		// While harvesting, the drone faces the cell center instead of its direction of travel.
		if (currentState == STATE.HARVESTING) //spin
		{
			float cx;
			float cy;
			GetTargetCellPixelLocation(out cx, out cy);
			motionVector = new Vector3(cx - this.transform.position.x, cy - this.transform.position.y, 0f);
		}
		float angleDir = Mathf.Atan2(motionVector.y, motionVector.x) * Mathf.Rad2Deg;
		// DeltaAngle gives the shortest signed turn, and the clamp turns the drone at most 15
		// degrees per call.
		float angleDist = Mathf.DeltaAngle(this.transform.eulerAngles.z, angleDir);
		if (angleDist < -15f)
		{
			angleDist = -15f;
		}
		else if (angleDist > 15f)
		{
			angleDist = 15f;
		}
		this.transform.Rotate(0f, 0f, angleDist);
	}

	private void AngleMove(float angleDelta)
	{
		if (targetCell < 0)
		{
			SetState(STATE.FLYING_OUT);
		}
		else
		{
			float cx;
			float cy;
			GetTargetCellPixelLocation(out cx, out cy);
			float angle = Mathf.Atan2(this.transform.position.y - cy, this.transform.position.x - cx);
			// Cell parity sets the orbit direction: even cells decrease the angle and odd cells
			// increase it, by 0.15 radians per step on a radius of 10.
			if (targetCell % 2 == 0)
			{
				angle -= angleDelta;
			}
			else
			{
				angle += angleDelta;
			}
			MoveToPixel(cx + Mathf.Cos(angle) * HARVEST_ORBIT_DIST, cy + Mathf.Sin(angle) * HARVEST_ORBIT_DIST);
		}
	}

	private int FindTargetCell()
	{
		int fromX;
		int fromY;
		// The search starts from the last target cell if there is one, otherwise from the drone's
		// own grid position; the range is measured from the owner.
		if(targetCell != -1)
		{
			fromX = targetCell % GameSpace.GRID_WIDTH;
			fromY = targetCell / GameSpace.GRID_WIDTH;
		}
		else
		{
			fromX = gameSpaceX;
			fromY = gameSpaceY;
		}

		int cell, level;
		Land.instance.GetRemnantLand(enemy, fromX, fromY, owner.gameSpaceX, owner.gameSpaceY, HARVEST_RANGE, owner.levelsToHarvest, out cell, out level);

		// A cell of -1 from the search means nothing was found and is passed on as -1.
		if(cell!=-1)
		{
			return cell + level * GameSpace.GRID_WIDTH;
		}

		return -1;
	}

	public override void DestroyUnit(bool editMode = false)
	{
		base.DestroyUnit(editMode);
		// Releases the target registration so it is not left behind after the drone is gone.
		if (targetCell >= 0)
		{
			Land.instance.RemoveRemnantTarget(targetCell);
		}
	}

	public override string GetDataName()
	{
		return "LandHarvesterDrone";
	}

	public override void ReadData(NBT.Tags.Tag tag)
	{
		base.ReadData(tag);
		currentState = (STATE)(int)tag["C"];
		targetCell = (int)tag["T"];
		// Re-registers the loaded target so the registrations match what the drone holds.
		if (targetCell >= 0)
		{
			Land.instance.AddRemnantTarget(targetCell);
		}
		targetPixelX = (float)tag["TPX"];
		targetPixelY = (float)tag["TPY"];

		if ((tag as NBT.Tags.TagCompound).Contains("ca"))
		{
			float[] ca = (float[])tag["ca"];
			// Stack(IEnumerable) pushes in array order, and ToArray gives top first, so the array is
			// reversed to restore the saved order.
			System.Array.Reverse(ca);
			this.cargo = new Stack<float>(ca);
		}
		else
		{
			this.cargo = new Stack<float>();
		}
		// energyStore is rebuilt as the number of loads, as in the rest of the class.
		this.energyStore = cargo.Count;
		// The tag is kept until ReadDataLate resolves the owner UID, then it is cleared.
		lateData = tag;
	}

	public override void ReadDataLate()
	{
		base.ReadDataLate();
		owner = (LandHarvester)GameSpace.instance.GetUnitByUID((int)lateData["O"]);
		lateData = null;
	}

	public override NBT.Tags.TagCompound WriteData()
	{
		NBT.Tags.TagCompound tag = base.WriteData();
		tag.Add("C", new NBT.Tags.TagInt((int)currentState));
		tag.Add("O", new NBT.Tags.TagInt(owner.UID));
		tag.Add("T", new NBT.Tags.TagInt(targetCell));
		tag.Add("TPX", new NBT.Tags.TagFloat(targetPixelX));
		tag.Add("TPY", new NBT.Tags.TagFloat(targetPixelY));
		// ToArray lists the top of the stack first; ReadData reverses the array to restore this
		// order.
		float[] ca = cargo.ToArray();
		tag.Add("ca", new NBT.Tags.TagFloatArray(ca));
		return tag;
	}
}
