/*
 * Represents one solid square of the wall grid as a quad in a shared mesh, and bounces particles
 * off it. Walls.CreateWall hands each Wall a free quad index num and the shared uv, triangle,
 * vertex and colour arrays. The constructor writes that quad's slots and registers the wall in
 * owner.wallGrid under its cell. DestroyWall undoes both, returning the index to the pool and
 * collapsing the quad. InteractNearbyOLD reads Particles.instance.particleGrid for the wall's cell
 * and reflects each Particle whose last step crosses an edge of the square.
 */
using UnityEngine;
using System.Collections.Generic;

/*
 * 
 * walls are solid boundaries, just like the boundary of the map
 * 
 */


public class Wall {

	/// <summary>
	/// Half-width of the drawn square; it is 0.1 less than half a cell, so neighbouring walls show
	/// a gap of 0.2 between them.
	/// </summary>
	public static float size = GameSpace.GRID_SIZEHALF-0.1f;
	private bool shouldDestroy;

	public Walls owner;

	public int num;
	public Vector3 position;
	private Vector3[] vs;

	private Color32[] colors;

	public bool dead;

	private byte red;
	private byte green;
	private byte blue;
	private byte alpha;

	public Wall(Walls owner, int num, Vector3 position, Vector2[] uv, int[] ts, Vector3[] vs, Color32[] colors) {
		Init(owner, num, position, uv, ts, vs, colors);
	}

	private void Init(Walls owner, int num, Vector3 position, Vector2[] uv, int[] ts, Vector3[] vs, Color32[] colors) {
		this.owner = owner;
		this.num = num;
		this.position = position;
		this.vs = vs;
		this.colors = colors;


		// Quad num owns vertex, uv and colour slots num*4 to num*4+3 and triangle slots num*6 to
		// num*6+5; for num 2 that is vertices 8 to 11 and triangle entries 12 to 17. The arrays
		// belong to the owner, so writes here land in the shared mesh data.
		uv[num*4] = new Vector2(0, 0);
		uv[num*4+1] = new Vector2(1, 0);
		uv[num*4+2] = new Vector2(1, 1);
		uv[num*4+3] = new Vector2(0, 1);

		// Two triangles, (0,2,1) and (2,0,3) relative to the quad's first vertex, cover the square
		// split along the diagonal from vertex 0 to vertex 2.
		ts[num*6] = num*4;
		ts[num*6+1] = num*4+2;
		ts[num*6+2] = num*4+1;

		ts[num*6+3] = num*4+2;
		ts[num*6+4] = num*4;
		ts[num*6+5] = num*4+3;


		// Corners run counter-clockwise from bottom-left, each offset by size from the centre on
		// both axes.
		vs[num*4] = new Vector3(position.x-size, position.y-size, position.z);
		vs[num*4+1] = new Vector3(position.x+size, position.y-size, position.z);
		vs[num*4+2] = new Vector3(position.x+size, position.y+size, position.z);
		vs[num*4+3] = new Vector3(position.x-size, position.y+size, position.z);

		red = 128;
		green = 128;
		blue = 255;
		alpha = 255;

		Color32 c = new Color32(red, green, blue, alpha);		
		colors[num * 4] = c;
		colors[num * 4 + 1] = c;
		colors[num * 4 + 2] = c;
		colors[num * 4 + 3] = c;

		// The wall takes over its cell in the grid; Walls.CreateWall builds a wall only for an
		// empty cell.
		int gc = GetGridCell();
		owner.wallGrid[gc] = this;
	}


	private int GetGridCell() {
		// The cast truncates toward zero, so a position of 1.5 times GRID_SIZE falls in cell 1.
		int gx = (int)(position.x / GameSpace.GRID_SIZE);
		int gy = (int)(position.y / GameSpace.GRID_SIZE);

		int gc = gx + gy * GameSpace.GRID_WIDTH;
		if (gc >= owner.wallGrid.Length) {
			Debug.Log(""+owner.wallGrid.Length + " " +position.x +" "+position.y +" "+gx+" "+gy+" "+gc);
		}
		return gc;
	}

