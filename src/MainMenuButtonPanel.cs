using UnityEngine;

/// <summary>
/// Script to hide certain main menu buttons
/// </summary>
public class MainMenuButtonPanel : MonoBehaviour
{
    public GameObject loadFromFileButton;
    public GameObject citgButton;

    /// <summary>
    /// Both buttons are hidden whenever this panel wakes.
    /// </summary>
    void Awake()
    {
        loadFromFileButton.SetActive(false);
        citgButton.SetActive(false);
    }
}
