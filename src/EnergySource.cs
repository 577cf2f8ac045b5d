/*
 * Energy source unit that shows its energy rate as a floating label and its range as a circle
 * while the mouse is over it, and lets an enemy energy mine grow on top of itself. Awake adds the
 * unit to GameSpace.energySources and creates the label, and DestroyUnit removes both. Each
 * GameUpdate first refreshes the red and blue land counts, then absorbs enemy particles inside the
 * unit's footprint, then applies build energy from red-only land. Destroying the mine starts a
 * cooldown that pauses this growth. Its settings and cooldown are saved and loaded through NBT
 * tags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using NBT.Tags;

public class EnergySource : UnitManager {

	private const int GROW_ENERGY_MINE_TIMEOUT = 150;

	/// <summary>
	/// Unit is energy per moment; energyRate below is in units per second.
	/// </summary>
	public float PRODUCTION_RATE = 1f / 6f;	// unit/moment
	private const int fadeInTime = 60;

	[NonSerialized]
	public EnergyMine energyMine;
	[NonSerialized]
	public float energyRate = 3; // units/second
	[NonSerialized]
	public int range = 40;	// grids 
	[NonSerialized]
	public bool growEnemyEnergyMine = true;
	public Circle rangeIndicator;

	private SimpleTKLoopAnimator animator;
	private tk2dSprite sprite;

	public bool fadeIn = false;
	private int fadeInCount = 0;

	/// <summary>
	/// Ticks left before growth may restart after the mine is destroyed; counted down at the end of
	/// each GameUpdate.
	/// </summary>
	private int growEnergyMineTimeout = 0;
	private float lastRangeIndicatorSize = -1f;
	private Text inGameText;
	/// <summary>
	/// Starts at int.MinValue so the first rounded rate always differs from it.
	/// </summary>
	private float lastRoundedRate = int.MinValue;
	/// <summary>
	/// red and blue are filled by GetCoveredLandCounts each GameUpdate, and HandleCoveredLand reads
	/// them later in the same tick.
	/// </summary>
	private int red = 0;
	private int blue = 0;

	public override void Awake() {
		base.Awake();
		isBuilding = false;

		GameSpace.instance.energySources.Add(this);

		inGameText = Instantiate(GameSpace.instance.inGameTextPrefab);
		inGameText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);
		inGameText.text = String.Empty;
		inGameText.color = Color.green;

		animator = GetComponent<SimpleTKLoopAnimator>();
		sprite = GetComponent<tk2dSprite>();

		// The sprite starts fully transparent; GameUpdate then raises alpha while fadeIn is true.
		if (fadeIn) {
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0);
		}
	}

	public override void Start () {
		base.Start();
	}

	public override void Update () {
		base.Update();

		if (inGameText != null) {
			inGameText.rectTransform.localPosition = transform.position + new Vector3(0, 15, 0);
	
			float eRate;
			// A live, finished mine shows its production scaled by 30 instead of the configured
			// energyRate.
			if (energyMine != null && !energyMine.dead && !energyMine.isBuilding)
				eRate = energyMine.GetEnergyProduction() * 30;
			else
				eRate = energyRate;
			// Rounds to two decimals, for example 2.456 becomes 245.6, then 246, then 2.46.
			float roundedRate = Mathf.Round(eRate * 100) / 100;
			if (roundedRate != lastRoundedRate) {
				lastRoundedRate = roundedRate;
			}
			inGameText.text = "" + roundedRate;
		}

		if (IsMouseOver()) {
			// Rebuilds the circle only when it is hidden or when the mine's determined range no
			// longer matches the last size drawn, so RenderCircle is not called every frame.
			if (!rangeIndicator.gameObject.activeSelf ||
			    energyMine != null 
			    && energyMine.packSource != null 
			    && energyMine.GetDeterminedRange() != lastRangeIndicatorSize) {

				if (energyMine != null && energyMine.packSource != null) {
					rangeIndicator.size = energyMine.GetDeterminedRange();
				}
				else {
					// range is in grid cells, so it is multiplied by GRID_SIZE to get the drawn
					// radius.
					rangeIndicator.size = GameSpace.GRID_SIZE * range;
				}
				lastRangeIndicatorSize = rangeIndicator.size;
				rangeIndicator.RenderCircle();

				rangeIndicator.gameObject.SetActive(true);
			}
		}
		else if (rangeIndicator.gameObject.activeSelf) {
			rangeIndicator.gameObject.SetActive(false);
		}
	}

	public override void GameUpdate() {
		base.GameUpdate();

		animator.GameUpdate();

		if (fadeIn) {
			// fadeInCount runs from 0 to 60, so alpha goes from 0 to 1 over 61 ticks, and fadeIn
			// is cleared on the tick that alpha reaches 1.
			float alpha = (float)fadeInCount / (float)fadeInTime;
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, alpha);
			if (fadeInCount == fadeInTime) {
				fadeIn = false;
			}
			else {
				fadeInCount++;
			}
		}

		GetCoveredLandCounts(out red, out blue);

		if (red > 0) {
			// The tint is applied only while green is exactly 1 and is undone only while green is
			// below 1, so the colour is not rebuilt every tick.
			if (sprite.color.g == 1) {
				sprite.color = new Color(1f, 0.5f, 0.5f);
			}
		}
		else if (sprite.color.g < 1){
			sprite.color = Color.white;
		}

		if (growEnemyEnergyMine && growEnergyMineTimeout == 0 && !GameSpace.instance.missionStats.complete) {
			if (energyMine == null || (energyMine.enemy && energyMine.isBuilding)) {
				HandleParticleCollisions(true);
			}
			// The same check runs again because HandleParticleCollisions may have just created the
			// mine or finished building it.
			if (energyMine == null || (energyMine.enemy && energyMine.isBuilding)) {
				HandleCoveredLand(true);
			}
		}

		if (growEnergyMineTimeout > 0) {
			growEnergyMineTimeout--;
		}
	}

	public void EnergyMineDestroyed(EnergyMine energyMine) {
		// The argument is not read; only the cooldown of GROW_ENERGY_MINE_TIMEOUT ticks is
		// started.
		growEnergyMineTimeout = GROW_ENERGY_MINE_TIMEOUT;
	}

	private void HandleCoveredLand(bool enemy) {
		// cannot be empty, no blue
		if (enemy && red > 0 && blue == 0 || !enemy && blue > 0 && red == 0) {
			if (!IsParticleOver(!enemy)) {
				// build
				if (energyMine == null) {
					BuildEnergyMine(enemy);
				}
				else {
					// Each qualifying tick adds a fixed 1/30 of build energy to an existing mine.
					energyMine.ApplyBuildEnergy(1f / 30);
				}
			}
		}
	}

	/// <summary>
	/// Walks every grid cell in the WIDTH by HEIGHT footprint centred on the unit and skips cells
	/// outside the grid. A cell's index is x + y * GRID_WIDTH.
	/// </summary>
	private void HandleParticleCollisions(bool enemy) {
		
		List<ParticleBase>[] particleGrid = Particles.instance.particleGrid;

		int x = gameSpaceX;
		int y = gameSpaceY;
		
		for (int dy = -HEIGHT/2; dy <= HEIGHT/2; dy++) {
			for (int dx = -WIDTH/2; dx <= WIDTH/2; dx++) {
				
				if (x + dx >= 0 && y + dy >= 0 && x + dx < GameSpace.GRID_WIDTH && y + dy < GameSpace.GRID_HEIGHT) {
					
					List<ParticleBase> particles = particleGrid[(x + dx) + (y + dy) * GameSpace.GRID_WIDTH];
					
					if (particles.Count > 0) {

						Particle[] arr = new Particle[particles.Count];
						// The loop walks a copy, so it is not affected if DestroyParticle changes
						// the cell's list.
						particles.CopyTo(arr);

						for (int i = 0; i < arr.Length; i++) {
							Particle p = arr[i];
							
							// Each matching particle is destroyed. When no mine exists yet, the
							// particle only triggers creation and its health is not applied.
							if (p.enemy == enemy && !p.dead && !IsParticleOver(!enemy)) {
								float pEnergy = p.health;
								p.DestroyParticle(false);
								// build
								if (energyMine == null) {
									BuildEnergyMine(enemy);
								}
								else {
									energyMine.ApplyBuildEnergy(pEnergy);
									if (!energyMine.isBuilding) {
										// This break leaves only the current cell's particle loop;
										// the remaining cells are still scanned.
										break;
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true when a live particle of the given side is in any footprint cell of either the
	/// real or the virtual particle grid. Callers pass the opposite side, so such a particle blocks
	/// growth.
	/// </summary>
	private bool IsParticleOver(bool enemy) {
		
		List<ParticleBase>[] pGrid = Particles.instance.particleGrid;
		
		List<ParticleBase>[] vGrid = Particles.instance.virtualParticleGrid;
		
		int gsX = gameSpaceX;
		int gsY = gameSpaceY;
		
		for (int dy = -HEIGHT/2; dy <= HEIGHT/2; dy++)
			for (int dx = -WIDTH/2; dx <= WIDTH/2; dx++)
				if (gsX + dx >= 0 && gsY + dy >= 0 && gsX + dx < GameSpace.GRID_WIDTH && gsY + dy < GameSpace.GRID_HEIGHT) {
					List<ParticleBase> particles = pGrid[(gsX + dx) + (gsY + dy) * GameSpace.GRID_WIDTH];
					if (particles.Count > 0) {
						Particle[] arr = new Particle[particles.Count];
						particles.CopyTo(arr);
						foreach (Particle p in arr)
							if (p.enemy == enemy && !p.dead)
								return true; //contains a particle of red so no blue converting
					}
					particles = vGrid[(gsX + dx) + (gsY + dy) * GameSpace.GRID_WIDTH];
					if (particles.Count > 0) {
						ParticleBase[] arr = particles.ToArray();
						foreach (ParticleBase p in arr)
							if (p.enemy == enemy && !p.dead)
								return true; //contains a particle of red so no blue converting
					}
				}
		return false;
	}

	/// <summary>
	/// Spawns the mine at this unit's position and links the two both ways through em.energySource
	/// and energyMine.
	/// </summary>
	public void BuildEnergyMine(bool enemy) {
		GameObject energyMineGO = Instantiate(GameSpace.instance.energyMinePrefab);
		energyMineGO.name = "EnergyMine";
		energyMineGO.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z);
		EnergyMine em = energyMineGO.GetComponent<EnergyMine>();
		em.enemy = enemy;
		em.energySource = this;
		energyMine = em;
	}

	public override void DestroyUnit(bool editMode = false) {

		if (inGameText != null) {
			Destroy(inGameText.gameObject);
		}

		if (GameSpace.instance.energySources.Contains(this)) {
			GameSpace.instance.energySources.Remove(this);
		}

		base.DestroyUnit(editMode);
	}

	public override UnitManager CreateClonedUnit(int cellX, int cellY) {
		return GameSpace.instance.gameControls.CreateEnergySource(cellX, cellY);
	}

	public override void CloneUnitSettings(UnitManager um) {
		base.CloneUnitSettings(um);

		// Assumes um is an EnergySource, as CreateClonedUnit produces.
		EnergySource newES = um as EnergySource;
		newES.energyRate = this.energyRate;
		newES.range = this.range;
		newES.growEnemyEnergyMine = this.growEnemyEnergyMine;
		newES.growEnergyMineTimeout = this.growEnergyMineTimeout;
	}
	
	public override string GetDataName() {
		return "EnergySource";
	}
	
	public override void ReadData(NBT.Tags.Tag tag) {
		base.ReadData(tag);

		GameSpace.instance.energySources.Add(this);

		TagCompound compound = tag as TagCompound;
		// Each key is optional, and fields keep their current values when a key is absent. es_geem
		// is a byte that is true when nonzero.
		if (compound.Contains("es_r")) {
			energyRate = (float)tag["es_r"];
		}
		if (compound.Contains("es_rg")) {
			range = (int)tag["es_rg"];
		}
		if (compound.Contains("es_geem")) {
			growEnemyEnergyMine = (byte)tag["es_geem"] != 0;
		}
		if (compound.Contains("es_emt")) {
			growEnergyMineTimeout = (int)tag["es_emt"];
		}
	}

	public override NBT.Tags.TagCompound WriteData() {
		// Writes all four keys that ReadData accepts.
		TagCompound compound = base.WriteData();
		compound["es_r"] = new TagFloat(energyRate);
		compound["es_rg"] = new TagInt(range);
		compound["es_geem"] = new TagByte(growEnemyEnergyMine ? (byte)1 : (byte)0);
		compound["es_emt"] = new TagInt(growEnergyMineTimeout);
		return compound;
	}
}
