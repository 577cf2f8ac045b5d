/*
 * Holds a ship layout as a grid of integer hull-type codes plus a list of module placements, and
 * turns it into build costs, live hull sections, modules, a generated surface texture and NBT
 * data. The hullPlan setter keeps hullSections the same size as the grid and empty, so hull
 * sections must be created again after any new plan is assigned. CreateHullSections fills that
 * array, and UpdateHullSections, ScanHull, GetModule and ReadData then work on the filled cells.
 * ScanHull finds the sections connected to the command module cell, and
 * DestroyDisconnectedHullSections removes the rest. Positions are taken relative to commandModuleX
 * and commandModuleY, so those must name a cell that holds a hull section.
 */
using System;
using UnityEngine;
using NBT;
using NBT.Tags;
using System.Collections;
using System.Collections.Generic;

public class ShipPlan {

	/// <summary>
	/// Anchor cell of a module; GetModule checks the footprint from (locX, locY) toward larger x
	/// and y.
	/// </summary>
	public struct ModulePlan{
		public ModuleType moduleType;
		public int locX, locY;
		public ModulePlan(ModuleType moduleType, int locX, int locY){
			this.moduleType = moduleType;
			this.locX = locX;
			this.locY = locY;
		}
	}
	/// <summary>
	/// Ordinals index moduleSizes (two entries each) and moduleCosts; LOCOMMAND is an alias with
	/// the same value as COMMAND.
	/// </summary>
	public enum ModuleType {
		COMMAND, CANNON, PARTICLEBEAM, MISSILELAUNCHER, SPACE, ENGINE, TANK, CARGODRONE, PORT, LATHE, FIGHTERBASE, PARTICLEMAKER,
		SHIELD, INFECTOR, REACTOR, HEADQUARTERS, PARTICLEGRABBER, MK7, DISCHARGE, BLANK,
		LOCOMMAND = COMMAND
	}
	public float ENEMY_ENERGY_PROD_RATE;
	public int CM_BUILD_COST = 5;
	/// <summary>
	/// First index is x (width, GetLength(0)) and second is y in every method except
	/// GetHullSizeAndCost1, which only counts cells and so gets the same totals.
	/// </summary>
	int[,] _hullPlan;
	/// <summary>
	/// Grid cell of the command module: the centre of rotation in UpdateHullSections and the start
	/// cell of ScanHull.
	/// </summary>
	public int commandModuleX;
	public int commandModuleY;
	public List<ModulePlan> modules;
	/// <summary>
	/// Same size as the hull plan; a cell is null where no section was created.
	/// </summary>
	HullSection[,] hullSections;
	public int totalHullCount;
	public int redPlasmaCount;
	public int bluePlasmaCount;
	public byte[] customTexture, customBumpMapTexture;
	/// <summary>
	/// Z coordinate given to every module that CreateModule spawns.
	/// </summary>
	public float zPosition;
    /// <summary>
    /// Pixels per hull grid cell in the generated texture.
    /// </summary>
    int textureCellSize = 16;
    /// <summary>
    /// Search radius in pixels for edge distance, and the distance that maps to full brightness in
    /// the height map.
    /// </summary>
    int maxEdgeD = 15;
    int S = 1;

	public ShipPlan(int[,] hullPlan, int commandModuleX, int commandModuleY){
		this.hullPlan = hullPlan;
		this.commandModuleX = commandModuleX;
		this.commandModuleY = commandModuleY;
		hullSections = new HullSection[hullPlan.GetLength(0), hullPlan.GetLength(1)];
	}
	/// <summary>
	/// Width and height pairs by ModuleType ordinal: CANNON (1) reads entries 2 and 3, giving a 2x2
	/// footprint.
	/// </summary>
	static int[] moduleSizes = new int[] { 3,3, 2,2, 1,1, 2,2, 1,1, 2,3, 3,3, 3,3, 3,3, 3,3, 15,3, 1,1, 3,3, 2,2, 3,3, 5,9, 3,3, 5,5, 3,3};
	/// <summary>
	/// Build cost by ModuleType ordinal, for example CANNON (1) costs 15.
	/// </summary>
	public static int[] moduleCosts = new int[] { 0, 15, 10, 20, 15, 20,
		5, 25, 25, 25, 100, 15, 20, 0, 20, 0, 30, 100, 25 }; 
	
