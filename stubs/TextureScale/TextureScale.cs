// Stand-in for the community TextureScale script: resamples a texture in place to a new size (bilinear).
using UnityEngine;

/// <summary>
/// Resizes the texture in place: each new pixel blends the four source pixels around its centre,
/// mapped back to source coordinates.
/// </summary>
public class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        int w = tex.width;
        int h = tex.height;
        Color[] src = tex.GetPixels();
        Color[] dst = new Color[newWidth * newHeight];
        float rx = (float)w / newWidth;
        float ry = (float)h / newHeight;
        for (int y = 0; y < newHeight; y++)
        {
            for (int x = 0; x < newWidth; x++)
            {
                // The destination pixel's centre, in source pixel coordinates.
                float sx = Mathf.Clamp((x + 0.5f) * rx - 0.5f, 0f, w - 1);
                float sy = Mathf.Clamp((y + 0.5f) * ry - 0.5f, 0f, h - 1);
                int x0 = (int)sx, y0 = (int)sy;
                int x1 = Mathf.Min(x0 + 1, w - 1), y1 = Mathf.Min(y0 + 1, h - 1);
                float fx = sx - x0, fy = sy - y0;
                Color bottom = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], fx);
                Color top = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], fx);
                dst[y * newWidth + x] = Color.Lerp(bottom, top, fy);
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(dst);
        tex.Apply();
    }
}
