/*
 * Holds the UI references for one variable row: name, type and editable value.
 */
using UnityEngine;
using UnityEngine.UI;

public class VarListEntry : MonoBehaviour {
	public Text varName;
	public Text varType;
	public InputField varValue;
}
