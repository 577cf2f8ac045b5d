/*
 * Runs a command module variant with a base thrust of 2 that reports a constant power production
 * of 0.01 and lets its power-area sprite be recolored.
 */
using UnityEngine;
using NBT.Tags;

public class CollectorModule : CommandModule, IPowerProducer {
	[System.NonSerialized]
	public GameObject collectorLinePrefab;

	public SpriteRenderer powerAreaGraphic;

	
	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY) {
		// BASE_THRUST is set before base.Init so that the base class sees the value.
		BASE_THRUST = 2;
		base.Init (shipPlan, anchorCellX, anchorCellY);
	}
	
	public override void GameUpdate ()
	{
		base.GameUpdate ();
		if (dead) {
			return;
		}
	}
	
	public void SetPowerColor(Color c) {
		powerAreaGraphic.color = c;
	}

	public override void DestroyModule(bool editMode = false) {
		base.DestroyModule (editMode);
	}

	public float GetPowerProduction() {
		return 0.01f;
	}
}
