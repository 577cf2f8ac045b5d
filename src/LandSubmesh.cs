/*
 * Builds and keeps one 126 by 126 cell tile of the land mesh, one quad per cell, placed at a grid
 * offset read from its local transform. SetQuadNEW sets a cell's position, atlas UVs and vertex
 * colour from land level, red and blue struc, coverage and pack paths. UpdateNormalTexture picks a
 * normal-map tile for the second UV set from neighbouring land or struc. Both only write cached
 * arrays and set dirty; UpdateMesh later copies them into the Unity mesh, so no change shows until
 * it runs. Hidden cells are parked as quads off at x -10000.
 */
using UnityEngine;
using System;

public class LandSubmesh : MonoBehaviour {
	public const int width = 126;
	public const int height = 126;
	/// <summary>
	/// Atlas size in texture pixels; pixel offsets divided by these become 0 to 1 UV coordinates.
	/// </summary>
	const float  stripWidth = 1832f;
	const float  stripHeight = 793f;

	Camera mainCamera;
	Mesh lmesh;
	Vector3[] vs;
	int[] ts;
	Vector2[] uv;
	Vector2[] uv1;
	Color32[] colors;
	Vector4[] tangents;
	/// <summary>
	/// One atlas origin for each land level 1 to 5, indexed by land - 1.
	/// </summary>
	UnityEngine.Vector2 [] textureOrigins = new Vector2[5];
	Vector2 metallicTextureOrigin;
	Vector2 coveredTextureOrigin;
	Vector2 strucTextureOrigin;

	/// <summary>
	/// Each cell spans 1/96 of the first UV set when created, so that UV repeats every 96 global
	/// cells.
	/// </summary>
	float uvdelta = 1f/96f;
	/// <summary>
	/// Normal-map tiles are 1/32 of the second UV width each; tile n starts at u = n/32, and tiles
	/// 0 to 31 are used.
	/// </summary>
	float uv1delta = 1f/32f;

	/// <summary>
	/// Set by the cell setters, cleared by UpdateMesh.
	/// </summary>
	[NonSerialized]
	public bool dirty = false;
	int baseX;
	int baseY;

	void  Awake ()
	{
		mainCamera=Camera.main;

		lmesh = new Mesh();

		textureOrigins[0] = new Vector2( 5f / stripWidth , 5f/ stripHeight );
		textureOrigins[1] = new Vector2( 266f / stripWidth , 5f/ stripHeight);
		textureOrigins[2] = new Vector2( 527f / stripWidth , 5f/ stripHeight);
		textureOrigins[3] = new Vector2( 788f / stripWidth , 5f/ stripHeight);
		textureOrigins[4] = new Vector2( 1049f / stripWidth , 5f/ stripHeight);

		metallicTextureOrigin = new Vector2( 1571f / stripWidth , 5f/ stripHeight);
		coveredTextureOrigin  = new Vector2( 1310f / stripWidth , 5f/ stripHeight);
		strucTextureOrigin  = new Vector2( 5f / stripWidth , 527f/ stripHeight);

		// Tile origin in global grid cells, truncated; added to local cell indices for global
		// lookups.
		baseX = (int)(transform.localPosition.x / GameSpace.GRID_SIZE);
		baseY = (int)(transform.localPosition.y / GameSpace.GRID_SIZE);

		CreateQuads (width*height);
	}
	
