/*
 * Clicking the amp gem button toggles a gem on the selected unit. A mounted gem goes back to the
 * game's pool; otherwise one is taken from the pool if any remain; with neither, an error sound
 * plays.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unit control panel for the land energy mine unit
/// </summary>
public class LandEnergyMineControlPanel : MonoBehaviour{
	public Sprite ampGemPresent;
	public Sprite ampGemAbsent;
	public GameObject ampGemButton;
	public Image ampGemImage;
	public Text ampGemText;
	
	private void OnEnable(){
		Refresh();
	}
	
	public void AmpGemClicked(){
		UnitManager selectedUnit = GameSpace.instance.gameControls.selectedUnit;
		
		// The count is read before RemoveAmpGem runs, so the amount handed back is what was
		// mounted.
		if(selectedUnit.ampGems > 0){
			GameSpace.instance.ReturnAmpGem(selectedUnit.ampGems);
			selectedUnit.RemoveAmpGem();
			selectedUnit.RefreshAmpGemDisplay();
			
            AudioController.Play("AmpGemReleased");
		}else if(GameSpace.instance.ampGems > 0){
			selectedUnit.AddAmpGem();
			selectedUnit.RefreshAmpGemDisplay();
			
			GameSpace.instance.ampGems --;
            AudioController.Play("AmpGemMounted");
		}else{
			AudioController.Play("Error");
		}
		
		Refresh();
	}
	
	private void Refresh(){
	}
	
}
