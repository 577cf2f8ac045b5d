/*
 * Edits the ship hull grid under the mouse-driven selected piece. Each frame while the edit
 * subpanel is open and no confirm dialog is showing, the scroll wheel or arrow keys rotate the
 * piece, and held mouse buttons paint or erase the cell under it. Painting and erasing write cells
 * through the loadout panel; armor is stored as the base hull value plus 10. The size and shift
 * buttons resize or move the grid through the same panel. The shape buttons set the piece's shape
 * and highlight the matching button.
 */
using UnityEngine;
using UnityEngine.UI;

public class HullEditPanel : MonoBehaviour {
	public GameObject selectedHullPiecePanel;
	public static int MAX_HULL_WIDTH = 35;
	public static int MAX_HULL_HEIGHT = 25;

	public SelectedHullPiece selectedHullPiece;
	public GameObject hullFullButton;
	public GameObject hullHalfButton;
	public GameObject hullQuarterButton;
	public GameObject armorButton;

	public GameObject editSubpanel;
	public UnityEngine.UI.Text hullSizeText;
	public GameObject editHullButton;
	public EditLoadoutPanel elop;

	/// <summary>
	/// Switches between hull editing and the normal view: the selected piece and the subpanel
	/// follow the toggle, and the open-edit button shows only while editing is off.
	/// </summary>
	public void OnEditHullToggle(bool val){
		elop.editHull = val;
		selectedHullPiece.gameObject.SetActive(val);
		editSubpanel.SetActive(val);
		editHullButton.SetActive(val == false);
	}

	// Update is called once per frame
	public void Update () {
		if(editSubpanel.activeSelf && !elop.confirmCancelPanel.activeSelf) {
			float scroll = Input.GetAxis("Mouse ScrollWheel");
			
			// The arrow keys override the wheel value. If both arrows fire in one frame, Up wins
			// because it is checked last.
			if(KeyboardUtil.GetKeyDownRepeat(KeyCode.DownArrow)){
				scroll = -0.1f;
			}
			if(KeyboardUtil.GetKeyDownRepeat(KeyCode.UpArrow)){
				scroll = 0.1f;
			}
			if(scroll < 0f){
				selectedHullPiece.hullRotation--;
			} else if(scroll > 0f){
				selectedHullPiece.hullRotation++;
			}
			// These are held-button checks, so dragging with a button down paints or erases every
			// cell the piece passes over, once per frame.
			if(Input.GetMouseButton(0)){
				CreateHullSection();
			}
			if(Input.GetMouseButton(1)){
				EraseHullSection();
			}
		}
	}

	private void ToggleArmor(){
		if(selectedHullPiece.gameObject.activeSelf){
			IntPair cp = selectedHullPiece.GetCellPosition();
			int newval = (int)elop.GetHullSection(cp.x, cp.y);
			if(newval <= 0) return;
			if(newval < 10){
				newval += 10;
			} else if(newval >= 10) {
				newval -= 10;
			}
			elop.SetHullEditImg(cp.x, cp.y, (HullSection.HullType)newval);
		}
	}

	/// <summary>
	/// Adds armor (+10) to or removes it (-10) from an existing hull cell. Values of zero or less
	/// mean no hull, and they stay unchanged. For example, a HALF cell with rotation 1 holds 3 and
	/// becomes 13 when armored.
	/// </summary>
	private void SetArmor(IntPair cp, bool on){
		int newval = (int)elop.GetHullSection(cp.x, cp.y);
		if(newval <= 0) return;
        // Armor is never added under a placed inventory module, but it can be removed there.
        if (on)
        {
            foreach (InventoryModule invmod in elop.inventoryModules)
            {
                if (invmod.IsCellUnder(cp.x, cp.y)) return;
            }
        }
		
		bool changed = false;
		if(on && newval < 10){
			newval += 10;
			changed = true;
		} else if(!on && newval >= 10) {
			newval -= 10;
			changed = true;
		}
		if(changed){
			elop.SetHullEditImg(cp.x, cp.y, (HullSection.HullType)newval);
		}
	}

	private void CreateHullSection(){
		if(selectedHullPiece.gameObject.activeSelf){
			IntPair cp = selectedHullPiece.GetCellPosition();
			if(selectedHullPiece.hullShape == "ARMOR"){
				SetArmor(cp, true);
			} else {	
                elop.SetHullEditImg(cp.x, cp.y, selectedHullPiece.GetHullType());
			}
		}
	}

	private void EraseHullSection(){
		if(selectedHullPiece.gameObject.activeSelf){
			IntPair cp = selectedHullPiece.GetCellPosition();
			if(selectedHullPiece.hullShape == "ARMOR"){
				SetArmor(cp, false);
			} else {
				elop.SetHullEditImg(cp.x, cp.y, HullSection.HullType.NONE);
			}
		}
	}
	
	/// <summary>
	/// Width is kept within 3..35 and height within 3..25; a click at a limit returns before any
	/// redraw. Unrecognised strings change nothing, but they still redraw and update the label.
	/// </summary>
	public void OnChangeSizeClicked(string val){
		if(val == "INCREASEWIDTH"){
			if(elop.hullWidth >= MAX_HULL_WIDTH) return;
			elop.hullWidth++;
		} else if(val == "DECREASEWIDTH"){
			if(elop.hullWidth <= 3) return;
			elop.hullWidth--;
		} else if(val == "INCREASEHEIGHT"){
			if(elop.hullHeight >= MAX_HULL_HEIGHT) return;
			elop.hullHeight++;
		} else if(val == "DECREASEHEIGHT"){
			if(elop.hullHeight <= 3) return;
			elop.hullHeight--;
		}
		
		// A zero shift re-lays out the grid at its new size without moving it.
		elop.ShiftHull(0, 0);
		UpdateHullSizeText(elop.hullWidth, elop.hullHeight);
	}

	public void UpdateHullSizeText(int width, int height){
		hullSizeText.text = width + " X " + height;
	}
	public void OnShiftHullClicked(string val){
		if(val == "RIGHT"){
			elop.ShiftHull(1, 0);
		} else if(val == "LEFT"){
			elop.ShiftHull(-1, 0);
		} else if(val == "UP"){
			elop.ShiftHull(0, 1);
		} else if(val == "DOWN"){
			elop.ShiftHull(0, -1);
		}
	}
	public void OnHullButtonClicked(string type){
		selectedHullPiece.hullShape = type;
		RefreshButtons();		
	}
	private void RefreshButtons(){
		SetBorderColor(hullFullButton, Color.black);
		SetBorderColor(hullHalfButton, Color.black);
		SetBorderColor(hullQuarterButton, Color.black);
		SetBorderColor(armorButton, Color.black);
		if(selectedHullPiece.hullShape == "FULL") {
			Color c = new Color(0.7f, 0.7f, 0f);
			SetBorderColor(hullFullButton, c);
		} else if(selectedHullPiece.hullShape == "HALF") {
			Color c = new Color(0.7f, 0.7f, 0f);
			SetBorderColor(hullHalfButton, c);
		} else if(selectedHullPiece.hullShape == "QUARTER") {
			Color c = new Color(0.7f, 0.7f, 0f);
			SetBorderColor(hullQuarterButton, c);
		} else if (selectedHullPiece.hullShape == "ARMOR") {
			Color c = new Color(0.7f, 0.7f, 0f);
			SetBorderColor(armorButton, c);
		}
	}
	private void SetBorderColor(GameObject button, Color c){
		Outline o = button.GetComponent<Outline>() as Outline;
		o.effectColor = c;
	}

}
