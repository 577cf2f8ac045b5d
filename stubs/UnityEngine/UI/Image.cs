// Stand-in for UnityEngine.UI.Image: shows a Sprite; SetNativeSize sizes the rect to the sprite.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutElement
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        // The sprite's pixel size, at the canvas' default 100 reference pixels per unit.
        public override void SetNativeSize()
        {
            if (m_Sprite == null)
                return;
            RectTransform rt = rectTransform;
            if (rt == null)
                return;
            float ppu = m_Sprite.pixelsPerUnit / 100f;
            if (ppu <= 0f)
                ppu = 1f;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(m_Sprite.rect.width / ppu, m_Sprite.rect.height / ppu);
        }
    }
}
