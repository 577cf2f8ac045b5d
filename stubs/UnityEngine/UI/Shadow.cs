// Stand-in for UnityEngine.UI.Shadow: holds the shadow colour of a Graphic.
namespace UnityEngine.UI
{
    public class Shadow : BaseVertexEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }
    }
}
