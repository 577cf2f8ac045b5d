/*
 * Refresh is called from outside and updates the gem display. It shows or hides this object by the
 * gem count, rewrites the count text only when the count changes, and shows a countdown for the
 * oldest gem in the ampGemsWaiting queue. When flash is set, it also pulses the background green.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmpGemCountManager : MonoBehaviour {
    public Text countText;
    public Text waitingCountText;
    public Text waitingTimeText;
    public GameObject waitingGO;
    public bool flash;
    int updateCount;
    /// <summary>
    /// Starts at -1 so the first Refresh with a non-negative count writes the text.
    /// </summary>
    int lastAmpGemCount = -1;
    Image background;

    public void Refresh()
    {
        if (GameSpace.instance.ampGems == 0 && this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(false);
        }
        else if (GameSpace.instance.ampGems != 0 && !this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }

        if (lastAmpGemCount != GameSpace.instance.ampGems)
        {
            lastAmpGemCount = GameSpace.instance.ampGems;
            countText.text = GameSpace.instance.ampGems.ToString();
        }

        if (GameSpace.instance.ampGemsWaiting.Count > 0)
        {
            if (!waitingGO.activeSelf)
            {
                waitingGO.SetActive(true);
            }

            // Peek gives the update tick stored for the oldest waiting gem. Remaining ticks are
            // converted to seconds at 30 per second. If AMP_GEM_WAIT_TIME were 900 and 300 ticks
            // had passed, 600 ticks would show as 20 sec. The value is clamped so it never goes
            // below zero.
            int elapsedTicks = GameSpace.instance.updateCount - GameSpace.instance.ampGemsWaiting.Peek();
            int remainingTicks = GameSpace.AMP_GEM_WAIT_TIME - elapsedTicks;
            if (remainingTicks < 0)
                remainingTicks = 0;

            string timeStr = GameSpace.GetTimeStringSeconds(remainingTicks / 30f, false );
            waitingCountText.text = GameSpace.instance.ampGemsWaiting.Count.ToString();
            waitingTimeText.text = timeStr + " sec";
        }
        else
        {
            if (waitingGO.activeSelf)
            {
                waitingGO.SetActive(false);
            }
        }

        if (flash && GameSpace.instance.ampGems != 0)
        {
            // The Image is fetched once, on the first flashing Refresh.
            if (background == null)
            {
                background = this.GetComponent<Image>();
            }
       
            // Same 60-step triangle pulse as the control panel: tick 0 to 30 and back maps green 0
            // to 0.5 and back.
            int tick = updateCount % 60;
            if (tick > 30)
                tick = 60 - tick;

            background.color = new Color(0f, 0.5f * ((float)tick / 30f), 0f);
        }

        // Advances on every Refresh, even when not flashing, so the pulse phase depends on how
        // often Refresh is called.
        updateCount++;
    }
}
