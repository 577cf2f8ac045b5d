/*
 * A mobile unit that starts with a full store of 100 energy. Each update it hooks up its
 * PackSource, and it destroys itself once the store is used up. It is listed in
 * GameSpace.energyPods from Start until DestroyUnit.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnergyPod : UnitManager
{
	[System.NonSerialized]
	private PackSource packSource;
	
	// Use this for initialization
	public override void Awake () {
		base.Awake();
		// The pod is never in a building state, so the hook-up in GameUpdate runs from the first
		// update.
		isBuilding = false;
		MAX_ENERGY = 100f;
		energyStore = MAX_ENERGY;
	}
	
	public override void Start ()
	{
		base.Start();
		
		GameSpace.instance.energyPods.Add(this);
		
		// packSource only exists after Start, so ShowPaths requires Start to have run first.
		packSource = new PackSource(this);
	}
	
	public override void GameUpdate () {
		base.GameUpdate();
		
		if(dead)
		{
			return;
		}
		
		// The null check skips pods whose Start has not yet run.
		if(packSource != null && !isBuilding)
		{
			packSource.HookUp();
			if(energyStore <= 0)
			{
				DestroyUnit();
				return;
			}
		}
	}
	
	public void ShowPaths()
	{
		packSource.ShowPaths();
	}
	
	public override void DestroyUnit(bool editMode = false)
	{
		GameSpace.instance.energyPods.Remove(this);
		if(packSource != null)
		{
			packSource.DestroyModule();
		}

		// The explosion and sound are assigned before base.DestroyUnit runs.
		this.destroyExplosion = -1;
		this.destroySound = "EnergyPodDone";
		
		base.DestroyUnit(editMode);
	}
	
}
