// Stand-in for UnityEngine.UI.GridLayoutGroup: holds the grid's cell size and spacing.
namespace UnityEngine.UI
{
    /// <summary>
    /// Only stores cell size and spacing; unlike Unity's GridLayoutGroup, it never arranges
    /// children into a grid.
    /// </summary>
    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Spacing = Vector2.zero;

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }

        public Vector2 spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }
}
