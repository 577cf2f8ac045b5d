// Stand-in for UnityEngine's Renderer, MeshRenderer and SpriteRenderer: keep what the game sets (enabled, materials, sorting, sprite, colour); draw nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material m_SharedMaterial;
        private bool m_Own;
        private int m_OwnerId;
        private string m_SortingLayerName = "Default";
        private int m_SortingOrder;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; m_Own = false; }
        }

        // As Unity: the first use gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!m_Own || m_OwnerId != GetInstanceID() || m_SharedMaterial == null)
                {
                    Material copy = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material();
                    if (m_SharedMaterial != null)
                        copy.name = m_SharedMaterial.name + " (Instance)";
                    m_SharedMaterial = copy;
                    m_Own = true;
                    m_OwnerId = GetInstanceID();
                }
                return m_SharedMaterial;
            }
            set
            {
                m_SharedMaterial = value;
                m_Own = true;
                m_OwnerId = GetInstanceID();
            }
        }

        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            set { m_SortingLayerName = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }
    }

    /// <summary>
    /// Empty here, while Unity's MeshRenderer adds members of its own, such as
    /// additionalVertexStreams.
    /// </summary>
    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        private Sprite m_Sprite;
        private Color m_Color = Color.white;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }
}
