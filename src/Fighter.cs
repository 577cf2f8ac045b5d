/*
 * Carrier-launched fighter whose GameUpdate runs a state machine: it refuels from its owner
 * module's ammo while docked, fades in and rises, takes off along the owner's heading, patrols
 * random cells near the owner's particle centre while firing, flies back, lands in two stages and
 * lowers into the dock again. SetState sets up each state's counters and movement mode on entry.
 * AtDestination advances the states that end on arrival. The fighter destroys itself once its
 * owner module is gone. It saves its state through NBT tags, and the owner reference is restored
 * by UID in ReadDataLate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NBT.Tags;

public class Fighter : Projectile
{
	[NonSerialized]
	public FighterBaseModule ownerModule;
	
	[NonSerialized]
	public STATE currentState;
	
	private int risingCount;
	
	private const int RISING_TIME = 15;
	
	/// <summary>
	/// Distance along the owner's heading during take-off, running from -24 to 48.
	/// </summary>
	private float takeoffPosition;
	
	private float landingPosition;
	
	/// <summary>
	/// Grows by 0.05 per tick from 0.01.
	/// </summary>
	private float takeoffSpeed;
	
	private float landingSpeed;
	
	private int loweringCount;
	
	/// <summary>
	/// Grid cell the fighter patrols towards; -1 means no target.
	/// </summary>
	private int targetX;
	
	private int targetY;
	
	private Trail lastTrail;
	
	/// <summary>
	/// Ticks until the next shot is allowed.
	/// </summary>
	private int recharge;

	private float MOVE_SPEED = 4;
	private float baseScale = 2;
	private const int LOWERING_TIME = 15;
	/// <summary>
	/// Search radius in grid cells, extended by 5 when the command module has an amp gem.
	/// </summary>
	private int RANGE = 50;
	private int RECHARGE_TIME = 8;
	/// <summary>
	/// Energy spent on each shot; the fighter also needs at least this much to keep flying out.
	/// </summary>
	private float AMMO_USE = 1;
	
	public override void Awake()
	{
		MAX_ENERGY = 100f;
		realisticMovement = true;
		turnRate = 5f;
		thrustRate = 0.25f;
		moveSpeed = maxSpeed = 2.5f;
		drag = 0.9f;
		destinationTolerance = 3f;
		base.Awake();
		isBuilding = false;
		SetState(STATE.DOCKED_INSIDE);
	}
	
	public override void Start()
	{
		base.Start();
		// SetState in Awake hides the energy bar only if the renderer was enabled and the bar
		// already existed, so it is hidden again here.
		if (currentState == STATE.DOCKED_INSIDE) {
			energyBar.GetComponent<Renderer>().enabled = false;
		}
	}
	
	public override void GameUpdate()
	{
		if (dead) {
			return;
		}
		// A missing or dead owner module removes the fighter before any state logic runs.
		if (ownerModule == null || ownerModule.dead) {
			DestroyUnit(false);
			return;
		}
		base.GameUpdate();
		
		if (currentState == STATE.DOCKED_INSIDE) {
			if (energyStore < MAX_ENERGY) {
				if (ownerModule.ammo > 0) {
					// Takes at most 1 ammo per tick, capped by the room left. For example, energy
					// 99.6 and ammo 5 gives amount 1, which is capped to 0.4.
					float amount = ((ownerModule.ammo >= 1) ? 1f : ownerModule.ammo);
					if (amount > MAX_ENERGY - energyStore) {
						amount = MAX_ENERGY - energyStore;
					}
					energyStore += amount;
					ownerModule.ammo -= amount;
				} 
			} else if (ownerModule.weaponsTarget.x != float.MinValue && !ownerModule.overLand) {
				SetState(STATE.RISING);
			}
		} else if (currentState == STATE.RISING) {
			risingCount++;
			// p rises from 1/15 to 1 over 15 ticks, so alpha fades in and scale grows from 0.7 to
			// 1 times baseScale, ending at 2.
			float p = (float) risingCount / RISING_TIME;
			if (enemy)
				tkSprite.color = new Color(1f, 0.5f, 0.5f, p);
			else
				tkSprite.color = new Color(1f, 1f, 1f, p);
			float s = 0.7f + 0.3f * p;
			tkSprite.scale = new Vector3(s * baseScale, s * baseScale, 1f);
			// Converts the owner's z rotation from degrees to radians so the fighter can be placed
			// 24 units behind the owner along its heading.
			float angle = ownerModule.transform.eulerAngles.z * (float)Math.PI / 180f;
			float cos = Mathf.Cos(angle);
			float sin = Mathf.Sin(angle);
			transform.position = ownerModule.transform.position + new Vector3(-24f * cos, -24f * sin, -0.1f);
			transform.rotation = ownerModule.transform.rotation;
			if (risingCount >= RISING_TIME) {
				SetState(STATE.TAKING_OFF);
			}
		} else if (currentState == STATE.TAKING_OFF) {
			float angle = ownerModule.transform.eulerAngles.z * (float)Math.PI / 180f;
			float cos = Mathf.Cos(angle);
			float sin = Mathf.Sin(angle);
			transform.position = ownerModule.transform.position + new Vector3(takeoffPosition * cos, takeoffPosition * sin, -0.1f);
			transform.rotation = ownerModule.transform.rotation;
			// The fighter accelerates along the owner's heading. vel is set to match that motion
			// so it carries into FLYING_OUT once 48 is reached.
			takeoffPosition += takeoffSpeed;
			takeoffSpeed += 0.05f;
			vel = new Vector3(cos * takeoffSpeed, sin * takeoffSpeed, 0f);
			if (takeoffPosition >= 48f) {
				SetState(STATE.FLYING_OUT);
			}
		} else if (currentState == STATE.FLYING_OUT) {
			// With no target, re-entering FLYING_OUT runs FindTargetLocation; otherwise the
			// fighter heads to the centre of the target cell.
			if (targetX == -1)
				SetState(STATE.FLYING_OUT);
			else
				MoveToPixel(targetX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, targetY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);

			Fire();
			// The fighter turns back once it cannot afford a shot or the owner's target is
			// cleared.
			if (energyStore < AMMO_USE || ownerModule.weaponsTarget.x == float.MinValue) {
				SetState(STATE.FLYING_IN);
			}
		} else if (currentState == STATE.FLYING_IN) {
			float angle = ownerModule.transform.eulerAngles.z * (float)Math.PI / 180f;
			float cos = Mathf.Cos(angle);
			float sin = Mathf.Sin(angle);
			// The fighter heads to a point 96 units behind the owner and keeps firing on the way.
			// Arriving there switches to LANDING through AtDestination.
			MoveToPixel(ownerModule.transform.position.x + -96f * cos, ownerModule.transform.position.y + -96f * sin);
			Fire();
			// The fighter launches again mid-return if it still has shot energy and the owner has
			// a target.
			if (energyStore >= AMMO_USE) {
				if (ownerModule.weaponsTarget.x != float.MinValue) {
					SetState(STATE.FLYING_OUT);
				}
			}
		} else if (currentState == STATE.DIVERT_LANDING) {
		} else if (currentState == STATE.LANDING) {
			float angle = ownerModule.transform.eulerAngles.z * (float)Math.PI / 180f;
			float cos = Mathf.Cos(angle);
			float sin = Mathf.Sin(angle);
			// Arriving 24 units behind the owner switches to LANDING2 through AtDestination.
			MoveToPixel(ownerModule.transform.position.x + -24f * cos, ownerModule.transform.position.y + -24f * sin);
		} else if (currentState == STATE.LANDING2) {
			float angle = ownerModule.transform.eulerAngles.z * (float)Math.PI / 180f;
			float cos = Mathf.Cos(angle);
			float sin = Mathf.Sin(angle);
			// landingPosition starts at minus the distance to the owner and moves along the
			// owner's heading until it reaches +24.
			transform.position = ownerModule.transform.position + new Vector3(landingPosition * cos, landingPosition * sin, -0.1f);
			float angleSpan = Util.AngleSpan(transform.eulerAngles.z, ownerModule.transform.eulerAngles.z);
			float absSpan = ((angleSpan < 0f) ? (0f - angleSpan) : angleSpan);
			float maxTurn = 5f;
			// The fighter turns at most 5 degrees per tick towards the owner's heading and snaps
			// to it once within 5.
			if (absSpan <= maxTurn) {
				transform.eulerAngles = new Vector3(0f, 0f, ownerModule.transform.eulerAngles.z);
			} else if (angleSpan < 0f) {
				transform.Rotate(0f, 0f, 0f - maxTurn);
			} else {
				transform.Rotate(0f, 0f, maxTurn);
			}
			landingPosition += landingSpeed;
			// The speed slows by 0.05 per tick and stops slowing once it is at or below 1, so the
			// slide always finishes.
			if (landingSpeed > 1f) {
				landingSpeed -= 0.05f;
			}
			if (landingPosition >= 24f) {
				SetState(STATE.LOWERING);
			}
		} else if (currentState == STATE.LOWERING) {
			loweringCount--;
			// loweringCount counts down from 15, so alpha fades from 14/15 to 0 and scale shrinks
			// towards 0.7 of baseScale.
			float p2 = (float) loweringCount / LOWERING_TIME;
			if (enemy)
				tkSprite.color = new Color(1f, 0.5f, 0.5f, p2);
			else
				tkSprite.color = new Color(1f, 1f, 1f, p2);
			float s = 0.7f + 0.3f * p2;
			tkSprite.scale = new Vector3(s * baseScale, s * baseScale, 1f);
			float c7 = ownerModule.transform.eulerAngles.z * (float)Math.PI / 180f;
			float e5 = Mathf.Cos(c7);
			float f6 = Mathf.Sin(c7);
			transform.position = ownerModule.transform.position + new Vector3(24f * e5, 24f * f6, -0.1f);
			transform.rotation = ownerModule.transform.rotation;
			if (loweringCount <= 0) {
				SetState(STATE.DOCKED_INSIDE);
			}
		}

		if (thrusted) {
			if (GameSettings.trails) {
				// Passing lastTrail back extends the same trail stream. Clearing it while not
				// thrusting makes the next thrust start a new trail.
				lastTrail = (Trail)GameSpace.instance.trails.GetTrailAsStream(transform, lastTrail, 5f, 1);
			} else {
				lastTrail = null;
			}
		} else {
			lastTrail = null;
		}
	}

	/// <summary>
	/// Runs the entry setup for the new state; states without setup only change currentState.
	/// </summary>
	private void SetState(STATE state)
	{
		STATE previousState = currentState;
		currentState = state;
		if (state == STATE.DOCKED_INSIDE) {
			if (GetComponent<Renderer>().enabled) {
				GetComponent<Renderer>().enabled = false;
				if (energyBar != null) {
					energyBar.GetComponent<Renderer>().enabled = false;
				}
			}
		} else if (state == STATE.RISING) {
			if (!GetComponent<Renderer>().enabled) {
				GetComponent<Renderer>().enabled = true;
				energyBar.GetComponent<Renderer>().enabled = true;
			}
			risingCount = 0;
		} else if (state == STATE.TAKING_OFF) {
			takeoffPosition = -24f;
			takeoffSpeed = 0.01f;
		} else if (state == STATE.FLYING_OUT) {
			realisticMovement = true;
			FindTargetLocation();
		} else if (state == STATE.FLYING_IN) {
		} else if (state == STATE.DIVERT_LANDING) {
		} else if (state == STATE.LANDING) {
		} else if (state == STATE.LANDING2) {
			realisticMovement = false;
			CancelMove();
			Vector3 vector = ownerModule.transform.position - transform.position;
			// The slide starts at the current distance from the owner, measured as a negative
			// offset, and uses the last tick's displacement as its starting speed.
			landingPosition = 0f - Mathf.Sqrt(vector.x * vector.x + vector.y * vector.y);
			landingSpeed = (transform.position - lastPosition).magnitude;
		} else if (state == STATE.LOWERING) {
			loweringCount = LOWERING_TIME;
		}
	}

	public void DrainEnergy(float amt)
	{
		energyStore -= amt;
		// Energy never drops below 0.
		if (energyStore < 0f) {
			energyStore = 0f;
		}
	}

	public override void BuildComplete()
	{
		base.BuildComplete();
	}
	
	protected override void AtDestination()
	{
		base.AtDestination();
		// Each arrival while flying out picks a fresh random cell, so the fighter keeps patrolling
		// around the target area.
		if (currentState == STATE.FLYING_OUT) {
			FindTargetLocation();
		} else if (currentState == STATE.FLYING_IN) {
			SetState(STATE.LANDING);
		} else if (currentState == STATE.LANDING) {
			SetState(STATE.LANDING2);
		}
	}
		
	private bool FindTargetLocation()
	{
		float dx = 0f;
		float dy = 0f;
		// The target is the owner's particleCenter offset by its cell, plus a random offset from
		// -15 to 14 on each axis, because Unity's integer Random.Range excludes the maximum.
		targetX = (int)(ownerModule.particleCenter.x + ownerModule.cellX + dx) + 
			UnityEngine.Random.Range(-15, 15);
		targetY = (int)(ownerModule.particleCenter.y + ownerModule.cellY + dy) + 
			UnityEngine.Random.Range(-15, 15);
		return true;
	}

	private void Fire() {
		// Fire runs every tick in FLYING_OUT and FLYING_IN, so recharge counts down ticks.
		if (recharge > 0) {
			recharge--;
		}
		if (recharge <= 0 && energyStore >= AMMO_USE) {
			int R = RANGE;
			if (ownerModule.commandModule.IsAmpGemInstalled()) {
				R += 5;
			}

			// don't shoot if there's even one blue particle over player's land
			if (gameSpaceX >= 0 && gameSpaceY >= 0 && gameSpaceX < GameSpace.GRID_WIDTH && gameSpaceY < GameSpace.LARGEGRID_HEIGHT) {
				// Only the fighter's own cell in the virtual grid is checked; any entry of the
				// opposite side cancels the shot.
				List<ParticleBase> land = GameSpace.instance.particles.virtualParticleGrid[gameSpaceX + gameSpaceY * GameSpace.GRID_WIDTH];
				if (land.Count > 0) {
					foreach (ParticleBase pLand in land) {
						if (pLand.enemy == !enemy) {
							return;
						}
					}
				}
			}
			
			ParticleBase nearestEnemy = Ship.FindNearestEnemy(transform, R, !enemy, true, false);
			if (nearestEnemy != null) {
				// Cooldown is 8 ticks, or 6 with an amp gem.
				recharge = RECHARGE_TIME;
				if (ownerModule.commandModule.IsAmpGemInstalled()) {
					recharge -= 2;
				}
				energyStore -= AMMO_USE;
				// The shot spawns 6 units ahead of the fighter along its facing.
				Vector3 spawnPosition = new Vector3(transform.position.x + Mathf.Cos(transform.eulerAngles.z * (float)Math.PI / 180f) * 6f, transform.position.y + Mathf.Sin(transform.eulerAngles.z * (float)Math.PI / 180f) * 6f, transform.position.z);
				CannonShot cannonShot = CannonShot.GetCannonShot(spawnPosition, enemy);
				cannonShot.fromFighter = true;
				Vector2 targetPoint = cannonShot.Init(nearestEnemy);
				cannonShot.maxHealth = 1f;
				cannonShot.health = 1f;
				AudioController.Play("CannonShot");
			}
		}
	}
	
	/// <summary>
	/// Returns true when any particle matches the side and, if untargeted is set, nobody is
	/// targeting it yet.
	/// </summary>
	private static bool ContainsEnemyParticles(List<ParticleBase> particles, bool lookForEnemy, bool untargeted) {
		if (particles.Count == 0) {
			return false;
		} else if (particles.Count == 1) {
			return particles[0].enemy == lookForEnemy && (!untargeted || particles[0].targeting.Count < 1);
		} else {
			foreach (Particle p in particles)
			{
				if (p.enemy == lookForEnemy) {
					if (!untargeted || p.targeting.Count < 1) {
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Searches square rings of radius 1 to R-1 around the transform's grid cell, keeping only
	/// cells whose squared distance is at most R². It stops after the first ring that has a match
	/// and then returns the nearest matching particle in that cell. The centre cell itself is never
	/// checked. For example, with R=3, ring 2 includes corner (2,2) because 8 is at most 9.
	/// </summary>
	public static Particle FindNearestEnemy(Transform transform, int R, bool lookForEnemy, bool untargeted, float angleWedge) {
		const float MAX_DISTANCE = float.MaxValue;
		int ex = -1, ey = -1, edist = int.MaxValue, r2 = R * R;

		Vector2 wedge1 = Vector2.zero, wedge2 = Vector2.zero;
		int gridWidth = GameSpace.GRID_WIDTH, gridHeight = GameSpace.GRID_HEIGHT;

		List<ParticleBase>[] particleGrid = Particles.instance.particleGrid;
		int x = (int)((transform.localPosition.x) / GameSpace.GRID_SIZE);
		int y = (int)((transform.localPosition.y) / GameSpace.GRID_SIZE); 

		if (angleWedge != 0) {
			float wedgeAngle = transform.eulerAngles.z - angleWedge;
			wedge1 = new Vector2(x + Mathf.Cos(wedgeAngle), y + Mathf.Sin(wedgeAngle));
			wedgeAngle = transform.eulerAngles.z + angleWedge;
			wedge2 = new Vector2(x + Mathf.Cos(wedgeAngle), y + Mathf.Sin(wedgeAngle));
		}

		for (int radIndex = 1; radIndex < R; radIndex ++) {
			// Top and bottom rows of the ring, corners included; <= on edist lets a later cell at
			// equal distance replace an earlier one.
			for (int dx = x - radIndex; dx <= x + radIndex; dx ++) {
				if (dx >= 0 && dx < gridWidth) {
					
					int dy = y - radIndex;
					int dist = ((dx - x) * (dx - x)) + ((dy - y) * (dy - y));
					if (dist <= r2) {
						if (dy >= 0 && dy < gridHeight
						&& Util.IsPointInWedge(new Vector2(x, y), new Vector2(dx, dy), wedge1, wedge2)
						    && dist <= edist && ContainsEnemyParticles(particleGrid[dx + dy * gridWidth], lookForEnemy, untargeted)) {
							edist = dist;
							ex = dx;
							ey = dy;
						}
						dy = y + radIndex;
						if (dy >= 0 && dy < gridHeight 
						&& Util.IsPointInWedge(new Vector2(x, y), new Vector2(dx, dy), wedge1, wedge2)
						    && dist <= edist && ContainsEnemyParticles(particleGrid[dx + dy * gridWidth], lookForEnemy, untargeted)) {
							edist = dist;
							ex = dx;
							ey = dy;
						}
					}
				}
			}
			
			// Left and right columns, corners excluded because the row pass already covered them.
			for (int dy = y - radIndex + 1; dy <= y + radIndex - 1; dy++) {
				if (dy >= 0 && dy < gridHeight) {
					
					int dx = x - radIndex;
					int dist = ((dx - x) * (dx - x)) + ((dy - y) * (dy - y));
					if (dist <= r2) {
						if (dx >= 0 && dx < gridWidth 
						&& Util.IsPointInWedge(new Vector2(x, y), new Vector2(dx, dy), wedge1, wedge2)
						    && dist <= edist && ContainsEnemyParticles(particleGrid[dx + dy * gridWidth], lookForEnemy, untargeted)) {
							edist = dist;
							ex = dx;
							ey = dy;
						}
						dx = x + radIndex;
						if (dx >= 0 && dx < gridWidth 
						&& Util.IsPointInWedge(new Vector2(x, y), new Vector2(dx, dy), wedge1, wedge2)
						    && dist <= edist && ContainsEnemyParticles(particleGrid[dx + dy * gridWidth], lookForEnemy, untargeted)) {
							edist = dist;
							ex = dx;
							ey = dy;
						}
					}
				}
			}
			
			if (ex > -1) break;
		}
		
		if (ex > -1) {
			List<ParticleBase> particles = particleGrid[ex + ey * gridWidth];
			int count = particles.Count;
			// A single particle is returned directly, since ContainsEnemyParticles already matched
			// it.
			if (count == 1) {
				return particles[0] as Particle;
			} else {
				Particle ep = null;
				float dist = MAX_DISTANCE;
				for (int i = 0; i < count; i ++) {
					Particle p = particles[i] as Particle;
					if (p.enemy != lookForEnemy) {
						continue;
					}
					float dx = p.position.x - transform.position.x;
					float dy = p.position.y - transform.position.y;
					float pdist = (dx * dx) + (dy * dy);
					if (pdist < dist) {
						dist = pdist;
						ep = p;
					}
				}
				return ep;
			}
		}
		
		return null;
	}
	
	public override void DestroyUnit(bool editMode = false) {
		DestroyProjectile();
		base.DestroyUnit(editMode);
	}

	public override string GetDataName() {
		return "Fighter";
	}

	public override void ReadData(NBT.Tags.Tag tag) {
		base.ReadData(tag);

		// Reads back every key WriteData writes; sS is optional and defaults to (2, 2, 1),
		// matching baseScale.
		currentState = (STATE)(int)tag["C"];
		risingCount = (int)tag["R"];
		takeoffPosition = (float)tag["TP"];
		landingPosition = (float)tag["LP"];
		takeoffSpeed = (float)tag["TS"];
		landingSpeed = (float)tag["LS"];
		loweringCount = (int)tag["LC"];
		targetX = (int)tag["X"];
		targetY = (int)tag["Y"];

		Color c = new Color((float)tag["sR"], (float)tag["sG"], (float)tag["sB"], (float)tag["sA"]);
		tkSprite.color = c;
		if (((TagCompound)tag).Contains("sS"))
			tkSprite.scale = (Vector3)tag["sS"];
		else
			tkSprite.scale = new Vector3(2f, 2f, 1f);

		GetComponent<Renderer>().enabled = (byte)tag["E"] != 0;

		// The tag is kept so ReadDataLate can look up the owner by UID; a missing owner removes
		// the fighter in edit mode.
		lateData = tag;
	}

	public override void ReadDataLate() {
		base.ReadDataLate();

		ownerModule = (FighterBaseModule)GameSpace.instance.GetModuleByUID((int)lateData["O"]);
		if (ownerModule == null) {
			DestroyUnit(true);
		}

		lateData = null;
	}
	
	public override TagCompound WriteData() {
		TagCompound compound = base.WriteData();
		compound.Add("C", new TagInt((int)currentState));
		// ownerModule must be set here because its UID is read.
		compound.Add("O", new TagInt((int)ownerModule.UID));
		compound.Add("R", new TagInt(risingCount));
		compound.Add("TP", new TagFloat(takeoffPosition));
		compound.Add("LP", new TagFloat(landingPosition));
		compound.Add("TS", new TagFloat(takeoffSpeed));
		compound.Add("LS", new TagFloat(landingSpeed));
		compound.Add("LC", new TagInt(loweringCount));
		compound.Add("X", new TagInt(targetX));
		compound.Add("Y", new TagInt(targetY));

		compound.Add("sR", new TagFloat(tkSprite.color.r));
		compound.Add("sG", new TagFloat(tkSprite.color.g));
		compound.Add("sB", new TagFloat(tkSprite.color.b));
		compound.Add("sA", new TagFloat(tkSprite.color.a));
		compound.Add("sS", new TagVector3(tkSprite.scale));
		
		compound.Add("E", new TagByte(GetComponent<Renderer>().enabled ? (byte)1 : (byte)0));

		return compound;
	}
	
	/// <summary>
	/// Saved as its int value under key C, so reordering or inserting members changes how existing
	/// saves load.
	/// </summary>
	public enum STATE
	{
		DOCKED_INSIDE,
		RISING,
		TAKING_OFF,
		FLYING_OUT,
		FLYING_IN,
		DIVERT_LANDING,
		LANDING,
		LANDING2,
		LOWERING
	}
}
