/*
 * A pooled object that moves in a straight line toward a headquarters ship. While alive, it adds
 * its unit heading to the blue module force vector field cell it occupies. GetPhasic takes one
 * from the pool, and Init registers it in GameSpace.phasics. GameUpdate moves it PACKET_SPEED per
 * call and counts it in GameSpace.phasic on arrival. DestroyPhasic withdraws its field
 * contribution, hides it and returns it to the pool, while loading uses GetPhasicForLoad followed
 * by ReadData, which calls Init.
 */
using System.Collections.Generic;
using UnityEngine;

public class Phasic : Poolable {

	[System.NonSerialized]
	public float PACKET_SPEED = 1.25f;
	[System.NonSerialized]
	public bool destroyed;

	/// <summary>
	/// Cell holding this object's field contribution, -1 when none; deployedDeltaX/Y keep the
	/// vector added there so exactly that can be subtracted later.
	/// </summary>
	int deployedFieldX = -1, deployedFieldY = -1;
	/// <summary>
	/// Unit heading of the current update, left at zero when it did not move.
	/// </summary>
	float moveDeltaX, moveDeltaY;
	float deployedDeltaX, deployedDeltaY;

	/// <summary>
	/// Cell index by truncation toward zero, e.g. x 37.5 with grid size 10 gives cell 3.
	/// </summary>
	public int gameSpaceX {
		get {
			return (int)(transform.position.x / GameSpace.GRID_SIZE);
		}
	}

	public int gameSpaceY {
		get {
			return (int)(transform.position.y / GameSpace.GRID_SIZE);
		}
	}
	
	public static Phasic GetPhasicForLoad() {
		Phasic result = GameSpace.instance.phasicPool.GetObject(Vector3.zero, false) as Phasic;
		return result;
	}

	public static Phasic GetPhasic() {

		Phasic result = null;
		result = GameSpace.instance.phasicPool.GetObject(Vector3.zero, false) as Phasic;

		if(result != null) {
			result.Init ();
		}

		return result;
	}

	public virtual void Awake() {
	}

	// Use this for initialization
	void Start () {
	
	}
	
	void Reset() {
		GetComponent<Renderer>().enabled = true;

		destroyed = false;
	}
	
	public void Init() {
		Reset ();
		
		GameSpace.instance.phasics.Add(this);
	}
	
	void ReachGoal() {
		GameSpace.instance.phasic++;
		DestroyPhasic();
	}
	
	public void DestroyPhasic() {
		
		// The destroyed flag makes repeat calls no-ops, so the contribution is subtracted and the
		// object pooled at most once per use.
		if(!destroyed) {
			destroyed = true;

			if(deployedFieldX != -1) {
				SetFieldCell ((int)deployedFieldX, (int)deployedFieldY, deployedDeltaX, deployedDeltaY, false);
				deployedDeltaX = -1;
				deployedDeltaY = -1;
				deployedDeltaX = 0;
				deployedDeltaY = 0;
			}
			
			GetComponent<Renderer>().enabled = false;
			GameSpace.instance.phasicPool.PoolObject(this);
			
			GameSpace.instance.phasics.Remove(this);
		}
	}

	public void GameUpdate() {

		moveDeltaX = 0;
		moveDeltaY = 0;

		CommandModule nearestHQ = null;

		// Targets the first headquarters ship the set enumerates, not the closest one; with none
		// left the phasic is destroyed.
		if(GameSpace.instance.headquartersShips.Count > 0) {
			foreach(CommandModule commandModule in GameSpace.instance.headquartersShips){
				nearestHQ = commandModule;
				break;
			}
		}
		
		if(nearestHQ != null) {
			float sx = transform.position.x, sy = transform.position.y;
			float tx = nearestHQ.transform.position.x, ty = nearestHQ.transform.position.y;
			float dirx = tx - sx, diry = ty - sy;
			
			float dist = Mathf.Sqrt (dirx * dirx + diry * diry);
			
			// Arrives when closer than one step, so it never overshoots the target.
			if(dist < PACKET_SPEED) {
				ReachGoal();
			} else {
				// Heading from atan2: an offset of (3, 4) gives (0.6, 0.8), a step of 0.75 and 1.0
				// at speed 1.25.
				float angle = Mathf.Atan2 (diry, dirx);
				moveDeltaX = Mathf.Cos (angle);
				moveDeltaY = Mathf.Sin (angle);
				transform.position = new Vector3(transform.position.x + moveDeltaX * PACKET_SPEED,
				                                 transform.position.y + moveDeltaY * PACKET_SPEED,
				                                 transform.position.z);
			}
		} else {
			DestroyPhasic();
		}

		UpdateFields();
	}

	/// <summary>
	/// Acts only when the cell changes: it subtracts the stored vector from the old cell, then adds
	/// the current heading to the new one.
	/// </summary>
	void UpdateFields() {
		int x = gameSpaceX, y = gameSpaceY;

		// is on a cell different than the one it was deployed in last
		if(deployedFieldX != x || deployedFieldY != y) {

			// remove from old cell
			if(deployedFieldX != -1) {
				SetFieldCell ((int)deployedFieldX, (int)deployedFieldY, deployedDeltaX, deployedDeltaY, false);

				deployedDeltaX = -1;
				deployedDeltaY = -1;
				deployedDeltaX = 0;
				deployedDeltaY = 0;
			}
			
			// add to new cell
			if(SetFieldCell (x, y, moveDeltaX, moveDeltaY, true)) {
				deployedFieldX = x;
				deployedFieldY = y;
				deployedDeltaX = moveDeltaX;
				deployedDeltaY = moveDeltaY;
			}
		}
	}

	/// <summary>
	/// Returns false for cells outside the grid without touching the field. The field is a flat
	/// row-major array, so cell (3, 2) is index 3 + 2 * GRID_MODULEGRIDWIDTH.
	/// </summary>
	bool SetFieldCell(int i, int j, float deltaX, float deltaY, bool deploy) {

		if(i < 0 || j < 0 || i >= GameSpace.GRID_MODULEGRIDWIDTH || j >= GameSpace.GRID_MODULEGRIDHEIGHT) {
			return false;
		}

		Vector3 vec = new Vector3 (deltaX, deltaY, 0);
		Vector3 a = GameSpace.instance.fields.blueModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH];
		if(deploy) {
			a += vec;
		} else {
			a -= vec;
		}
		// Components within 1e-5 of zero snap to exactly zero so repeated add and subtract leaves
		// no float residue in emptied cells.
		if(a.x > -1e-05 && a.x < 1e-05) {
			if(a.y > -1e-05 && a.y < 1e-05) {
				a = Vector3.zero;
			} else {
				a = new Vector3 (0, a.y, 0);
			}
		} else if(a.y > -1e-05 && a.y < 1e-05) {
			a = new Vector3 (a.x, 0, 0);
		}

		GameSpace.instance.fields.blueModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH] = a;
		
		return true;
	}

	/// <summary>
	/// Registers the object through Init, then restores the position saved under key p if present.
	/// </summary>
	public virtual void ReadData (NBT.Tags.Tag tag) {
		Init ();
		
		if ((tag as NBT.Tags.TagCompound).Contains ("p"))
			transform.position = (Vector3)tag ["p"];
	}
	
	/// <summary>
	/// Saves only the position, under the key p that ReadData reads back.
	/// </summary>
	public virtual NBT.Tags.TagCompound WriteData () {
		NBT.Tags.TagCompound result = new NBT.Tags.TagCompound ();
		
		result ["p"] = new NBT.Tags.TagVector3 (transform.position);
		
		return result;
	}
}
