/*
 * Unity UI helpers that write a number into the Text component on the same GameObject, as a plain
 * number, a rounded percentage or a brush size, and do nothing if there is no Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetTextValue : MonoBehaviour
{
	public void SetText(float value)
	{
		Text text = GetComponent<Text>();
		if (text != null)
		{
			text.text = value.ToString();
		}
	}

	public void SetText(int value)
	{
		Text text = GetComponent<Text>();
		if (text != null)
		{
			text.text = value.ToString();
		}
	}

	public void SetTextPercent(float value)
	{
		Text text = GetComponent<Text>();
		if (text != null)
		{
			// The value is a fraction, so 0.456 becomes 45.6 and rounds to 46%.
			text.text = Mathf.RoundToInt(value * 100) + "%";
		}
	}

	public void SetTextForBrushSize(float value)
	{
		if (GameSpace.instance != null)
		{
			GameControls gameControles = GameSpace.instance.gameControls;
			if (gameControles != null)
			{
				int fieldSize = gameControles.GetAdjustedFieldSize((int)value);
				// Shows one more than the adjusted field size, and shows nothing if GameSpace or
				// its gameControls is null.
				SetText(fieldSize + 1);
			}
		}
	}
}
