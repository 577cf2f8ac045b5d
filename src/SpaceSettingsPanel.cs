/*
 * Edits the speed, decay and durability settings of blue and red plasma. OnEnable reads the
 * current values through GameSpace.instance.plasma. Each edit handler writes one value to
 * Plasma.instance and converts a percentage back to a fraction. A handler changes nothing when its
 * text does not parse.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpaceSettingsPanel : MonoBehaviour {

// Layout
    /*
        BlueSpeedPercent(Text)
            ___SpeedPercent
        BlueCanDecay(Toggle)
            ___CanDecay
        BlueDurability(Text)
            ___Durability
        RedSpeedPercent(Text)
            ___SpeedPercent
        RedCanDecay(Toggle)
            ___CanDecay
        RedDurability(Text)
            ___Durability
    */

// Public Fields
    public InputField blueSpeedPercent;
    public Toggle blueDecayToggle;
    public InputField blueDurability;
    public InputField redSpeedPercent;
    public Toggle redDecayToggle;
    public InputField redDurability;

// OnEnable is called when the Controls panel is opened
    void OnEnable()
    {
        // Speed is held as a fraction and shown as a percent with two decimals, so 0.75 shows as
        // 75.00.
        blueSpeedPercent.text = (GameSpace.instance.plasma.BLUESPEEDPERCENT*100.0f).ToString("n2");
        blueDecayToggle.isOn = GameSpace.instance.plasma.BLUECANDECAY;
        blueDurability.text = GameSpace.instance.plasma.BLUE_DECAY_MAX.ToString();
        redSpeedPercent.text = (GameSpace.instance.plasma.REDSPEEDPERCENT*100.0f).ToString("n2");
        redDecayToggle.isOn = GameSpace.instance.plasma.REDCANDECAY;
        redDurability.text = GameSpace.instance.plasma.RED_DECAY_MAX.ToString();
    }

// Event Handlers
// Blue
    public void BlueSpeedPercentEdit(string s)
        {           
            // A failed parse leaves the blue speed unchanged. An entry of 75 is stored as 0.75.
            float f = 75.0f;
            if(float.TryParse(s, out f)){
                float pct = f/100.0f;
                Plasma.instance.BLUESPEEDPERCENT = pct;
            }
        }

// Red
    public void RedSpeedPercentEdit(string s)
        {           
            float f = 50.0f;
            // Red speed follows the same rule, so 50 becomes 0.5.
            if(float.TryParse(s, out f)){
                float pct = f/100.0f;
                Plasma.instance.REDSPEEDPERCENT = pct;
            }
        }

    public void BlueCanDecayToggle(bool val)
    {
        Plasma.instance.BLUECANDECAY = val;
    }

    public void RedCanDecayToggle(bool val)
    {
        Plasma.instance.REDCANDECAY = val;
    }

    public void BlueDurabilityEdit(string s)
        {           
            int i = 30;
            // Durability takes only whole numbers. Text such as 12.5 fails to parse and leaves it
            // unchanged.
            if(int.TryParse(s, out i)){
                Plasma.instance.BLUE_DECAY_MAX = i;
            }
        }

    public void RedDurabilityEdit(string s)
        {           
            int i = 30;
            if(int.TryParse(s, out i)){
                Plasma.instance.RED_DECAY_MAX = i;
            }
        }
}
