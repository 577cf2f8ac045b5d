/*
 * Each frame, shows the amp gem count while GameSpace has any gems and pulses the background
 * green, and hides the gem object when there are none.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AmpGemControlPanel : MonoBehaviour {
	public GameObject ampGemGO;
	public Text ampGemCountText;
    public Image background;
	int lastAmpGems;
	int updateCount;

	void Update()
	{
		if (GameSpace.instance.ampGems > 0) 
		{
			if (!ampGemGO.activeSelf)
			{
				ampGemGO.SetActive (true );
			}

			if (GameSpace.instance.ampGems != lastAmpGems) 
			{
				ampGemCountText.text = GameSpace.instance.ampGems.ToString ();
				lastAmpGems = GameSpace.instance.ampGems;
			}

            // The pulse is a 60-frame triangle wave: tick rises 0 to 30 and falls back, so at
            // updateCount 45 tick is 15 and green is 0.25. The counter only advances while gems
            // exist.
            int tick = updateCount % 60;
            if (tick > 30)
                tick = 60 - tick;

            background.color = new Color(0f, 0.5f * ((float)tick / 30f), 0f );

            updateCount++;
        } 
		else 
		{
			if (ampGemGO.activeSelf)
			{
				ampGemGO.SetActive (false );
			}
		}
	}
}
