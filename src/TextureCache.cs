using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Decodes each distinct custom image (PNG or JPG bytes) once and hands out the shared texture.
/// Entries are keyed by the MD5 of the bytes.
/// </summary>
public static class TextureCache
{
    private static Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

    /// <summary>
    /// The texture decoded from data, or null when the bytes are not an image.
    /// </summary>
    public static Texture2D GetCachedCustomTexture(byte[] data)
    {
        string key = SimpleMD5.Hash(data);
        Texture2D texture;
        if (cache.TryGetValue(key, out texture) && texture != null)
        {
            return texture;
        }
        texture = new Texture2D(2, 2);
        if (!texture.LoadImage(data))
        {
            Object.Destroy(texture);
            return null;
        }
        cache[key] = texture;
        return texture;
    }

    /// <summary>
    /// Destroys every cached texture and empties the cache.
    /// </summary>
    public static void ClearCache()
    {
        foreach (Texture2D texture in cache.Values)
        {
            if (texture != null)
            {
                Object.Destroy(texture);
            }
        }
        cache.Clear();
    }
}
