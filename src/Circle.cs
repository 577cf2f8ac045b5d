/*
 * Draws a flat ring as a generated mesh on this object's MeshFilter. RenderCircle rebuilds the
 * whole mesh from the public fields. Start runs it once. LateUpdate reruns it whenever
 * constantThickness is set and the main camera's orthographic size has changed.
 */
using UnityEngine;


[RequireComponent( typeof( MeshRenderer ) )]
[RequireComponent( typeof( MeshFilter ) )]
[ExecuteInEditMode]
public class Circle : MonoBehaviour {
	public Color lineColor = Color.white;
	public int pointCount = 100;
	public float lineThickness = 1f;
	public bool constantThickness;
	public float size = 100f;

	private float actualLineThickness = 1f;
	private Mesh lmesh;

	private Camera cam;
	private float lastOrthographicSize;


	private void Start() {
		actualLineThickness = lineThickness;
		RenderCircle ();
		cam = Camera.main;
	}

	private void LateUpdate() {
		if (constantThickness && cam.orthographicSize != lastOrthographicSize) {
			lastOrthographicSize = cam.orthographicSize;
			// Width scales with zoom: lineThickness 1 at orthographic size 384 gives 2 world
			// units, and at 192 it equals lineThickness.
			actualLineThickness = lineThickness * cam.orthographicSize / 192f;
			RenderCircle ();
		}
	}

	public void RenderCircle() {
		if( lmesh == null ) {
			lmesh = new Mesh ();
			GetComponent<MeshFilter>().sharedMesh = lmesh;	
		}

		// Clearing first lets a smaller pointCount be assigned without old triangles indexing past
		// the new vertex array.
		lmesh.Clear ();

		Vector3[] vertexArray = new Vector3[pointCount * 2];
		Color[] colorArray = new Color[pointCount * 2];
		Vector2[] uvArray = new Vector2[pointCount * 2];
		int[] indexArray = new int[pointCount * 2 * 3];

		// Even indices hold the outer point at radius size and odd indices the inner point, pulled
		// in by the thickness; uv.y is 1 outside and 0 inside.
		for( int i = 0; i < pointCount; ++i ) {
			float theta = ( (float) i / (float) pointCount ) * Mathf.PI * 2f;
			float x = size * Mathf.Cos( theta );
			float y = size * Mathf.Sin( theta );
			float x2 = ( size - actualLineThickness ) * Mathf.Cos( theta );
			float y2 = ( size - actualLineThickness ) * Mathf.Sin( theta );
			int index = i * 2;
			vertexArray[ index ] = new Vector3( x, y, 0f );
			vertexArray[ index + 1 ] = new Vector3( x2, y2, 0f );
			colorArray[ index ] = lineColor;
			colorArray[ index + 1 ] = lineColor;
			uvArray[ index ] = new Vector2( 1f, 1f );
			uvArray[ index + 1 ] = new Vector2( 1f, 0f );
		}
		for( int i = 0; i < pointCount; ++i ) {
			int index = i * 2;
			// The last segment wraps back to vertices 0 and 1; with pointCount 4 it forms
			// triangles 6,7,0 and 7,1,0.
			if( i == pointCount - 1 ) {
				indexArray[ i * 6 ] = index;
				indexArray[ i * 6 + 1 ] = index + 1;
				indexArray[ i * 6 + 2 ] = 0;
				indexArray[ i * 6 + 3 ] = index + 1;
				indexArray[ i * 6 + 4 ] = 1;
				indexArray[ i * 6 + 5 ] = 0;
			} else {
			indexArray[ i * 6 ] = index;
			indexArray[ i * 6 + 1 ] = index + 1;
			indexArray[ i * 6 + 2 ] = index + 2;
			indexArray[ i * 6 + 3 ] = index + 1;
			indexArray[ i * 6 + 4 ] = index + 3;
			indexArray[ i * 6 + 5 ] = index + 2;
			}
		}

		lmesh.vertices = vertexArray;
		lmesh.uv = uvArray;
		lmesh.triangles = indexArray;
		lmesh.colors = colorArray;
	}
}
