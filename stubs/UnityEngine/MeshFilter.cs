// Stand-in for UnityEngine's MeshFilter: holds the mesh of its object (mesh gives an own copy of a shared mesh on first use, as Unity).
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh m_SharedMesh;
        private bool m_Own;
        private int m_OwnerId;

        public Mesh sharedMesh
        {
            get { return m_SharedMesh; }
            set { m_SharedMesh = value; m_Own = false; }
        }

        public Mesh mesh
        {
            get
            {
                if (!m_Own || m_OwnerId != GetInstanceID() || m_SharedMesh == null)
                {
                    Mesh copy = new Mesh();
                    if (m_SharedMesh != null)
                    {
                        copy.vertices = m_SharedMesh.vertices;
                        copy.normals = m_SharedMesh.normals;
                        copy.tangents = m_SharedMesh.tangents;
                        copy.uv = m_SharedMesh.uv;
                        copy.uv2 = m_SharedMesh.uv2;
                        copy.colors = m_SharedMesh.colors;
                        copy.triangles = m_SharedMesh.triangles;
                        copy.bounds = m_SharedMesh.bounds;
                        copy.name = m_SharedMesh.name + " Instance";
                    }
                    m_SharedMesh = copy;
                    m_Own = true;
                    m_OwnerId = GetInstanceID();
                }
                return m_SharedMesh;
            }
            set
            {
                m_SharedMesh = value;
                m_Own = true;
                m_OwnerId = GetInstanceID();
            }
        }
    }
}