	private void SetPosition(Vector3 position) {
		this.position = position;

		vs[num*4] = new Vector3(position.x-size, position.y-size, position.z);
		vs[num*4+1] = new Vector3(position.x+size, position.y-size, position.z);
		vs[num*4+2] = new Vector3(position.x+size, position.y+size, position.z);
		vs[num*4+3] = new Vector3(position.x-size, position.y+size, position.z);
	}

	public void InteractNearbyOLD() {
		int gx = (int)(position.x / GameSpace.GRID_SIZE);
		int gy = (int)(position.y / GameSpace.GRID_SIZE);
		InteractNearbyOLD(gx,gy);
	}

	private void InteractNearbyOLD(int gx, int gy) {
		if (gx < 0 || gy < 0 || gx >= GameSpace.GRID_WIDTH || gy >= GameSpace.GRID_HEIGHT) {
			return;
		}

		List<ParticleBase> nearbyParticles = Particles.instance.particleGrid[gx + gy * GameSpace.GRID_WIDTH];
		if (nearbyParticles.Count > 0) {
			int c = nearbyParticles.Count;
			for (int i = 0;i < c;i++) {
				Particle p = nearbyParticles[i] as Particle;
				if (p == null) {
					continue;
				}

				// The particle's last step runs from pp to pc, and it is tested against the four
				// edges of this square in turn.
				Vector2 pp = new Vector2(p.lastPosition.x, p.lastPosition.y);
				Vector2 pc = new Vector2(p.position.x, p.position.y);

				Vector2 np=new Vector2(position.x-GameSpace.GRID_SIZEHALF, position.y+GameSpace.GRID_SIZEHALF);
				Vector2 nc=new Vector2(position.x+GameSpace.GRID_SIZEHALF, position.y+GameSpace.GRID_SIZEHALF);
				Vector2 pn=new Vector2(position.x+GameSpace.GRID_SIZEHALF, position.y-GameSpace.GRID_SIZEHALF);
				Vector2 pp2=new Vector2(position.x-GameSpace.GRID_SIZEHALF, position.y-GameSpace.GRID_SIZEHALF);

				Vector2 nnp=new Vector2(position.x-GameSpace.GRID_SIZEHALF, position.y+GameSpace.GRID_SIZEHALF+GameSpace.GRID_SIZE);
				Vector2 nnc=new Vector2(position.x+GameSpace.GRID_SIZEHALF, position.y+GameSpace.GRID_SIZEHALF+GameSpace.GRID_SIZE);
				Vector2 ncp=new Vector2(position.x+GameSpace.GRID_SIZEHALF+GameSpace.GRID_SIZE, position.y+GameSpace.GRID_SIZEHALF);
				Vector2 ncn=new Vector2(position.x+GameSpace.GRID_SIZEHALF+GameSpace.GRID_SIZE, position.y-GameSpace.GRID_SIZEHALF);
				Vector2 npp=new Vector2(position.x+GameSpace.GRID_SIZEHALF, position.y-GameSpace.GRID_SIZEHALF-GameSpace.GRID_SIZE);
				Vector2 npp2=new Vector2(position.x-GameSpace.GRID_SIZEHALF, position.y-GameSpace.GRID_SIZEHALF-GameSpace.GRID_SIZE);
				Vector2 ppp2=new Vector2(position.x-GameSpace.GRID_SIZEHALF-GameSpace.GRID_SIZE, position.y-GameSpace.GRID_SIZEHALF);
				Vector2 pnp=new Vector2(position.x-GameSpace.GRID_SIZEHALF-GameSpace.GRID_SIZE, position.y+GameSpace.GRID_SIZEHALF);


				// When an adjacent cell holds a wall, the matching edge endpoint is moved one cell
				// further out, so the tested edge spans into that neighbour's cell.
				bool node2 = gy > 0 && owner.wallGrid[gx + (gy-1) * GameSpace.GRID_WIDTH] != null;
				bool node5 = gy < GameSpace.GRID_HEIGHT - 1 && owner.wallGrid[gx + (gy+1) * GameSpace.GRID_WIDTH] != null;
				bool node4 = gx > 0 && owner.wallGrid[(gx-1) + gy * GameSpace.GRID_WIDTH] != null;
				bool node6 = gx < GameSpace.GRID_WIDTH - 1 && owner.wallGrid[(gx+1) + gy * GameSpace.GRID_WIDTH] != null;


				// top
				if (LinesIntersect(pp, pc, node4?pnp:np, node6?ncp:nc)) {
					// A top or bottom hit keeps the step's x part and flips its y part: last (0,2)
					// and position (1,0) become last (1,0) and position (2,2), a step of (1,2)
					// instead of (1,-2).
					Vector3 temp = p.position;
					p.position = new Vector3(2*p.position.x-p.lastPosition.x, p.lastPosition.y, 0);
					p.lastPosition = temp;
					continue;
				}
				
				// bot
				if (LinesIntersect(pp, pc, node4?ppp2:pp2, node6?ncn:pn)) {
					Vector3 temp = p.position;
					p.position = new Vector3(2*p.position.x-p.lastPosition.x, p.lastPosition.y, 0);
					p.lastPosition = temp;
					continue;
				}
				
				// right
				if (LinesIntersect(pp, pc, node2?nnc:nc, node5?npp:pn)) {
					// A left or right hit does the same with the axes swapped, keeping the y part
					// and flipping the x part.
					Vector3 temp = p.position;
					p.position = new Vector3(p.lastPosition.x, 2*p.position.y-p.lastPosition.y, 0);
					p.lastPosition = temp;
					continue;
				}
				
				// left
				if (LinesIntersect(pp, pc, node2?nnp:np, node5?npp2:pp2)) {
					Vector3 temp = p.position;
					p.position = new Vector3(p.lastPosition.x, 2*p.position.y-p.lastPosition.y, 0);
					p.lastPosition = temp;
					continue;
				}
				
				{ // can you come through?
					// A particle in this cell whose step crossed no edge is sent back along that
					// step by swapping position and lastPosition.
					Vector3 temp = p.position;
					p.position = p.lastPosition;
					p.lastPosition = temp;
					continue;
				}
			}
		}
	}

