/*
 * Hides the text on each enable and shows it after five Update calls.
 */
using UnityEngine;

public class CoverPanel : MonoBehaviour {
	public GameObject text;
	int count;
	
	void OnEnable () {
		count = 5;
		text.SetActive(false);
	}
	
	void Update() {
		if(count > 0) {
			count--;
			if(count == 0) text.SetActive(true);
		}
	}
}
