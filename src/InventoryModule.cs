/*
 * A module placed on the loadout grid. It snaps its position to cells of EditLoadoutPanel.cellSize
 * and checks that it sits wholly on plain hull without overlapping other modules. Clicks drive a
 * pick-up-and-drop cycle through the panel's grabbedInventoryModule. The panel owns the shared
 * inventoryModules list. Setting elop registers the module in that list, and
 * DestroyInventoryModule removes it. elop must be assigned before moduleType, because the
 * moduleType setter reads the sprites from elop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryModule : MonoBehaviour {
	
	public UnityEngine.UI.Image image;
	private ShipPlan.ModuleType _moduleType;
	private EditLoadoutPanel _elop;
	private IntPair grabbedCellPosition;
	private bool _grabbed;

	[System.NonSerialized]
	public bool pickedUp;
	private int cellPositionX;
	private int cellPositionY;

	/// <summary>
	/// Setting the type resizes the rect to the module's cell footprint and picks its sprite from
	/// the panel.
	/// </summary>
	public ShipPlan.ModuleType moduleType {
		get { return _moduleType; }
		set {
			_moduleType = value;
			RectTransform rt = base.GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2(EditLoadoutPanel.cellSize * ShipPlan.GetModuleWidth(_moduleType), EditLoadoutPanel.cellSize * ShipPlan.GetModuleHeight(_moduleType));
			if(_moduleType == ShipPlan.ModuleType.LOCOMMAND){
				image.sprite = elop.LOCOMMANDSprite;
			} else if(_moduleType == ShipPlan.ModuleType.ENGINE){
				image.sprite = elop.LOENGINESprite;
			} else if(_moduleType == ShipPlan.ModuleType.PARTICLEBEAM){
				image.sprite = elop.LOLASERSprite;
			} else if(_moduleType == ShipPlan.ModuleType.SPACE){
				image.sprite = elop.LOPARTICLEBEAMSprite;
			} else if(_moduleType == ShipPlan.ModuleType.DISCHARGE){
				image.sprite = elop.LODISCHARGESprite;
			} else if(_moduleType == ShipPlan.ModuleType.CANNON){
				image.sprite = elop.LOCANNONSprite;
			} else if(_moduleType == ShipPlan.ModuleType.TANK){
				image.sprite = elop.LOTANKSprite;
			} else if(_moduleType == ShipPlan.ModuleType.CARGODRONE){
				image.sprite = elop.LOCARGODRONESprite;
			} else if(_moduleType == ShipPlan.ModuleType.SHIELD){
				image.sprite = elop.LOSHIELDSprite;
			} else if(_moduleType == ShipPlan.ModuleType.PORT){
				image.sprite = elop.LOPORTSprite;
			} else if(_moduleType == ShipPlan.ModuleType.FIGHTERBASE){
				image.sprite = elop.LOFIGHTERBASESprite;
			} else if(_moduleType == ShipPlan.ModuleType.MISSILELAUNCHER){
				image.sprite = elop.LOMISSILELAUNCHERSprite;
			} else if(_moduleType == ShipPlan.ModuleType.LATHE){
				image.sprite = elop.LOLATHESprite;
			} else if(_moduleType == ShipPlan.ModuleType.PARTICLEGRABBER){
				image.sprite = elop.LOPARTICLEGRABBERSprite;
			} else if(_moduleType == ShipPlan.ModuleType.MK7){
				image.sprite = elop.LOMK7Sprite;
			} else if(_moduleType == ShipPlan.ModuleType.HEADQUARTERS){
				image.sprite = elop.LOHEADQUARTERSSprite;
			} else if(_moduleType == ShipPlan.ModuleType.REACTOR){
				image.sprite = elop.LOREACTORSprite;
			}
		}
	}
	/// <summary>
	/// Each assignment adds this module to the panel list that CheckOverlap and
	/// HullEditPanel.SetArmor iterate.
	/// </summary>
	public EditLoadoutPanel elop {
		get { return _elop; }
		set {
			if(_elop != null){
				Debug.Log("SET ELOP MORE THAN ONCE IN INVENTORY MODULE");
			}
			_elop = value;
			elop.inventoryModules.Add(this);
		}
	}
	[System.NonSerialized]
	public bool grabbable = true;
	/// <summary>
	/// Setting this records the current cell as the restore point for a snap back. Clearing it also
	/// resets pickedUp.
	/// </summary>
	public bool grabbed {
		get { return _grabbed; }
		set {
			_grabbed = value;
			grabbedCellPosition = GetCellPosition();
			if(!_grabbed){
				pickedUp = false;
			}
		}
	}
	[System.NonSerialized]
	public bool deletable = true;
	
	public void OnPointerClick(BaseEventData data)
	{
		// While grabbed, a right click cancels the move. Left and middle clicks try to drop the
		// module. Out-of-area positions send the module back the same way a cancel does, and legal
		// positions drop it into place. An illegal position inside the area does nothing, so the
		// module stays held.
		if(grabbed){
			if(((PointerEventData)data).button == PointerEventData.InputButton.Left) {
				// do nothing with left click.
			} else if(((PointerEventData)data).button == PointerEventData.InputButton.Middle) {
				// go into the loop to restore it to previous cell
			} else if(((PointerEventData)data).button == PointerEventData.InputButton.Right) {
				// return it to the pile and disregard move
				if(moduleType == ShipPlan.ModuleType.LOCOMMAND){
					SetCellPosition(grabbedCellPosition.x, grabbedCellPosition.y);
					UpdateLegalPosition();
					elop.grabbedInventoryModule = null;
				}
				if(deletable){
					elop.ReturnInventoryModule(this);
				}
				elop.RefreshInventoryModulesLegalPosition();
                elop.RefreshInventoryTotals();
				return;
			}
			// restore on middle button clicked, or on otherwise illegal position.
			Vector3 vloc = this.transform.localPosition;
			// The check uses the raw local position, not the cell, because truncation would turn a
			// small negative offset into cell 0.
			if (vloc.x < 0 || vloc.x > (64-30) * EditLoadoutPanel.cellSize || vloc.y < 0 || vloc.y > (64-40) * EditLoadoutPanel.cellSize){
				if(moduleType == ShipPlan.ModuleType.LOCOMMAND){
					SetCellPosition(grabbedCellPosition.x, grabbedCellPosition.y);
					UpdateLegalPosition();
					elop.grabbedInventoryModule = null;
				}
				if(deletable){
					elop.ReturnInventoryModule(this);
				}
			} else if(IsLegalPosition()){
				// A command module is refused if the build target is a BuildShipButton that
				// already has one: it snaps back and the info text is shown.
				if(moduleType == ShipPlan.ModuleType.LOCOMMAND && elop.buildShipContainer is BuildShipButton && (elop.buildShipContainer as BuildShipButton).commandModule != null)
				{
					SetCellPosition(grabbedCellPosition.x, grabbedCellPosition.y);
					UpdateLegalPosition();
					elop.grabbedInventoryModule = null;
					elop.infoText.SetActive(true);
				} else {
					IntPair ip = GetCellPosition();
					SetCellPosition(ip.x, ip.y);
					// pickedUp is read into a local before the panel's grab is cleared.
					bool pickedUp = this.pickedUp;
					elop.grabbedInventoryModule = null;

					bool validModuleForShip = true;
					if(GameSpace.instance != null && elop.mode == EditLoadoutPanel.MODE.RESTRICTED){
						int numRemaining = GameSpace.instance.buildPanel.GetUnappliedModuleInventory(moduleType);
						if(numRemaining <= 0){
							validModuleForShip = false;
						}
					}
					
					// The panel is asked to build another module of this type only when the
					// dropped module did not start as a pick-up of a placed module. In RESTRICTED
					// mode, unapplied inventory must also remain.
					if(validModuleForShip && !pickedUp){
						elop.BuildInventoryModuleButtonClicked(moduleType.ToString());
					}
					elop.buildShipContainerDirty = true;
                    elop.RefreshInventoryTotals();
				}
			}
		} else {
			// Right-clicking a placed module that is not held returns it to the inventory, except
			// command modules. Other clicks pick it up only if nothing else is held and it is
			// grabbable.
			if(((PointerEventData)data).button == PointerEventData.InputButton.Right) {
                if (moduleType != ShipPlan.ModuleType.LOCOMMAND)
                {
                    elop.ReturnInventoryModule(this);
                }
				elop.RefreshInventoryModulesLegalPosition();
                elop.RefreshInventoryTotals();
				return;
			} 
			if(elop.grabbedInventoryModule == null && grabbable){	
				elop.grabbedInventoryModule = this;
				pickedUp = true;
			}
		}
		elop.RefreshInventoryModulesLegalPosition();
	}

	public void UpdateLegalPosition(){
		bool legal = IsLegalPosition();
		image.color = legal ? Color.white : Color.red;
	}

	/// <summary>
	/// Every covered cell must be plain HULL; half, quarter and armored values all fail.
	/// HEADQUARTERS modules skip the overlap test.
	/// </summary>
	public bool IsLegalPosition(){
		IntPair cp = GetCellPosition();
		int thisWidth = ShipPlan.GetModuleWidth(this.moduleType);
		for(int j = 0; j < ShipPlan.GetModuleHeight(this.moduleType); j++){
			for(int i = 0; i < thisWidth; i++){
				int cx = cp.x + i;
				int cy = cp.y + j;
				HullSection.HullType sec = elop.GetHullSection(cx, cy);
				if(sec != HullSection.HullType.HULL) return false;
			}
		}
		
		if(moduleType != ShipPlan.ModuleType.HEADQUARTERS && CheckOverlap()) return false;
		return true;
	}

	/// <summary>
	/// The ranges are half-open. For a module at (4,2) with width 3, cx from 4 to 6 is under it and
	/// 7 is not.
	/// </summary>
	public bool IsCellUnder(int cx, int cy){
		int width = ShipPlan.GetModuleWidth(this.moduleType);
		int height = ShipPlan.GetModuleHeight(this.moduleType);
		IntPair cp = GetCellPosition();
		if(cx < cp.x || cx >= cp.x + width) return false;
		if(cy < cp.y || cy >= cp.y + height) return false;
		return true;
	}
	
	/// <summary>
	/// The held module, this module and HEADQUARTERS modules are ignored, so only settled non-HQ
	/// modules block placement.
	/// </summary>
	private bool CheckOverlap(){
		foreach(InventoryModule invmod in elop.inventoryModules){
			if(invmod == elop.grabbedInventoryModule || invmod == this){
				continue;
			} else {
				if(invmod.moduleType == ShipPlan.ModuleType.HEADQUARTERS) continue;
				if(OverlapsInventoryModule(invmod)) return true;
			}
		}
		return false;
	}
	private bool OverlapsInventoryModule(InventoryModule otherModule){
		IntPair cp = GetCellPosition();
		IntPair cp2 = otherModule.GetCellPosition();
		
		IntPair size2 = GetSize();
		IntPair osize = otherModule.GetSize();
		
		// overlapping rects exist if rect1.xmin <= rect2.xmax && rect1.xmax >= rect2.xmin && rect1.ymin <= rect2.ymax && rect1.ymax >= rect2.ymin.
		if(cp.x <= cp2.x + osize.x - 1 && cp.x + size2.x - 1 >= cp2.x && 
		   cp.y <= cp2.y + osize.y - 1 && cp.y + size2.y - 1 >= cp2.y){
			return true;
		}
		return false;
	}
	public IntPair GetSize(){
		return new IntPair (ShipPlan.GetModuleWidth(this.moduleType), ShipPlan.GetModuleHeight(this.moduleType));
	}
	public IntPair GetCellPosition(){
		Vector3 vec = this.transform.localPosition;
		// The cast truncates toward zero. With a cell size of 16, x = 47.5 gives cell 2.
		return new IntPair((int)(vec.x / EditLoadoutPanel.cellSize), (int)(vec.y / EditLoadoutPanel.cellSize));
	}
	/// <summary>
	/// The cell is stored so that RefreshCellPosition can recompute localPosition later from the
	/// current cellSize.
	/// </summary>
	public void SetCellPosition(int cellX, int cellY){
		cellPositionX = cellX;
		cellPositionY = cellY;
		float x = cellX * EditLoadoutPanel.cellSize;
		float y = cellY * EditLoadoutPanel.cellSize;
		this.transform.localPosition = new Vector3(x, y, 0);
	}
	public void RefreshCellPosition(){
		SetCellPosition(cellPositionX, cellPositionY);
	}
	
	public void DestroyInventoryModule(){
		elop.inventoryModules.Remove(this);
		Destroy(this.gameObject);
	}
}