	/// <summary>
	/// Cell i sits at local x = i % width, y = i / width and owns vertices 4i to 4i+3 and triangle
	/// entries 6i to 6i+5; e.g. i = 127 is cell (1, 1) with vertices 508 to 511.
	/// </summary>
	private void CreateQuads (int count) {
		uv = new Vector2[4 * count];
		uv1 = new Vector2[4 * count];
		ts = new int[6 * count]; 
		vs = new Vector3[4 * count];
		colors = new Color32[4 * count];
		tangents = new Vector4[4 * count]; 

		for (int i = 0; i < count; i++) {
			int x = i%width;
			int y = i/width;
			int gameSpaceI = x + baseX;
			int gameSpaceJ = y + baseY;

			// The order of the vertices is counter-clockwise
			// starting from bottom left.

			float uuv = gameSpaceI*uvdelta;
			float vuv = gameSpaceJ*uvdelta;
	
			uv[i * 4] = new Vector2(uuv, vuv);
			uv[i * 4 + 1] = new Vector2(uuv + uvdelta, vuv);
			uv[i * 4 + 2] = new Vector2(uuv + uvdelta, vuv + uvdelta);
			uv[i * 4 + 3] = new Vector2(uuv, vuv + uvdelta);

			uv1[i * 4] = new Vector2(0, 0);
			uv1[i * 4 + 1] = new Vector2(1, 0);
			uv1[i * 4 + 2] = new Vector2(1, 1);
			uv1[i * 4 + 3] = new Vector2(0, 1);

			// The order is clockwise.			
			ts[i * 6] = i * 4;
			ts[i * 6 + 1] = i * 4 + 2;
			ts[i * 6 + 2] = i * 4 + 1;
			ts[i * 6 + 3] = i * 4 + 2;
			ts[i * 6 + 4] = i * 4;
			ts[i * 6 + 5] = i * 4 + 3;

			// Every cell starts hidden until SetQuadNEW shows it.
			vs[i * 4] = new Vector3(-10000, 0,0);
			vs[i * 4+1] = new Vector3(-9999, 0, 0);
			vs[i * 4 + 2] = new Vector3(-9999, 10, 0);
			vs[i * 4 + 3] = new Vector3(-10000, 10, 0);


			tangents[i * 4] = new Vector4(1,0,0,-1);
			tangents[i * 4+1] = new Vector4(1,0,0,-1);
			tangents[i * 4 + 2] = new Vector4(1,0,0,-1);
			tangents[i * 4 + 3] = new Vector4(1,0,0,-1);

		}

		lmesh.vertices = vs;
		lmesh.uv = uv;
		lmesh.uv2 = uv1;
		lmesh.triangles = ts;
		lmesh.colors32 = colors;
		lmesh.tangents = tangents;

		// Bounds are set to the tile's full extent, centred at half its size, not taken from the
		// vertices, which all start off at x -10000.
		lmesh.bounds = new Bounds(new Vector3((float)(width * GameSpace.GRID_SIZE / 2), (float)(height * GameSpace.GRID_SIZE / 2), 0f),
							 new Vector3((float)(width * GameSpace.GRID_SIZE), (float)(height * GameSpace.GRID_SIZE), 0f));


		GetComponent<MeshFilter>().mesh = lmesh;
	}

