/*
 * Plays a looping, cross-fading slideshow of the images array behind the credits. While
 * auto-advance is on, it also steps a StoryPanelSpinner every five seconds. OnEnable restarts the
 * clock and shows the first image fully. Update then derives the current image from the time since
 * enabling and fades the previous image out over a fixed number of frames.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class CreditsPanel : MonoBehaviour {
    /// <summary>
    /// Counted in frames, not seconds, so the fade speed follows the frame rate.
    /// </summary>
    private const int FADETIME = 30;
    public Sprite[] images;

    public Image background0;
    public Image background1;
    float startTime;

    int fadeCounter;

    public Text buttonText; 
    public GameObject carousel;
    public GameObject leftButton;
    public GameObject rightButton;
    public GameObject autoToggle;
    public StoryPanelSpinner spinner;

    int lastImageSlot0 = -1;
    bool autoAdvance = true;
    float autoAdvanceTimer;

    /// <summary>
    /// Inspector context-menu action that orders images with the alphanumeric sprite comparer,
    /// since Update shows them in array order.
    /// </summary>
    [ContextMenu("Sort Image by Time")]
    void DoSortImages() {
        Array.Sort(images, new AlphanumSpriteComparatorFast());
    } 

    void OnEnable() {
        spinner.cam = GameObject.Find("PerspectiveCamera").GetComponent<Camera>();
        startTime = Time.time;
        // Setting lastImageSlot0 to the last index matches the slot0 that Update computes for
        // image 0, so no fade starts until the first switch. images must not be empty.
        lastImageSlot0 = images.Length -1;
        fadeCounter = 0;
        background0.sprite = images[lastImageSlot0];
        background1.sprite = images[0];
        background0.color = new Color(1f,1f,1f,0.0f);
        background1.color = new Color(1f,1f,1f,1f);

        autoAdvanceTimer = Time.time;
    }

    public void OnAutoAdvanceChange(bool val) {
        autoAdvance = val;
        if (val) {
            autoAdvanceTimer = Time.time;
        }
    }

    void Update() {
        float time = Time.time - startTime;
         
        const float timepicture = 4.4f;
        
        // For example, 9 seconds in gives number 2 and slot0 1, so image 1 fades out over image 2.
        // The predecessor of image 0 wraps to the last image.
        int number = (int) (time/timepicture);
      

        number = number % images.Length;

        int slot0 = number - 1;
        if (slot0 < 0) {
            slot0 = images.Length - 1;
        }
        

        if (slot0 != lastImageSlot0) {
            lastImageSlot0 = slot0;
            background0.sprite = images[slot0];
            background1.sprite = images[number];
            fadeCounter = FADETIME;
        }

        if (fadeCounter > 0) {
            fadeCounter--;
            float alpha = fadeCounter / (float) FADETIME;
            background0.color = new Color(1f, 1f, 1f, alpha);
            alpha = 1f - alpha;
            background1.color = new Color(1f, 1f, 1f, alpha);
        }

        if (autoAdvance) {
            if (Time.time - autoAdvanceTimer >= 5) {
                autoAdvanceTimer = Time.time;
                // Auto-advance runs on its own clock, independent of the slideshow's 4.4-second
                // cycle.
                spinner.DecrementSlot();
            }
        }
    }

    public void ToggleCarousel() {
        bool show = !carousel.activeSelf;
        carousel.SetActive(show);
        leftButton.SetActive(show);
        rightButton.SetActive(show);
        autoToggle.SetActive(show);
        buttonText.text = show ? "Hide Carousel" : "Show Carousel";
    }

    public void OnCloseClicked() {
        GameObject.FindObjectOfType<MainMenu>().ShowCredits(false);
    }
	
}
