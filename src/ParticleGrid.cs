/*
 * Sparse two-level spatial index of particle lists: a 1000 by 1000 table of subgrids, each holding
 * 1000 by 1000 cell lists, both created only when a particle is first set there.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleGrid {

	private class ParticleSubGrid
	{
		private List<Particle>[] particles;
		public int particleCount;

		public ParticleSubGrid()
		{
			int count = 1000*1000;
			particles = new List<Particle>[count];
		}

		public List<Particle> GetParticles(int x, int y)
		{
			return particles[x + y*SUBGRIDSIZE];
		}

		public void SetParticle(Particle p, int x, int y)
		{	List<Particle> cell = particles[x + y*SUBGRIDSIZE];
			if(cell == null)
			{
				cell = new List<Particle>(3);
				particles[x + y*SUBGRIDSIZE] = cell;
			}
			cell.Add(p);
			// particleCount tracks additions minus removals across this subgrid's cells.
			particleCount++;

		}

		public void UnsetParticle(Particle p, int x, int y)
		{	List<Particle> cell = particles[x + y*SUBGRIDSIZE];
			if(cell != null)
			{
				cell.Remove(p);
				particleCount--;
			}
		}
	}

	private const int SUBGRIDSIZE = 1000;
	private const int SIZE = 1000;
	private ParticleSubGrid[] subgrids;

	public ParticleGrid()
	{
		int count = 1000*1000;
		subgrids = new ParticleSubGrid[count];
	}

	public List<Particle> GetParticles(int x, int y)
	{
		// Splits the coordinate into a subgrid and a local cell: x 2500, y 1200 gives subgrid 2 +
		// 1*1000 = 1002 and local cell 500 + 200*1000 = 200500. Returns null when the subgrid or
		// the cell was never created.
		int gx = x/SUBGRIDSIZE;
		int gy = y/SUBGRIDSIZE;

		ParticleSubGrid g = subgrids[gx + gy*SIZE];

		if(g != null)
		{
			return g.GetParticles(x - gx*SUBGRIDSIZE, y - gy*SUBGRIDSIZE);
		}

		return null;
	}

	public void SetParticle(Particle p, int x, int y)
	{
		int gx = x/SUBGRIDSIZE;
		int gy = y/SUBGRIDSIZE;

		ParticleSubGrid g = subgrids[gx + gy*SIZE];

		if(g == null)
		{
			g = new ParticleSubGrid();
			subgrids[gx + gy*SIZE] = g;
		}
		
		g.SetParticle(p, x - gx*SUBGRIDSIZE, y - gy*SUBGRIDSIZE);
	}

	public void UnsetParticle(Particle p, int x, int y)
	{
		int gx = x/SUBGRIDSIZE;
		int gy = y/SUBGRIDSIZE;

		ParticleSubGrid g = subgrids[gx + gy*SIZE];

		if(g != null)
		{
			g.UnsetParticle(p, x - gx*SUBGRIDSIZE, y - gy*SUBGRIDSIZE);
		}
	}
}