	/// <summary>
	/// i and j are local cell indices. The cell is hidden when there is no land, no blue struc and
	/// red struc is either zero or at most 1000 while redBuildStrucVisible is false.
	/// </summary>
	public void SetQuadNEW(int i, int j, int land, int coveredLand, int redStruc, int blueStruc, int terraform, int packPathCount){

		this.dirty = true;
		bool metallic = false;

		int cell = i + j * width;

		bool redBuildStrucVisible = GameSpace.instance.gameControls.redBuildStrucVisible;

		if ((land == 0)&& ((redStruc == 0) || ((redBuildStrucVisible == false)&&(redStruc <= 1000))) && (blueStruc == 0)){
			vs[cell*4+0] = new Vector3(-10000, 0,0);
			vs[cell*4+1] = new Vector3(-9999, 0, 0);
			vs[cell*4 + 2] = new Vector3(-9999, 10, 0);
			vs[cell*4 + 3] = new Vector3(-10000, 10, 0);

		} else {



			// A shown cell becomes one GRID_SIZE square at its local grid position.
			float x = i * GameSpace.GRID_SIZE;
			float y = j * GameSpace.GRID_SIZE;
			vs[cell*4+0] = new Vector3(x, y);
			vs[cell*4+1] = new Vector3(x + GameSpace.GRID_SIZE, y);
			vs[cell*4 + 2] = new Vector3(x + GameSpace.GRID_SIZE, y + GameSpace.GRID_SIZE);
			vs[cell*4 + 3] = new Vector3(x, y + GameSpace.GRID_SIZE);

			int gameSpaceBaseX = (int)(this.transform.localPosition.x / GameSpace.GRID_SIZE);
			int gameSpaceBaseY = (int)(this.transform.localPosition.y / GameSpace.GRID_SIZE);

			Vector2 Uvertex;
			float texGridSize = 16f/stripWidth;
			float texTerraSize =  16f/stripHeight;
			// Terrain texture repeats every 16 global cells so tiles line up, and each terraform
			// step moves V down the atlas by 261 pixels; e.g. global column 35 gives 35 % 16 = 3,
			// a 48 pixel offset.
			float terraU = ((i+gameSpaceBaseX)%16)* texGridSize;
			float terraV = ((j+gameSpaceBaseY)%16)* texTerraSize + terraform * (261f/stripHeight);


			// Struc cells pick an atlas row 20 pixels apart: red above 1000 alone row 0, blue
			// above 1000 alone 20, red alone 40, blue alone 60, both at most 1000 row 80 (60 when
			// red build struc is hidden), red above 1000 with blue 100, blue above 1000 with red
			// 120 (20 when hidden), both above 1000 row 0.
			if ((redStruc != 0)||(blueStruc != 0)){
				if ((redStruc > 1000) && (blueStruc == 0)){
					Uvertex = strucTextureOrigin;
					if (redStruc == 1002){
						// Within a row, value 2 or 1002 takes the column at 180 pixels and values
						// from 10 or 1010 take (value - 9) times 20 pixels; e.g. blue 12 alone is
						// row 60, column 60. Other values stay at column 0.
						Uvertex += new Vector2(180f/stripWidth , 0);
					} else if (redStruc >= 1010){
						Uvertex += new Vector2((redStruc-1009)*(20f/stripWidth) , 0);
					}
				} else if ((redStruc == 0) && (blueStruc > 1000)){
					Uvertex = strucTextureOrigin + new Vector2(0 , (20f)/stripHeight);
					if (blueStruc == 1002){
						Uvertex += new Vector2(180f/stripWidth , 0);
					} else if (blueStruc >= 1010){
						Uvertex += new Vector2((blueStruc-1009)*(20f/stripWidth) , 0);
					}
				} else if ((redStruc > 0) && (blueStruc == 0)){
					Uvertex = strucTextureOrigin + new Vector2(0 , (40f)/stripHeight);
					if (redStruc == 2){
						Uvertex += new Vector2(180f/stripWidth , 0);
					} else if (redStruc >= 10){
						Uvertex += new Vector2((redStruc-9)*(20f/stripWidth) , 0);
					}
				} else if ((redStruc == 0) && (blueStruc > 0)){
					Uvertex = strucTextureOrigin + new Vector2(0 , (60f)/stripHeight);
					if (blueStruc == 2){
						Uvertex += new Vector2(180f/stripWidth , 0);
					} else if (blueStruc >= 10){
						Uvertex += new Vector2((blueStruc-9)*(20f/stripWidth) , 0);
					}
				} else if (((redStruc > 0)&&(redStruc <= 1000)) && ((blueStruc > 0)&&(blueStruc <= 1000))){
					if (GameSpace.instance.gameControls.redBuildStrucVisible == true){
						Uvertex = strucTextureOrigin + new Vector2(0 , (80f)/stripHeight);
					} else {
						Uvertex = strucTextureOrigin + new Vector2(0 , (60f)/stripHeight);
					}
					if (blueStruc == 2){
						Uvertex += new Vector2(180f/stripWidth , 0);
					} else if (blueStruc >= 10){
						Uvertex += new Vector2((blueStruc-9)*(20f/stripWidth) , 0);
					}
				} else if ((redStruc > 1000) && (blueStruc <= 1000)){
					Uvertex = strucTextureOrigin + new Vector2(0 , (100f)/stripHeight);
					if (blueStruc == 2){
						Uvertex += new Vector2(180f/stripWidth , 0);
					} else if (blueStruc >= 10){
						Uvertex += new Vector2((blueStruc-9)*(20f/stripWidth) , 0);
					}
				} else if ((redStruc <= 1000) && (blueStruc > 1000)){
					if (GameSpace.instance.gameControls.redBuildStrucVisible == true){
						Uvertex = strucTextureOrigin + new Vector2(0 , (120f)/stripHeight);
						if (redStruc >= 10){
							Uvertex += new Vector2((redStruc-9)*(20f/stripWidth) , 0);
						} else if (redStruc == 2){
							Uvertex += new Vector2(180f/stripWidth , 0);
						} 
					} else {
						Uvertex = strucTextureOrigin + new Vector2(0 , (20f)/stripHeight);
						if (blueStruc == 1002){
							Uvertex += new Vector2(180f/stripWidth , 0);
						} else if (blueStruc >= 1010){
							Uvertex += new Vector2((blueStruc-1009)*(20f/stripWidth) , 0);
						}
					}
				} else {
					Uvertex = strucTextureOrigin;
				}
			} else {
				Uvertex = new Vector2(0,0);

				// Land is clamped to 1 to 5 so textureOrigins[land - 1] stays in range.
				if (land < 1){
					land = 1;
				} else if (land > 5){
					land = 5;
				}

				// Metallic levels share one atlas origin instead of their per-level one.
				if (Land.instance.metallicTerrain[land]){
					metallic = true;
					Uvertex += metallicTextureOrigin + new Vector2(terraU , terraV);
				} else {
					Uvertex += textureOrigins[land-1] + new Vector2(terraU , terraV);
				}


			}


			// Each cell samples one 16 by 16 pixel block of the atlas.
			uv[cell * 4] = Uvertex;
			uv[cell * 4 + 1] = Uvertex + new Vector2(texGridSize, 0);
			uv[cell * 4 + 2] = Uvertex + new Vector2(texGridSize, texTerraSize);
			uv[cell * 4 + 3] = Uvertex + new Vector2(0, texTerraSize);

		}
			

		Color32 color;

		// Brightness is 105 + 30 per land level, 135 to 255 for levels 1 to 5; e.g. level 3 gives
		// 195.
		byte bSloped;
		if (metallic){
			bSloped = (byte)(105+(land)*30);
		} else {
			bSloped = (byte)(105+(land)*30);
		} 

		// A positive coverage value tints the cell red-dominant and a negative one blue-dominant;
		// pack paths raise green to 255 on covered cells. Struc cells are white and other cells
		// grey at the level's brightness.
		if (coveredLand> 0){
			if (packPathCount > 0){
				color = new Color32(bSloped,(byte)255,(byte)64,(byte)255);
			} else {
				color = new Color32(bSloped,(byte)85,(byte)80,(byte)255);
			}
		} else if (coveredLand < 0){
			if (packPathCount > 0){
				color = new Color32((byte)96,(byte)255,bSloped,(byte)255);
			} else {
				color = new Color32((byte)80,(byte)(0.8f*bSloped),bSloped,(byte)255);
			}
		} else if ((redStruc != 0)||(blueStruc != 0)){
			color = new Color32((byte)255,(byte)255,(byte)255,(byte)255);
		} else {
			if (packPathCount > 0){
				// Path cells shift green by 50 each way; the raised green is capped at 255.
				color = new Color32((byte)(bSloped-50),(byte)Math.Min(bSloped+50, 255),(byte)(bSloped-50),(byte)255);
			} else {
				color = new Color32(bSloped,bSloped,bSloped,(byte)255);
			}
		}



		// All four corners get one colour, so each cell's tint is flat.
		if (color.a > 0){
			colors[cell*4] = color;
			colors[cell*4+1] = color;
			colors[cell*4+2] = color;
			colors[cell*4+3] = color;
		}
	}