	public void MarkDestroyWall() {
		shouldDestroy = true;
	}

	/// <summary>
	/// Frees the cell and returns quad num to the pool for reuse. The four corners collapse to one
	/// point, which leaves a zero-area quad. The mesh shows this only after Walls.UpdateMesh runs.
	/// </summary>
	public void DestroyWall() {
		dead = true;
		owner.wallGrid[GetGridCell()] = null;
		owner.PushQuad(num);

		vs[num*4] = new Vector3(-99999, -99999, 0);
		vs[num*4+1] = new Vector3(-99999, -99999, 0);
		vs[num*4+2] = new Vector3(-99999, -99999, 0);
		vs[num*4+3] = new Vector3(-99999, -99999, 0);
	}

	/// <summary>
	/// Tests whether segment p1-p2 crosses segment p3-p4. alphaNumerator/denominator and
	/// betaNumerator/denominator are the crossing's fractions along the two segments, and both must
	/// lie in 0..1. Comparing each numerator with the denominator, with the sense flipped when the
	/// denominator is negative, avoids the division. Parallel or collinear segments give a
	/// denominator of 0 and count as no crossing. Example: (0,0)-(2,0) against (1,-1)-(1,1) gives
	/// both numerators 2 and a denominator of 4, so it returns true.
	/// </summary>
	public static bool LinesIntersect(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4) {
		Vector2 a = p2 - p1;
		Vector2 b = p3 - p4;
		Vector2 c = p1 - p3;
		
		float alphaNumerator = b.y*c.x - b.x*c.y;
		float betaNumerator  = a.x*c.y - a.y*c.x;
		float denominator    = a.y*b.x - a.x*b.y;
		
		bool doIntersect = true;
		
		float den = denominator;
		
		if (denominator == 0 || den == 0) {
			doIntersect = false;
		} else {
			if (denominator > 0) {
				// alpha, beta must be between 0 & denominator
				if (alphaNumerator < 0 || alphaNumerator > denominator) {
					doIntersect = false;
				}
			} else if (alphaNumerator > 0 || alphaNumerator < denominator){
				doIntersect = false;
			}
			
			// same for beta
			if (doIntersect && den > 0) {
				if (betaNumerator < 0 || betaNumerator > den) {
					doIntersect = false;
				}
			} else if (betaNumerator > 0 || betaNumerator < den){
				doIntersect = false;
			}
		}
		return doIntersect;
	}
}
