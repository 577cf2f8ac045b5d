/*
 * Steps through a sequence of epilogue panels with previous and next buttons. The engage button
 * records completion, unlocks an achievement, saves, and loads the main menu loading scene. Awake
 * creates an AudioController object if none exists, then starts the epilogue music.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EpilogueConvPanel : MonoBehaviour 
{
	public GameObject audioControllerRef;

	public GameObject prevButton;
	public GameObject nextButton;
	public GameObject engageButton;
	public GameObject[] panels;
	private int currentPanel = 0;

	void Awake()
	{
		if (!GameObject.Find("AudioController"))
		{
			Debug.Log("Created AudioController");
			GameObject go = Instantiate(audioControllerRef) as GameObject;
			go.name = "AudioController";
		}

		ShowPanel(0);

		AudioController.SetMusicPlaylist (new string[]{"Epilogue"});
		AudioController.PlayMusicPlaylist ();
	}

	/// <summary>
	/// Out-of-range indices are clamped, so pressing next on the last panel just redisplays it. The
	/// engage button appears only on the last panel.
	/// </summary>
	void ShowPanel(int p)
	{
		if (p < 0)
		{
			p = 0;
		}

		if (p >= panels.Length)
		{
			p = panels.Length - 1;
		}

		currentPanel  = p;

		foreach (GameObject go in panels)
		{
			go.SetActive (false);
		}

		panels[currentPanel].SetActive(true);

		UpdateButtonVisibility ();
	}

	void UpdateButtonVisibility()
	{
		prevButton.SetActive (true);
		nextButton.SetActive (true);

		if (currentPanel <= 0)
		{
			prevButton.SetActive (false);
		}

		if (currentPanel >= (panels.Length - 1))
		{
			nextButton.SetActive (false);
			engageButton.SetActive (true);
		}
		else
		{
			engageButton.SetActive (false);
		}
	}

	public void OnNextClicked()
	{
		ShowPanel (currentPanel + 1);
	}

	public void OnPrevClicked()
	{
		ShowPanel (currentPanel - 1);
	}

	public void OnEngageClicked()
	{

		MissionCompletionStats.SetData ("Epilogue", 1);

		Achievements.instance.UnlockAchievement (Achievements.Achievement.ACH_19, false);

		GameSpace.UpdateStoryCompletion (false);

		// Runs after the stats and achievement updates so they are saved before the scene changes.
		SaveGameManager.SaveAchievementsAndStats();


		MainMenu.categoryScreenToShow = GameSpace.CATEGORY.NONE;
		SceneManager.LoadScene ("MainMenuLoadingScreen");
	}
}
