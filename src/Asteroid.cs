/*
 * Asteroid unit holding a resource amount. Awake adds it to the game space's asteroid list and
 * DestroyUnit takes it out.
 */
using UnityEngine;

public class Asteroid : UnitManager
{
	const float STARTING_RESOURCE = 2000F;

	private float rotationRate;

    public Asteroid()
        : base()
    {

    }

	private float _resource;

	public float resource
	{
		get
		{
			return _resource;
		}
		set
		{
			_resource = value;
			// Scale grows with resource: 2000 gives 1.5, 0 gives 0.5.
			float sc = 0.5F + this._resource / 1000F * 0.5F;
			this.transform.localScale = new Vector3(sc, sc, 1);
		}
	}

	public override void Awake()
	{
		base.Awake();

		GameSpace.instance.asteroids.Add(this);

		resource = STARTING_RESOURCE;

		// Degrees turned per game update, fixed at spawn.
		rotationRate = UnityEngine.Random.Range(-4F, 4F);
	}

	public override void GameUpdate()
	{
		base.GameUpdate();

		this.transform.Rotate(0, 0, this.rotationRate);

	}

	public override void DestroyUnit(bool editMode = false)
	{
		GameSpace.instance.asteroids.Remove(this);
		base.DestroyUnit(editMode);
	}
}