	public int[,] hullPlan{
		get{return _hullPlan;}
		set{
			_hullPlan = value;
			// Allocates a new empty array; sections already in the old array are dropped without
			// being destroyed.
			hullSections = new HullSection[ hullPlan.GetLength(0), hullPlan.GetLength(1) ];
		}
	}
	public Vector2 GetHullCenter(){
		// Truncates half of each dimension, so a 7 by 4 hull gives (3, 2).
		return new Vector2( (int)(GetHullWidth() / 2f), (int)(GetHullHeight() / 2f));
	}
	public Vector2 GetCenterOffsetFromCommandModule(){
		return GetHullCenter() - new Vector2(commandModuleX, commandModuleY);
	}
	/// <summary>
	/// Sum of the command module cost, the module costs and the hull cost, with the hull cost
	/// truncated to an int after adding it up.
	/// </summary>
	public static int GetTotalCost1(int[,] hullPlan, List<ModulePlan> inventoryModules){
		int cmCost = GetCommandModuleBuildCost1 (hullPlan);
		int moduleCost = GetModulesCost (inventoryModules);
		int hullSize;
		float hullCost;
		GetHullSizeAndCost1 (out hullSize, out hullCost, hullPlan);
		return cmCost + moduleCost + (int)hullCost;
	}

	public static int GetTotalCost2(Dictionary<Tuple<int, int>, HullSectionImage> editHull, List<ModulePlan> inventoryModules){
		int cmCost = GetCommandModuleBuildCost2 (editHull);
		int moduleCost = GetModulesCost (inventoryModules);
		int hullSize;
		float hullCost;
		GetHullSizeAndCost2 (out hullSize, out hullCost, editHull);
		return cmCost + moduleCost + (int)hullCost;
	}

	public static int GetCommandModuleBuildCost1(int[,] hullPlan){
		int hullSize;
		float hullCost;
		GetHullSizeAndCost1 (out hullSize, out hullCost, hullPlan);
		return GetCommandModuleCostFromHullSize (hullSize);
	}


	public static int GetCommandModuleBuildCost2(Dictionary<Tuple<int,int>, HullSectionImage> editHull){
		int hullSize;
		float hullCost;
		GetHullSizeAndCost2 (out hullSize, out hullCost, editHull);
		return GetCommandModuleCostFromHullSize (hullSize);
	}

	/// <summary>
	/// 5 plus 0.0003 times (hullSize minus 9) to the power 2.45, truncated: 9 cells give 5, while
	/// 109 cells give 5 + 0.0003 * 79433 ≈ 28.8, so 28.
	/// </summary>
	public static int GetCommandModuleCostFromHullSize(int hullSize){
		return (int)(((double)(5)) + .0003*Mathf.Pow((float)(hullSize-9),2.45f));
	}

	/// <summary>
	/// Prices the editor's hull when one is passed; otherwise it prices this plan's hullPlan.
	/// </summary>
	public int GetCommandModuleBuildCost(Dictionary<Tuple<int,int>, HullSectionImage> editHull=null){
		if (editHull != null) {
			return GetCommandModuleBuildCost2 (editHull);
		} else {
			return GetCommandModuleBuildCost1 (hullPlan);
		}
	}

	public static int GetModulesCost(HashSet<InventoryModule> inventoryModules){
		int ret = 0;
		foreach (InventoryModule im in inventoryModules) {
			ret += moduleCosts [(int)im.moduleType];
		}
		return ret;
	}

	public static int GetModulesCost(List<ModulePlan> modules){
		int ret = 0;
		foreach(ModulePlan module in modules){
			ret += moduleCosts [(int)module.moduleType];
		}
		return ret;
	}

	/// <summary>
	/// A cell counts when its code lies between 0 and ARMOR8 and is not NONE; codes outside that
	/// range add to neither output.
	/// </summary>
	public static void GetHullSizeAndCost1(out int hullSize, out float hullCost, int[,] hullPlan){
		hullSize = 0;
		hullCost = 0;
		for (int x = 0; x < hullPlan.GetLength(1); x++) {
			for (int y = 0; y < hullPlan.GetLength(0); y++) {
				int hullType = hullPlan [y, x];
				if (hullType >= 0 && hullType <= (int)(HullSection.HullType.ARMOR8)) {
					HullSection.HullType ht = (HullSection.HullType)(hullType);
					if (ht != HullSection.HullType.NONE) {
						hullSize++;
						float cost, health;
						HullSection.GetBuildCostAndHealth (ht, out cost, out health);
						hullCost += cost;
					}
				}
			}
		}
	}

