/*
 * Builds a trapezoid mesh just outside one edge of the game space. Awake places and rotates it so
 * its inner side runs along the boundary.
 */
using UnityEngine;

public class MapBorder : MonoBehaviour {
	Mesh lmesh;
	private bool _enabled = false;
	public enum EDGE { BOTTOM, LEFT, RIGHT, TOP }
	public EDGE edge;
	
	/// <summary>
	/// These colours are not serialized and are read only in Awake, so later changes do not
	/// recolour the mesh.
	/// </summary>
	[System.NonSerialized]
	public Color startColor = Color.white;
	[System.NonSerialized]
	public Color endColor = Color.white;
	
	
	public float thickness = 50f;
	private float length = 100f;
	
	/// <summary>
	/// Hides Behaviour.enabled: through a MapBorder reference it shows or hides only the renderer
	/// and leaves the component itself enabled.
	/// </summary>
	public new bool enabled {
		get {
			return _enabled;
		}
		
		set {
			GetComponent<Renderer>().enabled = value;
			_enabled = value;
		}
	}
	
	void Awake() {
		if(edge == EDGE.BOTTOM){
			length = GameSpace.GAMESPACE_WIDTH;
			transform.position = new Vector3(0, 0, 0);
			transform.eulerAngles = new Vector3(0, 0, 0);
			
		}else if(edge == EDGE.TOP){
			length = GameSpace.GAMESPACE_WIDTH;
			transform.position = new Vector3(GameSpace.GAMESPACE_WIDTH, GameSpace.GAMESPACE_HEIGHT, 0);
			transform.eulerAngles = new Vector3(0, 0, 180);
			
		}else if(edge == EDGE.LEFT){
			length = GameSpace.GAMESPACE_HEIGHT;
			transform.position = new Vector3(0, GameSpace.GAMESPACE_HEIGHT, 0);
			transform.eulerAngles = new Vector3(0, 0, -90);
			
		}else if(edge == EDGE.RIGHT){
			length = GameSpace.GAMESPACE_HEIGHT;
			transform.position = new Vector3(GameSpace.GAMESPACE_WIDTH, 0, 0);
			transform.eulerAngles = new Vector3(0, 0, 90);
		}
		
		lmesh = new Mesh();
		GetComponent<MeshFilter>().sharedMesh = lmesh;
		
		// The inner edge runs from 0 to length at local y 0; the outer edge is offset by thickness
		// and reaches past each end. For BOTTOM with thickness 50, the outer edge spans (-50,-50)
		// to (width+50,-50), meeting the side borders on a diagonal.
		lmesh.vertices = new Vector3[]{	new Vector3(0, 0),
										new Vector3(-thickness, -thickness),
										new Vector3(length, 0),
										new Vector3(length+thickness, -thickness)};
		
		lmesh.uv = new Vector2[]{new Vector2(0, 1), 
								new Vector2(0, 0), 
								new Vector2(1, 1), 
								new Vector2(1, 0)};
		lmesh.triangles = new int[] { 0, 1, 2, 1, 3, 2 };
		// Start colour sits at the local x 0 end and end colour at the far end, blended along the
		// border.
		lmesh.colors = new Color[]{	startColor,
									startColor,
									endColor, 
									endColor};
	}
}
