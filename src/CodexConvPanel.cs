/*
 * Shows the codex text across a set of panels the player pages through with previous and next
 * buttons, then records completion and returns to the main menu. Awake fills the text field and
 * shows panel 0, ShowPanel clamps the index and activates one panel, and UpdateButtonVisibility
 * derives all three buttons from currentPanel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CodexConvPanel : MonoBehaviour 
{
    public GameObject audioControllerRef;

    public InputField codex;
    public GameObject prevButton;
    public GameObject nextButton;
    public GameObject engageButton;
    public GameObject[] panels;

    private int currentPanel;

    private void Awake()
    {
        // The prefab is instantiated only when no object with this name exists, and the clone is
        // renamed so this same lookup finds it next time.
        if (!GameObject.Find("AudioController"))
        {
            Debug.Log("Created AudioController");
            GameObject audioControllerObj = (GameObject)Instantiate(audioControllerRef);
            audioControllerObj.name = "AudioController";
        }

        TextAsset tradWords = Resources.Load("Codex") as TextAsset;
        string temp = System.Text.Encoding.UTF8.GetString(tradWords.bytes);
        codex.text = temp;

        ShowPanel(0);

        AudioController.SetMusicPlaylist(new string[] { "Codex" });
        AudioController.PlayMusicPlaylist();
    }

    /// <summary>
    /// Out-of-range indexes are clamped rather than rejected: with three panels, ShowPanel(5) shows
    /// panel 2 and ShowPanel(-1) shows panel 0.
    /// </summary>
    private void ShowPanel(int p)
    {
        if (p < 0)
        {
            p = 0;
        }
        if (p >= panels.Length)
        {
            p = panels.Length - 1;
        }

        currentPanel = p;

        foreach (GameObject panel in panels)
        {
            panel.SetActive(false);
        }

        panels[currentPanel].SetActive(true);

        UpdateButtonVisibility();
    }

    private void UpdateButtonVisibility()
    {
        prevButton.SetActive(true);
        nextButton.SetActive(true);

        if (currentPanel <= 0)
        {
            prevButton.SetActive(false);
        }

        // The last panel swaps the next button for the engage button.
        if (currentPanel >= panels.Length - 1)
        {
            nextButton.SetActive(false);
            engageButton.SetActive(true);
        }
        else
        {
            engageButton.SetActive(false);
        }
    }

    public void OnNextClicked()
    {
        ShowPanel(currentPanel + 1);
    }

    public void OnPrevClicked()
    {
        ShowPanel(currentPanel - 1);
    }

    /// <summary>
    /// Saves achievements and stats before the scene load and tells the main menu to open on the
    /// story category.
    /// </summary>
    public void OnEngageClicked()
    {
        MissionCompletionStats.SetData("Codex", 1);
        Achievements.instance.UnlockAchievement(Achievements.Achievement.ACH_17, false);
        GameSpace.UpdateStoryCompletion(false);
        SaveGameManager.SaveAchievementsAndStats();
        MainMenu.categoryScreenToShow = GameSpace.CATEGORY.STORY;
        SceneManager.LoadScene("MainMenuLoadingScreen");
    }
}