	/// <summary>
	/// Same rule as GetHullSizeAndCost1, applied to the editor's section images rather than a grid.
	/// </summary>
	public static void GetHullSizeAndCost2(out int hullSize, out float hullCost, Dictionary<Tuple<int,int>, HullSectionImage> editHull){
		hullSize = 0;
		hullCost = 0;
		foreach (HullSectionImage image in editHull.Values) {
			int hullType = (int)image.hullType;
			if (hullType >= 0 && hullType <= (int)(HullSection.HullType.ARMOR8)) {
				HullSection.HullType ht = (HullSection.HullType)(hullType);
				if (ht != HullSection.HullType.NONE) {
					hullSize++;
					float cost, health;
					HullSection.GetBuildCostAndHealth (ht, out cost, out health);
					hullCost += cost;
				}
			}
		}
	}

	public void GetHullSizeAndCost(out int hullSize, out float hullCost, Dictionary<Tuple<int,int>, HullSectionImage> editHull=null){
		hullSize = 0;
		hullCost = 0;
		if (editHull != null) {
			GetHullSizeAndCost2 (out hullSize, out hullCost, editHull);
		} else {
			GetHullSizeAndCost1 (out hullSize, out hullCost, hullPlan);
		}
	}
	/// <summary>
	/// Chooses the subclass by exact string match; any name not listed, including null, gets a
	/// Ship99.
	/// </summary>
	public static ShipPlan CreateShipPlan(string type){
		if (type == "EnemyShip0") {
			return new EnemyShip0 ();
		} else if (type == "EnemyShip1") {
			return new EnemyShip1 ();
		} else if (type == "Ship0") {
			return new Ship0 ();
		} else if (type == "Ship1") {
			return new Ship1 ();
		} else if (type == "Ship2") {
			return new Ship2 ();
		} else if (type == "Ship3") {
			return new Ship3 ();
		} else if (type == "Ship4") {
			return new Ship4 ();
		} else if (type == "Ship5") {
			return new Ship5 ();
		} else if (type == "Ship6") {
			return new Ship6 ();
		} else if (type == "Ship7") {
			return new Ship7 ();
		} else if (type == "Ship8") {
			return new Ship8 ();
		} else if (type == "Ship9") {
			return new Ship9 ();
		} else if (type == "Ship10") {
			return new Ship10 ();
        } else if (type == "Ship99") {
            return new Ship99();
        }
        return new Ship99();
    }

	public static int GetModuleWidth(ModuleType mt){
		return moduleSizes [(int)mt * 2];
	}
	public static int GetModuleHeight(ModuleType mt){
		return moduleSizes [(int)mt * 2 + 1];
	}

