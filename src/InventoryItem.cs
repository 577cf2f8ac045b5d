/*
 * Sets up one inventory list entry when it is enabled. The plus and minus buttons appear only in
 * RESTRICTED mode with edit mode on. Entries whose label is GUPPY, SHIELD, REACTOR, MK7 or starts
 * with FIGHTER are relabelled "NOT IN DEMO" and greyed out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InventoryItem : MonoBehaviour {

	public GameObject plusButton;
	public GameObject minusButton;
	
	public void OnEnable(){
		EditLoadoutPanel elop = FirstAncestorOfType<EditLoadoutPanel>(this.gameObject);
		if(elop.mode == EditLoadoutPanel.MODE.RESTRICTED){
			plusButton.SetActive(GameSpace.editMode);
			minusButton.SetActive(GameSpace.editMode);
		} else {
			plusButton.SetActive(false);
			minusButton.SetActive(false);
		}
		Text t = this.GetComponentInChildren<Text>();
		string s = t.text;
		if(s == "GUPPY" || s == "SHIELD" || s == "REACTOR" || s.StartsWith("FIGHTER") || s == "MK7"){
			t.text = "NOT IN DEMO";
			this.GetComponent<Image>().color = new Color(0.2f, 0.2f, 0.2f);
			t.color = new Color (0.8f, 0.8f, 0.8f);
		}
	}
	// Finds the closest ancestor that is of type T, or null if it
	// can't find one before it reaches the root.
	public static T FirstAncestorOfType<T>(GameObject gameObject) where T : Component {
		// The search starts at the parent, so a matching component on this object itself is never
		// returned.
		Transform current = gameObject.transform.parent;
		T t = null;
		while (current != null && (t = current.GetComponent<T>()) == null) {
			current = current.parent;
		}
		return t;
	}

}
