/*
 * Keeps a fixed row of inventory build slots for a Unity UI panel, where each slot may hold one
 * BuildShipButton carrying a ship design, and tracks per-module-type counts in three dictionaries.
 * Awake creates the slots. The add, move and delete methods place buttons into slots, and the add
 * paths rebuild moduleTotals from the slotted designs. Unapplied counts are kept apart from
 * moduleInventory until MergeAllUnappliedModuleInventory folds them in. ReadData and WriteData
 * save and load the slots, the HQ button and moduleInventory as an NBT compound under the keys
 * "b", "HQ" and "mi".
 */
using UnityEngine;
using System.Collections.Generic;
using NBT;
using UnityEngine.UI;
using System;

public class BuildPanel : MonoBehaviour {

	/// <summary>
	/// Read only in Awake, so changing it afterwards does not resize the slot list.
	/// </summary>
	public int BUILD_SLOT_COUNT = 24;
	/// <summary>
	/// Index order matches creation order under buildSlotContainer, and the shift and open-slot
	/// logic relies on that order.
	/// </summary>
	private List<InventoryBuildSlot> buildSlots;
	
	[NonSerialized]
	public Dictionary<ShipPlan.ModuleType, int> moduleInventory = new Dictionary<ShipPlan.ModuleType, int>();
	[NonSerialized]
	public Dictionary<ShipPlan.ModuleType, int> moduleTotals = new Dictionary<ShipPlan.ModuleType, int>();
	[NonSerialized]
	public Dictionary<ShipPlan.ModuleType, int> unappliedModuleInventory = new Dictionary<ShipPlan.ModuleType, int>();

	public GameObject buildSlotContainer;
	public GameObject buildSlotPrefab;
	public GameObject buildSlotButtonPrefab;

	public BuildShipButton hqShipBuildButton;
	public GameObject hqShipBuildButtonCover;
	public Text hqShipBuildButtonRemainingText;
	public Toggle dragDropToggle;

	/// <summary>
	/// Until Awake runs, buildSlots is null; only GetFirstBuildShipButton checks for that.
	/// </summary>
	void Awake() {
		buildSlots = new List<InventoryBuildSlot>();

		for(int i=0;i<BUILD_SLOT_COUNT;i++) {
			GameObject slobj = GameObject.Instantiate(buildSlotPrefab);
			slobj.transform.SetParent(buildSlotContainer.transform, false);
			buildSlots.Add(slobj.GetComponent<InventoryBuildSlot>());
		}
	}
	/// <summary>
	/// Syncs the toggle from the saved setting; OnDragDropChanged writes user changes back.
	/// </summary>
	void Start() {
		dragDropToggle.isOn = GameSettings.dragDropButtons;
	}

	// return the canvas coord of the specified corner of the specified slot
	public Vector2 GetBuildSlotScreenCoord(int slot, int corner) {
		// The slot index selects the target: -1 is the HQ build button, -2 is the omni build
		// button, and any other negative value or any index at or past the slot count yields
		// (0,0).
		if(slot >= buildSlots.Count)
			return new Vector2(0,0);

		RectTransform obj = null;
		if(slot == -1)
			obj = hqShipBuildButton.transform as RectTransform;
		else if(slot == -2)
			obj = GameSpace.instance.gameControls.omniBuildButton.transform as RectTransform;
		else if(slot < 0)
			return new Vector2(0,0);
		else
			obj = buildSlots[slot].transform as RectTransform;

		RectTransform canvasObj = GameSpace.instance.flatCanvas.transform as RectTransform;

		Vector3[] objectCorners = new Vector3[4];
		obj.GetWorldCorners(objectCorners);

		// Clamped to the four corners GetWorldCorners fills, in Unity's order: bottom-left,
		// top-left, top-right, bottom-right.
		if(corner < 0)
			corner = 0;
		else if(corner > 3)
			corner = 3;
	
		// NOTE: the camera param is for a screen space camera and must be null for an overlay canvas!
		Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(GameSpace.instance.uiPerspectiveCamera, objectCorners[corner]);

		// objectCoords & screenCoords are lower left corner, NOT center
		Vector2 objectCoords;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasObj, screenPoint, GameSpace.instance.flatCanvasCamera, out objectCoords);

