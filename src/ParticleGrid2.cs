/*
 * Dictionary-backed counterpart to ParticleGrid: each cell's list is stored under the key x + y *
 * 1000000, so x 5, y 3 uses key 3000005. Lists are created on the first add and stay in the
 * dictionary when emptied; cells that were never set return null.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleGrid2 
{
	public const long SIZE = 1000000L;
	private Dictionary<long, List<Particle>> dict;

	public ParticleGrid2()
	{
		dict = new Dictionary<long, List<Particle>> (10000);
	}
	
	public List<Particle> GetParticles(int x, int y)
	{
		List<Particle> l = null;
		if (dict.TryGetValue (x + y * SIZE, out l)) {
						return l;
				}
		return null;
	
	}
	
	public void SetParticle(Particle p, int x, int y)
		{
		List<Particle> l = null;
		if(dict.TryGetValue (x + y * SIZE, out l))
				{
			l.Add(p);
				}
		else
		{
				l = new List<Particle>(3);
				l.Add(p);
				dict[x + y * SIZE] = l;
		}
		}
	
	public void UnsetParticle(Particle p, int x, int y)
	{
		List<Particle> l = null;

		if (dict.TryGetValue (x + y * SIZE, out l)) {
			l.Remove(p);
				}
				
	}
}
