// Stand-in for UnityEngine's Sprite: a rectangle of a texture; draws nothing.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Rect m_Rect;
        private float m_PixelsPerUnit;

        private Sprite()
        {
        }

        public Rect rect { get { return m_Rect; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>
        /// The texture and pivot are dropped here, while Unity's sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite sprite = new Sprite();
            sprite.m_Rect = rect;
            sprite.m_PixelsPerUnit = pixelsPerUnit;
            return sprite;
        }
    }
}
