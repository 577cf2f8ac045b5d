/*
 * Fades the panel's graphics in over six seconds after it is enabled. The message appears when the
 * fade ends and the exit button four seconds later. Exiting records the next story panel, saves
 * settings and leaves the game.
 */
using UnityEngine;
using UnityEngine.UI;

/* Displayed in Planetfall mission one when the cube is connected to generator */
public class SpecialMissionCompletePanel : MonoBehaviour
{
    public GameObject exitButton;
    public GameObject message;

    private float startTime;
    private const float fadeInTime = 6f;

    void OnEnable()
    {
        startTime = Time.time;
    }

    void Update()
    {
        float currTime = Time.time - startTime;
        // Alpha rises linearly from enable time, so 3 seconds in gives 0.5.
        float alpha = currTime / fadeInTime;
        SetAlpha(alpha);

        if (currTime >= fadeInTime && !message.activeSelf) {
            message.SetActive(true);
        }

        if (currTime >= (fadeInTime + 4f) && !exitButton.activeSelf) {
            exitButton.SetActive(true);
        }
    }

    public void ExitMission()
    {
        GameSettings.storyPanel = 1;    // Planetfall Complete --> StoryPanel 1 when story resumes
        GameSettings.Write();
        GameSpace.instance.gameControls.OutUI();
        GameSpace.instance.gameControls.OutMenuUI();
        GameSpace.instance.LeaveGame();
    }

    private void SetAlpha(float alpha)
    {
        // Children are fetched again every frame, so the message and button are faded too once
        // they become active.
        Graphic[] images = base.GetComponentsInChildren<Graphic>();
        foreach(Graphic image in images) {
            image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
        }
    }
}
