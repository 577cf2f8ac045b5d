/*
 * Base particle state: identifier, current and previous position, side, liveness, health, armor
 * and what targets it; Damage does nothing unless overridden.
 */
using UnityEngine;
using System.Collections.Generic;
using NBT;
using NBT.Tags;

public class ParticleBase
{
	public int UID;
	public Vector3 position;
	public Vector3 lastPosition;
    public bool enemy;
	public bool dead = false;
	public HashSet<object> targeting = new HashSet<object>();
	public float health = 1;
	public float armorValue;

	private Particle.ParticleType _particleType;
	public virtual Particle.ParticleType particleType{
		set{
			_particleType = value;
		}
		get{ return _particleType;}
	}

	public virtual void Damage(float amt)
	{

	}
}
