// Stand-in for the community JPGEncoder script: encodes a texture as JPEG at once (through Texture2D.EncodeToJPG).
using UnityEngine;

public class JPGEncoder
{
    byte[] m_Bytes;

    public JPGEncoder(Texture2D texture, float quality)
    {
        int q = Mathf.Clamp(Mathf.RoundToInt(quality), 1, 100);
        m_Bytes = texture == null ? null : texture.EncodeToJPG(q);
    }

    // The JPEG file's bytes; null if there was nothing to encode.
    public byte[] GetBytes()
    {
        return m_Bytes;
    }
}