	public int GetHullWidth(){
		return hullPlan.GetLength (0);
	}
	public int GetHullHeight(){
		return hullPlan.GetLength (1);
	}
	public HullSection[,] GetHullSections(){
		return hullSections;
	}
	public void AddModulePlan(ModuleType t, int locX, int locY){
		if (modules == null) {
			modules = new List<ModulePlan>();
		}
		modules.Add(new ModulePlan(t, locX, locY));
	}
	/// <summary>
	/// Linear scan; a plan with no module list has no modules.
	/// </summary>
	public bool ContainsModulePlan(ModuleType t){
		if (modules == null) {
			return false;
		}
		foreach (ModulePlan mp in modules) {
			if (mp.moduleType == t) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Copies entries into the existing list instead of replacing it, so holders of that list see
	/// the new contents.
	/// </summary>
	public void SetModulePlans(List<ModulePlan> plans){
		ClearModulePlans ();
		if (modules == null) {
			modules = new List<ModulePlan>();
		}
		foreach (ModulePlan mp in plans) {
			modules.Add (mp);
		}
	}
	public void ClearModulePlans(){
		if (modules != null) {
			modules.Clear ();
		}
	}
	public bool ContainsModulePlan(string moduleName, int x, int y){
		if (modules == null) {
			return false;
		}
		// Enum.Parse is case-sensitive and throws on a name that is not a ModuleType member.
		ModuleType mt = (ModuleType)Enum.Parse(typeof(ModuleType), moduleName);
		foreach (ModulePlan mp in modules) {
			if (mp.moduleType == mt && mp.locX == x && mp.locY == y) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Builds one HullSection for each valid non-NONE cell, then runs UpdateHullSections so that
	/// each new section gets a world position at once.
	/// </summary>
	public void CreateHullSections(CommandModule cm){ // only call from host!
		for (int y = 0; y < hullPlan.GetLength(1); y++) {
            for (int x = 0; x < hullPlan.GetLength(0); x++) {
                int hullType = hullPlan[x, y];
                if (hullType >= 0 && hullType <= (int)(HullSection.HullType.ARMOR8)) {
					HullSection.HullType ht = (HullSection.HullType)(hullType);
					if (ht != HullSection.HullType.NONE) {
						HullSection h = new HullSection (cm, this, x, y, ht, Vector3.zero);
						hullSections [x, y] = h;
					}
				}
			}
		}
		UpdateHullSections (cm);
	}
	/// <summary>
	/// Also resets the hull and plasma totals and recounts them from the live sections each call.
	/// </summary>
	public void UpdateHullSections(CommandModule cm){ // this is called on all machines.
		float angleRad = cm.transform.eulerAngles.z * Mathf.Deg2Rad;
		float s = Mathf.Sin(angleRad);
		float c = Mathf.Cos(angleRad);
		totalHullCount = 0;
		redPlasmaCount = 0;
		bluePlasmaCount = 0;
		for (int y = 0; y < hullPlan.GetLength(1); y++) {
			for (int x = 0; x < hullPlan.GetLength(0); x++) {
				HullSection h = hullSections [x, y];
				if (h != null) {
					totalHullCount++;
					int relx = h.bodyPlanX - commandModuleX;
					int rely = h.bodyPlanY - commandModuleY;
					// Rotates the grid offset from the command module by the module's z angle,
					// then scales it to world units; at 90° an offset of (1, 0) becomes (0,
					// GRID_SIZE).
					float relx2 = (relx * c - rely * s) * GameSpace.GRID_SIZE;
					float rely2 = (relx * s + rely * c) * GameSpace.GRID_SIZE;
					h.rotation = angleRad;
					// Saves the previous position before overwriting it.
					h.lastPosition = h.position;
					h.position = new Vector3(cm.transform.position.x + relx2, cm.transform.position.y + rely2, 0);
					if (h.overRedPlasma) {
						redPlasmaCount++;
					}
					if (h.overBluePlasma) {
						bluePlasmaCount++;
					}
					h.ShowHullBuildIndicator ();
					h.ClearEnergyBits ();
				}
			}
		}
	}
	/// <summary>
	/// Leaves the array entries in place; only each section's own destroy routine runs.
	/// </summary>
	public void DestroyHullSections(bool permanent, bool editMode=false){ // this is called on all machines.
		for (int y = 0; y < GetHullHeight(); y++) {
			for (int x = 0; x < GetHullWidth(); x++) {
				HullSection h = hullSections [x, y];
				if (h != null) {
					h.DestroyHullSection (permanent, editMode);
				}
			}
		}
	}
	/// <summary>
	/// Expects the scanned grid from ScanHull; unmarked cells lose their section unless it is still
	/// being built, and it is destroyed non-permanently.
	/// </summary>
	public void DestroyDisconnectedHullSections(bool[,] scanned){
		for (int y = 0; y < GetHullHeight (); y++) {
			for (int x = 0; x < GetHullWidth (); x++) {
				if (!scanned [x, y]) {
					HullSection h = hullSections [x, y];
					if (h != null && !h.isBuilding) {
						h.DestroyHullSection (false, false);
					}
				}
			}
		}
	}
	public List<HullSection> ScanHull(out float totalEnergyNeeded, out bool[,] scanned, out int scannedCount){// called on host or local if non-networked
		scanned = new bool[GetHullWidth(), GetHullHeight()];
		scannedCount = 0;
		// do a breadth first traversal of the hull to find all sections that need energy. and to find out if the hull is connected.
		totalEnergyNeeded = 0;
		List<HullSection> needEnergy = new List<HullSection>();
		// Throws if the command module cell holds no section.
		HullSection h = hullSections [commandModuleX, commandModuleY];
		Queue<HullSection> q = new Queue<HullSection> ();
		scanned [h.bodyPlanX, h.bodyPlanY] = true;
		scannedCount++;
		q.Enqueue (h);
		// If the command module section itself needs energy, only it is returned: the total stays
		// 0 and scanned marks just that cell.
		if (h.GetEnergyNeeded () > 0) {
			needEnergy.Add (h);
			return needEnergy;
		}
		int cnt = 0;
		do {
			cnt++;
			h = q.Dequeue ();
			float e = h.GetEnergyNeeded ();
			// A section that needs energy is collected, but its neighbours are not queued from it,
			// so the search does not pass through such sections.
			if (e > 0) {
				totalEnergyNeeded += e;
				needEnergy.Add (h);
			} else {
				// Queues the four orthogonal neighbours that exist and are unmarked; marking them
				// when queued keeps any cell from being queued twice.
				if (h.bodyPlanX > 0) {
					HullSection h2 = hullSections [h.bodyPlanX - 1, h.bodyPlanY];
					if (h2 != null && !scanned [h.bodyPlanX - 1, h.bodyPlanY]) {
						scanned [h.bodyPlanX - 1, h.bodyPlanY] = true;
						scannedCount++;
						q.Enqueue (h2);
					}
				}
				if (h.bodyPlanY > 0) {
					HullSection h2 = hullSections [h.bodyPlanX, h.bodyPlanY - 1];
					if (h2 != null && !scanned [h.bodyPlanX, h.bodyPlanY - 1]) {
						scanned [h.bodyPlanX, h.bodyPlanY - 1] = true;
						scannedCount++;
						q.Enqueue (h2);
					}
				}
				if (h.bodyPlanX < GetHullWidth () - 1) {
					HullSection h2 = hullSections [h.bodyPlanX + 1, h.bodyPlanY];
					if (h2 != null && !scanned [h.bodyPlanX + 1, h.bodyPlanY]) {
						scanned [h.bodyPlanX + 1, h.bodyPlanY] = true;
						scannedCount++;
						q.Enqueue (h2);
					}
				}
				if (h.bodyPlanY < GetHullHeight () - 1) {
					HullSection h2 = hullSections [h.bodyPlanX, h.bodyPlanY + 1];
					if (h2 != null && !scanned [h.bodyPlanX, h.bodyPlanY + 1]) {
						scanned [h.bodyPlanX, h.bodyPlanY + 1] = true;
						scannedCount++;
						q.Enqueue (h2);
					}
				}
			}
		} while (q.Count > 0 && cnt<99999);
		return needEnergy;
	}
    
	public Module GetModule(ModulePlan mp, CommandModule cm, bool skipBuild=false){
		// The anchor cell's existing module is returned first, so a module that is already built
		// is not built again.
		HullSection h = hullSections [mp.locX, mp.locY];
		if (h != null && h.occupyingModule != null) {
			return h.occupyingModule;
		}
        if (skipBuild) {
            return null;
        }
        int w = GetModuleWidth(mp.moduleType);
		int hh = GetModuleHeight (mp.moduleType);

		bool bail = false;
		// Every cell of the width by height footprint must hold a live section that is not
		// building; the inner break together with the !bail test ends both loops.
		for (int y = mp.locY; y < mp.locY + hh && !bail; y++) { // traverse every grid cell in the hull and check for hull piece
			for (int x = mp.locX; x < mp.locX + w; x++) {
				h = hullSections [x, y];
				if (h == null || h.dead || h.isBuilding) {
					bail = true;
					break;
				}
			}
		}
		if (!bail) {
			return CreateModule(mp, cm);
		} else {
			return null;
		}
	}
	private Module CreateModule(ModulePlan mp, CommandModule cm){ // only call from host!!!
		// Spawns the module by its enum name, keeps the spawned x and y, and only replaces z with
		// zPosition.
		GameObject o = Module.CreateModule(mp.moduleType.ToString());
		if (o != null) {
			o.transform.position = new Vector3 (o.transform.position.x, o.transform.position.y, this.zPosition);
			Module m = o.GetComponent <Module> ();
			m.Init (this, mp.locX, mp.locY);
			m.commandModule = cm;
			// The module takes the enemy flag from the owning command module.
			m.enemy = cm.enemy;
			return m;
		}
		return null;
	}

    public Texture2D GetBaseHeightTexture() {
        // For a 10 by 6 hull at 16 pixels per cell, this is a 160 by 96 mask.
        int textureWidth = GetHullWidth() * textureCellSize;
        int textureHeight = GetHullHeight() * textureCellSize;
        Color32[] pixels = new Color32[textureWidth * textureHeight];
        for (int y = 0; y < GetHullHeight(); y++) {
            for (int x = 0; x < GetHullWidth(); x++) {
                DrawTextureShape(textureCellSize, hullPlan, pixels, textureWidth, textureHeight, x, y);
            }
        }
        // Turns the opaque and transparent mask into greyscale heights, then passes them to
        // NormalFromHeight with a strength of 4.
        DrawHeightMap(pixels, textureWidth, textureHeight);
        Color32[] bumpmapPixels = NormalFromHeight.GetNormalMap(pixels, textureWidth, textureHeight, 4f);
        // The normal map is stored twice, stacked, which is why the texture below is twice the
        // hull height in pixels.
        Color32[] allPixels = new Color32[bumpmapPixels.Length * 2];
        bumpmapPixels.CopyTo(allPixels, 0);
        bumpmapPixels.CopyTo(allPixels, bumpmapPixels.Length);
        Texture2D t = new Texture2D(GetHullWidth() * textureCellSize, GetHullHeight()  * textureCellSize * 2, TextureFormat.ARGB32, true);
        t.wrapMode = TextureWrapMode.Clamp;
        t.filterMode = FilterMode.Point;
        t.SetPixels32(allPixels);
        t.Apply();
        return t;
    }
    /// <summary>
    /// Reads distances from the untouched pixels and writes into a copy, so that pixels already
    /// converted do not change distances measured later.
    /// </summary>
    void DrawHeightMap(Color32[] pixels, int textureWidth, int textureHeight) {
        Color32[] cp = new Color32[pixels.Length];
        pixels.CopyTo(cp, 0);
        for (int y = 0; y < textureHeight; y++) {
            for (int x = 0; x < textureWidth; x++) {
                Color32 c = pixels[x + y * textureWidth];
                float d = GetNearestEdgeDistance(pixels, textureWidth, textureHeight, x, y);
                // Pixels with no edge within maxEdgeD keep their mask colour; a distance of 3
                // gives grey (3 / 15) * 255 = 51, fully opaque.
                if (d >= 0) {
                    byte gv = (byte)( (d / (float)(maxEdgeD)) * 255);
                    cp[x + y * textureWidth] = new Color32(gv, gv, gv, 255);
                }
            }
        }
        cp.CopyTo(pixels, 0);
    }
    /// <summary>
    /// For each radius i from 0 to 14, tests the four axis points and then four diagonal points at
    /// int(0.707 * i) per axis; i = 10 tests (7, 7). A transparent pixel returns 0 at i = 0.
    /// </summary>
    float GetNearestEdgeDistance(Color32[] pixels, int textureWidth, int textureHeight, int x, int y) {
        for (int i = 0; i < maxEdgeD; i++) {
            if (GetAlpha(pixels, textureWidth, textureHeight, x + i, y)) {
                return i;
            } else if (GetAlpha(pixels, textureWidth, textureHeight, x - i, y)) {
                return i;
            } else if (GetAlpha(pixels, textureWidth, textureHeight, x, y + i)) {
                return i;
            } else if (GetAlpha(pixels, textureWidth, textureHeight, x, y - i)) {
                return i;
            } else {
                int ii = (int)(0.707f * i);
                if (GetAlpha(pixels, textureWidth, textureHeight, x + ii, y + ii)) {
                    return i;
                } else if (GetAlpha(pixels, textureWidth, textureHeight, x - ii, y + ii)) {
                    return i;
                } else if (GetAlpha(pixels, textureWidth, textureHeight, x - ii, y - ii)) {
                    return i;
                } else if (GetAlpha(pixels, textureWidth, textureHeight, x + ii, y - ii)) {
                    return i;
                }
            }
        }
        return -1;
    }
    /// <summary>
    /// Points outside the texture count as empty, so the texture border acts as an edge.
    /// </summary>
    bool GetAlpha(Color32[] pixels, int textureWidth, int textureHeight, int x, int y) {
        if (x < 0 || y < 0 || x >= textureWidth || y >= textureHeight) {
            return true;
        }
        return (pixels[x + y * textureWidth].a == 0);
    }
    /// <summary>
    /// HULL and ARMOR fill the whole cell; numbered variants fill only the listed edge triangles,
    /// and codes of 0 or below clear the cell. A positive code that matches no branch writes
    /// nothing.
    /// </summary>
    public static void DrawTextureShape(int textureCellSize, int[,] hullPlan, Color32[] pixels, int textureWidth, int textureHeight, int x, int y) {
		Color32 c = new Color32 (255, 255, 255, 255);
		int hullType = hullPlan[x,y];
		if (hullType > 0) {
			HullSection.HullType ht = (HullSection.HullType)(hullType);
			if (ht == HullSection.HullType.HULL || ht == HullSection.HullType.ARMOR) {
				DrawSubTriangles (textureCellSize, pixels, textureWidth, textureHeight, x, y, true, true, true, true,  c);
			} else if (ht == HullSection.HullType.HULL1 || ht == HullSection.HullType.ARMOR1) {
				DrawSubTriangles (textureCellSize, pixels, textureWidth, textureHeight, x, y, false, false, true, true,  c);
			} else if (ht == HullSection.HullType.HULL2 || ht == HullSection.HullType.ARMOR2) {
				DrawSubTriangles (textureCellSize, pixels, textureWidth, textureHeight, x, y, true, false, false, true,  c);
			} else if (ht == HullSection.HullType.HULL3 || ht == HullSection.HullType.ARMOR3) {
				DrawSubTriangles (textureCellSize, pixels, textureWidth, textureHeight, x, y, true, true, false, false,  c);
			} else if (ht == HullSection.HullType.HULL4 || ht == HullSection.HullType.ARMOR4) {
				DrawSubTriangles (textureCellSize, pixels, textureWidth, textureHeight, x, y, false, true, true, false,  c);
			} else if (ht == HullSection.HullType.HULL5 || ht == HullSection.HullType.ARMOR5) {
				DrawSubTriangles (textureCellSize, pixels, textureWidth, textureHeight, x, y, false, false, false, true,  c);
			} else if (ht == HullSection.HullType.HULL6 || ht == HullSection.HullType.ARMOR6) {
				DrawSubTriangles (textureCellSize, pixels, textureWidth, textureHeight, x, y, true, false, false, false,  c);
			} else if (ht == HullSection.HullType.HULL7 || ht == HullSection.HullType.ARMOR7) {
				DrawSubTriangles (textureCellSize, pixels, textureWidth, textureHeight, x, y, false, true, false, false,  c);
			} else if (ht == HullSection.HullType.HULL8 || ht == HullSection.HullType.ARMOR8) {
				DrawSubTriangles (textureCellSize, pixels, textureWidth, textureHeight, x, y, false, false, true, false,  c);
			} 
		} else {
			DrawSubTriangles (textureCellSize, pixels, textureWidth, textureHeight, x, y, false, false, false, false,  c);
		}
	}
	/// <summary>
	/// Splits the cell along both diagonals into four triangles, each filled when its flag is set;
	/// diagonal pixels can belong to more than one triangle.
	/// </summary>
	static void DrawSubTriangles(int textureCellSize, Color32[] pixels, int textureWidth, int textureHeight, int x, int y, bool right, bool top, bool left, bool bottom, Color32 color){
		// With a 16-pixel cell, ar is 8, so each triangle reaches just past the cell centre.
		int ar = textureCellSize / 2;
		for (int yy = 0; yy < textureCellSize; yy++) {
			for (int xx = 0; xx < textureCellSize; xx++) {
				if (bottom && yy <= ar && yy <= xx && yy <= (textureCellSize - 1 - xx) ||
					top && yy >= ar && yy >= xx && yy >= (textureCellSize - 1 - xx) ||
					left && xx <= ar && xx <= yy && xx <= (textureCellSize - 1 - yy) ||
					right &&  xx >= ar && xx >= yy && xx >= (textureCellSize - 1 - yy) ) {
					// Row-major index over the full texture: cell (x, y) starts at pixel x *
					// cellSize in row y * cellSize.
					pixels [x * textureCellSize + xx + textureWidth * (y * textureCellSize + yy)] = color;
				} else {
					pixels [x * textureCellSize + xx + textureWidth * (y * textureCellSize + yy)] = new Color32(0,0,0,0);
				}
			}
		}
	}
	/// <summary>
	/// Does nothing without "hw"; if "hw" is present, "hh" and "hp" must be too. Assigning hullPlan
	/// also empties hullSections.
	/// </summary>
	public void ReadHullPlan(Tag tag){
		if (((TagCompound)tag).Contains ("hw")) {
			int hpw = (int)tag ["hw"];
			int hph = (int)tag ["hh"];
			int[] arr = (int[])tag ["hp"];
			hullPlan = new int[hpw, hph];
			for (int i = 0; i < arr.Length; i++) {
				// The array is flattened with x varying fastest, matching WriteData: with a width
				// of 4, index 6 maps to (2, 1).
				hullPlan [i % hpw, i / hpw] = arr [i];
			}
		}

	}
	public virtual string GetDataName(){
		return "ShipPlan";
	}
	/// <summary>
	/// Does not read the hull grid itself; saved section state only reaches cells that already hold
	/// a section, and entries outside the grid are skipped.
	/// </summary>
	public virtual void ReadData(Tag tag){
		if (((TagCompound)tag).Contains ("cmx")) {
			commandModuleX = (int)tag ["cmx"];
		}
		if (((TagCompound)tag).Contains ("cmy")) {
			commandModuleY = (int)tag ["cmy"];
		}
		TagList hsl = (TagList)tag [("h")];
		foreach (Tag t2 in hsl) {
			int x = (int)t2["x"];
			int y = (int)t2 ["y"];
			if (x < GetHullWidth () && y < GetHullHeight ()) {
				HullSection h = hullSections [x, y];
				if (h != null) {
					h.ReadData (t2);
				}
			}
		}
		if( ((TagCompound)tag).Contains("mps")){
			// Each Vector3 stores (type ordinal, locX, locY) as floats and is cast back to int.
			Vector3[] mpa = (Vector3[])tag["mps"];
			modules = new List<ModulePlan>();
			foreach( Vector3 v in mpa){
				ModulePlan mp = new ModulePlan( (ModuleType)(int)v.x, (int)v.y, (int)v.z);
				modules.Add(mp);
			}
		} else if (this is Ship0) {
			modules = Ship0.GetDefaultModules ();
		} else if (this is Ship1) {
			modules = Ship1.GetDefaultModules ();
		} else if(this is Ship2) {
			modules = Ship2.GetDefaultModules ();
		} else if(this is Ship3) {
			modules = Ship3.GetDefaultModules ();
		} else if(this is Ship4) {
			modules = Ship4.GetDefaultModules ();
		} else if(this is Ship5) {
			modules = Ship5.GetDefaultModules ();
		} else if(this is Ship6) {
			modules = Ship6.GetDefaultModules ();
		} else if(this is Ship7) {
			modules = Ship7.GetDefaultModules ();
		} else if(this is Ship8) {
			modules = Ship8.GetDefaultModules ();
		} else if(this is Ship9) {
			modules = Ship9.GetDefaultModules ();
		}
		if( ((TagCompound)tag).Contains("ct")){ // custom texture
			customTexture = (byte[])tag["ct"];
		}
		if( ((TagCompound)tag).Contains("cbmt")){ // custom bump map texture
			customBumpMapTexture = (byte[])tag["cbmt"];
		}

	}
	public virtual void ReadDataLate(){
	}

	/// <summary>
	/// Requires a non-null module list; hull sections are written in the same x-fastest order that
	/// ReadHullPlan uses.
	/// </summary>
	public virtual TagCompound WriteData(){
		TagCompound c = new TagCompound ();
		c.Add ("n", new TagString (GetDataName ()));
		int wid = GetHullWidth();
		int hei = GetHullHeight();
		TagList hsl = new TagList ((byte)(TagType.COMPOUND));
		for (int i = 0; i < wid*hei; i++) {
			HullSection h = hullSections [i % wid, i / wid];
			if (h != null) {
				TagCompound ht = h.WriteData ();
				hsl.Add (ht);
			}
		}
		c.Add ("h", hsl);
		Vector3[] mpa = new Vector3[modules.Count];
		int j = 0;
		foreach (ModulePlan mp in modules) {
			mpa [j] = new Vector3 ((int)mp.moduleType, mp.locX, mp.locY);
			j++;
		}
		c.Add ("mps", new TagVector3Array (mpa));
		c.Add ("cmx", new TagInt (commandModuleX));
		c.Add ("cmy", new TagInt (commandModuleY));
		// The grid is written only if one exists, so ReadHullPlan skips plans saved without it.
		if (hullPlan != null) {
            int hpw = hullPlan.GetLength(0);
            int hph = hullPlan.GetLength(1);
            c.Add("hw", new TagInt(hpw));
			c.Add ("hh", new TagInt (hph));
			int[] f = new int[hpw * hph];
			for (int yr = 0; yr < hph; yr++) {
				for (int xr = 0; xr < hpw; xr++) {
					f [xr + yr * hpw] = hullPlan [xr, yr];
				}
			}

			c.Add ("hp", new TagIntArray (f));
		}
		if (customTexture != null) {
			c.Add ("ct", new TagByteArray (customTexture));
		}	
		if (customBumpMapTexture != null) {
			c.Add ("cbmt", new TagByteArray (customBumpMapTexture));
		}	
		return c;
	}

}
