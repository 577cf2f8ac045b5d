/*
 * Shows the end-of-mission results and handles what the player does next. Show activates the
 * panel, which runs OnEnable to fill the title, time and per-side destroy counts from the mission
 * stats, then sets the result text and buttons. ExitMission advances the saved story panel for
 * story missions before leaving. KeepPlaying closes the panel and unpauses, and Restart reloads
 * the stored file or exits when there is none.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;

/// <summary>
/// Panel that shows the results of a mission.
/// </summary>
public class MissionCompletePanel : MonoBehaviour {
	public Text titleText;
	public Text resultText;
	public Text timeText;
	
	public Text redParticlesDestroyed;
	public Text redEmergentsDestroyed;
	public Text redStunnersDestroyed;
	public Text redEnemiesDestroyed;
	public Text redDoppelsDestroyed;
	public Text redShipsDestroyed;
	
	public Text blueParticlesDestroyed;
	public Text blueEmergentsDestroyed;
	public Text blueStunnersDestroyed;
	public Text blueEnemiesDestroyed;
	public Text blueDoppelsDestroyed;
	public Text blueShipsDestroyed;

    public Button exitMissionButton;
    public Button keepPlayingButton;
    public Button restartPlayingButton;

    public GameObject scoresGameObject;

    public void OnEnable()
    {
        titleText.text = "Results: " + GameSpace.instance.title;
        // missionTime is divided by 30 before formatting; for example, 900 becomes 30.0.
        timeText.text = GameSpace.GetTimeString(GameSpace.instance.missionStats.missionTime / 30.0f, false);

        redParticlesDestroyed.text = GameSpace.instance.missionStats.redParticlesDestroyed + "";
        redEnemiesDestroyed.text = GameSpace.instance.missionStats.redEnemiesDestroyed + "";
        redDoppelsDestroyed.text = GameSpace.instance.missionStats.redDoppelsDestroyed + "";
        redShipsDestroyed.text = GameSpace.instance.missionStats.redShipsDestroyed + "";
        redEmergentsDestroyed.text = GameSpace.instance.missionStats.redEmergentsDestroyed + "";
        redStunnersDestroyed.text = GameSpace.instance.missionStats.redStunnersDestroyed + "";
        
        blueParticlesDestroyed.text = GameSpace.instance.missionStats.blueParticlesDestroyed + "";
        blueEnemiesDestroyed.text = GameSpace.instance.missionStats.blueEnemiesDestroyed + "";
        blueDoppelsDestroyed.text = GameSpace.instance.missionStats.blueDoppelsDestroyed + "";
        blueShipsDestroyed.text = GameSpace.instance.missionStats.blueShipsDestroyed + "";
        blueEmergentsDestroyed.text = GameSpace.instance.missionStats.blueEmergentsDestroyed + "";
        blueStunnersDestroyed.text = GameSpace.instance.missionStats.blueStunnersDestroyed + "";
    }

    /// <summary>
    /// This shows the panel, and sets the text according to whether the mission was won or lost.
    /// </summary>
    /// <param name="success">If set to <c>true</c> the mission was won, otherwise it was lost</param>
    public void Show(bool success)
    {
        // Activating first runs OnEnable when the panel was inactive, so the counts are filled
        // before the result is set. If the panel was already active, they are not refreshed.
        gameObject.SetActive(true);

        // A win offers keep playing and the scores; a loss offers restart and hides the scores.
        if(success)
        {
            resultText.text = "VICTORY !";

            keepPlayingButton.gameObject.SetActive(true);
            restartPlayingButton.gameObject.SetActive(false);

            scoresGameObject.SetActive(true);
        }
        else
        {
            resultText.text = "DEFEAT";

            keepPlayingButton.gameObject.SetActive(false);
            restartPlayingButton.gameObject.SetActive(true);

            scoresGameObject.SetActive(false);
        }
    }

    public void ExitMission()
    {
        Debug.Log("ExitMission");

        string guid = GameSpace.instance.GUID;
		
		// Story GUIDs are a number followed by Story: 7Story sets storyPanel to 8, while 16Story
		// sets it to 18. A non-numeric prefix saves nothing.
		if(guid != null && guid.EndsWith("Story"))
        {
            int index = guid.IndexOf("Story");
            String num = guid.Substring(0, index);

            int missionNum = 0;
            if (Int32.TryParse(num, out missionNum))
            {
                if(missionNum == 16)
                {
                    GameSettings.storyPanel = missionNum + 2;
                }
                else
                {
                    GameSettings.storyPanel = missionNum + 1;
                }
                GameSettings.Write();
            }
        }
			
		GameSpace.instance.gameControls.OutUI();
		GameSpace.instance.gameControls.OutMenuUI();
		GameSpace.instance.LeaveGame();
	}

	public void KeepPlaying()
	{		
		GameSpace.instance.gameControls.OutUI();
		GameSpace.instance.gameControls.OutMenuUI();
        gameObject.SetActive(false);
        // Play resumes only because paused is cleared here; this panel does not set paused itself.
        GameSpace.instance.paused = false;
	}

    public void Restart()
    {
        GameSpace.instance.gameControls.OutUI();
        GameSpace.instance.gameControls.OutMenuUI();
        gameObject.SetActive(false);

        // Restart reloads using GameSpace's static fileToLoad and load options. With no file, it
        // falls back to ExitMission, including that method's story progress update.
        if (GameSpace.fileToLoad != null)
        {
            LoadingScreen.LoadGame(GameSpace.fileToLoad, GameSpace.embeddedLoad, GameSpace.editMode, GameSpace.launchCategory, GameSpace.heapID);
        }
        else
        {
            ExitMission();
        }
    }

}
