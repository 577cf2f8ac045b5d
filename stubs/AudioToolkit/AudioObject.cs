// Stand-in for ClockStone Audio Toolkit's AudioObject: one playing sound (silent); lives until stopped.
using UnityEngine;

public class AudioObject : MonoBehaviour
{
    public delegate void AudioEventDelegate(AudioObject audioObject);

    public AudioEventDelegate completelyPlayedDelegate;

    float m_Pitch = 1f;
    bool m_Playing;

    public float pitch
    {
        get { return m_Pitch; }
        set { m_Pitch = value; }
    }

    public bool IsPlaying()
    {
        return m_Playing && this != null;
    }

    internal void Begin()
    {
        m_Playing = true;
    }

    // Stops the sound and removes its object, as the toolkit does.
    public void Stop()
    {
        if (!m_Playing)
            return;
        m_Playing = false;
        Destroy(gameObject);
    }
}
