/*
 * Fades every UI Graphic under this object in, then out, and disables the object when the fade
 * ends. Enabling it or calling Show restarts the timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeOut : MonoBehaviour
{
	public float fadeInTime = 0f;
	public float fadeOutTime = 2f;

	private float startTime = 0f;

	public void Show()
	{
		startTime = Time.time;

		if (fadeInTime == 0)
		{
			SetAlpha (1f);
		}
		else
		{
			SetAlpha(0f);
		}
			
		gameObject.SetActive (true);
	}

	public void OnEnable()
	{
		startTime = Time.time;

		if (fadeInTime == 0)
		{
			SetAlpha (1f);
		}
		else
		{
			SetAlpha(0f);
		}

	}

	public void OnDisable()
	{


		SetAlpha (0f);

		gameObject.SetActive(false);
	}

	void Update () 
	{
		float time = Time.time;
		// Measured from the end of the fade-in, so it is negative while fading in.
		float deltaTime = time - startTime - fadeInTime;

		if (deltaTime < 0f)
		{
			SetAlpha(fadeInTime + deltaTime);
		}
		else if (deltaTime >= fadeOutTime)
		{
			gameObject.SetActive (false);
		}
		else
		{
			// Alpha starts at 2 and reaches 0 at fadeOutTime. With the default 2 seconds it stays
			// at or above 1 for the first second and drops to 0.5 at 1.5 seconds.
			SetAlpha( 2f - (2f * deltaTime)/fadeOutTime);
		}
	}

	void SetAlpha(float alpha)
	{
		UnityEngine.UI.Graphic[] graphics = gameObject.GetComponentsInChildren<UnityEngine.UI.Graphic>();
		foreach (UnityEngine.UI.Graphic g in graphics)
		{
			g.color = new Color(g.color.r, g.color.g, g.color.b, alpha);
		}
	}
}
