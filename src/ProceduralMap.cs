/*
 * Builds a tile map from ProceduralMapSettings and renders a small preview of it. Refresh reseeds
 * three generators from the settings' land, player and enemy seeds. It then fills the land and
 * starting struc grids, lays plasma bands, places the player's units and then the enemy's, so
 * equal settings give the same map. Land must come first because plasma and placement read
 * landData. The player's units come before the enemy's because enemy placement keeps its distance
 * from units already in the shared lists. GeneratePreviewTexture then paints one pixel per cell
 * plus icons taken from the manager's textures.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ProceduralMap
{
	MissionMakerManager manager;
	public ProceduralMapSettings settings;
	public string mapName, mapDesc;

	public string GUID;

	public int backgroundImage;

	//actual map data
	//0 = empty, 1-10 are levels of soil blocks
	public int[] landData;
	/// <summary>
	/// One entry per cell, indexed x + y * mapWidth: 0 for none, 1 for the player's plasma and 11
	/// for the enemy's. Only cells with empty land get plasma.
	/// </summary>
	public int[] plasmaData;

	/// <summary>
	/// Per-cell starting struc for each side, with the same indexing; DrawStruc writes 1001 for
	/// built struc and leaves 0 elsewhere.
	/// </summary>
	public int[] playerStrucData;
	public int[] enemyStrucData;

	/// <summary>
	/// These lists are cleared on each Refresh and filled by both player and enemy generation, so
	/// later placements see earlier ones.
	/// </summary>
	public List<MapEmitter> emitters = new List<MapEmitter>();
	public List<MapStunnerSpawner> stunnerSpawners = new List<MapStunnerSpawner>();
	public List<MapDoppelSpawner> doppelSpawners = new List<MapDoppelSpawner>();
	public List<MapShipSpawner> shipSpawners = new List<MapShipSpawner>();
	
	public List<MapEnergySource> energySources = new List<MapEnergySource>();
	public List<MapEnergyPod> energyPods = new List<MapEnergyPod>();
	public List<MapAmpGem> ampGems = new List<MapAmpGem>();
	public List<MapAmpGemFactory> ampGemFactories = new List<MapAmpGemFactory>();

	public class MapEmitter
	{
		public int cellX, cellY;
		public bool enemy;
		public int productionInterval;
		public Particle.ParticleType particleType;
		public GravityWell.ENEMYPATTERN enemyPattern;
		public int targetProbability;
		public int emitterTargetProbability;
		public int maxParticles;
		public int terminationTime;
	};

	public class MapStunnerSpawner
	{
		public int cellX, cellY;
		public bool enemy;
		public int count;
		public int initialDelay;
		public int delay;
	}

	public class MapDoppelSpawner
	{
		public int cellX, cellY;
		public bool enemy;
		public int initialDelay;
		public int delay;
		public string shipType;
		public string shipBehavior;
		public int weaponCount;
		public bool hasArmor;
		public float intrinsicEnergyProduction;
		public int weaponRechargeTime;
	}

	public class MapShipSpawner
	{
		public int cellX, cellY;
		public bool enemy;
		public int initialDelay;
		public int delay;
		public string shipType;
		public string shipBehavior;
		public float intrinsicEnergyProduction;
	}

	public class MapEnergySource
	{
		public int cellX, cellY;
		/// <summary>
		/// Set only for enemy sources when enemyMinesBuilt is nonzero; the preview then adds the
		/// enemy mine icon.
		/// </summary>
		public bool enemyAndBuilt;
		public float energyRate;
	}

	public class MapEnergyPod
	{
		public int cellX, cellY;
	}

	public class MapAmpGem
	{
		public int cellX, cellY;
	}

	public class MapAmpGemFactory
	{
		public int cellX, cellY;
		public int maxGems;
	}

	/// <summary>
	/// landData and the other grids stay null until Refresh runs.
	/// </summary>
	public ProceduralMap(MissionMakerManager manager)
	{
		this.manager = manager;
		settings = new ProceduralMapSettings();
		settings.Defaults(true);
	}

	public void Refresh()
	{
		// Fresh generators on each call make the output depend only on the settings, not on
		// earlier refreshes.
		mapLandRand = new System.Random(settings.mapLandSeed);
		mapPlayerRand = new System.Random(settings.mapPlayerSeed);
		mapEnemyRand = new System.Random(settings.mapEnemySeed);

		emitters.Clear();
		stunnerSpawners.Clear();
		doppelSpawners.Clear();
		shipSpawners.Clear();
		energySources.Clear();
		energyPods.Clear();
		ampGems.Clear();
		ampGemFactories.Clear();

		GenerateLandData();
		GeneratePlasmaData();
		GeneratePlayer();
		GenerateEnemy();

		// The GUID hashes the settings' encoding data, not the generated grids.
		GUID = CalculateMissionGUID(settings.GetEncodingData());
	}

	/// <summary>
	/// Returns the MD5 hash of the bytes from SimpleMD5, or the literal "empty" when the data is
	/// null.
	/// </summary>
	public static string CalculateMissionGUID(byte[] data)
	{
		if (data != null)
		{
			return SimpleMD5.Hash(data);
		}
		else
			return "empty";
	}

	// Land Generation -------------------------------
	System.Random mapLandRand;
	System.Random mapPlayerRand;
	System.Random mapEnemyRand;

	/// <summary>
	/// Land is simplex noise seeded from the land generator: the multipliers set the feature size in
	/// cells, pan shifts the field, cells below the cutoff (0 to 100 scale) stay empty and the
	/// amplitude sets how fast the rest climbs through levels 1 to 5 (the heights Land takes). Each side's starting struc is
	/// a disc of its LandStruc radius on the empty cells around the centre of its location box.
	/// </summary>
	void GenerateLandData()
	{
		int w = settings.mapWidth;
		int h = settings.mapHeight;
		landData = new int[w * h];
		playerStrucData = new int[w * h];
		enemyStrucData = new int[w * h];

		// The noise takes its seed from a single draw of the land generator. DrawPlasma later
		// draws its jitter from the same generator, so reordering land and plasma generation would
		// change the jitter values.
		SimplexNoiseGenerator noise = new SimplexNoiseGenerator(mapLandRand.Next());
		for (int y = 0; y < h; y++)
		{
			for (int x = 0; x < w; x++)
			{
				float nx = (float)(x + settings.mapPanX) / settings.mapMultiplierX;
				float ny = (float)(y + settings.mapPanY) / settings.mapMultiplierY;
				float n = noise.Noise(nx, ny) + 0.5f * noise.Noise(nx * 2f, ny * 2f);
				// Worked example: n = 0.3 gives height (0.2 + 1) * 50 = 60. With cutoff 40 and
				// amplitude 50, the level is 1 + (20 * 50 / 250) = 5. Cells at or below the cutoff
				// stay 0.
				float height = Mathf.Clamp((n / 1.5f + 1f) * 50f, 0f, 100f);
				if (height > settings.mapCutoff)
				{
					int level = 1 + (int)((height - settings.mapCutoff) * settings.mapAmplitude / 250f);
					// Levels are capped at 5 however high the amplitude is.
					landData[x + y * w] = Mathf.Min(level, 5);
				}
			}
		}

		// The player's disc is drawn first and the enemy's skips cells the player already holds,
		// so the player wins any overlap.
		DrawStruc(playerStrucData, settings.playerLocation, settings.playerLandStruc, null);
		DrawStruc(enemyStrucData, settings.enemyLocation, settings.enemyLandStruc, playerStrucData);
	}

	// Built struc (1001) on the empty cells within radius of the location box's centre, except where
	// the other side already has struc.
	void DrawStruc(int[] strucData, int locBox, int radius, int[] other)
	{
		int minX, minY, maxX, maxY;
		// Uses the borderless box so the disc centre is the true middle of the location region;
		// for example, box 7 on a 64 by 64 map centres at (16, 16).
		GetBoundBox(locBox, out minX, out minY, out maxX, out maxY, true);
		int cx = (minX + maxX) / 2;
		int cy = (minY + maxY) / 2;
		for (int y = cy - radius; y <= cy + radius; y++)
		{
			for (int x = cx - radius; x <= cx + radius; x++)
			{
				int dx = x - cx;
				int dy = y - cy;
				// Cells off the map or outside the circle are skipped. With radius 3, offset (2,
				// 2) gives 8 ≤ 9 and is drawn, while (3, 1) gives 10 and is not.
				if (x < 0 || y < 0 || x >= settings.mapWidth || y >= settings.mapHeight || dx * dx + dy * dy > radius * radius)
					continue;
				int cell = x + y * settings.mapWidth;
				if (landData[cell] == 0 && (other == null || other[cell] == 0))
					strucData[cell] = 1001;
			}
		}
	}

	// Plasma Generation -------------------------------


	void GeneratePlasmaData()
	{
		plasmaData = new int[settings.mapWidth * settings.mapHeight];

		// Bands trace the inner edges of the player's location box from GetBoundBox. Box 0 or 4
		// gets one vertical band at mapWidth / 2, and box 2 or 6 gets one horizontal band at
		// mapHeight / 2. A quadrant gets one horizontal and one vertical band, each stretched
		// plasma cells past the centre. Box 8 or any other value gets a full cross. Every call
		// here passes enemy as false, so all plasma gets the player's value 1.
		if (settings.plasma > 0)
		{
			int plasma = settings.plasma;
			switch (settings.playerLocation)
			{
				case 0:
					DrawPlasma(0, settings.mapHeight, settings.mapWidth / 2, plasma, false, false);
					break;

				case 1:
					DrawPlasma(0, settings.mapWidth / 2 + plasma, settings.mapHeight / 2, plasma, true, false);
					DrawPlasma(settings.mapHeight / 2 - plasma, settings.mapHeight, settings.mapWidth / 2, plasma, false, false);
				break;

				case 2:
					DrawPlasma(0, settings.mapWidth, settings.mapHeight / 2, plasma, true, false);
					break;

				case 3:
					DrawPlasma(settings.mapWidth / 2 - plasma, settings.mapWidth, settings.mapHeight / 2, plasma, true, false);
					DrawPlasma(settings.mapHeight / 2 - plasma, settings.mapHeight, settings.mapWidth / 2, plasma, false, false);
				break;

				case 4:
					DrawPlasma(0, settings.mapHeight, settings.mapWidth / 2, plasma, false, false);
					break;

				case 5:
					DrawPlasma(settings.mapWidth / 2 - plasma, settings.mapWidth, settings.mapHeight / 2, plasma, true, false);
					DrawPlasma(0, settings.mapHeight / 2 + plasma, settings.mapWidth / 2, plasma, false, false);
					break;

				case 6:
					DrawPlasma(0, settings.mapWidth, settings.mapHeight / 2, plasma, true, false);
					break;

				case 7:
				DrawPlasma(0, settings.mapWidth / 2 + plasma, settings.mapHeight / 2, plasma, true, false);
				DrawPlasma(0, settings.mapHeight / 2 + plasma, settings.mapWidth / 2, plasma, false, false);
				break;

				default:
					DrawPlasma(0, settings.mapWidth, settings.mapHeight / 2, plasma, true, false);
					DrawPlasma(0, settings.mapHeight, settings.mapWidth / 2, plasma, false, false);
					break;
			}

		}
	}

	/// <summary>
	/// start..finish walks along the band, and loc is the band's centre line across it. When
	/// horizontal is true the walk runs over x and loc is a row; otherwise it runs over y and loc
	/// is a column. Each step draws two jitters of 0 to 5 from the land generator, so the band
	/// spans loc - (width - 1 + j1) to loc + (width - 1 + j2). With width 3 and loc 32, that is
	/// rows 30 to 34 at the narrowest and 25 to 39 at the widest.
	/// </summary>
	void DrawPlasma(int start, int finish, int loc, int width, bool horizontal, bool enemy)
	{
		for (int y1 = start; y1 < finish; y1++)
		{
			int start1 = width-1 + mapLandRand.Next(0, 6);
			int end1 = width-1 + mapLandRand.Next(0, 6);

			for (int y2 = loc-start1; y2 <= loc + end1; y2++)
			{
				if (horizontal)
				{
					// Cells off the map or with land are left untouched.
					if (y1 >= 0 && y2 >= 0 && y1 < settings.mapWidth && y2 < settings.mapHeight && landData[y1 + y2 * settings.mapWidth] == 0)
					{
						plasmaData[y1 + y2 * settings.mapWidth] = enemy ? 11 : 1;
					}
				}
				else
				{
					if (y2 >= 0 && y1 >= 0 && y2 < settings.mapWidth && y1 < settings.mapHeight && landData[y2 + y1 * settings.mapWidth] == 0)
					{
						plasmaData[y2 + y1 * settings.mapWidth] = enemy ? 11 : 1;
					}
				}
			}
		}
	}

	/// <summary>
	/// Box 0 is the low-x half and box 4 the high-x half; box 2 is the high-y half and box 6 the
	/// low-y half. Boxes 1, 3, 5 and 7 are the quadrants (low-x/high-y, high-x/high-y, high-x/low-y
	/// and low-x/low-y). Box 8 and any other value cover the whole map. Without noBorder, a 2-cell
	/// margin is kept on the map edges but not along the centre lines.
	/// </summary>
	void GetBoundBox(int locBox, out int minX, out int minY, out int maxX, out int maxY, bool noBorder=false)
	{
		int border = noBorder ? 0 : 2;

		switch (locBox)
		{
			case 0:
			minX = border;
			maxX = settings.mapWidth / 2;
			minY = border;
			maxY = settings.mapHeight - border;
			break;

			case 1:
			minX = border;
			maxX = settings.mapWidth / 2;
			minY = settings.mapHeight / 2;
			maxY = settings.mapHeight - border;
			break;

			case 2:
			minX = border;
			maxX = settings.mapWidth-border;
			minY = settings.mapHeight / 2;
			maxY = settings.mapHeight - border;
			break;

			case 3:
			minX = settings.mapWidth / 2;
			maxX = settings.mapWidth - border;
			minY = settings.mapHeight / 2;
			maxY = settings.mapHeight - border;
			break;

			case 4:
			minX = settings.mapWidth / 2;
			maxX = settings.mapWidth - border;
			minY = border;
			maxY = settings.mapHeight - border;
			break;

			case 5:
			minX = settings.mapWidth / 2;
			maxX = settings.mapWidth - border;
			minY = border;
			maxY = settings.mapHeight / 2;
			break;

			case 6:
			minX = border;
			maxX = settings.mapWidth - border;
			minY = border;
			maxY = settings.mapHeight / 2;
			break;

			case 7:
			minX = border;
			maxX = settings.mapWidth / 2;
			minY = border;
			maxY = settings.mapHeight / 2;
			break;


			case 8:
			minX = border;
			maxX = settings.mapWidth - border;
			minY = border;
			maxY = settings.mapHeight - border;
			break;

			default:
			minX = border;
			maxX = settings.mapWidth - border;
			minY = border;
			maxY = settings.mapHeight - border;
			break;
		}
	}

	/// <summary>
	/// Uses rejection sampling: it picks cells in the side's bordered box with the player or enemy
	/// generator, with the upper bounds exclusive, and retries while the cell breaks a rule. Box 8
	/// covers the whole map, so there it also rejects cells inside the other side's box. avoidLand
	/// rejects any cell with land, and a positive avoidUnitDistance rejects cells near listed
	/// units. After 2001 tries the last cell is accepted whatever rule it breaks, so the loop
	/// always ends.
	/// </summary>
	void GetLocation(int locBox, int avoidBox, out int cellX, out int cellY, bool avoidLand, int avoidUnitDistance, bool player)
	{
		int minRectX, minRectY, maxRectX, maxRectY;
		GetBoundBox(locBox, out minRectX, out minRectY, out maxRectX, out maxRectY, false);
		bool validArea = false;
		int counter = 0;
		do
		{
			if (player)
			{
				cellX = mapPlayerRand.Next(minRectX, maxRectX);
				cellY = mapPlayerRand.Next(minRectY, maxRectY);
			}
			else
			{
				cellX = mapEnemyRand.Next(minRectX, maxRectX);
				cellY = mapEnemyRand.Next(minRectY, maxRectY);
			}
			validArea = true;
			if (locBox == 8)
			{
				//find a location that doesn't overlap with another object
				int minAvoidRectX, minAvoidRectY, maxAvoidRectX, maxAvoidRectY;
				GetBoundBox(avoidBox, out minAvoidRectX, out minAvoidRectY, out maxAvoidRectX, out maxAvoidRectY, false);
				if (cellX >= minAvoidRectX && cellX <= maxAvoidRectX && cellY >= minAvoidRectY && cellY <= maxAvoidRectY)
				{
					validArea = false;
				}
			}
			if (validArea && avoidLand)
			{
				if (landData[cellX + cellY * settings.mapWidth] != 0)
				{
					validArea = false;
				}
			}
			if (validArea && avoidUnitDistance > 0)
			{
				if (WithinRangeOfUnits(cellX, cellY, avoidUnitDistance))
				{
					validArea = false;
				}
			}
			counter++;
			if (counter > 2000)
			{
				Debug.Log("safety check");
				validArea = true;
			}
		} while (!validArea);
	}

	/// <summary>
	/// Compares squared distances, so the test needs no square root and is inclusive: with dist 3,
	/// a unit at offset (2, 2) counts (8 ≤ 9) but one at (3, 1) does not (10). Pods, gems and
	/// factories are not checked, so they can land on each other.
	/// </summary>
	bool WithinRangeOfUnits(int cellX, int cellY, int dist)
	{
		foreach(MapEmitter element in emitters)
		{
			int dx = element.cellX - cellX;
			int dy = element.cellY - cellY;
			int cellsDist = dx * dx + dy * dy;
			if (cellsDist <= dist * dist)
				return true;
		}

		foreach(MapStunnerSpawner element in stunnerSpawners)
		{
			int dx = element.cellX - cellX;
			int dy = element.cellY - cellY;
			int cellsDist = dx * dx + dy * dy;
			if (cellsDist <= dist * dist)
				return true;
		}

		foreach (MapDoppelSpawner element in doppelSpawners)
		{
			int dx = element.cellX - cellX;
			int dy = element.cellY - cellY;
			int cellsDist = dx * dx + dy * dy;
			if (cellsDist <= dist * dist)
				return true;
		}

		foreach (MapShipSpawner element in shipSpawners)
		{
			int dx = element.cellX - cellX;
			int dy = element.cellY - cellY;
			int cellsDist = dx * dx + dy * dy;
			if (cellsDist <= dist * dist)
				return true;
		}

		foreach (MapEnergySource element in energySources)
		{
			int dx = element.cellX - cellX;
			int dy = element.cellY - cellY;
			int cellsDist = dx * dx + dy * dy;
			if (cellsDist <= dist * dist)
				return true;
		}
		return false;
	}


	/// <summary>
	/// The settings' ship type value indexes this list by its integer value, so list position n
	/// names enum value n.
	/// </summary>
	string GetShipType(bool doppel)
	{
		string[] shipTypes = new string[]
		{
			"RANDOM",
			"RAND_MED",
			"RAND_SMALL",
			"MIRROR",
			"LATHE",
			"DESTROYER",
			"JOVEN",
			"CRUISER",
			"MICROTANK",
			"TANKER",
			"GRABBER",
			"HAMMER",
			"WOLF",
			"MARAUDER",
			"DISCHARGER",
			"BIGNOSE",
			"CCLASS",
			"CARRIER",
			"VARRO"
		};
		if (doppel)
			return shipTypes[(int)settings.doppelType];
		else
			return shipTypes[(int)settings.shipType];
	}

	string GetShipBehavior()
	{
		string[] behaviors;
	    // Each difficulty from 0 to 2 has its own pair, and any other value uses the default pair.
	    // One enemy-generator draw picks between the two.
	    switch(settings.shipDifficulty)
		{
			case 0:
				behaviors = new string[]{ "ROTATE", "ROTATE_NEAREST_SHIP" };
				break;
			case 1:
				behaviors = new string[]{ "DEFEND", "DEFEND_ROAM" };
				break;
			case 2:
				behaviors = new string[]{ "DEFEND_ROAM", "MOVE_TO_SHIP_SMART" };
				break;
			default:
				behaviors = new string[]{ "MOVE_TO_SHIP", "MOVE_TO_SHIP_SMART" };
				break;
		}
		int idx = mapEnemyRand.Next(0, behaviors.Length);
		return behaviors[idx];
	}

	void GenerateEnemy()
	{
		for (int i=0;i<settings.emitters;i++)
		{
			MapEmitter element = new MapEmitter();

			int cellX, cellY;
			// Enemy units are placed in the enemy box with the enemy generator. Emitters and
			// spawners also need empty land and 3 cells' clearance from listed units.
			GetLocation(this.settings.enemyLocation, this.settings.playerLocation, out cellX, out cellY, true, 3, false);

			// type is 1 to 3 and pattern is 0 to 2, since the upper bounds are exclusive; the
			// SEQUENCE pattern multiplies output by 4. Worked example: type 2 with a non-sequence
			// pattern at medium difficulty gives an interval of 30 * 2 / 10 = 6, and with 5
			// emitters each one caps at 1300 / 5 = 260 particles. The loop only runs when emitters
			// is at least 1, so the divisor is never 0.
			int type = mapEnemyRand.Next(1, 4);
			int pattern = mapEnemyRand.Next(0, 3);
			int multiplier = pattern == (int)GravityWell.ENEMYPATTERN.SEQUENCE ? 4 : 1;
			int totalProductionEachInterval = multiplier * type;
			int productionInterval;
			int maxParticles;
			if (settings.emitterDifficulty == 0)
			{
				//very easy
				productionInterval = 30 * totalProductionEachInterval / 2;
				maxParticles = 500 / settings.emitters;
			} else if (settings.emitterDifficulty == 1) {
				//easy
				productionInterval = 30 * totalProductionEachInterval / 5;
				maxParticles = 1000 / settings.emitters;
			} else if (settings.emitterDifficulty == 2) {
				//medium
				productionInterval = 30 * totalProductionEachInterval / 10;
				maxParticles = 1300 / settings.emitters;
			} else {
				//hard
				productionInterval = 30 * totalProductionEachInterval / 30;
				maxParticles = 2500 / settings.emitters;
			}
				

			element.cellX = cellX;
			element.cellY = cellY;
			element.enemy = true;
			element.productionInterval = productionInterval;
			// Type 1 maps to Z, 2 to RZ and 3 to SEQUENCE. terminationTime is left at 0 for enemy
			// emitters.
			element.particleType = type == 1 ? Particle.ParticleType.Z : (type == 2 ? Particle.ParticleType.RZ : Particle.ParticleType.SEQUENCE);
			element.enemyPattern = (GravityWell.ENEMYPATTERN)pattern;
			element.targetProbability = 90;
			element.emitterTargetProbability = 10;
			element.maxParticles = maxParticles;
				
			emitters.Add(element);
		}

		for (int i=0; i<settings.stunnerSpawners; i++)
		{
			MapStunnerSpawner element = new MapStunnerSpawner();

			int cellX, cellY;
			GetLocation(this.settings.enemyLocation, this.settings.playerLocation, out cellX, out cellY, true, 3, false);

			//how many stunner boats spawn per spawner
			int stunnerCount = mapEnemyRand.Next(1, 4);

			//5400 == 3 minutes
			int initialDelay = mapEnemyRand.Next(5400, 10800 + 1);

			//3600 == 2 minutes
			int delay = mapEnemyRand.Next(3600, 7200 + 1);

			// Both delays above add 1 to Next's exclusive upper bound, so 10800 and 7200 can be
			// drawn; count is 1 to 3.
			element.cellX = cellX;
			element.cellY = cellY;
			element.enemy = true;
			element.count = stunnerCount;
			element.initialDelay = initialDelay;
			element.delay = delay;

			stunnerSpawners.Add(element);
		}

		for (int i = 0; i<settings.doppelSpawners; i++)
		{
			MapDoppelSpawner element = new MapDoppelSpawner();

			int cellX, cellY;
			GetLocation(this.settings.enemyLocation, this.settings.playerLocation, out cellX, out cellY, true, 3, false);

			string shipType = GetShipType(true);
			string shipBehavior = GetShipBehavior();

			element.cellX = cellX;
			element.cellY = cellY;
			element.enemy = true;
			// Delays shrink as doppelDifficulty rises: difficulty 0 gives 7200 and 1200, and
			// difficulty 3 gives 1800 and 300. Difficulty also sets the weapon count, armour from
			// 2 up and production of 0.01 + 0.01 * difficulty, for example 0.03 at 2.
			element.initialDelay = 1800 + (3 - settings.doppelDifficulty) * 1800;
			element.delay = 300 + (3 - settings.doppelDifficulty) * 300;
			element.shipType = shipType;
			element.shipBehavior = shipBehavior;
			element.weaponCount = settings.doppelDifficulty;
			element.hasArmor = settings.doppelDifficulty > 1;
			element.intrinsicEnergyProduction = 0.01f + 0.01f * settings.doppelDifficulty;
			element.weaponRechargeTime = 40 - settings.doppelDifficulty * 10;	//30 - 10.... 40 if no doppel difficulty!
			
			doppelSpawners.Add(element);
		}


		for (int i = 0; i<settings.shipSpawners; i++)
		{
			MapShipSpawner element = new MapShipSpawner();

			int cellX, cellY;
			GetLocation(this.settings.enemyLocation, this.settings.playerLocation, out cellX, out cellY, true, 3, false);

			string shipType = GetShipType(false);
			string shipBehavior = GetShipBehavior();

			element.cellX = cellX;
			element.cellY = cellY;
			element.enemy = true;
			// Uses the same delay scale as doppels, driven by shipDifficulty; production is 0.1 +
			// 0.2 * difficulty, for example 0.5 at 2.
			element.initialDelay = 1800 + (3 - settings.shipDifficulty) * 1800;
			element.delay = 300 + (3 - settings.shipDifficulty) * 300;
			element.shipType = shipType;
			element.shipBehavior = shipBehavior;
			element.intrinsicEnergyProduction = 0.1f + settings.shipDifficulty * 0.2f;

			shipSpawners.Add(element);
		}

		for (int i=0;i<settings.enemyEnergySources;i++)
		{
			MapEnergySource element = new MapEnergySource();

			int cellX, cellY;
			// Energy sources may sit on land but must keep 8 cells from listed units. Each gets a
			// rate of 1 or 2.
			GetLocation(this.settings.enemyLocation, this.settings.playerLocation, out cellX, out cellY, false, 8, false);

			int energyRate = mapEnemyRand.Next(1, 3);

			element.cellX = cellX;
			element.cellY = cellY;
			// Unbuilt enemy sources keep enemyAndBuilt false.
			if (settings.enemyMinesBuilt != 0)
			{
				element.enemyAndBuilt = true;
			}
			element.energyRate = energyRate;

			energySources.Add(element);
		}
	}

	/// <summary>
	/// Places the player's units in the player's box, avoiding the enemy's box only when the
	/// player's box is 8. Energy sources come first, so the later gems, pods and emitters keep
	/// their distance from them. Emitter type and pattern are drawn from the enemy generator, so
	/// changing playerEmitters shifts every later enemy draw.
	/// </summary>
	void GeneratePlayer()
	{
		for (int i=0;i<settings.energySources;i++)
		{
			MapEnergySource element = new MapEnergySource();

			int cellX, cellY;
			GetLocation(this.settings.playerLocation, this.settings.enemyLocation, out cellX, out cellY, false, 8, true);

			int energyRate;
			// The rate is drawn from energySourceRate - 1 to energySourceRate + 1 inclusive,
			// floored at 0: rate 2 gives 1 to 3, and rate 0 gives 0 or 1.
			int minEnergy = settings.energySourceRate - 1;
			if (minEnergy < 0) minEnergy = 0;
			int maxEnergy = settings.energySourceRate + 1;
			energyRate = mapPlayerRand.Next(minEnergy, maxEnergy+1);

			element.cellX = cellX;
			element.cellY = cellY;
			element.energyRate = energyRate;

			energySources.Add(element);
		}

		for (int i=0;i<settings.ampGems;i++)
		{
			MapAmpGem element = new MapAmpGem();

			int cellX, cellY;
			// Gems, pods and the factory keep 3 cells from emitters, spawners and energy sources
			// only.
			GetLocation(this.settings.playerLocation, this.settings.enemyLocation, out cellX, out cellY, false, 3, true);

			element.cellX = cellX;
			element.cellY = cellY;

			ampGems.Add(element);
		}

		for (int i = 0; i<settings.energyPods; i++)
		{
			MapEnergyPod element = new MapEnergyPod();

			int cellX, cellY;
			GetLocation(this.settings.playerLocation, this.settings.enemyLocation, out cellX, out cellY, false, 3, true);
			
			element.cellX = cellX;
			element.cellY = cellY;

			energyPods.Add(element);
		}
						
		for (int i=0;i<settings.playerEmitters;i++)
		{
			MapEmitter element = new MapEmitter();

			int cellX, cellY;
			GetLocation(this.settings.playerLocation, this.settings.enemyLocation, out cellX, out cellY, true, 3, true);

			int type = mapEnemyRand.Next(1, 4);
			int pattern = mapEnemyRand.Next(0, 3);
			int multiplier = pattern == (int)GravityWell.ENEMYPATTERN.SEQUENCE ? 4 : 1;
			int totalProductionEachInterval = multiplier * type;

			int productionInterval;
			int terminationTime = 3600;
			int maxParticles;
			// The base interval is 30 for a rate of 0 or less, otherwise 30 / rate rounded; it is
			// then scaled by output per interval. For example, rate 2 gives 15, and a
			// SEQUENCE-pattern type 3 emitter gives 15 * 12 = 180.
			if (settings.playerEmitterRate <= 0)
				productionInterval = 30;
			else
				productionInterval = Mathf.RoundToInt(30.0f / settings.playerEmitterRate);
			productionInterval = productionInterval * totalProductionEachInterval;
			// The loop only runs when playerEmitters is at least 1, so the divisor is never 0; 3
			// emitters cap at 250 each.
			maxParticles = 750 / settings.playerEmitters;

			element.cellX = cellX;
			element.cellY = cellY;
			element.enemy = false;
			element.productionInterval = productionInterval;
			element.particleType = type == 1 ? Particle.ParticleType.Z : (type == 2 ? Particle.ParticleType.RZ : Particle.ParticleType.SEQUENCE);
			element.enemyPattern = (GravityWell.ENEMYPATTERN)pattern;
			// Player emitters get zero for both probabilities and a termination time of 3600,
			// unlike enemy ones.
			element.targetProbability = 0;
			element.emitterTargetProbability = 0;
			element.terminationTime = terminationTime;
			element.maxParticles = maxParticles;

			emitters.Add(element);
		}

		// At most one factory is placed, and the setting's value becomes its gem limit.
		if (settings.ampGemFactory > 0)
		{
			MapAmpGemFactory factory = new MapAmpGemFactory();

			int cellX, cellY;
			GetLocation(this.settings.playerLocation, this.settings.enemyLocation, out cellX, out cellY, false, 3, true);
			
			factory.cellX = cellX;
			factory.cellY = cellY;
			factory.maxGems = settings.ampGemFactory;

			ampGemFactories.Add(factory);
		}
	}

	/// <summary>
	/// Above 1, each channel moves toward white by multiplier - 1, so 1.5 turns 0.4 into 0.4 + 0.6
	/// * 0.5 = 0.7 and 2 gives pure white. At 1 or below, each channel is scaled. Alpha is left as
	/// it is.
	/// </summary>
	public static void ColorTransformPixel(ref Color c, float multiplier)
	{
		float a;
		float b;
		float c2;
		
		if (multiplier > 1)
		{
			float diff = multiplier - 1;
			a = c.r + (1.0f - c.r) * diff;
			b = c.g + (1.0f - c.g) * diff;
			c2 = c.b + (1.0f - c.b) * diff;
			if (a > 1) a = 1;
			if (b > 1) b = 1;
			if (c2 > 1) c2 = 1;
		} else {
			a = c.r * multiplier;
			if (a > 1) a = 1;
			b = c.g * multiplier;
			if (b > 1) b = 1;
			c2 = c.b * multiplier;
			if (c2 > 1) c2 = 1;
		}
		
		c.r = a;
		c.g = b;
		c.b = c2;
	}

	public Texture2D GeneratePreviewTexture(FilterMode fm = FilterMode.Trilinear)
	{
		int w = settings.mapWidth;
		int h = settings.mapHeight;

		Texture2D tex2 = new Texture2D(w, h, TextureFormat.ARGB32, false);
		tex2.wrapMode = TextureWrapMode.Clamp;
		tex2.filterMode = fm;


		for (int y = 0; y < h; y++)
		{
			for (int x = 0; x < w; x++)
			{
				// One texture pixel per map cell, with the same x + y * mapWidth indexing as the
				// grids.
				int val = landData[x + y * settings.mapWidth];

				Color pixel;
				// color a pixel based on terrain
				// water?
				if (val == 0)
				{
					// color based on plasma
					int plasma = plasmaData[x + y * settings.mapWidth];
					if (plasma != 0)
					{ 
						// Values above 10 are the enemy's plasma (11) and show red, while the
						// player's (1) shows blue; empty cells start black.
						if (plasma > 10)
							pixel = new Color(0.7f, 0.0f, 0.0f, 1f);
						else
							pixel = new Color(0.0f, 0.0f, 0.7f, 1f);
					} else
					{
						pixel = new Color(0f, 0f, 0f, 1f);
					}

					int playerStruc = playerStrucData[x + y * settings.mapWidth];
					// Struc tints add on top of the plasma colour. Player struc is checked first,
					// so enemy struc shows only where the player has none.
					if (playerStruc != 0)
					{ 
						pixel = new Color(pixel.r + 0.3f, pixel.g + 0.3f, pixel.b + 1f, pixel.a);
					} else
					{ 
						int enemyStruc = enemyStrucData[x + y * settings.mapWidth];
						if (enemyStruc != 0)
						{ 
							pixel = new Color(pixel.r + 1, pixel.g + 0.3f, pixel.b + 0.3f, pixel.a);
						}
					}
				} else
				{
					// Samples the land strip at x = 3 + (level - 1) * 261, y = 3, so level 1 reads
					// x 3 and level 3 reads x 525. The brightening factor runs from 1 at level 1
					// to 2 at level 5, which turns level 5 pure white.
					int sx = 3 + (val - 1) * (252 + 9);
					int sy = 3;
					
					// color based on land height
					pixel = manager.landTextureStrip.GetPixel(sx, sy);
					ColorTransformPixel(ref pixel, 1 + ((val - 1) / 4.0f));
				}

				tex2.SetPixel(x, y, pixel);
			}
		}

		//now paint the icons for all the map elements

		Color[] energyPixels = manager.previewEnergySourceIcon.GetPixels();
		Color[] enemyEnergyMine = manager.previewEnemyEnergyMineIcon.GetPixels();
		Color[] ampGemPixels = manager.previewAmpGemIcon.GetPixels();
		Color[] ampGemFactoryPixels = manager.previewAmpGemFactoryIcon.GetPixels();
		Color[] energyPodPixels = manager.previewEnergyPodIcon.GetPixels();
		Color[] emitterPixels = manager.previewEmitterIcon.GetPixels();
		Color[] playerEmitterPixels = manager.previewPlayerEmitterIcon.GetPixels();
		Color[] stunnerSpawnerPixels = manager.previewStunnerSpawnerIcon.GetPixels();
		Color[] doppelSpawnerPixels = manager.previewDoppelSpawnerIcon.GetPixels();
		Color[] shipSpawnerPixels = manager.previewShipSpawnerIcon.GetPixels();

		// Icons are treated as 10 pixels wide and offset by -5 in x and y, so they centre on the
		// unit's cell.
		int iconCellSize = 10;
		int iconHalfCellSize = iconCellSize / 2;

		// Reads back the terrain just set with SetPixel so icons can be blended in an array, then
		// writes it once with SetPixels.
		Color[] previewPixels = tex2.GetPixels();

		// Later loops paint over earlier ones, so emitters end up on top, and an enemy mine icon
		// is layered over its energy source icon.
		foreach (MapEnergySource source in energySources)
		{
			MergePixels(
				(int)(source.cellX) - iconHalfCellSize,
				(int)(source.cellY) - iconHalfCellSize,
				tex2.width, iconCellSize, energyPixels, previewPixels);

			if (source.enemyAndBuilt)
			{
				MergePixels(
					(int)(source.cellX) - iconHalfCellSize,
					(int)(source.cellY) - iconHalfCellSize,
					tex2.width, iconCellSize, enemyEnergyMine, previewPixels);
			}
		}
			
		foreach (MapEnergyPod energy in energyPods)
		{
			MergePixels(
				(int)(energy.cellX) - iconHalfCellSize,
				(int)(energy.cellY) - iconHalfCellSize,
				tex2.width, iconCellSize, energyPodPixels, previewPixels);
		}

		foreach (MapAmpGem amp in ampGems)
		{
			MergePixels(
				(int)(amp.cellX) - iconHalfCellSize,
				(int)(amp.cellY) - iconHalfCellSize,
				tex2.width, iconCellSize, ampGemPixels, previewPixels);
		}
			
		foreach (MapAmpGemFactory amp in ampGemFactories)
		{
			MergePixels(
				(int)(amp.cellX) - iconHalfCellSize,
				(int)(amp.cellY) - iconHalfCellSize,
				tex2.width, iconCellSize, ampGemFactoryPixels, previewPixels);
		}


		foreach (MapStunnerSpawner spawner in stunnerSpawners)
		{
			MergePixels(
				(int)(spawner.cellX) - iconHalfCellSize,
				(int)(spawner.cellY) - iconHalfCellSize,
				tex2.width, iconCellSize, stunnerSpawnerPixels, previewPixels);
		}

		foreach (MapDoppelSpawner spawner in doppelSpawners)
		{
			MergePixels(
				(int)(spawner.cellX) - iconHalfCellSize,
				(int)(spawner.cellY) - iconHalfCellSize,
				tex2.width, iconCellSize, doppelSpawnerPixels, previewPixels);
		}

		foreach (MapShipSpawner spawner in shipSpawners)
		{
			MergePixels(
				(int)(spawner.cellX) - iconHalfCellSize,
				(int)(spawner.cellY) - iconHalfCellSize,
				tex2.width, iconCellSize, shipSpawnerPixels, previewPixels);
		}

		foreach (MapEmitter emitter in emitters)
		{

			if (emitter.enemy)
			{
				MergePixels(
					(int)(emitter.cellX) - iconHalfCellSize,
					(int)(emitter.cellY) - iconHalfCellSize,
					tex2.width, iconCellSize, emitterPixels, previewPixels);
			}
			else
			{
				MergePixels(
					(int)(emitter.cellX) - iconHalfCellSize,
					(int)(emitter.cellY) - iconHalfCellSize,
					tex2.width, iconCellSize, playerEmitterPixels, previewPixels);
			}
        }
        
		tex2.SetPixels(previewPixels);

		// Apply uploads the pixels without rebuilding mipmaps; the texture was created without a
		// mip chain.
		tex2.Apply(false);

		Resources.UnloadUnusedAssets();

		System.GC.Collect();

		return tex2;
	}

	//merge an icon from the source image... 
	void MergePixels(int dstX, int dstY, int dstW, int srcW, Color[] srcPixels, Color[] dstPixels)
	{
		// Destination height comes from the array length. Source index i maps to column i % srcW
		// and row i / srcW, and icon pixels that fall off the preview are skipped, so icons at the
		// edge are clipped.
		int dstH = dstPixels.Length / dstW;
		for (int i=0;i<srcPixels.Length;i++)
		{
			int x = i % srcW;
			int y = i / srcW;

			//bounds check
			if (dstX + x < 0 || dstX + x >= dstW || dstY + y < 0 || dstY + y >= dstH)
				continue;

			Color src = srcPixels[i];
			int idx = (dstX + x) + (dstY + y) * dstW;
			Color dst = dstPixels[idx];
			// Blends by the icon's alpha and forces the result opaque: a white pixel with alpha
			// 0.25 over black gives 0.25 grey.
			Color result = Color.Lerp(dst, src, src.a);

			dstPixels[idx] = new Color(result.r, result.g, result.b, 1);
		}
	}
}
