/*
 * Shows or hides the object this component sits on.
 */
using UnityEngine;

public class ExchangeFilters : MonoBehaviour 
{
	public void Show()
	{
		gameObject.SetActive (true);
	}

	public void Hide()
	{
		gameObject.SetActive (false);
	}
}
