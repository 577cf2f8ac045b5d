using UnityEngine;
using System.Collections.Generic;

/*
 * A VirtualParticle is a bundle of attributes that allows a "virtual" object (commanding bridge, shield generator, etc) to
 * exist inside the Particles physics system, without being a particle use ParticleBase as a reference type to its
 * telegraph functionality
 */
public class VirtualParticle : ParticleBase {
	public Particles owner;
	public CommandModule commandModule; // can be null
	public bool collideWithOtherShipVirtualParticles; // should we collide with other enemy/friend virtual particles when we move

	// if this callback is set, it will be called when a particle or emergent interacts with our particle, and
	// return the amount of damage they should have -- you can then specify your own handler for the virtual
	// particle damage.
	public delegate float HitCallback(VirtualParticle vp, float damageAmt);
	private HitCallback callback;

	// this is just here so that the creator can assign it something to hold on to, it really doesn't have any physics value in this class
	public object holder;

	/// <summary>
	/// -9999 means "not in any cell": never placed, off the grid, or just removed, so nothing is
	/// taken out of the grid for it.
	/// </summary>
	private int lastGridCell = -9999;

	private int lastLargeGridCell = -9999;

	/// <summary>
	/// enemy is set here first; the Init below only overwrites it when a CommandModule is given,
	/// and null is passed.
	/// </summary>
	public void Init(Particles owner, bool enemy, Vector3 position, HitCallback callback) {
		this.enemy = enemy;
		Init(owner, null, position, callback);
	}

	public void Init(Particles owner, CommandModule cm, Vector3 position, HitCallback callback) {
		// the UID entry stays until DestroyVirtualParticle removes it.
		UID = GameSpace.instance.particles.GetNextGUID();
		GameSpace.instance.particleUIDTable[UID] = this;

		this.owner = owner;
		this.callback = callback;
		commandModule = cm;
		if (commandModule != null) {
			enemy = commandModule.enemy;
		}

		SetPosition(position);
		// SetPosition copied the previous position into lastPosition, so it is set again here to
		// give a new particle zero displacement.
		lastPosition = position;
	}

	/*
	Switches the particle to the other team and moves it into that team's grid counts.
	*/
	public void SetEnemyState(bool val) {
		// the old cells must be left while enemy still has its old value, since the large grid
		// keeps a separate count per team; UpdateGrid then adds it under the new team.
		if (enemy != val) {
			//remove from current gridcell
			if (lastGridCell != -9999) {
				owner.virtualParticleGrid[lastGridCell].Remove(this);
				lastGridCell = -9999;
			}

			if (lastLargeGridCell != -9999) {
				if (enemy) {
					int n = owner.enemyVirtualParticleLargeGrid[lastLargeGridCell];
					n--;
					// a count is clamped at zero and the event logged rather than allowed to go
					// negative.
					if (n < 0) {
						n = 0;
						Debug.Log("Negative enemyVirtualParticleLargeGrid["+ lastLargeGridCell+ "] =" + n);
					}
					owner.enemyVirtualParticleLargeGrid[lastLargeGridCell] = n;
				} else {
					int n = owner.virtualParticleLargeGrid[lastLargeGridCell];
					n--;
					if (n < 0) {
						n = 0;
						Debug.Log("Negative virtualParticleLargeGrid[" + lastLargeGridCell + "] =" + n);
					}
					owner.virtualParticleLargeGrid[lastLargeGridCell] = n;
				}
				lastLargeGridCell = -9999;
			}
			enemy = val;

			//update it
			UpdateGrid();
		}
	}

	//join callback to interface
	public override void Damage(float amt) {
		// the callback fires only on a hit that leaves health at zero or below, with that hit's
		// amount, and its return value is unused here; health stays 0, so every later hit fires it
		// again.
		health -= amt;
		if (health <= 0) {
			health = 0;
			if (callback != null) {
				callback(this, amt);
			}
		}
	}

