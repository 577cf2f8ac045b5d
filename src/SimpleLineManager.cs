using UnityEngine;

/*
 * Visual Line segment.
*/
public class SimpleLineManager : MonoBehaviour
{
		/// <summary>
		/// The UV rectangle is a 14x11 pixel region starting at pixel column 18. That gives u from
		/// 0.140625 to 0.25 and v from 0 to 1.
		/// </summary>
		const float ATLAS_WIDTH = 128.0f; // atlas width in pixels  
		const float ATLAS_HEIGHT = 11.0f; // atlas height in pixels  
		[System.NonSerialized]
		public Color startColor = new Color(1,1,1,1);
		[System.NonSerialized]
		public Color endColor = new Color(1,1,1,1);

		float uvx = 18.0f/ATLAS_WIDTH;
		float uvy = 0.0f/ATLAS_HEIGHT;

		float uvwidth = 14.0f/ATLAS_WIDTH;
		float uvheight = 11.0f/ATLAS_HEIGHT;    


		Mesh lmesh;
		int setCount = 0;
		float lastW = -1.0f;  
		Vector3 lastS;  // cache for last start position
		Vector3 lastE;  // cache for last end position
		bool _enabled = false;
		// Awake is only called once in the lifetime of the instance. here we keep track when 'enabled' changes from true to false.
		public bool enabled {
			get { return _enabled; }
			set {
					// The renderer is only touched when the value actually changes.
					if (value && !_enabled || !value && _enabled) {
						GetComponent<Renderer>().enabled = value;
					}
					_enabled = value;
			}
		}

        void Awake()
        {
            // Nothing is drawn until enabled is set to true.
            GetComponent<Renderer>().enabled = false;
            lmesh = new Mesh();

            // make verts and color arrays 
            Vector3[] v = new Vector3[4];
            // Four-element vertex and color arrays must exist before SetPositions, which reads
            // them back and writes indices 0 to 3.
            lmesh.vertices = v;
            Color[] v2 = new Color[4];
            lmesh.colors = v2;
            lmesh.uv = new Vector2[] {
                new Vector2(uvx,uvy+uvheight),
                new Vector2(uvx,uvy),
                new Vector2(uvx+uvwidth,uvy+uvheight),
                new Vector2(uvx+uvwidth,uvy)
            };

            // setup the triangles for the 2 
            // triangles that make up this quad
            lmesh.triangles = new int[] {
                0, 1, 2, 1, 3, 2
            };

            this.GetComponent<MeshFilter>().sharedMesh = lmesh;
        }

		public void SetPositions(Vector3 s, Vector3 e, float w = 1.0f) {
			// Unchanged input skips the rebuild. Color changes therefore only show on the next
			// call whose width or positions differ.
			if (w == lastW && s == lastS && e == lastE) 
			{	return;
			}
			lastW = w;
			lastS = s;
			lastE = e;
			// Each side is offset by half the width. For s=(0,0), e=(10,0), w=2 this gives
			// v0=(0,-1), v1=(0,1), v2=(10,-1), v3=(10,1).
			w = w/2;
			// quadrilateral is made up of 2 triangles, 4 vertices, no normals or tangents.
			Vector3 normal = (new Vector3(e.x, e.y, 0) - new Vector3(s.x, s.y, 0));
			normal.Normalize();
			Vector3[] v = lmesh.vertices;
			v[0] = new Vector3(s.x+normal.y*w, s.y-normal.x*w, s.z);
			v[1] = new Vector3(s.x-normal.y*w, s.y+normal.x*w, s.z);
			v[2] = new Vector3(e.x+normal.y*w, e.y-normal.x*w, e.z);
			v[3] = new Vector3(e.x-normal.y*w, e.y+normal.x*w, e.z);
			lmesh.vertices = v;
			Color[] c = lmesh.colors;
			c[0] = startColor;
			c[1] = startColor;
			c[2] = endColor;
			c[3] = endColor;
			lmesh.colors = c;
			// Bounds must follow the new vertices, or culling uses the old extents.
			lmesh.RecalculateBounds();
		}
}
