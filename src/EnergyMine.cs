/*
 * Runs a mine unit that is bound to one energy source on the same grid cell. Each game update it
 * adds energy to the player or enemy pool, resizes its pack-connection range, and creates or
 * removes its attached guns and a ring of structures according to upgrade levels. Awake registers
 * the mine and creates its PackSource. Start, or ReadDataLate after a load, attaches the mine to a
 * free live source, and the mine destroys itself if none is found or if the source dies. Nested
 * upgrade slots take packs until builtAmt reaches buildCost, and the three save methods carry
 * slots, gun UIDs and deployed-ring state across saves.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnergyMine : UnitManager
{
	public enum UPGRADE_TYPE
	{
		NONE = 0,
		RANGE = 1,
		AMP = 2,
		PHALANX = 3
	}

	/// <summary>
	/// A pack receiver for one upgrade on the mine. Its position, death, side and UID all come from
	/// the owning mine, so it only lives as long as that mine does; slotNumber indexes
	/// upgradeSlotImages and must stay in range.
	/// </summary>
	public class UpgradeSlot : PackReceiver
	{

		public UPGRADE_TYPE upgradeType;
		public int builtAmt = 0;
		public int buildCost = 0;
		public EnergyMine energyMine = null;
		public int slotNumber;

		public UpgradeSlot(EnergyMine em)
		{
			energyMine = em;

		}

		public bool IsBuilt()
		{
			// A slot whose buildCost is 0, such as the NONE type, counts as built from the start.
			return (builtAmt >= buildCost);
		}
		
		public void DestroyUpgradeSlot()
		{
			DestroyModule();
		}

		/// <summary>
		/// Asks for one more pack only while the slot is unbuilt. Each accepted request grows
		/// packRequestSize by one, and the delay throttles the next request; it returns false when
		/// base refuses or the slot is complete.
		/// </summary>
		public override bool RequestPack()
		{
			if (!base.RequestPack()) return false;

			if (!IsBuilt())
			{
				packRequestSize++;
				packRequestTime = GameSpace.instance.updateCount;
				packRequestDelay = PACK_REQUEST_RATE;
				return true;
			}

			return false;
		}
		
		public override object GetOwner()
		{
			return this;
		} 
		
		public override void ApplyPack(Pack p)
		{
			builtAmt++;
		}
		
		public override Vector3 GetPosition()
		{
			return energyMine.upgradeSlotImages[slotNumber].transform.position;
		} 
		
		public override bool IsDead()
		{
			return energyMine.dead;
		} 

		public override bool IsEnemy()
		{
			return energyMine.enemy;
		}
		
		public override int GetUID()
		{
			return energyMine.UID;
		}
		
		public override bool OwnerIsUnitManager()
		{
			return true;
		}
		
		public void ReadData(NBT.Tags.Tag data)
		{
			upgradeType = (UPGRADE_TYPE) ((int) data ["u"]);
			builtAmt = (int) data ["b"];
			buildCost = (int) data ["c"];
			slotNumber = (int) data["s"];
		}
		
		public NBT.Tags.Tag WriteData()
		{
			NBT.Tags.TagCompound tag = new NBT.Tags.TagCompound ();
			tag ["u"] = new NBT.Tags.TagInt ((int) upgradeType);
			tag ["b"] = new NBT.Tags.TagInt (builtAmt);
			tag ["c"] = new NBT.Tags.TagInt (buildCost);
			tag ["s"] = new NBT.Tags.TagInt (slotNumber);
			return tag;
		}

	}


	public tk2dSprite[] upgradeSlotImages;
	public GameObject ampGem;					// reference to the secret production amplifier on the bottom 
	public GameObject dots;
	[System.NonSerialized]
	public PhalanxGun phalanxGun = null;
	private DischargeGun dischargeGun = null;

	/// <summary>
	/// Indexed by (int)UPGRADE_TYPE: NONE costs 0, RANGE and AMP cost 50, and PHALANX costs 75. A
	/// new enum value needs a matching entry here, or indexing throws.
	/// </summary>
	private int[] upgradeCost = new int[] {0, 50, 50, 75};

	// time bonus constants
	private float TIME_BONUS_RATE = 0.00027777778f;
	private float MAX_TIME_BONUS = 3.0f;

	[System.NonSerialized]
	public EnergySource energySource = null;
	public GameObject structureGrid;
	public GameObject rangeIndicator;

	public int phalanxCount = 0;
	private int phalanxRange = 40;

	/// <summary>
	/// Filled only through AddToStructures and RemoveFromStructures; the HashSet ignores duplicate
	/// adds.
	/// </summary>
	private HashSet <StructureManager> structures = new HashSet<StructureManager>(); 		// list of structures connected to this mine

	public  List <UpgradeSlot> upgradeSlots = new List<UpgradeSlot> ();	// array of upgrade slots

	[System.NonSerialized]
	public Vector2 particleCenter = new Vector2 (float.MaxValue, float.MaxValue);
	private int builtUpdateCount = 0;
	private int lastUpgradeLevel = 0;

	/// <summary>
	/// Records where the last structure ring was placed, how large it was and which side it was
	/// for, so the same ring can be removed later even if the mine's position or side has changed;
	/// these values are saved and loaded.
	/// </summary>
	private int deployedStrucRange = 0;
	private int deployedStrucX = 0;
	private int deployedStrucY = 0;
	private bool deployedStrucEnemy = false;

	private int MAX_HEALTH = 10;

	/// <summary>
	/// Setting the side also sets selectability, the sprite, and the range disk colour (red for
	/// enemy, cyan for player) and its z depth (1 for enemy, 0 for player); rangeIndicator must be
	/// assigned before any set.
	/// </summary>
	public override bool enemy 
	{ 
		get
		{
			return base.enemy;
		}
		set
		{
			base.enemy = value;

			selectable = !enemy;

			if (enemy)
			{
				GetComponent <tk2dSprite> ().SetSprite ("EnemyEnergyMine");
				rangeIndicator.GetComponent <Disk>().innerColor = new Color (1.0f, 0.0f, 0.0f);
				rangeIndicator.GetComponent <Disk>().outerColor = new Color (1.0f, 0.0f, 0.0f);
				rangeIndicator.GetComponent <Disk>().RenderDisk ();
				rangeIndicator.transform.position = new Vector3(rangeIndicator.transform.position.x, rangeIndicator.transform.position.y ,1);
			}
			else
			{
				GetComponent <tk2dSprite> ().SetSprite ("EnergyMine");
				rangeIndicator.GetComponent <Disk>().innerColor = new Color (0.0f, 1.0f, 1.0f);
				rangeIndicator.GetComponent <Disk>().outerColor = new Color (0.0f, 1.0f, 1.0f);
				rangeIndicator.GetComponent <Disk>().RenderDisk ();
				rangeIndicator.transform.position = new Vector3(rangeIndicator.transform.position.x, rangeIndicator.transform.position.y ,0);
			}
		}
	}
	
	public override void Awake()
	{
		// BUILD_COST and maxHealth are set before base.Awake so that base initialisation sees
		// them; the add to energyMines is undone in DestroyUnit.
		BUILD_COST = 20;

		maxHealth = MAX_HEALTH;
		base.Awake();

		packSource = new PackSource (this);

		GameSpace.instance.energyMines.Add (this);
	}
	
	// Update is called once per frame
	public override void Update ()
	{
		base.Update();

		// Ghost hookup runs every frame, but only for player mines.
		if ((packSource != null) && (!enemy))
			packSource.HookupGhosts ();
	}

	public override void RefreshAmpGemDisplay()
	{
		base.RefreshAmpGemDisplay ();
		ampGem.SetActive(ampGems > 0);
	}

	public override void Stun(int stunCount = 90)
	{
		base.Stun (stunCount);
	}

	private void AttachToEnergySource()
	{
		// Claims the first source that is alive, unclaimed and on exactly the same cell, and sets
		// the link on both sides so no second mine can take it.
		foreach (EnergySource es in GameSpace.instance.energySources)
		{
			if ((!es.dead) && (es.energyMine == null) && (es.gameSpaceX == gameSpaceX) && (es.gameSpaceY == gameSpaceY))
			{
				energySource = es;
				es.energyMine = this;
				break;
			}
		}
	}

	public override void Start ()
	{
		base.Start();
		
		AttachToEnergySource ();

		// A mine that finds no free source destroys itself at once.
		if (energySource == null)
		{
			Debug.Log ("Destroy EnergyMine in start");
			DestroyUnit();
			return;
		}

		if (!isBuilding)
			rangeIndicator.SetActive (true);
	}

	public override void BuildComplete()
	{
		base.BuildComplete ();

		rangeIndicator.SetActive (true);
		builtUpdateCount = updateCount;

		// Both the unit and its virtual particle return to full health on completion.
		if (virtualParticle != null)
			virtualParticle.health = MAX_HEALTH;

		health = MAX_HEALTH;
	}

	/// <summary>
	/// Returns energy per update. It is zero while stunned, or for a player mine when no
	/// headquarters ship exists. Otherwise it is energyRate/30 times the global bonus times 1 plus
	/// the efficiency of upgrade 0 (enemies ignore that upgrade), plus a flat 2/30 when any amp gem
	/// is present. Example: energyRate 3, bonus 1, level 0 and one gem gives 0.1 + 0.0667 ≈ 0.167.
	/// </summary>
	public float GetEnergyProduction()
	{
		if ((stunnedCount > 0) || ((GameSpace.instance.headquartersShips.Count == 0) && !enemy))
			return 0;

		int level = GameSpace.instance.upgradeManager.GetLevel (0);
		if (enemy)
			level = 0;
		float efficiency = ((level == 0) ? 1 : 1 + GameSpace.instance.upgradeManager.GetEfficiency (0));

		float baseProduction = (energySource.energyRate / 30.0f);

		float amps = ((ampGems > 0) ? (2.0f / 30.0f) : 0);

		float energy = (baseProduction * GameSpace.instance.energyProductionBonus * efficiency) + amps;

		return energy;
	}

	public override void GameUpdate ()
	{
		base.GameUpdate ();

		if (dead)
			return;

		// Losing the energy source ends the mine without edit mode.
		if ((energySource == null) || (energySource.dead))
		{
			DestroyUnit(false);
			return;
		}

		if (packSource != null)
		{
			// The range bonus count is the level times the efficiency of upgrade 2 for player
			// mines; for enemies it is always 0, so only the source's own range applies.
			float newRange = (enemy) ? 0 : (UpgradeManager.instance.GetLevel(2) * UpgradeManager.instance.GetEfficiency(2));
			UpdateRange(newRange);
		}

		// While building, the mine has no production, guns or lathe.
		if (isBuilding)
		{
			hasLathe = false;
			return;
		}

		float baseProduction = GetEnergyProduction();

		if (!enemy)
		{
			// The pool receives the per-update amount, while the production totals are scaled by
			// 30; with the example above, energyProduction rises by 5.
			GameSpace.instance.energy += baseProduction;
			GameSpace.instance.energyProduction += baseProduction * 30.0f;
			GameSpace.instance.mineEnergyProduction += baseProduction * 30.0f;
		}
		else
		{
			GameSpace.instance.enemyEnergy += baseProduction;
		}

		if (packSource != null)
			packSource.HookUp ();

	
		// Enemy mines always get a phalanx gun.
		int phalanxLevel = GameSpace.instance.upgradeManager.GetLevel (3);
		if (enemy)
			phalanxLevel = 1;

		if (phalanxLevel > 0)
		{
			if (phalanxGun == null)
			{
				// The gun is created once and sits slightly in front of the mine (z −0.1); it is
				// repositioned every update below so it follows the mine.
				phalanxGun = Instantiate (GameSpace.instance.phalanxGunPrefab).GetComponent<PhalanxGun> ();
				phalanxGun.transform.position = transform.position + new Vector3 (0, 0, -0.1f);
				phalanxGun.owner = this;
				phalanxGun.enemy = enemy;
			}
		}
		else
		{
			if (phalanxGun != null)
				phalanxGun.DestroyUnit (false);
		}

		if (phalanxGun != null)
			phalanxGun.transform.position = transform.position + new Vector3 (0, 0, -0.1f);
		
		int dischargeGunLevel = GameSpace.instance.upgradeManager.GetLevel (6);
		if (enemy)
			dischargeGunLevel = 0;

		if (dischargeGunLevel > 0)
		{
			if (dischargeGun == null)
			{
				dischargeGun = Instantiate (GameSpace.instance.dischargeGunPrefab).GetComponent<DischargeGun> ();
				dischargeGun.transform.position = transform.position + new Vector3 (0, 0, -0.1f);
				dischargeGun.owner = this;
			}
		}
		else
		{
			if (dischargeGun != null)
				dischargeGun.DestroyUnit (false);
		}
		
		if (dischargeGun != null)
			dischargeGun.transform.position = transform.position + new Vector3 (0, 0, -0.1f);

		// Enemy mines take their level from the global enemy flag, and player mines from upgrade
		// 5.
		int defensiveStrucLevel = (enemy) ? ((GameSpace.instance.enemyDefensiveStruc) ? 1 : 0) : UpgradeManager.instance.GetLevel (5);

		if (defensiveStrucLevel > 0)
		{
			int count = 0;
			
			// Ring size is 9 for enemies. For the player it is 4 + 5 × efficiency, truncated, so
			// an efficiency of 0.5 gives 6.5, then 6. The ring call repeats on every update while
			// the level is above zero.
			count = enemy ? 9 : (int)(4.0f + 5.0f * UpgradeManager.instance.GetEfficiency (5));
			
			if (count > 0)
			{
				GameSpace.instance.gameControls.CreateCircleOfStrucs(gameSpaceX, gameSpaceY, count, enemy, 2, false);
				deployedStrucRange = count;
				deployedStrucX = gameSpaceX;
				deployedStrucY = gameSpaceY;
				deployedStrucEnemy = enemy;
			}
		}
		else if (deployedStrucRange > 0)
		{
			// Once the level falls to zero, the recorded ring is removed a single time with the
			// last flag true, and then deployedStrucRange is cleared so the removal does not
			// repeat.
			Debug.Log ("Undeployed Struc");
			GameSpace.instance.gameControls.CreateCircleOfStrucs(deployedStrucX, deployedStrucY, deployedStrucRange, deployedStrucEnemy, 0, true);
			deployedStrucRange = 0;
		}
		
		// The lathe is active only when the mine is not stunned and a ring is active.
		hasLathe = ((stunnedCount == 0) && (defensiveStrucLevel > 0)) ? true : false;
		if (latheWeapon != null)
			latheWeapon.STRUC_BUILD_RATE = 1.0f / 6.0f;

		// The dots spin in proportion to production and stop when production is zero.
		dots.transform.Rotate (0, 0, baseProduction);
	}

	public void AddUpgrade(UPGRADE_TYPE upgradeType)
	{
		// The list is capped at 12 slots, and further adds are silently ignored. The cost comes
		// from upgradeCost, and slots are renumbered so the indices stay contiguous.
		if (upgradeSlots.Count < 12)
		{
			UpgradeSlot us = new UpgradeSlot (this);
			us.builtAmt = 0;
			us.upgradeType = upgradeType;
			us.buildCost = upgradeCost[(int)us.upgradeType];

			upgradeSlots.Add (us);

			SetUpgradeSlotNumbers ();
		}
	}

	public void DeleteUpgrade(int slot)
	{
		// Indices at or past the end are ignored. Renumbering after removal shifts later slots
		// down by one, so each slot keeps matching its image index.
		if (slot < upgradeSlots.Count)
		{
			UpgradeSlot us = upgradeSlots[slot];
			
			if (us != null)
			{
				us.DestroyUpgradeSlot();
			}
			
			upgradeSlots.RemoveAt (slot);

			SetUpgradeSlotNumbers();
		}
	}

	private void SetUpgradeSlotNumbers()
	{
		for (int j=0;j<upgradeSlots.Count;j++)
		{
			UpgradeSlot us = upgradeSlots [j];
			us.slotNumber = j;
		}

	}

	/// <summary>
	/// Counts built slots of each type, refreshes each slot's cost from the table, and asks for
	/// packs for unbuilt slots. It then tints the images cyan for RANGE, green for AMP and red for
	/// PHALANX, opaque when built and 0.4 alpha when not; images with no slot, and NONE slots, are
	/// faint white.
	/// </summary>
	private void ScanUpgrades(out int rangeCount, out int prodAmpCount, out int phalanxCount, out int buildCount)
	{
		rangeCount = 0;
		prodAmpCount = 0;
		buildCount = 0;
		phalanxCount = 0;

		foreach (UpgradeSlot up in upgradeSlots)
		{
			if ((up.upgradeType == UPGRADE_TYPE.RANGE) && up.IsBuilt ())
				rangeCount ++;
			else if ((up.upgradeType == UPGRADE_TYPE.AMP) && up.IsBuilt ())
				prodAmpCount ++;
			else if ((up.upgradeType == UPGRADE_TYPE.PHALANX) && up.IsBuilt ())
				phalanxCount ++;

			int cost = upgradeCost [(int)up.upgradeType];
			up.buildCost = cost;

			if (up.builtAmt < cost)
				up.RequestPack();
		}
		
		for (int j=0;j<upgradeSlotImages.Length;j++)
		{
			if (j < upgradeSlots.Count)
			{
				UpgradeSlot us = upgradeSlots[j];

				if (us.upgradeType == UPGRADE_TYPE.RANGE)
					upgradeSlotImages[j].color = new Color (0, 1, 1, (us.IsBuilt ()) ? 1 : 0.4f);
				else if (us.upgradeType == UPGRADE_TYPE.AMP)
					upgradeSlotImages[j].color = new Color (0, 1, 0, (us.IsBuilt ()) ? 1 : 0.4f);
				else if (us.upgradeType == UPGRADE_TYPE.PHALANX)
					upgradeSlotImages[j].color = new Color (1, 0, 0, (us.IsBuilt ()) ? 1 : 0.4f);
				else
					upgradeSlotImages[j].color = new Color (1, 1, 1, 0.25f);
			}
			else
				upgradeSlotImages[j].color = new Color (1, 1, 1, 0.25f);
		}

	}

	/// <summary>
	/// Counts only range and production-amp structures that are finished and not dead.
	/// </summary>
	private void ScanStructures(out int rangeCount, out int prodAmpCount)
	{
		rangeCount = 0;
		prodAmpCount = 0;

		foreach (StructureManager sm in structures)
		{
			if ((sm is RangeStructure) && (!sm.isBuilding) && (!sm.dead))
				rangeCount++;

			else if ((sm is ProductionAmpStructure) && (!sm.isBuilding) && (!sm.dead))
				prodAmpCount++;

		}
	}

	/// <summary>
	/// Connect distance is GRID_SIZE × (source range + int(16 × count)). It is 0 while stunned, or
	/// for a player mine without a headquarters ship. Example: source range 10 and count 0.5 give
	/// GRID_SIZE × 18. The disk is re-rendered only when the value changes.
	/// </summary>
	public void UpdateRange(float count)
	{
		float oldRange = packSource.CONNECT_DISTANCE;

		if ((stunnedCount > 0) || ((GameSpace.instance.headquartersShips.Count == 0) && !enemy))
		{
			packSource.CONNECT_DISTANCE = 0;	
		}
		else
		{
			packSource.CONNECT_DISTANCE = GameSpace.GRID_SIZE * (energySource.range + (int) (16.0f * count));
		}

		if (oldRange != packSource.CONNECT_DISTANCE)
		{
			Disk d = rangeIndicator.GetComponent <Disk>();
			d.size = packSource.CONNECT_DISTANCE;
			d.RenderDisk();
		}

	}

	public float GetDeterminedRange()
	{
		return packSource.CONNECT_DISTANCE;
	}

	public void AddToStructures(StructureManager sm)
	{
		structures.Add (sm);
	}

	public void RemoveFromStructures(StructureManager sm)
	{
		structures.Remove (sm);
	}

	public void ShowPaths()
	{
		packSource.ShowPaths ();
	}
	
	public override void DestroyUnit (bool editMode = false)
	{
		// The dead guard makes repeat calls do nothing. Guns, the source link, the registration
		// and the PackSource are all torn down before the base call.
		if (dead)
			return;
	
		if (dischargeGun != null)
			dischargeGun.DestroyUnit (false);

		if (phalanxGun != null)
			phalanxGun.DestroyUnit (false);

		if (energySource != null)
			energySource.EnergyMineDestroyed(this);

		GameSpace.instance.energyMines.Remove (this);

		if (packSource != null)
		{
			packSource.DestroyModule();
			packSource = null;
		}
		
		// Edit mode skips the effects, sound and event message.
		if (!editMode)
		{
			if (isBuilding)
			{
				GameSpace.instance.TKshortTrailObjectPool.GetObject (transform.position, false);
				AudioController.Play ("SmallUnitExplosion");
			}
			else
			{
				GameSpace.instance.TKunitExplosionObjectPool.GetObject (transform.position, false);
				AudioController.Play ("UnitExplosion");
				// The event message is posted only if the mine has run for at least 30 updates.
				if (updateCount >= 30)
				{
					if (enemy)
						GameEventManager.instance.AddEventAtCell(GameEventManager.EVENT_TYPE.GOOD, "ENEMY ENERGY MINE DESTROYED", gameSpaceX, gameSpaceY);
					else
						GameEventManager.instance.AddEventAtCell(GameEventManager.EVENT_TYPE.BAD, "ENERGY MINE DESTROYED", gameSpaceX, gameSpaceY);
				}
			}
		}

		base.DestroyUnit (editMode);
	}

	/// <summary>
	/// Scans cells within radius R of the mine, clipped to grid bounds. It sums cells whose first
	/// particle is FREE, plus virtual particles of the other side, weighting each cell's count by
	/// 1/d⁴. It returns the weighted mean offset from the mine's cell, or (MaxValue, MaxValue) when
	/// nothing is found, the same value particleCenter starts with.
	/// </summary>
	private Vector2 FindParticlesCenter(int R)
	{
		int gx = gameSpaceX;
		int gy = gameSpaceY;

		int numParticles = 0;
		float vx = 0;
		float vy = 0;
		float total = 0;
		for (int y = gy - R; y <= gy + R; y++)
		{
			for (int x = gx - R; x <= gx + R; x++)
			{
				if ((x < 0) || (y < 0) || (x >= GameSpace.GRID_WIDTH) || (y >= GameSpace.GRID_HEIGHT))
					continue;

				float dx = x - gx;
				float dy = y - gy;
				float d2 = dx*dx + dy*dy;

				if (d2 <= (R*R))
				{
					List <ParticleBase> plist = GameSpace.instance.particles.particleGrid[x + y * GameSpace.GRID_WIDTH];
					int len = plist.Count;
					if (len > 0)
					{
						// Only the first particle is checked to classify the whole cell.
						ParticleBase p = plist [0];

						if (p.particleType == Particle.ParticleType.FREE)
						{
							float weight = 1.0f;
							numParticles += len;
							weight = 1.0f / (d2 * d2);
							total += len * weight;
							vx += (x - gx) * len * weight;
							vy += (y - gy) * len * weight;

						}

					}

					List <ParticleBase> vplist = GameSpace.instance.particles.virtualParticleGrid[x + y * GameSpace.GRID_WIDTH];
					len = vplist.Count;
					if ((len > 0) && (vplist [0].enemy != enemy))
					{
						float weight = 0.1f;
						numParticles += len;
						weight = 1.0f / (d2 * d2);
						total += len * weight;
						vx += (x - gx) * len * weight;
						vy += (y - gy) * len * weight;
					}

				}
			}

		}

		if (total <= 0) 
			return new Vector2 (float.MaxValue, float.MaxValue);
		else
			return new Vector2 (vx / total, vy / total);
	}

	public override string GetDataName()
	{
		return "EnergyMine";
	}

	public override void ReadData (NBT.Tags.Tag tag)
	{
		base.ReadData (tag);

		if (!isBuilding)
			rangeIndicator.SetActive (true);

		// Each optional key is read only if present, so saves lacking one still load.
		if (((NBT.Tags.TagCompound) tag).Contains ("lul"))
			lastUpgradeLevel = (int)tag ["lul"];
		if (((NBT.Tags.TagCompound) tag).Contains ("buc"))
			builtUpdateCount = (int)tag ["buc"];

		if (((NBT.Tags.TagCompound) tag).Contains ("dSr"))
			deployedStrucRange = (int)tag ["dSr"];
		if (((NBT.Tags.TagCompound) tag).Contains ("dSx"))
			deployedStrucX = (int)tag ["dSx"];
		if (((NBT.Tags.TagCompound) tag).Contains ("dSy"))
			deployedStrucY = (int)tag ["dSy"];
		if (((NBT.Tags.TagCompound) tag).Contains ("dSe"))
			deployedStrucEnemy = (((byte)tag ["dSe"]) != 0);

		// The tag is kept in lateData so that slots and gun UIDs can be resolved in ReadDataLate,
		// which clears it when done.
		lateData = tag;
	}


	public override void ReadDataLate ()
	{
		base.ReadDataLate ();

		AttachToEnergySource ();

		if (packSource != null)
		{
			float newRange = (enemy) ? 0 : (UpgradeManager.instance.GetLevel(2) * UpgradeManager.instance.GetEfficiency(2));
			if (!isBuilding)
			{
				UpdateRange(newRange);
				packSource.HookUp ();
			}
		}

		// Rebuilds slots from us0, us1 and so on, stopping at the first missing index; the count
		// is capped by the number of slot images.
		for (int j=0;j<upgradeSlotImages.Length;j++)
		{
			if (((NBT.Tags.TagCompound) lateData).Contains ("us"+j))
			{
				UpgradeSlot us = new UpgradeSlot (this);
				us.ReadData(lateData ["us"+j]);
				upgradeSlots.Add (us);
			}
			else
				break;
			
			SetUpgradeSlotNumbers ();


		}

		// Guns are linked back by stored UID, not recreated.
		if (((NBT.Tags.TagCompound) lateData).Contains ("pG"))
			phalanxGun = (PhalanxGun) UnitManager.GetUnitByUID ((int) lateData ["pG"]);

		if (((NBT.Tags.TagCompound) lateData).Contains ("dG"))
			dischargeGun = (DischargeGun) UnitManager.GetUnitByUID ((int) lateData ["dG"]);

		RefreshAmpGemDisplay ();
		lateData = null;

	}

	public override NBT.Tags.TagCompound WriteData ()
	{
		NBT.Tags.TagCompound tag = base.WriteData ();

		// Slots are written as "us" plus their list index, so ReadDataLate reads them back in the
		// same order; the gun keys are written only when the guns exist.
		for (int j = 0; j < upgradeSlots.Count; j++)
		{
			UpgradeSlot us = upgradeSlots [j];
			NBT.Tags.Tag piece =  us.WriteData();
			tag.Add ("us"+j, piece);
		}

		if (phalanxGun != null)
			tag ["pG"] = new NBT.Tags.TagInt (phalanxGun.UID);

		if (dischargeGun != null)
			tag ["dG"] = new NBT.Tags.TagInt(dischargeGun.UID);

		tag.Add ("buc", new NBT.Tags.TagInt (builtUpdateCount));
		tag.Add ("lul", new NBT.Tags.TagInt (lastUpgradeLevel));

		tag.Add ("dSr", new NBT.Tags.TagInt (deployedStrucRange));
		tag.Add ("dSx", new NBT.Tags.TagInt (deployedStrucX));
		tag.Add ("dSy", new NBT.Tags.TagInt (deployedStrucY));
		tag.Add ("dSe", new NBT.Tags.TagByte ((byte)(deployedStrucEnemy ? 1 : 0)));

		return tag;
	}

}
