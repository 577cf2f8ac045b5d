using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The way into a mission. The static LoadGame calls set GameSpace's launch state and switch to
/// the loading scene; there this component loads the game scene asynchronously and shows the
/// progress as dots, as MainMenuLoadingScreen does on the way back.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
    public const string LOADING_SCENE = "LoadingScreen";
    public const string GAME_SCENE = "Game";

    public Text text;

    public static void LoadGame(string file, bool embeddedLoad, bool editMode, GameSpace.CATEGORY category, int heapID)
    {
        GameSpace.LoadGame(file, embeddedLoad, editMode, category, heapID);
        SceneManager.LoadScene(LOADING_SCENE);
    }

    public static void LoadGame(ProceduralMap map, bool editMode, GameSpace.CATEGORY category, int heapID)
    {
        GameSpace.LoadGame(map, editMode, category, heapID);
        SceneManager.LoadScene(LOADING_SCENE);
    }

    public void Start()
    {
        StartCoroutine(AsynchronousLoad(GAME_SCENE));
    }

    /// <summary>
    /// Waits one frame first, so the loading text can draw before the load starts.
    /// </summary>
    IEnumerator AsynchronousLoad(string scene)
    {
        yield return null;

        AsyncOperation ao = SceneManager.LoadSceneAsync(scene);
        if (ao == null)
        {
            yield break;
        }
        ao.allowSceneActivation = true;

        while (!ao.isDone)
        {
            // [0, 0.9] > [0, 1]
            float progress = Mathf.Clamp01(ao.progress / 0.9f);
            if (text != null)
            {
                text.text = "Loading";
                int numbOfPeriods = Mathf.RoundToInt(progress * 10);
                for (int i = 0; i < numbOfPeriods; i++)
                {
                    text.text = text.text + ".";
                }
            }

            yield return null;
        }
    }
}
