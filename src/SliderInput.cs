using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// A slider and a text box that show the same whole number. Moving the slider writes the box;
/// a number typed into the box is clamped to the slider's range and moves the slider. The
/// slider's change event (wired in the scene) tells the owner.
/// </summary>
public class SliderInput : MonoBehaviour
{
    public Slider slider;
    public InputField inputField;

    void Awake()
    {
        slider.onValueChanged.AddListener(OnSliderChanged);
        inputField.onEndEdit.AddListener(OnInputEndEdit);
        inputField.text = GetIntValue().ToString();
    }

    void OnSliderChanged(float value)
    {
        inputField.text = GetIntValue().ToString();
    }

    void OnInputEndEdit(string text)
    {
        int value;
        if (!int.TryParse(text, out value))
        {
            // Unreadable input goes back to the slider's value.
            inputField.text = GetIntValue().ToString();
            return;
        }
        SetValue(value);
    }

    int GetIntValue()
    {
        return Mathf.RoundToInt(slider.value);
    }

    public byte GetByteValue()
    {
        return (byte)Mathf.Clamp(GetIntValue(), byte.MinValue, byte.MaxValue);
    }

    public short GetShortValue()
    {
        return (short)Mathf.Clamp(GetIntValue(), short.MinValue, short.MaxValue);
    }

    public void SetValue(int value)
    {
        float v = Mathf.Clamp(value, slider.minValue, slider.maxValue);
        slider.value = v;
        inputField.text = GetIntValue().ToString();
    }
}
