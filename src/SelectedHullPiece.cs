/*
 * The cursor piece used while painting hull. It holds a shape name and a rotation from 0 to 3,
 * shows the matching sprite rotated in 90-degree steps, and converts shape and rotation into the
 * hull type number that HullEditPanel writes. Its cell comes from its local position, truncated by
 * EditLoadoutPanel.cellSize.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
public class SelectedHullPiece : MonoBehaviour {
	public Image image;
	public EditLoadoutPanel elop;
	private IntPair grabbedCellPosition;
	private bool _grabbed;
	private int _hullRotation;
	private string _hullShape = "FULL";

	public bool grabbed {
		get { return _grabbed; }
		set {
			_grabbed = value;
			grabbedCellPosition = GetCellPosition();
		}
	}
	public string hullShape {
		get { return _hullShape; }
		set {
			_hullShape = value;
			// Shapes are upper-cased, so "half" and "HALF" behave the same. Unknown shapes show
			// the full border sprite.
			_hullShape = _hullShape.ToUpper();
			if(_hullShape == "FULL"){
				image.sprite = elop.hullFullBorder;
			} else if(_hullShape == "HALF"){
				image.sprite = elop.hullHalfBorder;
			} else if(_hullShape == "QUARTER"){
				image.sprite = elop.hullQuarterBorder;
			} else if(_hullShape == "ARMOR"){
				image.sprite = elop.hullArmor;
			} else {
				image.sprite = elop.hullFullBorder;
			}
		}
	}
	public int hullRotation {
		get { return _hullRotation; }
		set {
			_hullRotation = value;
			// The rotation wraps one step each way: -1 becomes 3 and 4 becomes 0, which keeps
			// wheel stepping cyclic.
			if(_hullRotation < 0){
				_hullRotation = 3;
			}
			if(_hullRotation > 3){
				_hullRotation = 0;
			}
			if(_hullRotation == 0){
				this.image.transform.eulerAngles = new Vector3(0, 0, 0);
			} else if(_hullRotation == 1){
				this.image.transform.eulerAngles = new Vector3(0, 0, 90);
			} else if(_hullRotation == 2){
				this.image.transform.eulerAngles = new Vector3(0, 0, 180);
			} else if(_hullRotation == 3){
				this.image.transform.eulerAngles = new Vector3(0, 0, 270);
			}
		}
	}
	
	public void Awake(){
		
	}

	public void OnPointerClick(BaseEventData data)
	{
	}

	public HullSection.HullType GetHullType(){
		int n = GetHullNumber();
		return (HullSection.HullType)n;
	}
	/// <summary>
	/// FULL maps to 1, HALF to 2..5 and QUARTER to 6..9, each offset by the rotation. For example,
	/// QUARTER at rotation 2 gives 8. ARMOR and unknown shapes map to 1.
	/// </summary>
	private int GetHullNumber(){
		if(hullShape == "FULL") return 1;
		if(hullShape == "HALF"){
			return 2 + hullRotation;
		}
		if(hullShape == "QUARTER"){
			return 6 + hullRotation;
		}
		return 1;
	}

	public void UpdateLegalPosition(){
		bool legal = IsLegalPosition();
		image.color = legal ? Color.white : Color.red;
	}
	
	public bool IsLegalPosition(){
		IntPair cp = GetCellPosition();
		return true;
	}
	
	public IntPair GetCellPosition(){
		Vector3 vec = this.transform.localPosition;
		return new IntPair((int)(vec.x / EditLoadoutPanel.cellSize), (int)(vec.y / EditLoadoutPanel.cellSize));
	}
	
	
	public void DestroySelectedHullPiece(){
		Destroy(this.gameObject);
	}
}
