/*
 * Edits the selected AmpGemFactory's MAX_GEMS through a text field. It reads the value on enable,
 * and Apply writes it back, doing nothing unless a factory is selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AmpGemFactoryEditor : MonoBehaviour 
{
    public InputField limitInput;

    public void OnEnable()
    {
        Refresh();
    }

    public void Apply()
    {
		if (GameSpace.instance.gameControls.selectedUnit != null && GameSpace.instance.gameControls.selectedUnit is AmpGemFactory) 
		{
			AmpGemFactory factory = GameSpace.instance.gameControls.selectedUnit as AmpGemFactory;

			int v = 0;
			// TryParse leaves v at 0 on failure, so text like "abc" sets MAX_GEMS to 0 and Refresh
			// then shows "0".
			int.TryParse (limitInput.text, out v);
			factory.MAX_GEMS = v;

			Refresh ();
		}
    }

    public void Refresh()
    {
		if (GameSpace.instance.gameControls.selectedUnit != null && GameSpace.instance.gameControls.selectedUnit is AmpGemFactory) 
		{
			AmpGemFactory factory = GameSpace.instance.gameControls.selectedUnit as AmpGemFactory;
			limitInput.text = factory.MAX_GEMS.ToString();
		}
    }
}
