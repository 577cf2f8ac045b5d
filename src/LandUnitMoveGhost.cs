/*
 * Shows a translucent marker for a land unit's move target, tinted by whether its grid cell is
 * legal, and keeps per-cell counts in the shared GameSpace footprint array. Update recolors only
 * on change. DeployFootprint remembers the cell it added to, so a later withdrawal or DestroyGhost
 * subtracts from those same cells even after the ghost moves.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;

public class LandUnitMoveGhost : MonoBehaviour {
	tk2dSprite sprite;
	[NonSerialized]
	public LandUnitManager ownerLUM;
	[NonSerialized]
	public int WIDTH = 3;
	[NonSerialized]
	public int HEIGHT = 3;

	/// <summary>
	/// Setting this swaps between the two sprite names, using the sprite fetched in Awake.
	/// </summary>
	public bool transmute {
		get { return _transmute; }
		set {
			_transmute = value;
			sprite.SetSprite (_transmute ? transmuteSprite : normalSprite);
		}
	}

	[NonSerialized]
	public bool waypoint;
	[NonSerialized]
	public bool temp;
	public string normalSprite;
	public string transmuteSprite;

	/// <summary>
	/// The int cast truncates, so with a GRID_SIZE of 10 an x of 37.5 gives cell 3.
	/// </summary>
	public int cellX { get { return (int)(transform.position.x / GameSpace.GRID_SIZE); } }
	public int cellY { get { return (int)(transform.position.y / GameSpace.GRID_SIZE); } }
	
	void Awake()
	{
		sprite = GetComponent<tk2dSprite> ();
	}

	public bool IsLegal(bool waypoint) {
		int gsx = (int)(transform.position.x / GameSpace.GRID_SIZE);
		int gsy = (int)(transform.position.y / GameSpace.GRID_SIZE);
		// Sends the cell, the size, the currently deployed footprint cell and the half-size offset
		// (1,1 for 3x3) to the manager's static check.
		return LandUnitManager.IsLegalPosition (ownerLUM, gsx, gsy, WIDTH, HEIGHT, waypoint, deployedPosition, new Vector2(WIDTH/2, HEIGHT/2));
	}

	Vector3 lastPosition;
	[NonSerialized]
	public bool forceUpdate;
	[NonSerialized]
	public bool lastWaypointKey;
	bool _transmute;

	void Update () {
		// The tint is recomputed only when forced, when the ghost moved, or when the waypoint key
		// flipped, so an idle ghost skips the legality check each frame.
		if (forceUpdate || transform.position != lastPosition ||
			lastWaypointKey != GameSpace.instance.gameControls.waypointKeyDown) {
			forceUpdate = false;
			lastPosition = transform.position;
			lastWaypointKey = GameSpace.instance.gameControls.waypointKeyDown;
			UpdatePosition ();
		}
	}

	public void SetPosition(Vector3 pos) {
		transform.position = pos;
	}

	void UpdatePosition() {
		bool waypointState = this.waypoint;
		if (temp) {
			// we are a temporary position from a waypoint plan assign, use the current waypoint key state
			waypointState = GameSpace.instance.gameControls.waypointKeyDown;
		}
		// Half-alpha tint: yellow for a legal waypoint, green for a legal move, red when illegal.
		if (IsLegal (waypointState)) {
			int gsx = (int)(transform.position.x / GameSpace.GRID_SIZE);
			int gsy = (int)(transform.position.y / GameSpace.GRID_SIZE);
			if (waypointState) {
				sprite.color = new Color (1f, 1f, 0f, 0.5f);
			}
			else {
				sprite.color = new Color (0f, 1f, 0f, 0.5f);
			}
		}
		else {
			sprite.color = new Color (1f, 0f, 0f, 0.5f);
		}
	}

	/// <summary>
	/// Withdraws the footprint first so the shared counts keep no cells of a destroyed ghost.
	/// </summary>
	public void DestroyGhost() {
		DeployFootprint (false);
		Destroy (this.gameObject);
	}

	/// <summary>
	/// float.MinValue in x marks that no footprint is deployed, since any real cell is larger.
	/// </summary>
	Vector2 deployedPosition = new Vector2 (float.MinValue, float.MinValue);

	public Vector2 GetDeployedFootprintPosition() {
		return deployedPosition;
	}

	public void DeployFootprint(bool deploy) {
		int gsx = (int)(transform.position.x / GameSpace.GRID_SIZE);
		int gsy = (int)(transform.position.y / GameSpace.GRID_SIZE);
		// Withdrawing with nothing deployed does nothing, and withdrawing uses the stored cell
		// rather than the current one.
		if (!deploy && (deployedPosition.x == float.MinValue)) {
			return;
		}
		if (deploy) {
			DeployFootprint (deploy, gsx, gsy);
		}
		else {
			DeployFootprint (deploy, (int)deployedPosition.x, (int)deployedPosition.y);
		}
	}

	void DeployFootprint(bool deploy, int gsx, int gsy) {
		// Redeploying removes the old footprint first, so a ghost adds at most one footprint to
		// the counts.
		if (deploy && (deployedPosition.x > float.MinValue)) {
			DeployFootprint (false);
		}
		if (!deploy && (deployedPosition.x == float.MinValue)) {
			return;
		}
		if (deploy) {
			deployedPosition = new Vector2 (gsx, gsy);
		}
		else {
			deployedPosition = new Vector2 (float.MinValue, float.MinValue);
		}
		int HWIDTH = WIDTH / 2;
		int HHEIGHT = HEIGHT / 2;
		// Covers cells within half-size of the center: gsx 5, gsy 7 at 3x3 gives x 4..6 and y
		// 6..8. An even size spans one extra cell, so width 4 gives 5 columns.
		for (int y = gsy - HHEIGHT; y <= gsy + HHEIGHT; y++) {
			for (int x = gsx - HWIDTH; x <= gsx + HWIDTH; x++) {
				// Off-grid cells are skipped, and the array is row-major with index x + y *
				// GRID_WIDTH.
				if ((x >= 0) && (y >= 0) &&
				    (x < GameSpace.GRID_WIDTH) && (y < GameSpace.GRID_HEIGHT)) {
					if (deploy) {
						GameSpace.instance.unitFootprintCounts [x + (y * GameSpace.GRID_WIDTH)]++;
					}
					else {
						int old = GameSpace.instance.unitFootprintCounts [x + (y * GameSpace.GRID_WIDTH)];
						// The decrement stops at zero, so counts never go negative.
						if (old > 0) {
							old--;
						}
						GameSpace.instance.unitFootprintCounts [x + (y * GameSpace.GRID_WIDTH)] = old;
					}
				}
			}
		}
	}
}
