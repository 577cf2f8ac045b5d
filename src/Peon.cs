/*
 * Drives a harvester unit tied to its owner module through a loop. While docked it unloads storage
 * into the module's ammo; once empty it flies to the nearest asteroid, mines it and flies back.
 * Movement targets are set on each update with MoveToPixel, and AtDestination advances flying out
 * to harvesting and flying in to docked. The peon destroys itself once its module is gone or dead.
 */
using UnityEngine;

public class Peon : UnitManager 
{
	private enum STATE
	{
		DOCKED,
		FLYING_OUT,
		HARVESTING,
		FLYING_IN
	};

	[System.NonSerialized]
	public Module ownerModule;

	private const float MAX_STORAGE = 100f;
	private float storage;

	private const float HARVEST_RATE = 0.5f;

	private STATE currentState;
	private Asteroid targetAsteroid;

	public override void GameUpdate ()
	{
		base.GameUpdate ();
		if(ownerModule == null || ownerModule.dead)
		{
			DestroyUnit(false);
			return;
		}

		if(currentState == STATE.DOCKED)
		{
			//fly to the owner module normally. This is just a visual effect, no priorities or anything.
			transform.position = ownerModule.transform.position + new Vector3(0f, 0f, -0.1f);
			transform.rotation = ownerModule.transform.rotation;

			if(ownerModule.ammo < ownerModule.MAX_AMMO)
			{
				float needed = ownerModule.MAX_AMMO - ownerModule.ammo;
				// Unloads as much as fits: with ammo at 70 of 100 and 20 stored, it moves 20,
				// leaving ammo at 90 and storage at 0.
				float delta = needed <= storage ? needed : storage;
				ownerModule.ammo += delta;
				storage -= delta;
			}
			if(storage <= 0)
			{
				storage = 0;
				SetState(STATE.FLYING_OUT);
			}
		}else if(currentState == STATE.FLYING_OUT)
		{
			if(targetAsteroid == null)
			{
				SetState(STATE.FLYING_IN);
			}else{

				MoveToPixel(targetAsteroid.transform.position.x, targetAsteroid.transform.position.y);
			}
		}else if(currentState == STATE.HARVESTING)
		{
			if(targetAsteroid == null || targetAsteroid.dead)
			{
				SetState(STATE.FLYING_OUT);
			}else{
				// Takes the smallest of HARVEST_RATE, the free storage and the asteroid's
				// remaining resource: with 99.8 stored, at most 0.2 is taken.
				float needed = MAX_STORAGE - storage > HARVEST_RATE ? HARVEST_RATE : MAX_STORAGE - storage;
				float delta = targetAsteroid.resource > needed ? needed : targetAsteroid.resource;
				targetAsteroid.resource -= delta;
				storage += delta;

				if(updateCount%20 == 0)
					GameSpace.instance.TKexplosionObjectPool.GetObject(transform.position, false);

				// An exhausted asteroid is destroyed before the peon heads home, even if storage
				// is not full.
				if(targetAsteroid.resource <= 0 || storage >= MAX_STORAGE)
				{
					if(targetAsteroid.resource <= 0)
					{
						targetAsteroid.DestroyUnit(false);
					}
					SetState(STATE.FLYING_IN);
				}
				
			}
		}else if(currentState == STATE.FLYING_IN)
		{
			MoveToPixel(ownerModule.transform.position.x, ownerModule.transform.position.y);
		}
	}

	private void SetState(STATE state)
	{
		STATE previousState = currentState;
		currentState = state;
		if(state == STATE.FLYING_OUT)
		{
			float dist;
			// With no asteroid available the peon falls back: from docked it stays docked and
			// retries on the next update, and otherwise it flies home.
			targetAsteroid = FindNearestAsteroid(out dist);
			if(targetAsteroid == null)
			{
				if(previousState == STATE.DOCKED)
				{
					SetState(STATE.DOCKED);
				}else{
					SetState(STATE.FLYING_IN);
				}
			}
		}
	}

	protected override void AtDestination ()
	{
		base.AtDestination ();
		if(currentState == STATE.FLYING_OUT)
		{
			SetState(STATE.HARVESTING);
		}else if(currentState == STATE.FLYING_IN)
		{
			SetState(STATE.DOCKED);
		}
	}

	private Asteroid FindNearestAsteroid(out float distance)
	{
		Asteroid nearest = null;
		float nearestDist = float.MaxValue;
		float currentDist = 0;

		foreach(Asteroid asteroid in GameSpace.instance.asteroids)
		{
			// Compares squared distances and takes the square root only for the winner; with no
			// asteroids, distance is float.MaxValue.
			currentDist = (asteroid.transform.position - transform.position).sqrMagnitude;
			if(currentDist < nearestDist)
			{
				nearest = asteroid;
				nearestDist = currentDist;
			}
		}

		if(nearest != null)
		{
			distance = Mathf.Sqrt(nearestDist);
		}else{
			distance = float.MaxValue;
		}
		return nearest;
	}
}
