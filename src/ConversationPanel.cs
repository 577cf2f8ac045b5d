/*
 * Shows a conversation one page at a time and reports back when it ends. It has two modes. Normal
 * mode shows the frame with prev, next and skip buttons and waits for clicks. Single mode hides
 * all of that, uses a larger font, and fades the whole panel in and out on a timer in Update, then
 * finishes by itself. Finish hands the conversation's name to ConversationsManager, which may
 * start the next queued conversation at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ConversationPanel : MonoBehaviour
{

    /// <summary>
    /// Indexed by a page's character value, in parallel with characterImages.
    /// </summary>
    public static string[] characterNames = {
        "CEO TICON",
        "CTO ANA",
        "COO AMICUS",
        "DIR THOTH",
        "DIR KAMI",
        "DIR OGUN",
        "DIR DANU",
        "SIM-BOT",
        "CEO VARRO",
        "COO LAKSHMI",
        "ARC-BOT"
    };

    public Sprite[] characterImages;

    public GameObject backgroundImage;
    public GameObject backgroundCharImage;
    public GameObject backgroundBorder;
    public GameObject backgroundHilight;

    public Image characterImage;
    public Text characterText;
    public TypedText typedText;

    public Text text;
    public Button prevButton;
    public Button nextButton;
    public Button skipButton;

    /// <summary>
    /// Non-null exactly while a conversation is on screen; ConversationsManager checks this to
    /// decide whether to queue.
    /// </summary>
    [NonSerialized]
    public Conversation currentConversation;

    private int currentPageNumber;

    private bool singleMode;

    private float startTime;
    private float fadeInTime;
    private float fadeOutTime;

    /// <summary>
    /// Single mode records the start time that Update measures against. It starts fully transparent
    /// unless the fade-in time is 0.
    /// </summary>
    public void SetConversation(Conversation conversation, bool singleMode=false, float singleModeFadeInTime=2, float singleModeFadeOutTime=8) {

        this.singleMode = singleMode;
        if (singleMode) {
            startTime = Time.time;
            fadeInTime = singleModeFadeInTime;
            fadeOutTime = singleModeFadeOutTime;
            backgroundCharImage.SetActive(false);
            backgroundBorder.SetActive(false);
            backgroundHilight.SetActive(false);
            backgroundCharImage.SetActive(false);
            prevButton.gameObject.SetActive(false);
            nextButton.gameObject.SetActive(false);
            skipButton.gameObject.SetActive(false);
            if (singleModeFadeInTime == 0) {
                SetAlpha(1);
            } else {
                SetAlpha(0);
            }
            text.fontSize = 32;
        } else {
            text.fontSize = 17;
            backgroundCharImage.SetActive(true);
            backgroundBorder.SetActive(true);
            backgroundHilight.SetActive(true);
            backgroundCharImage.SetActive(true);
            prevButton.gameObject.SetActive(true);
            nextButton.gameObject.SetActive(true);
            skipButton.gameObject.SetActive(true);
            SetAlpha(1);
        }

        currentConversation = conversation;
        gameObject.SetActive(true);
        // Always restarts at the first page.
        ShowPage(0, false);
    }

    public void OnNextClicked()
    {
        // On the last page the button acts as "DONE" and ends the conversation instead of
        // advancing.
        if (currentPageNumber < currentConversation.GetPageCount() - 1) {
            ShowPage(++currentPageNumber, false);
        } else {
            Finish();
        }
    }

    public void OnPrevClicked()
    {
        if (currentPageNumber > 0) {
            // The only caller that passes true to typedText.Reset.
            ShowPage(--currentPageNumber, true);
        }
    }

    public void OnSkipClicked()
    {
        Finish();
    }

    private void ShowPage(int pageNumber, bool overrideDelay)
    {
        Conversation.ConversationPage page = currentConversation.GetPageAt(pageNumber);
        // GetPageAt throws on an index out of range, so this check only covers a null entry in the
        // list.
        if (page != null) {
            currentPageNumber = pageNumber;
            typedText.text = page.message;
            typedText.Reset(overrideDelay);
            
            // This check uses characterImages.Length but indexes characterNames too, so the two
            // arrays are expected to line up.
            if (page.character >= 0 && page.character < characterImages.Length) {
                characterImage.sprite = characterImages[page.character];
                characterText.text = characterNames[page.character];
            }

            if (pageNumber == 0) {
                prevButton.gameObject.SetActive(false);
            } else {
                prevButton.gameObject.SetActive(true);
            }

            // The last page relabels next as "DONE" and hides skip, because finishing and skipping
            // are then the same.
            if (pageNumber >= currentConversation.GetPageCount() - 1) {
                nextButton.GetComponentInChildren<Text>().text = "DONE";
                skipButton.gameObject.SetActive(false);
            } else {
                nextButton.GetComponentInChildren<Text>().text = "NEXT >";
                skipButton.gameObject.SetActive(true);
            }
        }
    }

    public void Finish()
    {
        // The name has to be looked up before currentConversation is cleared. Clearing before the
        // manager callback lets a queued conversation be shown immediately instead of being queued
        // again.
        string conversationName = GameSpace.instance.conversationsManager.GetConversationName(currentConversation);
        currentConversation = null;
        gameObject.SetActive(false);
        GameSpace.instance.gameControls.OutUI();
        GameSpace.instance.gameControls.OutMenuUI();
        GameSpace.instance.conversationsManager.ConversationPanelCompletedShow(conversationName);
    }

    private void Update()
    {
        if (singleMode) {
            float time = Time.time;
            // t is the time since the fade-in ended. During fade-in (t < 0), alpha equals the
            // seconds elapsed since the start. After that, alpha falls linearly from 2 to 0 over
            // fadeOutTime. With the default 8, that gives 1 at t = 4 and 0.5 at t = 6. The panel
            // finishes at fadeInTime + fadeOutTime seconds, which is 10 s with the defaults.
            float t = time - startTime - fadeInTime;
            if (t < 0) {
                SetAlpha(fadeInTime + t);
            } else if (t >= fadeOutTime) {
                Finish();
            } else {
                SetAlpha(2 - 2 * t / fadeOutTime);
            }
        }
    }

    private void SetAlpha(float alpha)
    {
        // GetComponentsInChildren skips inactive objects by default, so hidden buttons keep
        // whatever alpha they last had. Only the alpha is replaced; each graphic keeps its RGB.
        Graphic [] images = GetComponentsInChildren<Graphic>();
        foreach (Graphic image in images) {
            image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
        }
    }

}
