/*
 * Drives a ship engine: GetThrust returns a thrust factor from the steering angle and, when the
 * angle is small, emits exhaust and asks for the light. GameUpdate fades the exhaust light toward
 * full or zero and then clears that request, so the light keeps rising only while GetThrust asks
 * again between ticks.
 */
using UnityEngine;
using NBT.Tags;

public class EngineModule : Module
{
	public ParticleSystem engineExhaust;
	public Light exhaustLight;
	public tk2dSprite energyStatusSprite;
	
	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.ENGINE);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.ENGINE);
	
	private bool lightOn = false;
	
	[System.NonSerialized]
	private float AMMO_USE = 0;
	
	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY)
	{
		footprintWidth = WIDTH;
		footprintHeight = HEIGHT;
		
		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.ENGINE];
		
		MAX_AMMO = AMMO_USE;
		
		base.Init(shipPlan, anchorCellX, anchorCellY);
	}
	
	public override void GameUpdate()
	{
		base.GameUpdate();
		
		if (GameSettings.pointLights)
		{
			// The light is enabled as soon as it is wanted but disabled only after its intensity
			// has faded to zero.
			if (lightOn && !exhaustLight.gameObject.activeSelf) exhaustLight.gameObject.SetActive(true);
			if (!lightOn && exhaustLight.intensity == 0 && exhaustLight.gameObject.activeSelf) exhaustLight.gameObject.SetActive(false);
			
			if (lightOn)
			{
				// Fading by 0.05 per tick, going from 0 to 2 takes 40 ticks.
				if (exhaustLight.intensity < 2) exhaustLight.intensity += 0.05f;
			}
			else
			{
				if (exhaustLight.intensity > 0)
				{
					exhaustLight.intensity -= 0.05f;
					
					// A 0.05 step can pass below zero, so the value is clamped.
					if (exhaustLight.intensity < 0) exhaustLight.intensity = 0;
				}
			}
		}
		
		lightOn = false;
		
		energyStatusSprite.color = commandModule.disconnectedSprite.color;
	}
	
	public float GetThrust(float angleSpan)
	{
		const float ANGLE_F = 35;
		
		float angleSpan180 = Mathf.Abs(angleSpan);
		
		// Beyond 35 degrees either way the engine gives reduced thrust and no exhaust: -50 returns
		// 0.4, while 20 emits exhaust and returns 1.
		if (angleSpan180 > ANGLE_F)
		{
			return 0.4f;
		}
		else
		{
			this.EmitExhaust(true);
		}
		
		return 1;
	}
	
	private void EmitExhaust(bool full)
	{
		lightOn = true;
		
		if (full) engineExhaust.Emit(5);
		else engineExhaust.Emit(1);
		
		// Particle speed scales with game speed and lifetime scales inversely, so at
		// SPEED_MULTIPLE 2 the speed is 60 and the lifetime 0.5.
		engineExhaust.startSpeed = GameSpace.instance.SPEED_MULTIPLE * 30;
		engineExhaust.startLifetime = 1 / GameSpace.instance.SPEED_MULTIPLE;
	}
	
	public override string GetDataName()
	{
		return ShipPlan.ModuleType.ENGINE.ToString();
	}
	
	public override void ReadData(Tag tag)
	{
		base.ReadData(tag);
	}
	
	public override TagCompound WriteData()
	{
		TagCompound tag = base.WriteData();
		return tag;
	}
}
