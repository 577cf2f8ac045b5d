/*
 * Shows the mission maker preview on enable and loads the saved mission maker data into the
 * manager; when none is saved, it applies standard layout 2 and random seeds instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorPanel : MonoBehaviour
{
    public MissionMakerManager missionMakerManager;

    private void OnEnable()
    {
        missionMakerManager.previewImage.gameObject.SetActive(true);
        if (GameSettings.missionMakerData == null || GameSettings.missionMakerData == string.Empty)
        {
            missionMakerManager.StandardLayoutClicked(2);
            missionMakerManager.RandAllSeedsClicked();
        }
        else
        {
            missionMakerManager.SetData(GameSettings.missionMakerData);
        }
    }
}
