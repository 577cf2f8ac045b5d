using UnityEngine;

/// <summary>
/// Size helpers for RectTransform. Setting a size keeps the anchors and pivot and changes
/// sizeDelta by the difference, as RectTransform.SetSizeWithCurrentAnchors does.
/// </summary>
public static class RectTransformExtensions
{
    public static float GetWidth(this RectTransform trans)
    {
        return trans.rect.width;
    }

    public static float GetHeight(this RectTransform trans)
    {
        return trans.rect.height;
    }

    public static Vector2 GetSize(this RectTransform trans)
    {
        return trans.rect.size;
    }

    public static void SetSize(this RectTransform trans, Vector2 newSize)
    {
        Vector2 oldSize = trans.rect.size;
        Vector2 deltaSize = newSize - oldSize;
        trans.sizeDelta = trans.sizeDelta + deltaSize;
    }

    public static void SetWidth(this RectTransform trans, float newWidth)
    {
        SetSize(trans, new Vector2(newWidth, trans.rect.size.y));
    }
}
