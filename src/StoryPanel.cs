/*
 * Sets up one mission tile in the story or inception list and launches or resumes its mission.
 * OnEnable fills in the best time and completion mark from MissionCompletionStats. It also resizes
 * the launch button around an optional load-last-save button and sets the lock cover through a
 * chain of checks, where later checks override earlier ones. The tile's category comes from the
 * name of its great-grandparent object. LoadSavedMissionClicked builds a LoadGamePanel keyed by
 * the mission name, and CancelLoadMission destroys it when the panel raises onClosed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StoryPanel : MonoBehaviour
{
	public MissionsManager missionManager;
    public string missionName;
    public GameObject launchButton;
    public GameObject loadLastSaveButton;
    public Text titleText;
    public Text timeText;
    public Text completeText;
    public GameObject back;
    public GameObject lockCover;
	public GameObject loadGamePanelPrefab;
	public GameObject loadGamePanelContainer;

	private LoadGamePanel lgp;

    private void OnEnable()
    {
        MissionCompletionStats.MissionCompletionData data = MissionCompletionStats.GetData(missionName);
        if (data == null || data.playCount == 0)
        {
	        // Codex and Epilogue leave their time text unchanged.
	        if (missionName != "Codex" && missionName != "Epilogue")
	        {
		        timeText.text = "-";
	        }
	        completeText.gameObject.SetActive(false);
        }
        else
        {
	        if (missionName != "Codex" && missionName != "Epilogue")
	        {
		        int t = data.bestCompletionTime;
		        // The stored best time is divided by 30 before formatting; for example, 900
		        // becomes 30.
		        timeText.text = GameSpace.GetTimeString(t / 30.0f, false);
	        }
	        // The mark is shown only for a positive play count.
	        completeText.gameObject.SetActive((data.playCount > 0));
        }

		GameSpace.CATEGORY category;
		// The tile is treated as inception only when the object three levels up has this exact
		// name; moving the tile elsewhere in the hierarchy changes its category.
		if (transform.parent.parent.parent.name == "ModalInceptionPanel")
		{
			category = GameSpace.CATEGORY.INCEPTION;
		}
		else
		{
			category = GameSpace.CATEGORY.STORY;
		}
		bool saveExists = SaveGameManager.HasSavedMission(missionName, category, -1);

        RectTransform rectTransform = (RectTransform) launchButton.transform;
        // An offset of -4 stretches the launch button nearly to the right edge, and -152 leaves
        // room for the load button.
        if (!saveExists)
        {
        rectTransform.offsetMax = new Vector2(-4.0f, rectTransform.offsetMax.y);
        loadLastSaveButton.SetActive(false);
        }
        else
        {
            rectTransform.offsetMax = new Vector2(-152.0f, rectTransform.offsetMax.y);
            loadLastSaveButton.SetActive(true);
        }

        // Applies the demo lock sprite. The checks below then show or hide the cover depending on
        // whether 15Story or 16Story is complete.
        if (missionName == "Codex" || missionName == "Epilogue")
        {
            lockCover.SetActive(true);
            MainMenu menu = GameObject.Find("MainMenu").GetComponent<MainMenu>();
            lockCover.GetComponent<Image>().sprite = menu.demoLockCoverImage;
        }

        if (missionName == "Codex")
        {
            lockCover.SetActive(!MissionCompletionStats.IsMissionComplete("15Story"));
        }

        if (missionName == "Epilogue")
        {
            lockCover.SetActive(!MissionCompletionStats.IsMissionComplete("16Story"));
        }

        // For example, 3Story unlocks once 2Story is complete, and 1Story is always open. Any
        // number above 5 is then locked with the demo sprite, whatever the earlier result was.
        if (missionName.EndsWith("Story"))
        {
            int i = missionName.IndexOf("Story");
            string numStr = missionName.Substring(0, i);
            int num;
            if ((int.TryParse(numStr, out num)))
            {
                int prev = num - 1;
                if (prev == 0)
                {
                    lockCover.SetActive(false);
                }
                else
                {
                    lockCover.SetActive(!MissionCompletionStats.IsMissionComplete(prev + "Story"));
                }
                
				if (num > 5)
		        {
			        lockCover.SetActive(true);
			        MainMenu menu = GameObject.Find("MainMenu").GetComponent<MainMenu>();
			        lockCover.GetComponent<Image>().sprite = menu.demoLockCoverImage;
		        }
            }
        }

        // Inception tiles start unlocked, and only numbers 3 and 7 stay open. A prefix that is not
        // a number leaves the tile unlocked.
        if (missionName.EndsWith("Inception"))
        {
	        lockCover.SetActive(false);
            int i = missionName.IndexOf("Inception");
            string numStr = missionName.Substring(0, i);
            int num;
            if ((int.TryParse(numStr, out num)))
            {
                if (num != 3 && num != 7)
                {
                    lockCover.SetActive(true);
                    MainMenu menu = GameObject.Find("MainMenu").GetComponent<MainMenu>();
                    lockCover.GetComponent<Image>().sprite = menu.demoLockCoverImage;
                }
            }
        }
    }

	/// <summary>
	/// Inception tiles always launch as inception missions. Codex and Epilogue load scenes of the
	/// same name instead of a mission.
	/// </summary>
	public void LaunchMission()
	{
		if (transform.parent.parent.parent.name == "ModalInceptionPanel")
		{
			missionManager.LaunchEmbeddedInceptionMission(missionName);
		}
		else
		{
            if (missionName == "Codex")
            {
                SceneManager.LoadScene("Codex");
            }
            else if (missionName == "Epilogue")
            {
                SceneManager.LoadScene("Epilogue");
            }
            else
            {
                missionManager.LaunchEmbeddedMission(missionName);
            }
		}
	}

	public void LoadSavedMissionClicked()
	 {
		 GameSpace.CATEGORY category;
		 if (transform.parent.parent.parent.name == "ModalInceptionPanel")
		 {
			 category = GameSpace.CATEGORY.INCEPTION;
		 }
		 else
		 {
			 category = GameSpace.CATEGORY.STORY;
		 }

        loadGamePanelContainer.SetActive(true);
        lgp = Instantiate(loadGamePanelPrefab).GetComponent<LoadGamePanel>();
        // Heap ID -1 makes the panel key its saves by the mission name.
        lgp.Init(missionName, category, -1);
        // Routes the panel's Cancel button back here, so the panel and its container are removed
        // together.
        lgp.onClosed.AddListener(CancelLoadMission);
        lgp.transform.SetParent(loadGamePanelContainer.transform);
        lgp.transform.localScale = new Vector3(1, 1, 1);
        lgp.transform.localPosition = new Vector3(0, 0, 0);
        lgp.transform.localRotation = Quaternion.identity;
        ((RectTransform) lgp.transform).offsetMin = new Vector2(0, 0);
        ((RectTransform) lgp.transform).offsetMax = new Vector2(0, 0);
        loadGamePanelContainer.SetActive(true);
    }

    public void CancelLoadMission()
    {
        // Assumes LoadSavedMissionClicked has already set lgp.
        Destroy(lgp.gameObject);
        loadGamePanelContainer.SetActive(false);
    }

    void Update()
    {
    }
}
