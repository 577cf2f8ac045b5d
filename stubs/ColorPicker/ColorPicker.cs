// Stand-in for the HSV ColorPicker widget: holds the current colour; a change fires onValueChanged.
using System;
using UnityEngine;
using UnityEngine.Events;

public class ColorPicker : MonoBehaviour
{
    [Serializable]
    public class ColorChangedEvent : UnityEvent<Color>
    {
    }

    Color m_Color = Color.red;

    public ColorChangedEvent onValueChanged = new ColorChangedEvent();

    public Color CurrentColor
    {
        set
        {
            if (m_Color == value)
                return;
            m_Color = value;
            onValueChanged.Invoke(m_Color);
        }
    }
}
