/*
 * Runs a grid-based ground unit that can lift off, fly along a chain of move targets and land
 * again only where every covered cell has the same nonzero land type. While landed or landing it
 * stamps itself into Land.instance.landUnits. It requests and applies land packs for construction
 * or energy, and flood-fills through touching friendly units to share a connected set. Selecting
 * the unit creates a cursor-following temp target, and LandMoveTo turns clicks into working
 * waypoints that are committed as a route. GameUpdate then steps the LANDED, TAKINGOFF, MOVING,
 * LANDING cycle through SetLandUnitState, which adds or removes the footprints. Static helpers
 * find legal parking cells for groups, and ReadData/WriteData save the settings, state, altitude
 * and committed route.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NBT;
using NBT.Tags;

public class LandUnitManager : UnitManager
{
	private const float LAND_MOVE_SPEED = 0.5f;
	/// <summary>
	/// Altitude rises or falls by 1 per GameUpdate, so this is both the tick count for a full
	/// takeoff or landing and the hovering altitude.
	/// </summary>
	private const int UPDOWN_TIME = 30;
	public bool createLandFootprint = true;
	/// <summary>
	/// Cell where the land footprint was last stamped; x == float.MinValue means none is stamped.
	/// Removal uses this stored cell, so cells are cleared correctly even after the unit has moved.
	/// </summary>
	private Vector2 deployedLandPosition = new Vector2(float.MinValue, float.MinValue);
	private Vector2 deployedPackPathPosition = new Vector2(float.MinValue, float.MinValue);
	public float PACK_PATH_RADIUS = 2.5f;
	public bool REQUEST_LAND_PACKS = true;
	public bool CHECK_COVERED_LAND = true;
	[System.NonSerialized]
	public int LAND_PACK_REQUEST_RATE = 15;
	/// <summary>
	/// Damage applied on each grounded tick while CheckCoveredLand reports true; saved only when it
	/// differs from 100.
	/// </summary>
	public float COVERED_LAND_DAMAGE_AMT = 100.0f;
	[System.NonSerialized]
	public LandEnergyMine primaryLandEnergyMine = null;
	[System.NonSerialized]
	public LandMuni primaryLandMuni = null;
	/// <summary>
	/// Outstanding request count. RequestLandPack refuses while it is above zero, so in practice it
	/// is 0 or 1.
	/// </summary>
	protected int packRequestSize = 0;
	protected int packRequestDelay = 0;
	/// <summary>
	/// Packs already on their way. They are added to builtAmt or energyStore when deciding need, so
	/// the unit does not over-request.
	/// </summary>
	protected int assignedPacks = 0;
	protected int packRequestTime = 0;
	[System.NonSerialized]
	public LandPack.PACKET_TYPE packetRequestType = LandPack.PACKET_TYPE.NONE;
	[System.NonSerialized]
	public HashSet<LandUnitManager> crawledLandUnits;
	public bool latheCanBuild = false;
	public enum LAND_UNIT_STATE {LANDED, TAKINGOFF, MOVING, LANDING};
	[System.NonSerialized]
	public LAND_UNIT_STATE currentLandUnitState = LAND_UNIT_STATE.LANDED;
	public bool landMovable = false;
	[System.NonSerialized]
	public MoveTarget tempMoveTarget;
	[System.NonSerialized]
	public List<MoveTarget> landMoveTargets;
	/// <summary>
	/// Waypoints placed but not yet committed. LandMoveTo moves them into landMoveTargets once a
	/// non-waypoint target is given.
	/// </summary>
	private List<MoveTarget> workingLandMoveTargets = null;
	private float _altitude = 0.0f;
	/// <summary>
	/// Setting altitude also scales the sprite and picks the sorting layer. For example, altitude
	/// 15 gives scale 1 + 0.2*15/30 = 1.1, and the full 30 gives 1.2. Only exactly 0 puts the unit
	/// back on "LowerUnits".
	/// </summary>
	protected virtual float altitude
	{
		get { return _altitude; }
		set
		{
			_altitude = value;
			float s = (1.0f + 0.2f*(_altitude/((float)UPDOWN_TIME)));
			transform.localScale = new Vector3(s, s, 1.0f);
			if (altitude == 0.0f)
			{
				gameObject.GetComponent<Renderer>().sortingLayerName = "LowerUnits";
			}
			else
			{
				gameObject.GetComponent<Renderer>().sortingLayerName = "Upper";
			}
		}
	}
	public override bool selected
	{
		get { return base.selected; }
		// Acts only on real transitions, comparing against _selected before base.selected is
		// updated, so setting the same value twice does not create a second temp target.
		set
		{
			bool oldValue = _selected;
			if (value && !oldValue)
			{
				GameSpace.instance.gameControls.AddSelectedLandUnit(this);
				if (landMovable && !isBuilding)
				{
					// Cell index is x + y*GRID_WIDTH. The ghost is a temp, non-waypoint target
					// that auto-links to the unit or to the last working waypoint.
					tempMoveTarget = new MoveTarget(this, ((int)gameSpaceX)+((int)gameSpaceY)*GameSpace.GRID_WIDTH, false, true);
					tempMoveTarget.autoLink = true;
					tempMoveTarget.UpdateLinkLines();
				}
			}
			else if (!value && oldValue)
			{
				GameSpace.instance.gameControls.RemoveSelectedLandUnit(this);
				if (tempMoveTarget != null)
				{
					tempMoveTarget.DestroyMoveTarget();
					tempMoveTarget = null;
				}
			}
			base.selected = value;
		}
	}
	public override void Awake()
	{
		base.Awake();

		strucDamage = true;
	}

    /// <summary>
    /// Registers in landUnits before base.Start. A LANDING unit also stamps its footprint so its
    /// destination cells are claimed during the descent, while only a fully LANDED unit gets a pack
    /// path.
    /// </summary>
    public override void Start()
    {
        GameSpace.instance.landUnits.Add(this);
		base.Start();
		if (createLandFootprint)
		{
			if (currentLandUnitState == LAND_UNIT_STATE.LANDED || currentLandUnitState == LAND_UNIT_STATE.LANDING)
			{
				DeployLandFootprint(true);
			}
			if (currentLandUnitState == LAND_UNIT_STATE.LANDED)
			{
				DeployPackPath(true);
			}
		}
	}
	/// <summary>
	/// Clears any pack request left from construction. Toggling selected rebuilds tempMoveTarget,
	/// which the selected setter skips while isBuilding. A movable unit finished on uneven land
	/// takes off and then re-stamps its footprint at its current cell.
	/// </summary>
	public override void BuildComplete()
	{
		base.BuildComplete();
		CancelLandPackRequest();
		if (selected)
		{
			selected = false;
			selected = true;
			int mouseX, mouseY;
			GameSpace.instance.gameControls.GetMouseCell(out mouseX, out mouseY);
			GameSpace.instance.gameControls.PositionLandUnitGhosts(mouseX, mouseY);
		}
		if (landMovable)
		{
			if(!OverEvenLand(gameSpaceX, gameSpaceY, WIDTH, HEIGHT))
			{
				SetLandUnitState(LAND_UNIT_STATE.TAKINGOFF);
				DeployLandFootprint(true);
			}
		}
	}
	public override void GameUpdate()
	{
		base.GameUpdate();

		if (dead)
		{
			return;
		}

		// Covered-land damage applies only to grounded units: immovable ones always, movable ones
		// only while LANDED.
		if (!landMovable || (landMovable && currentLandUnitState == LAND_UNIT_STATE.LANDED))
		{
			if (CHECK_COVERED_LAND && CheckCoveredLand())
			{
				Damage(COVERED_LAND_DAMAGE_AMT);
			}
		}
		if (currentLandUnitState == LAND_UNIT_STATE.LANDED)
		{
		}
		else if (currentLandUnitState == LAND_UNIT_STATE.TAKINGOFF)
		{
			// After reaching full altitude the unit hovers in TAKINGOFF until a route exists, then
			// switches to MOVING.
			altitude += 1.0f;
			if (altitude >= UPDOWN_TIME)
			{
				altitude = (float)UPDOWN_TIME;
				if (landMoveTargets != null && landMoveTargets.Count > 0)
				{
					SetLandUnitState(LAND_UNIT_STATE.MOVING);
				}
			}
		}
		else if (currentLandUnitState == LAND_UNIT_STATE.MOVING)
		{
			// Converts the target cell back to pixels at the cell centre: x = cell % GRID_WIDTH, y
			// = cell / GRID_WIDTH, then x*GRID_SIZE + GRID_SIZEHALF.
			int tcell = landMoveTargets[0].cell;
			int tcellX = tcell%GameSpace.GRID_WIDTH;
			int tcellY = tcell/GameSpace.GRID_WIDTH;
			int tx = tcellX*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF;
			int ty = tcellY*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF;
			float deltaX = tx - transform.position.x;
			float deltaY = ty - transform.position.y;
			float angle = Mathf.Atan2(deltaY, deltaX);
			float dist = Mathf.Sqrt(deltaX*deltaX+deltaY*deltaY);
			// Speed grows with the movement upgrade. For example, level 2 at efficiency 0.5 gives
			// speedMulti 1.0 and a step of 0.5 + 0.8 = 1.3 per tick. The step is capped at the
			// remaining distance so the unit never overshoots.
			float speedMulti = UpgradeManager.instance.GetLevel(UpgradeManager.UPGRADE_TYPES.MOVEMENT_COMPONENTS)*UpgradeManager.instance.GetEfficiency(UpgradeManager.UPGRADE_TYPES.MOVEMENT_COMPONENTS);
			float LAND_MOVE_SPEED = 0.5f+0.8f*speedMulti;
			float mag = dist<LAND_MOVE_SPEED?dist:LAND_MOVE_SPEED;
			float newX = transform.position.x + Mathf.Cos(angle)*mag;
			float newY = transform.position.y + Mathf.Sin(angle)*mag;
			// z stays at -5 while airborne; SetLandUnitState restores 0 on landing.
			transform.position = new Vector3(newX, newY, -5.0f);
			// Arrival means the target is closer than one step. The next target gets its line to
			// the unit, and an empty route starts the landing.
			if (dist < LAND_MOVE_SPEED)
			{
				// next waypoint!...
				landMoveTargets[0].DestroyMoveTarget();
				landMoveTargets.RemoveAt(0);
				if (landMoveTargets.Count > 0)
				{
					landMoveTargets[0].AddUnitLink(false);
				}
				if (landMoveTargets.Count == 0)
				{
					SetLandUnitState(LAND_UNIT_STATE.LANDING);
				}
			}
		}
		else if (currentLandUnitState == LAND_UNIT_STATE.LANDING)
		{
			// Descent happens only over even land. Otherwise the unit keeps hovering in LANDING at
			// its current altitude, with its footprint already stamped.
			bool overLand = OverEvenLand(gameSpaceX, gameSpaceY, WIDTH, HEIGHT);
			if (overLand)
			{
				altitude -= 1.0f;
				if (altitude <= 0)
				{
					altitude = 0;
					AudioController.Play("UnitLand");
					SetLandUnitState(LAND_UNIT_STATE.LANDED);
				}
			}
		}
		// lastPosition comes from the base class; link lines are redrawn only when the unit
		// actually moved this tick.
		if(transform.position!=lastPosition)
		{
			if (landMoveTargets != null && landMoveTargets.Count > 0)
				landMoveTargets[0].UpdateLinkLines();
			if (workingLandMoveTargets != null && workingLandMoveTargets.Count > 0)
				workingLandMoveTargets[0].UpdateLinkLines();
		}
	}
	/// <summary>
	/// Applies the side effects of each state change. TAKINGOFF lifts z and removes both footprints
	/// and the pack path. LANDING re-stamps the footprints at the current cell before the descent.
	/// LANDED restores z to 0 and calls the subclass hook.
	/// </summary>
	private void SetLandUnitState(LAND_UNIT_STATE lus)
	{
		if (lus == LAND_UNIT_STATE.LANDED)
		{
			transform.position = new Vector3(transform.position.x, transform.position.y, 0.0f);
			currentLandUnitState = lus;
			DeployPackPath(true);
			OnLanded();
		}
		else if (lus == LAND_UNIT_STATE.TAKINGOFF)
		{
			transform.position = new Vector3(transform.position.x, transform.position.y, -5.0f);
			currentLandUnitState = lus;
			if (createFootprint)
			{
				DeployFootprint(false);
			}
			if (createLandFootprint)
			{
				DeployLandFootprint(false);
				DeployPackPath(false);
			}
			OnTakingoff();
		}
		else if (lus == LAND_UNIT_STATE.MOVING)
		{
			currentLandUnitState = lus;
		}
		else if (lus == LAND_UNIT_STATE.LANDING)
		{
			currentLandUnitState = lus;
			if (createFootprint)
			{
				DeployFootprint(true);
			}
			if (createLandFootprint)
			{
				DeployLandFootprint(true);
			}
		}
	}
	protected virtual void OnTakingoff()
	{
	}
	protected virtual void OnLanded()
	{
	}
	/// <summary>
	/// Parks a group around one cell. The placements set and rangeHint are shared, so each unit
	/// avoids the cells claimed by earlier ones and starts searching at the ring where the previous
	/// unit fit. Each temp ghost is then moved to its assigned spot.
	/// </summary>
	public static void ParkUnits(int cellX, int cellY, List<LandUnitManager> lums)
	{
		HashSet<int> placements = new HashSet<int>();
		int rangeHint = 0;
		foreach (var lum in lums)
		{
			Vector2 gamespace = ParkUnit(lum, cellX, cellY, ref rangeHint, ref placements, false);
			if (lum.tempMoveTarget != null)
				lum.tempMoveTarget.cell = ((int)gamespace.x+(int)gamespace.y*GameSpace.GRID_WIDTH);
		}
	}
	/// <summary>
	/// Searches square rings of radius s, from rangeHint up to 99. It tests the top and bottom rows
	/// first, then the left and right columns without their corners. For example, s=1 around (5,5)
	/// tries (4..6,4), (4..6,6), then (4,5) and (6,5). It returns the first legal, unclaimed centre
	/// and records its cells, or (-1,-1) if nothing fits.
	/// </summary>
	public static Vector2 ParkUnit(LandUnitManager um, int gameSpaceX, int gameSpaceY, ref int rangeHint, ref HashSet<int> placements, bool ignoreUnit)
	{
		int maxSearch = 100;
		int x, y, s;
		int WIDTH = um.WIDTH;
		int HEIGHT = um.HEIGHT;
		// MinValue x disables the ignore-rectangle test in IsLegalPosition.
		Vector2 ignorePosition = new Vector2(float.MinValue, float.MinValue);
		LandUnitManager ignoreUnitLUM;
		// Passing the unit itself as owner lets it overlap its own current footprint and final
		// target when re-parking.
		if (ignoreUnit)
		{
			ignoreUnitLUM = um;
		}
		else
		{
			ignoreUnitLUM = null;
		}

		for (s = rangeHint; s < maxSearch; s++)
		{
			for (x = gameSpaceX-s; x <= gameSpaceX+s; x++)
			{
				if (x < 0)
					continue;
				if (x >= GameSpace.GRID_WIDTH)
					continue;
				y = gameSpaceY - s;
				if (y >= 0 && y < GameSpace.GRID_HEIGHT && IsLegalPosition(ignoreUnitLUM, x, y, WIDTH, HEIGHT, false, ignorePosition, ignorePosition) && !PlacementTaken(ref placements, x, y, WIDTH, HEIGHT))
				{
					rangeHint = s;
					AddPlacement(ref placements, x, y, WIDTH, HEIGHT);
					return new Vector2(x, y);
				}
				y = gameSpaceY + s;
				if (y >= 0 && y < GameSpace.GRID_HEIGHT && IsLegalPosition(ignoreUnitLUM, x, y, WIDTH, HEIGHT, false, ignorePosition, ignorePosition) && !PlacementTaken(ref placements, x, y, WIDTH, HEIGHT))
				{
					rangeHint = s;
					AddPlacement(ref placements, x, y, WIDTH, HEIGHT);
					return new Vector2(x, y);
				}
			}
			for (y = gameSpaceY-s+1; y <= gameSpaceY+s-1; y++)
			{
				if (y < 0)
					continue;
				if (y >= GameSpace.GRID_HEIGHT)
					continue;
				x = gameSpaceX - s;
				if (x >= 0 && x < GameSpace.GRID_WIDTH && IsLegalPosition(ignoreUnitLUM, x, y, WIDTH, HEIGHT, false, ignorePosition, ignorePosition) && !PlacementTaken(ref placements, x, y, WIDTH, HEIGHT))
				{
					rangeHint = s;
					AddPlacement(ref placements, x, y, WIDTH, HEIGHT);
					return new Vector2(x, y);
				}
				x = gameSpaceX + s;
				if (x >= 0 && x < GameSpace.GRID_WIDTH && IsLegalPosition(ignoreUnitLUM, x, y, WIDTH, HEIGHT, false, ignorePosition, ignorePosition) && !PlacementTaken(ref placements, x, y, WIDTH, HEIGHT))
				{
					rangeHint = s;
					AddPlacement(ref placements, x, y, WIDTH, HEIGHT);
					return new Vector2(x, y);
				}
			}
		}
		// On failure rangeHint is left at maxSearch, so later units sharing it skip the ring loop
		// entirely.
		rangeHint = s;
		return new Vector2(-1,-1);
	}
	/// <summary>
	/// The footprint spans WIDTH/2 cells each side of the centre. Width 3 covers x-1..x+1; an even
	/// width of 4 covers x-2..x+2, which is five cells. Cells outside the grid are ignored, not
	/// treated as taken.
	/// </summary>
	private static bool PlacementTaken(ref HashSet<int> placements, int locX, int locY, int width, int height)
	{
		int locationAdjustX = width / 2;
		int locationAdjustY = height / 2;
		for (int y = locY - locationAdjustY; y <= locY + locationAdjustY; y++)
		{
			for (int x = locX - locationAdjustX; x <= locX + locationAdjustX; x++)
			{
				if (x < 0)
					continue;
				if (y < 0)
					continue;
				if (x >= GameSpace.GRID_WIDTH)
					continue;
				if (y >= GameSpace.GRID_HEIGHT)
					continue;
				if (placements.Contains(x+y*GameSpace.GRID_WIDTH))
				{
					return true;
				}
			}
		}
		return false;
	}
	private static void AddPlacement(ref HashSet<int> placements, int locX, int locY, int width, int height)
	{
		int locationAdjustX = width / 2;
		int locationAdjustY = height / 2;
		for (int y = locY - locationAdjustY; y <= locY + locationAdjustY; y++)
		{
			for (int x = locX - locationAdjustX; x <= locX + locationAdjustX; x++)
			{
				if (x < 0)
					continue;
				if (y < 0)
					continue;
				if (x >= GameSpace.GRID_WIDTH)
					continue;
				if (y >= GameSpace.GRID_HEIGHT)
					continue;
				placements.Add(x+y*GameSpace.GRID_WIDTH);
			}
		}
	}
	/// <summary>
	/// For a non-waypoint, every cell must be inside the grid, share one land type, have nothing in
	/// occupiedMap and no other land unit stamped there. A waypoint needs only the grid bounds.
	/// Cells inside the owner's landed footprint, its final target or the ignore rectangle
	/// (ignoreSize is a half-extent) skip the final unit-footprint count test.
	/// </summary>
	public static bool IsLegalPosition(LandUnitManager ownerLUM, int cellX, int cellY, int WIDTH, int HEIGHT, bool waypoint, Vector2 ignoreSpot, Vector2 ignoreSize)
	{
		// int.MaxValue acts as "no position"; the range tests against it are false for any grid
		// cell, so no exemption applies.
		int ownerX = int.MaxValue;
		int ownerY = int.MaxValue;	
		int finalTargetX = int.MaxValue;
		int finalTargetY = int.MaxValue;
		if (ownerLUM != null)
		{
			// The owner's own cells are exempt only while it is on or going to the ground, because
			// a flying unit has removed its footprint.
			if (ownerLUM.currentLandUnitState == LAND_UNIT_STATE.LANDED || ownerLUM.currentLandUnitState == LAND_UNIT_STATE.LANDING)
			{
				ownerX = ownerLUM.gameSpaceX;
				ownerY = ownerLUM.gameSpaceY;
			}
			ownerLUM.GetFinalTarget(out finalTargetX, out finalTargetY);
		}
		int landType = int.MaxValue;
		int locationAdjustX = WIDTH/2;
		int locationAdjustY = HEIGHT/2;
		for (int y = cellY-locationAdjustY; y <= cellY+locationAdjustY; y++)
		{
			for (int x = cellX-locationAdjustX; x <= cellX+locationAdjustX; x++)
			{
				if (x < 0 || y < 0 || x >= GameSpace.GRID_WIDTH || y >= GameSpace.GRID_HEIGHT)
				{
					return false;
				}
				int landTypeHere = Land.instance.landData[x+y*GameSpace.GRID_WIDTH];
				if (!waypoint)
				{
					if (landType == int.MaxValue)
					{
						landType = landTypeHere;
					}
					else if (landTypeHere != landType)
					{
						return false;
					}
				}
				if (!waypoint)
				{
					HashSet<System.Object> occupiedHere = GameSpace.instance.occupiedMap[x+y*GameSpace.GRID_WIDTH];
					if (occupiedHere != null && occupiedHere.Count > 0)
					{
						return false;
					}
					LandUnitManager lumHere = Land.instance.landUnits[x+y*GameSpace.GRID_WIDTH];
					if (lumHere != null && lumHere != ownerLUM)
					{
						return false;
					}
				}
				if (x >= ownerX-locationAdjustX && x <= ownerX+locationAdjustX && y >= ownerY-locationAdjustY && y <= ownerY+locationAdjustY)
				{
					continue; // this is ok...
				}
				if (x >= finalTargetX-locationAdjustX && x <= finalTargetX+locationAdjustX && y >= finalTargetY-locationAdjustY && y <= finalTargetY+locationAdjustY)
				{
					continue; // this is ok...
				}
				if (ignoreSpot.x != float.MinValue && x >= ignoreSpot.x-ignoreSize.x && x <= ignoreSpot.x+ignoreSize.x && y >= ignoreSpot.y-ignoreSize.y && y <= ignoreSpot.y+ignoreSize.y)
				{
					continue; // this is ok...
				}
				if (!waypoint && GameSpace.instance.unitFootprintCounts[x+y*GameSpace.GRID_WIDTH]>0)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Landing test: every covered cell must be inside the grid, have a land type other than 0, and
	/// match all the others.
	/// </summary>
	public static bool OverEvenLand(int cellX, int cellY, int WIDTH, int HEIGHT)
	{
		int landType = int.MaxValue;
		int locationAdjustX = WIDTH/2;
		int locationAdjustY = HEIGHT/2;
		for (int y = cellY-locationAdjustY; y <= cellY+locationAdjustY; y++)
		{
			for (int x = cellX-locationAdjustX; x <= cellX+locationAdjustX; x++)
			{
				if (x < 0 || y < 0 || x >= GameSpace.GRID_WIDTH || y >= GameSpace.GRID_HEIGHT)
					return false; // out of bounds
				int landTypeHere = Land.instance.landData[x+y*GameSpace.GRID_WIDTH];
				if (landTypeHere == 0)
				{
					return false;
				}
				if (landTypeHere != 0)
				{
					if (landType == int.MaxValue)
					{
						landType = landTypeHere;
					}
					else if (landTypeHere != landType)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Destroys the ghosts and line objects but keeps the list instance for reuse.
	/// </summary>
	public void ClearWorkingLandMoveTargets()
	{
		if (workingLandMoveTargets != null)
		{
			foreach (var lmt in workingLandMoveTargets)
			{
				lmt.DestroyMoveTarget();
			}
			workingLandMoveTargets.Clear();
		}

	}
	private void ClearLandMoveTargets()
	{
		if (landMoveTargets != null)
		{
			foreach (var lmt in landMoveTargets)
			{
				lmt.DestroyMoveTarget();
			}
			landMoveTargets.Clear();
		}
	}
	public void UpdateAllWapointLinkLines()
	{
		if (landMoveTargets != null)
		{
			foreach (var lmt in landMoveTargets)
			{
				lmt.UpdateLinkLines();
			}
		}
		if (tempMoveTarget != null)
		{
			tempMoveTarget.UpdateLinkLines();
		}
	}
	/// <summary>
	/// Reports the last committed target only if it is a real destination rather than a waypoint;
	/// otherwise it returns the int.MaxValue sentinels, which IsLegalPosition treats as no target.
	/// </summary>
	public void GetFinalTarget(out int cellX, out int cellY)
	{
		cellX = int.MaxValue;
		cellY = int.MaxValue;
		if (landMoveTargets != null && landMoveTargets.Count > 0 && !landMoveTargets[landMoveTargets.Count-1].waypoint)
		{
			cellX = landMoveTargets[landMoveTargets.Count-1].cellX;
			cellY = landMoveTargets[landMoveTargets.Count-1].cellY;
		}
	}
	/// <summary>
	/// Works only while tempMoveTarget exists, meaning the unit is selected, movable and not
	/// building. Legality is checked on that ghost, not recomputed from cellX/cellY. Waypoints are
	/// chained onto the working list. A non-waypoint target replaces the whole route with that
	/// chain, reserves its footprint, and starts a takeoff if the unit was LANDED or LANDING. A
	/// unit already flying keeps flying on the new route.
	/// </summary>
	public bool LandMoveTo(int cellX, int cellY, bool waypoint)
	{
		if (isBuilding)
		{
			return false;
		}
		if (tempMoveTarget != null)
		{
			if (!tempMoveTarget.IsLegal(waypoint))
			{
				return false;
			}
			if (landMoveTargets == null)
			{
				landMoveTargets = new List<MoveTarget>();
			}
			if (workingLandMoveTargets == null)
			{
				workingLandMoveTargets = new List<MoveTarget>();
			}
			MoveTarget moveTarget = new MoveTarget(this, cellX + cellY*GameSpace.GRID_WIDTH, waypoint);
			workingLandMoveTargets.Add(moveTarget);
			// The first working target draws its line to the unit; each later one is linked from
			// its predecessor.
			if (workingLandMoveTargets.Count == 1)
			{
				moveTarget.AddUnitLink(false);
			}
			else
			{
				workingLandMoveTargets[workingLandMoveTargets.Count-2].AddTargetLink(moveTarget, false);
			}
			if (!waypoint)
			{
				ClearLandMoveTargets();
				foreach (var wlmt in workingLandMoveTargets)
				{
					landMoveTargets.Add(wlmt);
				}
				workingLandMoveTargets.Clear();
				if (currentLandUnitState == LAND_UNIT_STATE.LANDED || currentLandUnitState == LAND_UNIT_STATE.LANDING)
				{
					if (currentLandUnitState == LAND_UNIT_STATE.LANDED)
						AudioController.Play("UnitTakeoff");
					SetLandUnitState(LAND_UNIT_STATE.TAKINGOFF);
				}
				landMoveTargets[landMoveTargets.Count-1].DeployFootprint(true);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Gives up when requests are disabled, one is already outstanding, or the cooldown is still
	/// running; each call during cooldown uses up one tick of the delay. A construction request
	/// needs builtAmt+assignedPacks &lt; BUILD_COST. An energy request needs
	/// energyStore+assignedPacks &lt;= MAX_ENERGY-0.999. For example, with MAX_ENERGY 10, store 8.5
	/// and no packs assigned, 8.5 &lt;= 9.001 triggers a request; with 1 assigned, 9.5 does not.
	/// </summary>
	public bool RequestLandPack()
	{
		if (!REQUEST_LAND_PACKS)
		{
			return false;
		}
		if (packRequestSize > 0)
		{
			return false;
		}
		if (packRequestDelay > 0)
		{
			packRequestDelay--;
			return false;
		}
		if (isBuilding && builtAmt+assignedPacks < BUILD_COST)
		{
			packRequestSize++;
			// The request time lets callers of GetLandPackRequestTime compare how long units have
			// been waiting.
			packRequestTime = GameSpace.instance.updateCount;
			packRequestDelay = LAND_PACK_REQUEST_RATE;
			packetRequestType = LandPack.PACKET_TYPE.CONSTRUCTION;
		}
		else if (!isBuilding && energyStore+assignedPacks <= MAX_ENERGY-0.999f)
		{
			packRequestSize++;
			packRequestTime = GameSpace.instance.updateCount;
			packRequestDelay = LAND_PACK_REQUEST_RATE;
			packetRequestType = LandPack.PACKET_TYPE.AMMO;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Leaves assignedPacks untouched, so packs already on their way are still counted.
	/// </summary>
	public void CancelLandPackRequest()
	{
        packRequestSize = 0;
        packRequestTime = 0;
		packRequestDelay = 0;
	}

	/// <summary>
	/// An assigned pack consumes the outstanding request and counts as in flight until Unassign or
	/// delivery.
	/// </summary>
	public void AssignLandPack()
	{
		if (packRequestSize > 0)
		{
			packRequestSize--;
		}
		assignedPacks++;
	}

	public void UnassignLandPack()
	{
		if (assignedPacks > 0)
		{
			assignedPacks--;
		}
	}

	public int GetLandPackRequestTime()
	{
		return packRequestTime;
	}

	public bool NeedsLandPack()
	{
		return packRequestSize > 0;
	}

	/// <summary>
	/// Each pack adds one unit of construction or energy. Finishing construction calls
	/// BuildComplete, which also cancels requests. EnergyFilled fires once the store is within
	/// 0.999 of the maximum.
	/// </summary>
	public void ApplyLandPack()
	{
		if (isBuilding)
		{
			builtAmt++;
			if (builtAmt >= BUILD_COST)
			{
				builtAmt = BUILD_COST;
				if (isBuilding)
				{
					isBuilding = false;
				}
				BuildComplete();
			}
		}
		else
		{
			energyStore++;
			if (energyStore > MAX_ENERGY)
			{
				energyStore = MAX_ENERGY;
			}
			if (energyStore >= MAX_ENERGY-0.999f)
			{
				EnergyFilled();
			}
		}
	}

	/// <summary>
	/// Breadth-first flood over the four neighbours of each cell in Land.instance.landUnits,
	/// starting at this unit's centre cell, and only through units with the same enemy flag. The
	/// start cell must hold a LANDED unit; neighbours are not checked for state. finalized marks
	/// cells when they are queued, so each cell is handled once, and the set removes duplicates
	/// from multi-cell units.
	/// </summary>
	public void CrawlConnectedLandUnits()
	{
		Queue<int> Q = new Queue<int>();
		int idx, n, x, y;
		int totalCount = 0;
		int MAX_COUNT = 9999999;
		bool[] finalized = new bool[Land.instance.landData.Length];
		x = gameSpaceX;
		y = gameSpaceY;
		int ci = gameSpaceX + gameSpaceY * GameSpace.GRID_WIDTH;
		if (x >= 0 && y >= 0 && x < GameSpace.GRID_WIDTH && y < GameSpace.GRID_HEIGHT)
		{
			LandUnitManager lum = Land.instance.landUnits[x + y * GameSpace.GRID_WIDTH];
			if (lum != null && lum.enemy == enemy && lum.currentLandUnitState == LAND_UNIT_STATE.LANDED)
			{
				finalized[ci] = true;
				Q.Enqueue(ci);
			}
			else
			{
				return;
			}
		}
		else
		{
			return;
		}
		do
		{
			ci = Q.Dequeue();
			totalCount++;
			x = ci % GameSpace.GRID_WIDTH;
			y = ci / GameSpace.GRID_WIDTH;
			LandUnitManager lum = Land.instance.landUnits[x + y * GameSpace.GRID_WIDTH];
			if (crawledLandUnits == null)
			{
				crawledLandUnits = new HashSet<LandUnitManager>();
			}
			crawledLandUnits.Add(lum);
			// A crawling mine or muni becomes the primary of every reached unit that has none yet.
			if (this is LandEnergyMine)
			{
				if (lum.primaryLandEnergyMine == null)
				{
					lum.primaryLandEnergyMine = (this as LandEnergyMine);
				}
			}
			else if (this is LandMuni)
			{
				if (lum.primaryLandMuni == null)
				{
					lum.primaryLandMuni = (this as LandMuni);
				}
			}
			if (lum != this)
			{
				// Other mines and munis adopt this set, so all of them share one set object for
				// the connected group.
				if (lum is LandEnergyMine || lum is LandMuni)
				{
					lum.crawledLandUnits = crawledLandUnits;
				}
			}
			bool ib = lum.isBuilding;
			n = (x - 1) + y * GameSpace.GRID_WIDTH;
			if (x > 0 && !finalized[n])
			{
				LandUnitManager newLum = Land.instance.landUnits[n];
				if (newLum != null && newLum.enemy == enemy)
				{
					// A unit under construction does not pass the connection on. From its cells
					// the flood expands only into cells of the same unit.
					if (!ib || newLum == lum)
					{
						finalized[n] = true;
						Q.Enqueue(n);
					}
				}
			}
			n = (x + 1) + y * GameSpace.GRID_WIDTH;
			if (x < GameSpace.GRID_WIDTH - 1 && !finalized[n])
			{
				LandUnitManager newLum = Land.instance.landUnits[n];
				if (newLum != null && newLum.enemy == enemy)
				{
					if (!ib || newLum == lum)
					{
						finalized[n] = true;
						Q.Enqueue(n);
					}
				}
			}
			n = x + (y - 1) * GameSpace.GRID_WIDTH;
			if (y > 0 && !finalized[n])
			{
				LandUnitManager newLum = Land.instance.landUnits[n];
				if (newLum != null && newLum.enemy == enemy)
				{
					if (!ib || newLum == lum)
					{
						finalized[n] = true;
						Q.Enqueue(n);
					}
				}
			}
			n = x + (y + 1) * GameSpace.GRID_WIDTH;
			if (y < GameSpace.GRID_HEIGHT - 1 && !finalized[n])
			{
				LandUnitManager newLum = Land.instance.landUnits[n];
				if (newLum != null && newLum.enemy == enemy)
				{
					if (!ib || newLum == lum)
					{
						finalized[n] = true;
						Q.Enqueue(n);
					}
				}
			}
		} while (Q.Count > 0 && totalCount < MAX_COUNT);
	}
	/// <summary>
	/// The dead guard keeps a second call from unstamping or destroying twice. Route ghosts and
	/// lines are destroyed before the base teardown.
	/// </summary>
	public override void DestroyUnit(bool editMode = false)
	{
		if (dead)
		{
			return;
		}
		GameSpace.instance.landUnits.Remove(this);
		DeployLandFootprint(false);
		DeployPackPath(false);

		if (landMoveTargets != null)
		{
			foreach (var lmt in landMoveTargets)
			{
				lmt.DestroyMoveTarget();
			}
		}
		if (workingLandMoveTargets != null)
		{
			foreach (var lmt in workingLandMoveTargets)
			{
				lmt.DestroyMoveTarget();
			}
		}

		base.DestroyUnit(editMode);
	}
	/// <summary>
	/// Stamping uses the current cell, while removal uses the recorded cell, so the right cells are
	/// cleared after a move.
	/// </summary>
	public void DeployLandFootprint(bool deploy)
	{
		if (!deploy && deployedLandPosition.x == float.MinValue)
		{
			return;
		}
		if (deploy)
		{
			DeployLandFootprint(deploy, gameSpaceX, gameSpaceY);
		}
		else
		{
			DeployLandFootprint(deploy, (int)deployedLandPosition.x, (int)deployedLandPosition.y);
		}
	}
	private void DeployLandFootprint(bool deploy, int gsx, int gsy)
	{
		// Re-stamping first removes the old stamp, so a unit never leaves stale cells behind.
		// Out-of-grid cells are skipped, and any unit already stamped in a cell is overwritten.
		if (deploy && deployedLandPosition.x > float.MinValue)
		{
			DeployLandFootprint(false);
		}
		if (!deploy && deployedLandPosition.x == float.MinValue)
		{
			return;
		}
		if (deploy)
		{
			deployedLandPosition = new Vector2(gsx, gsy);
		}
		else
		{
			deployedLandPosition = new Vector2(float.MinValue, float.MinValue);
		}
		int locationAdjustX = WIDTH/2;
		int locationAdjustY = HEIGHT/2;
		for (int y = gsy-locationAdjustY; y <= gsy+locationAdjustY; y++)
		{
			for (int x = gsx-locationAdjustX; x <= gsx+locationAdjustX; x++)
			{
				if (x < 0 || y < 0 || x >= GameSpace.GRID_WIDTH || y >= GameSpace.GRID_HEIGHT)
					continue;
				if (deploy)
				{
					Land.instance.landUnits[x+y*GameSpace.GRID_WIDTH] = this;
				}
				else
				{
					Land.instance.landUnits[x+y*GameSpace.GRID_WIDTH] = null;
				}
			}
		}
	}
	public void DeployPackPath(bool deploy)
	{
	}
	private void DeployPackPath(bool deploy, int gsx, int gsy)
	{
	}
	/// <summary>
	/// Copies the land settings onto another land unit. Altitude goes through the setter, so the
	/// clone's scale and sorting layer follow.
	/// </summary>
	public override void CloneUnitSettings(UnitManager um)
	{
		base.CloneUnitSettings(um);
		LandUnitManager lumClone = um as LandUnitManager;
		lumClone.createLandFootprint = createLandFootprint;
		lumClone.REQUEST_LAND_PACKS = REQUEST_LAND_PACKS;
		lumClone.CHECK_COVERED_LAND = CHECK_COVERED_LAND;
		lumClone.LAND_PACK_REQUEST_RATE = LAND_PACK_REQUEST_RATE;
		lumClone.COVERED_LAND_DAMAGE_AMT = COVERED_LAND_DAMAGE_AMT;
		lumClone.currentLandUnitState = currentLandUnitState;
		lumClone.altitude = altitude;
	}

	/// <summary>
	/// One destination or waypoint of a land unit. It owns a ghost object, an optional line to the
	/// next target and an optional line back to the unit.
	/// </summary>
	public class MoveTarget
	{
		public LandUnitManager lum;
		public bool waypoint;
		public LandUnitMoveGhost ghost;
		private MoveTarget linkTarget;
		private WaypointLineManager linkLine;
		private WaypointLineManager unitLinkLine;
		public bool dead = false;
		public bool autoLink = false;
		private int autoLinkCount = 0;
		/// <summary>
		/// Ghost-less form used by ReadData; Deserialize creates the ghost afterwards.
		/// </summary>
		public MoveTarget(LandUnitManager lum)
		{
			this.lum = lum;
		}
		/// <summary>
		/// lum must be set and the ghost created before cell is assigned, because the cell setter
		/// moves the ghost and redraws the owner's lines.
		/// </summary>
		public MoveTarget(LandUnitManager lum, int cell, bool waypoint, bool temp = false)
		{
			this.lum = lum;
			this.waypoint = waypoint;
			CreateGhost(temp);
			this.cell = cell;
		}
		public bool transmute
		{
			get { return ghost.transmute; }
			set { ghost.transmute = value; }
		}
		private int _cell;
		public int cell
		{
			get { return _cell; }
			// Moves the ghost to the cell centre and refreshes all of the owner's route lines.
			set
			{
				_cell = value;
				if (ghost != null)
					ghost.transform.position = new Vector3(cellX*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF, cellY*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF, 0.0f);
				lum.UpdateAllWapointLinkLines();
			}
		}
		public int cellX
		{
			get { return cell%GameSpace.GRID_WIDTH; }
		}
		public int cellY
		{
			get { return cell/GameSpace.GRID_WIDTH; }
		}
		public Vector3 position
		{
			get
			{
				return new Vector3(cellX*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF, cellY*GameSpace.GRID_SIZE+GameSpace.GRID_SIZEHALF, 0.0f);
			}
		}
		public bool ghostActive
		{
			get
			{
				return ghost.gameObject.activeSelf;
			}
			set
			{
				ghost.gameObject.SetActive(value);
				UpdateLinkLines();
			}
		}
		/// <summary>
		/// Picks the ghost prefab by the owner's subclass, falling back to the phalanx prefab, and
		/// copies that unit's footprint size onto the ghost.
		/// </summary>
		private void CreateGhost(bool temp)
		{
			if (lum is LandMuni)
			{
				ghost = (Instantiate(GameSpace.instance.ghostLandMuniMovePrefab) as GameObject).GetComponent<LandUnitMoveGhost>();
				ghost.WIDTH = LandMuni.UNIT_WIDTH;
				ghost.HEIGHT = LandMuni.UNIT_HEIGHT;
			}
			else if (lum is LandBog)
			{
				ghost = (Instantiate(GameSpace.instance.ghostLandBogMovePrefab) as GameObject).GetComponent<LandUnitMoveGhost>();
				ghost.WIDTH = LandBog.UNIT_WIDTH;
				ghost.HEIGHT = LandBog.UNIT_HEIGHT;
			}
			else if (lum is LandOmni)
			{
				ghost = (Instantiate(GameSpace.instance.ghostLandOmniMovePrefab) as GameObject).GetComponent<LandUnitMoveGhost>();
				ghost.WIDTH = LandBog.UNIT_WIDTH;
				ghost.HEIGHT = LandBog.UNIT_HEIGHT;
			}
			else if (lum is LandRelay)
			{
				ghost = (Instantiate(GameSpace.instance.ghostLandRelayMovePrefab) as GameObject).GetComponent<LandUnitMoveGhost>();
				ghost.WIDTH = LandBog.UNIT_WIDTH;
				ghost.HEIGHT = LandBog.UNIT_HEIGHT;
			}
			else if (lum is LandLathe)
			{
				ghost = (Instantiate(GameSpace.instance.ghostLandLatheMovePrefab) as GameObject).GetComponent<LandUnitMoveGhost>();
				ghost.WIDTH = LandLathe.UNIT_WIDTH;
				ghost.HEIGHT = LandLathe.UNIT_HEIGHT;
			}
			else if (lum is LandHarvester)
			{
				ghost = (Instantiate(GameSpace.instance.ghostLandHarvesterMovePrefab) as GameObject).GetComponent<LandUnitMoveGhost>();
				ghost.WIDTH = LandHarvester.UNIT_WIDTH;
				ghost.HEIGHT = LandHarvester.UNIT_HEIGHT;
			}
			else
			{
				ghost = (Instantiate(GameSpace.instance.ghostLandPhalanxMovePrefab) as GameObject).GetComponent<LandUnitMoveGhost>();
				ghost.WIDTH = LandPhalanx.UNIT_WIDTH;
				ghost.HEIGHT = LandPhalanx.UNIT_HEIGHT;
			}
			ghost.ownerLUM = lum;
			ghost.waypoint = waypoint;
			ghost.temp = temp;
		}
		public bool IsLegal(bool waypoint)
		{
			return ghost.IsLegal(waypoint);
		}

		public void DeployFootprint(bool dep)
		{
			ghost.DeployFootprint(dep);
		}

		/// <summary>
		/// The ghost reports float.MinValue x when no footprint is stamped.
		/// </summary>
		public bool IsFootprintDeployed()
		{
			return ghost.GetDeployedFootprintPosition().x != float.MinValue;
		}


		/// <summary>
		/// Replaces any existing target line. With destroyOther the unit line is also removed, so
		/// the target shows a single link.
		/// </summary>
		public void AddTargetLink(MoveTarget linkTarget, bool destroyOther=false)
		{
			if (linkLine != null)
			{
				GameObject.Destroy(linkLine.gameObject);
				linkLine = null;
			}
			if (destroyOther && unitLinkLine != null)
			{
				GameObject.Destroy(unitLinkLine.gameObject);
				unitLinkLine = null;
			}
			this.linkTarget = linkTarget;
			linkLine = Instantiate(GameSpace.instance.waypointLinePrefab).GetComponent<WaypointLineManager>();
			UpdateLinkLines();
		}

		public void AddUnitLink(bool destroyOther=false)
		{
			if (destroyOther && linkLine != null)
			{
				GameObject.Destroy(linkLine.gameObject);
				linkTarget = null;
				linkLine = null;
			}
			if (unitLinkLine != null)
			{
				GameObject.Destroy(unitLinkLine.gameObject);
				unitLinkLine = null;
			}
			unitLinkLine = Instantiate(GameSpace.instance.waypointLinePrefab).GetComponent<WaypointLineManager>();
			UpdateLinkLines();
		}

		/// <summary>
		/// An auto-linking (temp) target relinks to the newest working waypoint whenever the
		/// working count changes, and falls back to linking the unit when there are none. A hidden
		/// ghost collapses its lines to zero length instead of destroying them.
		/// </summary>
		public void UpdateLinkLines()
		{
			if (autoLink)
			{
				if (lum.workingLandMoveTargets != null && lum.workingLandMoveTargets.Count > 0)
				{
					if (linkLine == null || autoLinkCount != lum.workingLandMoveTargets.Count)
					{
						autoLinkCount = lum.workingLandMoveTargets.Count;
						AddTargetLink(lum.workingLandMoveTargets[lum.workingLandMoveTargets.Count-1], true);
					}
				}
				else if (unitLinkLine == null)
				{
					AddUnitLink(true);
				}
			}
			if (linkLine != null)
			{
				if (ghostActive)
				{
					linkLine.SetPositions(position, linkTarget.position, 1.0f);
				}
				else
				{
					linkLine.SetPositions(position, position, 1.0f);
				}
			}
			if (unitLinkLine != null)
			{
				if (ghostActive)
				{
					unitLinkLine.SetPositions(position, lum.transform.position, 1.0f);
				}
				else
				{
					unitLinkLine.SetPositions(position, position, 1.0f);
				}
			}
		}

		/// <summary>
		/// The dead flag makes this idempotent, since route clearing and DestroyUnit can both reach
		/// the same target. Any CombinedCircles child is moved onto the unit before the ghost is
		/// destroyed, so it survives.
		/// </summary>
		public void DestroyMoveTarget()
		{
			if (dead)
			{
				return;
			}
			dead = true;
			CombinedCircles c = ghost.transform.GetComponentInChildren<CombinedCircles>();
			if (c)
			{
				c.transform.SetParent(lum.transform);
				c.transform.localRotation = Quaternion.identity;
				c.transform.localPosition = new Vector3(0f,0f, 0.05f);
			}
			if (ghost != null)
				ghost.DestroyGhost();
			if (linkLine != null)
				GameObject.Destroy(linkLine.gameObject);
			if (unitLinkLine != null)
				GameObject.Destroy(unitLinkLine.gameObject);
			GameSpace.instance.gameControls.RemoveSelectedWaypoint(this);
		}

		/// <summary>
		/// Saves only the waypoint flag, the auto-link flag and the cell; the ghost and lines are
		/// rebuilt on load.
		/// </summary>
		public Tag Serialize()
		{
			TagCompound t = new TagCompound();
			t.Add("wp", new TagByte(waypoint?(byte)1:(byte)0));
			t.Add("al", new TagByte(autoLink?(byte)1:(byte)0));
			t.Add("c", new TagInt(cell));
			return t;
		}

		/// <summary>
		/// The ghost is always recreated as non-temp, then the cell setter positions it.
		/// </summary>
		public void Deserialize(Tag t)
		{
			waypoint = (byte)t["wp"]==(byte)0?false:true;
			autoLink = (byte)t["al"]==(byte)0?false:true;
			CreateGhost(false);
			cell = (int)t["c"];
		}
	}

	public override string GetDataName()
	{
		return "LandUnitManager";
	}
	/// <summary>
	/// Each optional key is read only if present; absent keys keep the defaults that WriteData
	/// omits. The saved route is rebuilt with the first target linked to the unit and each later
	/// one linked from its predecessor.
	/// </summary>
	public override void ReadData(Tag tag)
	{
		base.ReadData(tag);
		if ((tag as TagCompound).Contains("CLF"))
		{
			createLandFootprint = (byte)tag["CLF"]==(byte)0?false:true;
		}
		if ((tag as TagCompound).Contains("RLF"))
		{
			REQUEST_LAND_PACKS = (byte)tag["RLF"]==(byte)0?false:true;
		}
		if ((tag as TagCompound).Contains("CCL"))
		{
			CHECK_COVERED_LAND = (byte)tag["CCL"]==(byte)0?false:true;
		}
		if ((tag as TagCompound).Contains("LPRR"))
		{
			LAND_PACK_REQUEST_RATE = (int)tag["LPRR"];
		}
		if ((tag as TagCompound).Contains("CLDA"))
		{
			COVERED_LAND_DAMAGE_AMT = (float)tag["CLDA"];
		}
		if ((tag as TagCompound).Contains("cs"))
		{
			currentLandUnitState = (LAND_UNIT_STATE)(int)tag["cs"];
		}
		if ((tag as TagCompound).Contains("al"))
		{
			altitude = (float)tag["al"];
		}
		if ((tag as TagCompound).Contains("lmt"))
		{
			landMoveTargets = new List<MoveTarget>();
			workingLandMoveTargets = new List<MoveTarget>();
			TagCompound cmpt = (TagCompound)tag["lmt"];
			foreach (KeyValuePair<string, Tag> kvp in cmpt)
			{
				MoveTarget mt = new MoveTarget(this);
				mt.Deserialize(kvp.Value);
				landMoveTargets.Add(mt);
			}
			for (int i = 0; i < landMoveTargets.Count; i++)
			{
				if (i == 0)
					landMoveTargets[i].AddUnitLink(false);
				else
					landMoveTargets[i-1].AddTargetLink(landMoveTargets[i], false);
			}
		}
	}
	public override void ReadDataLate()
	{
		base.ReadDataLate();
	}
	/// <summary>
	/// Settings equal to their defaults are left out. State and altitude are always written, the
	/// route only when it is non-empty, and uncommitted working waypoints are never saved.
	/// </summary>
	public override TagCompound WriteData()
	{
		TagCompound tag = base.WriteData();
		if (!createLandFootprint) { tag.Add("CLF", new TagByte(0));	}
		if (!REQUEST_LAND_PACKS) { tag.Add("RLF", new TagByte(0));	}
		if (!CHECK_COVERED_LAND) { tag.Add("CCL", new TagByte(0));	}
		if (LAND_PACK_REQUEST_RATE != 15) { tag.Add("LPRR", new TagInt(LAND_PACK_REQUEST_RATE));	}
		if (COVERED_LAND_DAMAGE_AMT != 100.0f) { tag.Add("CLDA", new TagFloat(COVERED_LAND_DAMAGE_AMT));	}
		tag.Add("cs", new TagInt((int)currentLandUnitState));
		tag.Add("al", new TagFloat(altitude));
		if (landMoveTargets != null && landMoveTargets.Count > 0)
		{
			TagCompound c = new TagCompound();
			for (int i = 0; i < landMoveTargets.Count; i++)
			{
				c.Add(i.ToString(), landMoveTargets[i].Serialize());
			}
			tag["lmt"] = c;
		}
		return tag;
	}
}
