/*
 * Switches between the option tabs: each *Show method hides all six panels and then activates one,
 * so only one tab is visible at a time. Enabling the menu opens the save/load tab. That tab is
 * swapped for the edit-mode panel while a GameSpace instance exists in edit mode. Disabling the
 * menu raises onDisabled.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    [System.Serializable]
    public class OnDisableEvent : UnityEngine.Events.UnityEvent
    {
    }

    public GameObject saveLoadPanel;
    public GameObject editModePanel;

    public GameObject graphicsPanel;

    public GameObject soundPanel;
    public GameObject miscPanel;
    public GameObject controlsPanel;

    /// <summary>
    /// Invoked from OnDisable, so listeners hear about every deactivation of this object.
    /// </summary>
    public OnDisableEvent onDisabled;

    public void OnEnable()
    {
        SaveLoadPanelShow();
    }

    public void OnDisable()
    {
        if (onDisabled != null)
        {
            onDisabled.Invoke();

        }
    }

    /// <summary>
    /// All six references must be assigned; a missing one throws here and stops every tab method
    /// that calls this.
    /// </summary>
    public void HideAllPanels()
    {
        saveLoadPanel.SetActive(false);
        graphicsPanel.SetActive(false);
        soundPanel.SetActive(false);
        editModePanel.SetActive(false);
        miscPanel.SetActive(false);
        controlsPanel.SetActive(false);
    }

    public void SaveLoadPanelShow()
    {
        HideAllPanels();
        // Checking the instance first lets this run when no GameSpace exists, and the plain
        // save/load panel is shown in that case.
        if (GameSpace.instance != null && GameSpace.editMode)
        {
            editModePanel.SetActive(true);
        }
        else
        {
            saveLoadPanel.SetActive(true);
        }
    }

    public void GraphicsPanelShow()
    {
        HideAllPanels();
        graphicsPanel.SetActive(true);
    }

    public void SoundPanelShow()
    {
        HideAllPanels();
        soundPanel.SetActive(true);
    }

    public void MiscPanelShow()
    {
        HideAllPanels();
        miscPanel.SetActive(true);
    }

    public void ControlsPanelShow()
    {
        HideAllPanels();
        controlsPanel.SetActive(true);
    }
}
