/*
 * Fades in all UI graphics under the panel over six seconds after it is enabled. It shows the
 * message once that fade finishes and the exit button after ten seconds. ExitMission hands control
 * back to the mission-complete panel and the game UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalMissionCompletePanel : MonoBehaviour 
{
	public GameObject exitButton;
	public GameObject message;

	const float fadeInTime = 6f;
	private float startTime;

	void OnEnable ()
	{
		startTime = Time.time;
	}

	void Update () 
	{
		float currentTime = Time.time - startTime;

		// Not clamped, so alpha keeps rising past 1 after six seconds.
		float alpha = currentTime / fadeInTime;

		SetAlpha (alpha);

		if (currentTime >= fadeInTime && !message.activeSelf)
		{
			message.SetActive (true);
		}

		if (currentTime >= 10f && !exitButton.activeSelf)
		{
			exitButton.SetActive(true);
		}
	}

	public void ExitMission()
	{
		GameSpace.instance.gameControls.missionCompletePanel.Show (true);
		
		GameSpace.instance.SPEED_CONTROL_DISABLED = false;
		GameSpace.instance.UNIT_CONTROL_DISABLED = false;
		
		GameSpace.instance.gameControls.ShowGameUI (true);
		
		gameObject.SetActive(false);
	}

	void SetAlpha(float alpha)
	{
		Graphic[] graphics = gameObject.GetComponentsInChildren<Graphic>();
		foreach (Graphic g in graphics)
		{
			g.color = new Color(g.color.r, g.color.g, g.color.b, alpha);
		}
	}
}
