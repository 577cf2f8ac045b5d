using UnityEngine;
using NBT;
using NBT.Tags;

/// <summary>
/// Inventory slot used for storing BuildShipButton objects
/// </summary>
public class InventoryBuildSlot : MonoBehaviour {
	private BuildShipButton _buildShipButton;
	
	public BuildShipButton buildShipButton{
		get{ return _buildShipButton;}
		set{ _buildShipButton = value;}
	}
	
	/// <summary>
	/// Loads the inventory item's BuildShipButton (if any)
	/// </summary>
	public virtual void ReadData(Tag tag){
		// Only a compound holding a "b" entry creates a button; any other compound leaves
		// buildShipButton as it was.
		if(((TagCompound)tag).Contains("b")){
			GameObject buildButton = (GameObject)Instantiate(GameSpace.instance.shipBuildButtonPrefab);
			buildButton.name = "ShipBuildButton";
			// Passing false keeps the prefab's local layout instead of its world position under
			// the slot.
			buildButton.transform.SetParent(transform, false);
			
			buildShipButton = buildButton.GetComponent<BuildShipButton>();
			buildShipButton.ReadData(tag["b"]);
		}
	}
	
	/// <summary>
	/// Serializes the BuildShipButton object, if it exists, into a NBT compound tag
	/// </summary>
	public virtual TagCompound WriteData(){
		TagCompound compound = new TagCompound();
		
		// An empty slot writes an empty compound, which ReadData reads back as no button.
		if(buildShipButton != null){
			compound.Add("b", buildShipButton.WriteData());
		}
		
		return compound;
	}
}
