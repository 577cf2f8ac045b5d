/*
 * Close-button handler: calls OutUI and then OutMenuUI on gameControls when it is assigned, then
 * hides this panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AddStructuresPanel : MonoBehaviour 
{
    public GameControls gameControls;

    public void OnCloseClicked()
    {
        if (gameControls != null)
        {
            gameControls.OutUI();
            gameControls.OutMenuUI();
        }

        gameObject.SetActive(false);
    }
}