	public void SetPosition(Vector3 position) {
		lastPosition = this.position;
		this.position = position;
		// grid membership is updated before the structure and hull checks below.
		UpdateGrid();
		
		// the int cast truncates toward zero, so positions between -GRID_SIZE and 0 land in column
		// or row 0.
		int gx = (int)(position.x / GameSpace.GRID_SIZE);
		int gy = (int)(position.y / GameSpace.GRID_SIZE);

		if (enemy) {
			// enemy particles test blueStruc, others redStruc; while the value is above 1000, each
			// call costs that cell and this particle 1 damage.
			int recStruc = GameSpace.instance.blueStruc.GetStruc(gx, gy);
			if (recStruc > 1000) {
				GameSpace.instance.blueStruc.DamageStruc(gx, gy, 1.0f);
				Damage(1.0f);
			}
		} else {
			int recStruc = GameSpace.instance.redStruc.GetStruc(gx, gy);
			if (recStruc > 1000) {
				GameSpace.instance.redStruc.DamageStruc(gx, gy, 1.0f);
				Damage(1.0f);
			}
		}

		if (collideWithOtherShipVirtualParticles) {
			if (gx >= 0 && gy >= 0 && gx < GameSpace.GRID_WIDTH && gy < GameSpace.GRID_HEIGHT) {
				List<ParticleBase> otherShips = owner.virtualParticleGrid[gx + gy * GameSpace.GRID_WIDTH];
				if (otherShips != null && otherShips.Count > 0) {
					// iterate a copy, since Damage can run callbacks that change this cell's list.
					ParticleBase[] rbc = otherShips.ToArray();
					for (int i = 0;i < rbc.Length;i++) {
						// only opposite-team particles held by a HullSection trade damage.
						if (rbc[i] is VirtualParticle && (rbc[i] as VirtualParticle).enemy != this.enemy && (rbc[i] as VirtualParticle).holder is HullSection) {
							// each side takes the other's health: with this at 5 and the other at
							// 3, the other takes 5 (to 0) and this takes 3 (to 2).
							float temp = (rbc[i] as VirtualParticle).health;
							rbc[i].Damage(this.health);
							this.Damage(temp);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// keeps fine-grid list membership and this team's large-grid count in step with position; dead
	/// particles are never added back.
	/// </summary>
	private void UpdateGrid() {
		if (dead) {
			return;
		}

		int gx = (int)(position.x / GameSpace.GRID_SIZE);
		int gy = (int)(position.y / GameSpace.GRID_SIZE);
		int lx = (int)(position.x / GameSpace.LARGEGRID_SIZE);
		int ly = (int)(position.y / GameSpace.LARGEGRID_SIZE);
		// for gx 3, gy 2 the index is 3 + 2 * GRID_WIDTH; it is used only after the range check.
		int gc = gx + gy * GameSpace.GRID_WIDTH;
		int lc = lx + ly * GameSpace.LARGEGRID_WIDTH;
		
		if (gc != lastGridCell) {
			if (lastGridCell != -9999) {
				owner.virtualParticleGrid[lastGridCell].Remove(this);
			}

			if (gx >= 0 && gx < GameSpace.GRID_WIDTH && gy >= 0 && gy < GameSpace.GRID_HEIGHT) {
				owner.virtualParticleGrid[gc].Add(this);
				lastGridCell = gc;
			} else {
				lastGridCell = -9999;
			}
		}

		if (lc != lastLargeGridCell) {
			if (lastLargeGridCell != -9999) {
				if (enemy) {
					int n = owner.enemyVirtualParticleLargeGrid[lastLargeGridCell];
					n--;
					if (n < 0) {
						n = 0;
						Debug.Log("Negative enemyVirtualParticleLargeGrid["+ lastLargeGridCell+ "] =" + n);
					}
					owner.enemyVirtualParticleLargeGrid[lastLargeGridCell] = n;
				} else {
					int n = owner.virtualParticleLargeGrid[lastLargeGridCell];
					n--;
					if (n < 0) {
						n = 0;
						Debug.Log("Negative virtualParticleLargeGrid[" + lastLargeGridCell + "] =" + n);
					}
					owner.virtualParticleLargeGrid[lastLargeGridCell] = n;
				}
			}

			if (lx >= 0 && lx < GameSpace.LARGEGRID_WIDTH && ly >= 0 && ly < GameSpace.LARGEGRID_HEIGHT) {
				if (enemy) {
					owner.enemyVirtualParticleLargeGrid[lc] ++;
				} else {
					owner.virtualParticleLargeGrid[lc] ++;
				}
				
				lastLargeGridCell = lc;
			} else {
				lastLargeGridCell = -9999;
			}
		}
	}

	public void HitByParticle(Particle p) {
		if (callback != null) {
			// the callback gets the particle's health and returns the damage to deal back; a
			// return of at least that health destroys it, so health 4 with 6 returned is
			// destroyed, while 1 returned leaves 3. With no callback the particle is always
			// destroyed.
			float d = callback(this, p.health);
		
			if (p.health <= d) {
				p.MarkDestroyParticle();
			} else {
				p.Damage(d);
			}
		} else {
			p.MarkDestroyParticle();
		}
	}

	public void HitByEmergent(Emergent e) {
		if (callback != null) {
			// without a callback the emergent takes no damage.
			float amt = callback(this, e.virtualPart.health);
			e.virtualPart.Damage(amt);
		}
	}

	/// <summary>
	/// returns 0 when there is no callback.
	/// </summary>
	public float HitByWeapon(float damageAmt) {
		if (callback != null) {
			float amt = callback(this, damageAmt);
			return amt;
		}
		return 0;
	}

	public void DestroyVirtualParticle() {
		// repeated calls do nothing; dead also stops UpdateGrid from adding it back.
		if (dead) {
			return;
		}
		dead = true;
		
		if (lastGridCell != -9999) {
			owner.virtualParticleGrid[lastGridCell].Remove(this);
		}

		if (lastLargeGridCell != -9999) {
			if (enemy) {
				int n = owner.enemyVirtualParticleLargeGrid[lastLargeGridCell];
				n--;
				if (n < 0) {
					n = 0;
					Debug.Log("Negative enemyVirtualParticleLargeGrid["+ lastLargeGridCell+ "] =" + n);
				}
				owner.enemyVirtualParticleLargeGrid[lastLargeGridCell] = n;
			} else {
				int n = owner.virtualParticleLargeGrid[lastLargeGridCell];
				n--;
				if (n < 0) {
					n = 0;
					Debug.Log("Negative virtualParticleLargeGrid[" + lastLargeGridCell + "] =" + n);
				}
				owner.virtualParticleLargeGrid[lastLargeGridCell] = n;
			}
			lastLargeGridCell = -9999;
		}
		owner.virtualParticles.Remove(this);
		GameSpace.instance.particleUIDTable.Remove(UID);
	}

}
