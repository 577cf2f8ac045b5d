/*
 * Starts built-in story or inception missions by name through LoadingScreen.LoadGame, as embedded,
 * non-edit loads with heap ID -1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MissionsManager : MonoBehaviour
{
	public void LaunchEmbeddedMission(string mission)
	{
        LoadingScreen.LoadGame(mission, true, false, GameSpace.CATEGORY.STORY, -1);
	}

	public void LaunchEmbeddedInceptionMission(string mission)
	{
        LoadingScreen.LoadGame(mission, true, false, GameSpace.CATEGORY.INCEPTION, -1);
	}
}
