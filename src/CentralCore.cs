/*
 * Runs the player's core piece. It is a 3 by 3 piece that registers itself as GameSpace's central
 * core, adds a little energy on every game update, and spends that energy by matching waiting
 * packet receivers to dispatchers. Energy goes up here and in collectors, and goes down by one per
 * packet in the attachments' DispatchPacket. It is clamped to MAX_ENERGY and shown on the red bar
 * only in LateGameUpdate, so it can exceed the cap between those calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CentralCore : Piece {

	private Bar energyBar;
	[NonSerialized]
	public float MAX_ENERGY = 50f;
	[NonSerialized]
	public float energy;
	private float _remainingEnergy;
	
	/// <summary>
	/// Setting this also redraws the energy bar; before Awake creates the bar, the value is only
	/// stored.
	/// </summary>
	public float remainingEnergy{
		get{return _remainingEnergy;}
		set{
			_remainingEnergy = value;
			if(energyBar != null)
			{
				energyBar.SetValue(_remainingEnergy, MAX_ENERGY);
			}
		}
	}

	public override bool isBuilding {
		get {
			return base.isBuilding;
		}
		set {
			base.isBuilding = value;
		}
	}
	
	protected override void Awake()
	{
		// Size and MAX_HEALTH are set before base.Awake runs, and energy starts full.
		width = 3;
		height = 3;
		MAX_HEALTH = 50f;
		energy = MAX_ENERGY;
		base.Awake();
		
		name = "CentralCore";
		health = MAX_HEALTH;

		isBuilding = false;

		energyBar = ((GameObject)Instantiate(GameSpace.instance.barPrefab)).GetComponent<Bar>();
		energyBar.transform.parent = transform;
		energyBar.width = width*GameSpace.GRID_SIZE*GameSpace.PIECESIZE;
		energyBar.height = 2;
		// Centres the bar horizontally on the piece: x is minus half its width, and y is minus
		// half that same width plus 6.
		energyBar.transform.localPosition = new Vector3(-energyBar.width/2, -energyBar.width/2 + 6, -0.15f);
		energyBar.GetComponent<SpriteRenderer>().color = new Color(1f, 0f, 0f);
	}
	
	protected override void Start()
	{
		base.Start();
		GameSpace.instance.centralCore = this;
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();

		//currently all central cores give out a tiny amount of energy to take the place of the lack of collectors
		energy += 0.03334f;
		GameSpace.instance.collectorEnergyProduction += 0.03334f;

		DispatchPackets();
	}

	public void LateGameUpdate()
	{
		if(energy > MAX_ENERGY)
			energy = MAX_ENERGY;

		remainingEnergy = energy;
	}

	public override void CheckCollision (Particle callingParticle)
	{
		HitParticle(callingParticle);
	}

	private void DispatchPackets()
	{
		if(energy < 1)
			return;

		List<IPacketReceiver> receivers = new List<IPacketReceiver>();

		foreach(IPacketReceiver receiver in GameSpace.instance.packetReceivers)
		{
			if(receiver.NeedsPacket())
			{
				receivers.Add(receiver);
			}
		}
		// Requests with the earliest request time are served first, and the lower UID breaks ties,
		// so packets go out in a stable order.
		receivers.Sort((IPacketReceiver um1, IPacketReceiver um2) => {
			int t = um1.GetPacketRequestTime() - um2.GetPacketRequestTime();
			if(t == 0)
				return um1.GetUID() - um2.GetUID();
			return t;} );
		
		
		foreach(IPacketReceiver receiver in receivers)
		{
			List<Tuple<IPacketDispatcher, float>> dispatchers = receiver.GetPacketDispatchers();
			float minVal = float.MaxValue;
			IPacketDispatcher bestDispatch = null;
			foreach(Tuple<IPacketDispatcher, float> tuple in dispatchers)
			{
				if(tuple.Item2 < minVal){
					bestDispatch = tuple.Item1;
					minVal = tuple.Item2;
				}
			}
			
			if(bestDispatch != null)
			{
				bestDispatch.DispatchPacket(receiver);
			}

			if(energy < 1)
				return;
		}
	}


}