	public void UpdateNormalTexture(int x, int y){
		this.dirty = true;

		int cell = x + y * width;

		// Normal mapping is separated from the size of the land and
		// is handled by a texture selection so we find the adjacent lands
		// for each land and then select the texture needed for that adjacency
		// configuration.
		Vector2 Uvertex = GetNormalMapOrigin (baseX + x, baseY + y);

		// The chosen tile is uv1delta wide and spans the full 0 to 1 height of the second UV set.
		uv1[cell * 4] = Uvertex;
		uv1[cell * 4 + 1] = Uvertex + new Vector2(uv1delta, 0);
		uv1[cell * 4 + 2] = Uvertex + new Vector2(uv1delta, 1);
		uv1[cell * 4 + 3] = Uvertex + new Vector2(0, 1);
	}

	/// <summary>
	/// i and j are global cells. Bits are packed with shifts of 3, 2, 1, 0; shift binds tighter
	/// than ^ and the bits never overlap, so ^ acts as OR. Edge tiles 1 to 15 win; otherwise a
	/// corner tile 16 to 31 is used.
	/// </summary>
	private Vector2 GetNormalMapOrigin(int i, int j){
		int struc = GameSpace.instance.redStruc.GetStruc (i, j);
		int blueStruc = GameSpace.instance.blueStruc.GetStruc (i, j);

		if (struc != 0 || blueStruc != 0) {
			// use tiny tiny line shadows
			bool hasStruc = GameSpace.instance.redStruc.GetStruc (i, j) > 1000 ||  GameSpace.instance.blueStruc.GetStruc (i, j) > 1000;
			bool strucRight = GameSpace.instance.redStruc.GetStruc (i+1, j) > 1000 ||  GameSpace.instance.blueStruc.GetStruc (i+1, j) > 1000;
			bool strucUp = GameSpace.instance.redStruc.GetStruc (i, j+1) > 1000 ||  GameSpace.instance.blueStruc.GetStruc (i, j+1) > 1000;
			bool strucLeft = GameSpace.instance.redStruc.GetStruc (i-1, j) > 1000 ||  GameSpace.instance.blueStruc.GetStruc (i-1, j) > 1000;
			bool strucDown = GameSpace.instance.redStruc.GetStruc (i, j-1) > 1000 ||  GameSpace.instance.blueStruc.GetStruc (i, j-1) > 1000;

			// A side bit is set when this cell has struc above 1000 and that neighbour does not;
			// e.g. open right and up gives 1 + 2 = 3, u = 3/32. Cells with only struc at or below
			// 1000 get no bits and end on tile 16.
			int NSEW = ((!strucDown && hasStruc) ? 1 : 0) << 3 ^ ((!strucLeft && hasStruc) ? 1 : 0) << 2 ^ ((!strucUp && hasStruc) ? 1 : 0) << 1 ^ ((!strucRight && hasStruc) ? 1 : 0);

			if (NSEW > 0) {
				Vector2 Uvertex = new Vector2(((float)NSEW) * uv1delta, 0);
				return Uvertex;
			}
			
			bool strucUpRight = GameSpace.instance.redStruc.GetStruc (i+1, j-1) > 1000 ||  GameSpace.instance.blueStruc.GetStruc (i+1, j-1) > 1000;
			bool strucDownRight = GameSpace.instance.redStruc.GetStruc (i+1, j+1) > 1000 ||  GameSpace.instance.blueStruc.GetStruc (i+1, j+1) > 1000;
			bool strucDownLeft = GameSpace.instance.redStruc.GetStruc (i-1, j+1) > 1000 ||  GameSpace.instance.blueStruc.GetStruc (i-1, j+1) > 1000;
			bool strucUpLeft = GameSpace.instance.redStruc.GetStruc (i-1, j-1) > 1000 ||  GameSpace.instance.blueStruc.GetStruc (i-1, j-1) > 1000;
			
			NSEW = 16 + (((!strucUpLeft && hasStruc) ? 1 : 0) << 3 ^ ((!strucDownLeft && hasStruc) ? 1 : 0) << 2 ^ ((!strucDownRight && hasStruc) ? 1 : 0) << 1 ^ ((!strucUpRight && hasStruc) ? 1 : 0));
			
			return new Vector2(((float)NSEW) * uv1delta, 0);

		} else {
			int land 	= Land.instance.GetLand (i, j);
			int landEast 	= Land.instance.GetLand (i+1, j);
			int landSouth 	= Land.instance.GetLand (i, j+1);
			int landWest 	= Land.instance.GetLand (i-1, j);
			int landNorth 	= Land.instance.GetLand (i, j-1);
			
			// A bit is set for each side whose land is lower than this cell; e.g. lower landNorth
			// and landEast give 8 + 1 = 9, u = 9/32.
			int NSEW = ((landNorth < land ? 1 : 0) << 3 ^ (landWest < land ? 1 : 0) << 2 ^ (landSouth < land ? 1 : 0) << 1 ^ (landEast < land ? 1 : 0));
			
			if (NSEW > 0) {
				Vector2 Uvertex = new Vector2(((float)NSEW) * uv1delta, 0);
				return Uvertex;
			}
			
			int landSouthEast = Land.instance.GetLand (i+1, j-1);
			int landNorthEast = Land.instance.GetLand (i+1, j+1);
			int landNorthWest = Land.instance.GetLand (i-1, j+1);
			int landSouthWest = Land.instance.GetLand (i-1, j-1);
			
			// With no lower side, lower diagonals pick tiles 16 to 31; a cell with no lower
			// neighbour at all gets tile 16.
			NSEW = 16 + ((landSouthWest < land ? 1 : 0) << 3 ^ (landNorthWest < land ? 1 : 0) << 2 ^ (landNorthEast < land ? 1 : 0) << 1 ^ (landSouthEast < land ? 1 : 0));
			return new Vector2(((float)NSEW) * uv1delta, 0);
			
		}
	}


	/// <summary>
	/// Only vertices, both UV sets and colours are copied; triangles and tangents stay as
	/// CreateQuads set them.
	/// </summary>
	public void UpdateMesh(){
		if (this.dirty){
			lmesh.vertices = vs;
			lmesh.uv = uv;
			lmesh.uv2 = uv1;
			lmesh.colors32 = colors;
		}
		this.dirty = false; 
	}
}
