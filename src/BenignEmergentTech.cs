/*
 * Shows the benign emergent maximum and rate once the BenignEmergentMedium3 tech is available. It
 * shows "NO BENIGN EMERGENT" when either value is not positive, and blank text before the tech is
 * available.
 */
using UnityEngine;
using UnityEngine.UI;

public class BenignEmergentTech : MonoBehaviour 
{
	public Text detailText;

	private float lastBlueEmergentRate = -1.0f;
	private int lastMaxBlueEmergents = -1;

	void Update()
	{
		if (GameSpace.instance != null) 
		{
			// The text is rewritten only when the rate or maximum changes; a change in tech
			// availability alone waits for one of them to change. Both start at -1 so the first
			// frame with a GameSpace writes the text.
			if (GameSpace.instance.blueEmergentRate != lastBlueEmergentRate ||
				GameSpace.instance.maxBlueEmergents != lastMaxBlueEmergents ) 
			{
				lastBlueEmergentRate = GameSpace.instance.blueEmergentRate;
				lastMaxBlueEmergents = GameSpace.instance.maxBlueEmergents;

				if (!GameSpace.instance.techAvailable [TechData.ID.BenignEmergentMedium3]) 
				{
					detailText.text = string.Empty;
				} else if (GameSpace.instance.blueEmergentRate > 0f && GameSpace.instance.maxBlueEmergents > 0) 
				{
					detailText.text = GameSpace.instance.maxBlueEmergents + " max. Rate = " + GameSpace.instance.blueEmergentRate.ToString ("f2");
				} else 
				{
					detailText.text = "NO BENIGN EMERGENT";
				}
			}
		}
	}
}
