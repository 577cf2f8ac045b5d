// Stand-in for UnityEngine's RenderTexture: a target of the given size; nothing draws into it, so its pixels stay blank.
namespace UnityEngine
{
    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        private int m_Width;
        private int m_Height;
        private Color32[] m_Pixels;

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
        }

        public override int width { get { return m_Width; } }
        public override int height { get { return m_Height; } }

        internal Color32[] Pixels
        {
            get
            {
                if (m_Pixels == null)
                    m_Pixels = new Color32[m_Width * m_Height];
                return m_Pixels;
            }
        }
    }
}
