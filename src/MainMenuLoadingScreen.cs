/*
 * Loads the MainMenu scene asynchronously from Start, and shows progress each frame as "Jumping"
 * followed by up to ten periods.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuLoadingScreen : MonoBehaviour {
	public Text text;

	// Use this for initialization
	public void Start () {
		Debug.Log("Start");
		StartCoroutine(AsynchronousLoad("MainMenu"));
	}

	/// <summary>
	/// The first yield lets this screen render before loading begins. Progress is rescaled because
	/// the reported value reaches 0.9 when loading ends, so 0.45 becomes 0.5 and shows 5 periods.
	/// </summary>
	IEnumerator AsynchronousLoad(string scene) {
		yield return null;

		AsyncOperation ao = SceneManager.LoadSceneAsync(scene);
		ao.allowSceneActivation = true;

		while (!ao.isDone) {
			// [0, 0.9] > [0, 1]
			float progress = Mathf.Clamp01(ao.progress / 0.9f);
			text.text = "Jumping";
			int numbOfPeriods = Mathf.RoundToInt(progress * 10);
			for (int i=0; i<numbOfPeriods; i++) {
				text.text = text.text + ".";
			}

			yield return null;
		}
	}
}
