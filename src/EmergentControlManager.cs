/*
 * Each frame, shows the controls object when upgrade level 7 is above zero and hides it otherwise,
 * while keeping the status object hidden in both cases. SetActive is called only when the state
 * actually differs.
 */
using UnityEngine;

public class EmergentControlManager : MonoBehaviour {

	public GameObject controls;
	public GameObject status;
	public ProgressBar statusProgressBar;

	void Update () {
		if (UpgradeManager.instance.GetLevel(7)>0) {
			if (!this.controls.activeSelf) {
				this.controls.SetActive(true);
			}  			
			if (this.status.activeSelf) {
				this.status.SetActive(false);
			} 		
		} else {
			if (this.controls.activeSelf) {
				this.controls.SetActive(false);
			}  			
			if (this.status.activeSelf) {
				this.status.SetActive(false);
			} 		
		}
	}
}
