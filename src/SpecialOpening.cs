/*
 * Plays an opening made of seven panels, T0 to T6, one after another, then fades in a black cover
 * and tears the sequence down. Start pauses the game and enters state 0. Update advances a step
 * whenever the current panel has become inactive, which this class never does itself. Finished
 * runs from state 8 or from Skip; it destroys the object named SpecialOpening, hides the
 * background and camera, calls OutUI and OutMenuUI, deactivates this object and unpauses.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialOpening : MonoBehaviour
{
    public GameObject T0;
    public GameObject T1;
    public GameObject T2;
    public GameObject T3;
    public GameObject T4;
    public GameObject T5;
    public GameObject T6;
    public Image coverImage;

    public GameObject backgroundCanvas;
    public GameObject specialOpeningCamera;
    public GameObject specialOpeningStarFieldPrefab;

    const float COVER_FADEIN_TIME = 2f;

    /// <summary>
    /// States 0 to 6 show the matching panel, 7 is the cover fade, and 8 finishes.
    /// </summary>
    int state = 0;
    float coverStartTime;

    // Use this for initialization
    void Start()
    {
        SetState(0);
        GameSpace.instance.paused = true;
    }

    void MusicFinished(AudioObject ao)
    {
        AudioController.StopMusic();
    }

    public void Skip()
    {
        Finished();
    }

    // Update is called once per frame
    void Update()
    {
        // Each branch returns after one transition, so the sequence moves at most one state per
        // frame.
        if (state == 0 && !T0.activeSelf)
        {
            SetState(1);
            return;
        }
        if (state == 1 && !T1.activeSelf)
        {
            SetState(2);
            return;
        }
        if (state == 2 && !T2.activeSelf)
        {
            SetState(3);
            return;
        }
        if (state == 3 && !T3.activeSelf)
        {
            SetState(4);
            return;
        }
        if (state == 4 && !T4.activeSelf)
        {
            SetState(5);
            return;
        }
        if (state == 5 && !T5.activeSelf)
        {
            SetState(6);
            return;
        }
        if (state == 6 && !T6.activeSelf)
        {
            SetState(7);
            return;
        }
        if (state == 7)
        {
            // Alpha grows linearly, so 1 second into the 2-second fade gives 0.5. Values past 1
            // are not clipped here, so the >= test ends the fade on the first frame at or beyond 2
            // seconds.
            float alpha = (Time.time - coverStartTime) / COVER_FADEIN_TIME;
            coverImage.color = new Color(0f, 0f, 0f, alpha);
            if (coverImage.color.a >= 1f)
            {
                SetState(8);
            }
            return;
        }
    }

    private void SetState(int state)
    {
        this.state = state;
        switch (state)
        {
            case 0:
                T0.SetActive(true);
                backgroundCanvas.SetActive(true);
                specialOpeningCamera.SetActive(true);
                // A new star field instance is created each time state 0 is entered.
                GameObject starField = (GameObject)Instantiate(specialOpeningStarFieldPrefab);
                starField.name = "SpecialOpeningStarField";
                break;
            case 1:
                T1.SetActive(true);
                break;
            case 2:
                T2.SetActive(true);
                break;
            case 3:
                T3.SetActive(true);
                break;
            case 4:
                T4.SetActive(true);
                break;
            case 5:
                T5.SetActive(true);
                break;
            case 6:
                T6.SetActive(true);
                break;
            case 7:
                coverStartTime = Time.time;
                break;
            case 8:
                Finished();
                break;
        }
    }

    private void Finished()
    {
        GameObject so = GameObject.Find("SpecialOpening");
        if (so != null)
        {
            Destroy(so);
        }
        backgroundCanvas.SetActive(false);
        specialOpeningCamera.SetActive(false);
        GameSpace.instance.gameControls.OutUI();
        GameSpace.instance.gameControls.OutMenuUI();
        this.gameObject.SetActive(false);
        GameSpace.instance.paused = false;
    }
    

}
