using UnityEngine;

/// <summary>
/// Builds a tangent-space normal map from a grey height map.
/// </summary>
public static class NormalFromHeight
{
    /// <summary>
    /// heightPixels is row-major (x + y * width); the red channel is the height (0-255). Slopes
    /// are central differences (one-sided at the edges) scaled by strength. The normal is packed
    /// into RGB as (n * 0.5 + 0.5) * 255, with alpha 255.
    /// </summary>
    public static Color32[] GetNormalMap(Color32[] heightPixels, int width, int height, float strength)
    {
        Color32[] result = new Color32[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int xl = x > 0 ? x - 1 : x;
                int xr = x < width - 1 ? x + 1 : x;
                int yd = y > 0 ? y - 1 : y;
                int yu = y < height - 1 ? y + 1 : y;

                float dx = 0f;
                if (xr != xl)
                {
                    dx = (Height(heightPixels, xr, y, width) - Height(heightPixels, xl, y, width)) / (xr - xl);
                }
                float dy = 0f;
                if (yu != yd)
                {
                    dy = (Height(heightPixels, x, yu, width) - Height(heightPixels, x, yd, width)) / (yu - yd);
                }

                Vector3 n = new Vector3(-dx * strength, -dy * strength, 1f).normalized;
                result[x + y * width] = new Color32(Pack(n.x), Pack(n.y), Pack(n.z), 255);
            }
        }
        return result;
    }

    private static float Height(Color32[] pixels, int x, int y, int width)
    {
        return pixels[x + y * width].r / 255f;
    }

    private static byte Pack(float v)
    {
        return (byte)Mathf.Clamp(Mathf.RoundToInt((v * 0.5f + 0.5f) * 255f), 0, 255);
    }
}