		// The local point is measured from the canvas centre, so half the size is added to move
		// the origin to the lower-left; on a 1920-wide canvas, a local x of -960 becomes 0.
		Vector2 screenCoords = new Vector2(objectCoords.x + canvasObj.GetWidth() / 2, objectCoords.y + canvasObj.GetHeight() / 2);
		return screenCoords;
	}
	public void OnDragDropChanged(bool val) {
		GameSettings.dragDropButtons = val;
		// Saved at once, so the choice persists without a separate save step.
		GameSettings.Write();
	}

	public BuildShipButton GetRandomBuiltButton() {
		List<BuildShipButton> candidates = new List<BuildShipButton>();

		List<InventoryBuildSlot> buildButtonSlots = GameSpace.instance.buildPanel.GetBuildSlots();

		foreach(InventoryBuildSlot slot in buildButtonSlots) {
			BuildShipButton bsb = slot.buildShipButton;

			// only ships that are built and not still building
			if(bsb != null && bsb.commandModule != null && !bsb.commandModule.isBuilding) {
				candidates.Add(bsb);
			}
		}
		
		if(candidates.Count > 0) {
			// The integer overload of Random.Range excludes the maximum, so the index stays within
			// 0..Count-1.
			int index = UnityEngine.Random.Range(0, candidates.Count);
			return candidates[index];
		}

		return null;

	}

	public List<InventoryBuildSlot> GetBuildSlots() {
		return buildSlots;
	}

	public InventoryBuildSlot GetBuildSlot(int i) {
		if(i < 0 || i >= buildSlots.Count)
			return null;
	
		return buildSlots[i];
	}

	/// <summary>
	/// With destroy set, each design's cost is added before its button is destroyed and its slot
	/// cleared; moduleTotals is not rebuilt here.
	/// </summary>
	public int GetBuildSlotsTotalCost(bool destroy = false) {
		int cost = 0;

		foreach(InventoryBuildSlot slot in buildSlots) {
			if(slot.buildShipButton != null)
			{
				cost += ShipPlan.GetTotalCost1(slot.buildShipButton.hullPlan, slot.buildShipButton.modulePlans);
				if(destroy) {
					GameObject.Destroy(slot.buildShipButton.gameObject);
					slot.buildShipButton = null;
				}
			}

		}
	
		return cost;
	}

	public int ClearAllBuildSlots() {
		// Returns the summed cost of every design it removed.
		return GetBuildSlotsTotalCost(true);
	}


	public void AddBuildButton(string shipType) {
		int i = FindOpenBuildSlot();
		if(i != -1) {
			GameObject sbo = GameObject.Instantiate(GameSpace.instance.shipBuildButtonPrefab);
			sbo.name = "ShipBuildButton";
			sbo.transform.SetParent(buildSlots[i].transform, false);

			BuildShipButton bsb = sbo.GetComponent<BuildShipButton>();
			bsb.shipType = shipType;

			buildSlots[i].buildShipButton = bsb;

			// Rebuilds moduleTotals so it reflects the new button.
			GetModuleTotals();
		}

	}

	public void AddBuildButton(BuildShipContainer bsi) {
		AddBuildButton(bsi.GetBuildShipData());
	}

	public bool AddBuildButton(BuildShipData bsd, int slot = -1) {
		// A negative slot means the first open position from FindOpenBuildSlot; an explicit slot
		// is used as given.
		if(slot < 0)
			slot = FindOpenBuildSlot();

		if(slot != -1) {
			GameObject sbo = GameObject.Instantiate(GameSpace.instance.shipBuildButtonPrefab);
			sbo.name = "ShipBuildButton";
			sbo.transform.SetParent(buildSlots[slot].transform, false);
			
			BuildShipButton bsb = sbo.GetComponent<BuildShipButton>();
			bsb.shipType = "Ship99";
			buildSlots[slot].buildShipButton = bsb;
			
			bsb.shipType = bsd.shipType;
			// Array.Copy walks a rectangular array in row-major order, so copying Length elements
			// fills the new grid with the same shape and values.
			bsb.hullPlan = new int[bsd.hullPlan.GetLength(0), bsd.hullPlan.GetLength(1)];
			Array.Copy(bsd.hullPlan, bsb.hullPlan, bsd.hullPlan.Length);
			// A new list is built, so adding or removing plans on the button does not change bsd's
			// list.
			bsb.modulePlans = new List<ShipPlan.ModulePlan>();
			foreach(ShipPlan.ModulePlan mp in bsd.modulePlans) {
				bsb.modulePlans.Add(mp);
			}
			bsb.commandModuleLoc = new IntPair(bsd.commandModuleLoc.x, bsd.commandModuleLoc.y);
			bsb.shipName = bsd.shipName;
			// The texture bytes are copied into new arrays, and only when present.
			if(bsd.customTexture != null) {
				bsb.customTexture = new byte[bsd.customTexture.Length];
				bsd.customTexture.CopyTo(bsb.customTexture, 0);
			}
			if(bsd.customBumpMapTexture != null) {
				bsb.customBumpMapTexture = new byte[bsd.customBumpMapTexture.Length];
				bsd.customBumpMapTexture.CopyTo(bsb.customBumpMapTexture, 0);
			}
	
			// Called after all plan and texture fields are set, so the icon is drawn from the
			// copied data.
			bsb.RefreshIcon();
	
			GetModuleTotals();

			return true;
		}
		return false;
	}

	public int GetBuildSlotCount(bool built) {
		int slots = 0;
		for(int i=0;i<buildSlots.Count;i++) {
			InventoryBuildSlot ibs = buildSlots[i];
			if(ibs != null && ibs.buildShipButton != null && ibs.buildShipButton.gameObject != null) {
				// With built set, only slots whose button has a command module are counted;
				// otherwise every occupied slot counts.
				if(built) {
					CommandModule cm = ibs.buildShipButton.commandModule;
					if(cm != null)
						slots++;
				}
				else {
					slots++;
				}
			}
		}
		return slots;

	}

	public BuildShipData GetBuildShipDataFromSlot(int slot) {
		InventoryBuildSlot ibs = buildSlots[slot];
		if(ibs != null && ibs.buildShipButton != null && ibs.buildShipButton.gameObject != null) {
			return ibs.buildShipButton.GetBuildShipData();
		}
		return null;
	}

	public string GetShipNameFromSlot(int slot) {
		InventoryBuildSlot ibs = buildSlots[slot];
		if(ibs != null && ibs.buildShipButton != null && ibs.buildShipButton.gameObject != null) {
			return ibs.buildShipButton.shipName;
		}
		return null;
	}

	/// <summary>
	/// Returns the command module UID, -1 for a button with no command module, or -2 for an empty
	/// slot; an out-of-range index throws from the list indexer.
	/// </summary>
	public int GetShipFromSlot(int slot) {
		InventoryBuildSlot ibs = buildSlots[slot];
		if(ibs != null && ibs.buildShipButton != null && ibs.buildShipButton.gameObject != null) {
			CommandModule cm = ibs.buildShipButton.commandModule;
			if(cm != null)
				return cm.UID;
			else
				return -1;
		}
		else {
			return -2;
		}
	}

	public int GetSlotFromShip(int uid) {
		Module mod = Module.GetModuleByUID(uid);
		// Returns -1 when the UID is not a CommandModule or when no slot's button owns it.
		if(mod == null || (mod as CommandModule) == null)
			return -1;

		for(int i=0;i<buildSlots.Count;i++) {
			InventoryBuildSlot ibs = buildSlots[i];
			if(ibs != null && ibs.buildShipButton != null && ibs.buildShipButton.gameObject != null && ibs.buildShipButton.commandModule != null && ibs.buildShipButton.commandModule.UID == uid) {
				return i;
			}
		}
		return -1;
	}


	public void DeleteBuildButton(int slot, bool destroyShip, bool editMode) {
		InventoryBuildSlot ibs = buildSlots[slot];
		if(ibs != null && ibs.buildShipButton != null && ibs.buildShipButton.gameObject != null) {
			DeleteBuildButton(ibs.buildShipButton.gameObject, destroyShip, editMode);
		}
		return;
	}

	public void DeleteBuildButton(GameObject buildButton) {
		DeleteBuildButton(buildButton, true, true);
	}

	public void DeleteBuildButton(GameObject buildButton, bool destroyShip, bool editMode) {
		// The slot reference is cleared before the object is destroyed, so slot queries stop
		// seeing the button straight away.
		foreach(InventoryBuildSlot slot in buildSlots) {
			if(slot.buildShipButton != null && slot.buildShipButton.gameObject == buildButton) {
				slot.buildShipButton = null;
			}
		}

		if(destroyShip) {
			BuildShipButton bsb = buildButton.GetComponent<BuildShipButton>();
			CommandModule cm = bsb.commandModule;
			if(cm != null)
				cm.DestroyModule(editMode);
		}
		// Unity defers Destroy to the end of the frame, so the GetComponent call below still finds
		// the component.
		GameObject.Destroy(buildButton);


		if(GameSpace.instance.openingPanel.gameObject.activeSelf) {
			// Drops the opening panel's reference when it points at the removed button, then
			// recomputes the panel's cost.
			if(GameSpace.instance.openingPanel.elop.buildShipContainer == buildButton.GetComponent<BuildShipButton>()) {
				GameSpace.instance.openingPanel.elop.buildShipContainer = null;
			}
			GameSpace.instance.openingPanel.UpdateCurrentCost();
		}
		return;
	}

	/// <summary>
	/// Three outcomes: an empty target takes the button; an occupied target with a free slot
	/// somewhere after it is shifted down to make room; otherwise the two buttons swap. Because the
	/// source slot is cleared first, it can serve as the gap: with A, B, C, empty in slots 0 to 3,
	/// moving A onto slot 1 moves C to 3 and B to 2, and A lands in 1.
	/// </summary>
	public void MoveBuildButton(BuildShipButton bsb, InventoryBuildSlot ibs) {

		// find the original location, 
		int iFrom = -1;
		int iTo = -1;
		int count = 0;
		foreach(InventoryBuildSlot slot in buildSlots) {
			if(slot.buildShipButton == bsb) {
				iFrom = count;
			}
			if(slot == ibs) {
				iTo = count;
			}
			count++;
		}
		
		// clear original location
		buildSlots[iFrom].buildShipButton = null;

		bool moveSuccessful = false;
		if(ibs.buildShipButton == null) {
			bsb.transform.SetParent(ibs.transform, false);
			ibs.buildShipButton = bsb;
			moveSuccessful = true;
		}
		else if(ShiftDown(iTo)) {
			bsb.transform.SetParent(ibs.transform, false);
			ibs.buildShipButton = bsb;
			moveSuccessful = true;
		}
		else {
			ibs.buildShipButton.transform.SetParent(buildSlots[iFrom].transform, false);
			buildSlots[iFrom].buildShipButton = ibs.buildShipButton;

			bsb.transform.SetParent(ibs.transform, false);
			ibs.buildShipButton = bsb;
			moveSuccessful = true;
		}
		if(!moveSuccessful) {
			buildSlots[iFrom].buildShipButton = bsb;
		}
	}

	/// <summary>
	/// Finds the first empty slot after the given one, then moves each button from the bottom up
	/// into the next index, so none is overwritten. With slot 2 and a gap at 5, the moves are 4→5,
	/// 3→4 and 2→3, which leaves slot 2 empty. If there is no gap, nothing changes and it returns
	/// false.
	/// </summary>
	bool ShiftDown(int slot) {
		int endOpen = -1;
		bool opengap = false;
		for(int i=slot+1;i<buildSlots.Count;i++) {
			if(buildSlots[i].buildShipButton == null) {
				opengap = true;
				endOpen = i;
				break;
			}
		}
		if(opengap) {
			for(int i=endOpen;i>=slot+1;i--) {

				BuildShipButton from = buildSlots[i-1].buildShipButton;
				from.transform.SetParent(buildSlots[i].transform, false);

				buildSlots[i-1].buildShipButton = null;
				buildSlots[i].buildShipButton = from;
			}
			return true;
		}
		Debug.Log ("ShftDown returning false");

		return false;
	}

	/// <summary>
	/// Scanning from the end, this returns the highest empty slot whose previous slot is filled, or
	/// slot 0 if that one is empty. With A, empty, B, C it returns 1. It returns -1 only when every
	/// slot is full.
	/// </summary>
	public int FindOpenBuildSlot() {
		for(int i=buildSlots.Count-1;i>=0;--i) {
			if(i == 0) {
				if(buildSlots[i].buildShipButton == null) {
					return i;
				}
				continue;
			}
			if(buildSlots[i].buildShipButton == null && buildSlots[i-1].buildShipButton != null) {
				return i;
			}
		}

		return -1;
	}



	public BuildShipButton GetFirstBuildShipButton() {
		if(buildSlots == null)
			return null;

		foreach(InventoryBuildSlot slot in buildSlots) {
			if(slot.buildShipButton != null)
				return slot.buildShipButton;
		}

		return null;
	}

	public int GetCombinedModuleInventory(ShipPlan.ModuleType mt) {
		int mi = 0;
		// TryGetValue sets the out value to 0 for a missing key, so absent types count as zero.
		moduleInventory.TryGetValue(mt, out mi);
		int umi = 0;
		unappliedModuleInventory.TryGetValue(mt, out umi);
		return mi + umi;
	}

	public void ClearAllUnappliedInventory() {
		unappliedModuleInventory = new Dictionary<ShipPlan.ModuleType, int>();
	}

	public void MergeAllUnappliedModuleInventory() {
		// The loop reads the unapplied dictionary and writes only moduleInventory, so the
		// dictionary being enumerated is not modified.
		foreach(KeyValuePair<ShipPlan.ModuleType, int> pair in unappliedModuleInventory) {
			SetModuleInventory(pair.Key, GetModuleInventory(pair.Key) + pair.Value);
		}
		ClearAllUnappliedInventory();
	}

	public int GetModuleInventory(ShipPlan.ModuleType mt) {
		int value = 0;
		moduleInventory.TryGetValue(mt, out value);
		return value;
	}
	public void SetModuleInventory(ShipPlan.ModuleType mt, int amt) {
		moduleInventory[mt] = amt;
	}
	public void IncrementModuleInventory(ShipPlan.ModuleType mt) {
		SetModuleInventory(mt, GetModuleInventory(mt) + 1);
	}
	public void DecrementModuleInventory(ShipPlan.ModuleType mt) {
		int amt = GetModuleInventory(mt) - 1;
		// Clamped so stored inventory never goes below zero.
		if(amt < 0)
			amt = 0;
		SetModuleInventory(mt, amt);
	}

	public int GetUnappliedModuleInventory(ShipPlan.ModuleType mt) {
		int value = 0;
		unappliedModuleInventory.TryGetValue(mt, out value);
		return value;
	}
	public void SetUnappliedModuleInventory(ShipPlan.ModuleType mt, int amt) {
		unappliedModuleInventory[mt] = amt;
	}
	public void IncrementUnappliedModuleInventory(ShipPlan.ModuleType mt) {
		SetUnappliedModuleInventory(mt, GetUnappliedModuleInventory(mt) + 1);
	}
	public void DecrementUnappliedModuleInventory(ShipPlan.ModuleType mt) {
		int amt = GetUnappliedModuleInventory(mt) - 1;
		SetUnappliedModuleInventory(mt, amt);
	}

	public int GetModuleTotal(ShipPlan.ModuleType mt) {
		int value = 0;
		moduleTotals.TryGetValue(mt, out value);
		return value;
	}
	public void SetModuleTotal(ShipPlan.ModuleType mt, int amt) {
		moduleTotals[mt] = amt;
	}
	public void IncrementModuleTotal(ShipPlan.ModuleType mt) {
		SetModuleTotal(mt, GetModuleTotal(mt) + 1);
	}
	public void DecrementModuleTotal(ShipPlan.ModuleType mt) {
		int amt = GetModuleTotal(mt) - 1;
		if(amt < 0)
			amt = 0;
		SetModuleTotal(mt, amt);
	}

	public void GetModuleTotals() {
		// Built from scratch each time, with one count per module plan per occupied slot; two
		// ships that each hold three plans of one type give 6.
		moduleTotals = new Dictionary<ShipPlan.ModuleType, int>();

		foreach(InventoryBuildSlot slot in buildSlots) {
			if(slot.buildShipButton != null) {
				foreach(ShipPlan.ModulePlan mp in slot.buildShipButton.modulePlans) {
					IncrementModuleTotal(mp.moduleType);
				}
			}
		}

	}


	/// <summary>
	/// A snapshot of one slot's design (plans, command module location, hull grid, name and type),
	/// without the texture data.
	/// </summary>
	public class BuildSlotInfo {
		public List<ShipPlan.ModulePlan> modulePlans;
		public IntPair commandModuleLoc;
		public int[,] hullPlan;
		public string shipName;
		public string shipType;

		public BuildSlotInfo(InventoryBuildSlot ibs) {

			this.modulePlans = new List<ShipPlan.ModulePlan>();
			foreach(ShipPlan.ModulePlan mp in ibs.buildShipButton.modulePlans) {
				this.modulePlans.Add(mp);
			}

			commandModuleLoc = new IntPair(ibs.buildShipButton.commandModuleLoc.x, ibs.buildShipButton.commandModuleLoc.y);
			hullPlan = new int[ibs.buildShipButton.hullPlan.GetLength(0), ibs.buildShipButton.hullPlan.GetLength(1)];
			Array.Copy(ibs.buildShipButton.hullPlan, hullPlan, ibs.buildShipButton.hullPlan.Length);
			shipName = ibs.buildShipButton.shipName;
			shipType = ibs.buildShipButton.shipType;
		}
	}

	public List<BuildSlotInfo> GetBuildSlotsForRestart() {
		// Holds one entry per slot, with null for empty slots, so the list indices match the slot
		// positions.
		List<BuildSlotInfo> bsi = new List<BuildSlotInfo>(buildSlots.Count);
		foreach(InventoryBuildSlot ibs in buildSlots) {
			if(ibs.buildShipButton == null) {
				bsi.Add(null);
			}
			else {
				bsi.Add(new BuildSlotInfo(ibs));
			}
		}
		return bsi;
	}

	public void RestoreBuildSlotsAfterRestart() {
		// Only clears every slot and discards the returned cost.
		ClearAllBuildSlots();
	}

	public void ReadInventoryData(NBT.Tags.TagList tl) {
		int count = 0;
		// The i-th tag loads into slot i; a list longer than the slot count throws, and slots past
		// the list's end are left as they are.
		foreach(NBT.Tags.Tag tag in tl) {
			buildSlots[count].ReadData(tag);
			count++;
		}
	}

	public NBT.Tags.TagList WriteInventoryData() {
		
		NBT.Tags.TagList tl = new NBT.Tags.TagList(10);
		
		// Every slot is written, empty ones included, so positions survive a read back.
		foreach(InventoryBuildSlot ibs in buildSlots) {
			NBT.Tags.TagCompound tc = ibs.WriteData();
			tl.Add(tc);
		}

		return tl;
	}
	
	public virtual void ReadData(NBT.Tags.Tag tag) {
		
		// read the build slots
		NBT.Tags.TagList tl = (NBT.Tags.TagList)tag["b"];
		
		ReadInventoryData(tl);

		// read the settings
		if((tag as NBT.Tags.TagCompound).Contains("HQ")) {
			hqShipBuildButton.ReadData(tag["HQ"]);
		}
		
		if((tag as NBT.Tags.TagCompound).Contains("mi")) {
			// Each Vector2 packs a module type in x and a count in y; entries overwrite matching
			// keys and leave other keys as they are.
			Vector2[] items = (Vector2[])tag["mi"];
			foreach(Vector2 v in items) {
				moduleInventory[(ShipPlan.ModuleType)v.x] = (int)v.y;
			}
		}

		// recalc the TOTALS from the buildSlots
		GetModuleTotals();
		
		return;
	}
	
	public virtual NBT.Tags.TagCompound WriteData() {
		NBT.Tags.TagCompound tc = new NBT.Tags.TagCompound();
		
		// write the build slots
		NBT.Tags.TagList tl = WriteInventoryData();
		tc.Add("b", tl);
		
		tc.Add("HQ", hqShipBuildButton.WriteData());
		
		Vector2[] mit = new Vector2[moduleInventory.Count];
		int count = 0;
		foreach(KeyValuePair<ShipPlan.ModuleType, int> pair in moduleInventory) {
			// A type whose enum value is 3, with a count of 5, is stored as (3, 5); float storage
			// holds these integers exactly while they stay below 2^24.
			mit[count] = new Vector2((int)pair.Key, pair.Value);
			count++;
		}
		tc.Add("mi", new NBT.Tags.TagVector2Array(mit));
		
		return tc;
	}



}
