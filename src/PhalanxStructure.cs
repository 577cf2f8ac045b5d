/*
 * A turret structure that costs 75 to build and holds 15 energy, shown in a bar. Once built, each
 * update either counts its reload down or, when loaded and holding at least AMMO_USE energy, looks
 * for the nearest enemy within RANGE. On a hit it spends the ammo, turns the barrel toward a
 * predicted intercept point and spawns a CannonShot on the same side. The reload counter and the
 * barrel rotation are saved and restored.
 */
using UnityEngine;

public class PhalanxStructure : StructureManager
{
	public Transform barrel;
	
	[System.NonSerialized]
	public int RANGE = 40;
	[System.NonSerialized]
	public int AMMO_USE = 1;
	[System.NonSerialized]
	public int RECHARGE_TIME = 30;
	/// <summary>
	/// Updates left until the next shot may fire; 0 means loaded.
	/// </summary>
	private int recharge = 0;
	
	public override void Start()
	{
		BUILD_COST = 75f;
		MAX_ENERGY = 15f;
		hasEnergyBar = true;
		
		base.Start();
		
	}
	
	public override void GameUpdate() {
		// Dont bother to update a dead unit.
		if(dead)
		{
			return;
		}
		
		base.GameUpdate();
		
		if(isBuilding)
		{
			return;
		}

		// After a shot, recharge is 30 and drops by one per update, so the turret can fire again
		// on the 31st update after firing. When loaded but short of energy or without a target,
		// nothing is spent and the check repeats next update.
		if(recharge <= 0 && energyStore >= AMMO_USE)
		{
			ParticleBase target = Ship.FindNearestEnemy(transform, RANGE, !enemy, true, false);
			if(target != null)
			{
				// Ammo and reload are only spent once a target is found.
				recharge = RECHARGE_TIME;
				energyStore -= AMMO_USE;

				float t;

				// The target's velocity is estimated as its displacement since lastPosition.
				Vector2 tpos = Util.PredictiveTarget(
					new Vector2(transform.position.x, transform.position.y), 
					new Vector2(target.position.x, target.position.y), 
					4f,
					new Vector2(target.position.x-target.lastPosition.x, target.position.y-target.lastPosition.y),
					out t);
				
				Vector2 dif = tpos - new Vector2(transform.position.x, transform.position.y);
				
				// Atan2 gives the aim angle in radians; it is converted to degrees for the
				// barrel's z rotation.
				float targetRotation = Mathf.Atan2(dif.y, dif.x);

				if(float.IsNaN(targetRotation))
				{
					Debug.Log("NAN: " + targetRotation + " " + dif + " " + tpos + " " + transform.position + " " + target.position + " " + target.lastPosition);
				}
				
				barrel.transform.eulerAngles = new Vector3(0, 0, (targetRotation*Mathf.Rad2Deg));
				// The shot spawns 6 units from the turret centre along the aim; at angle 0 that is
				// x+6 with y unchanged.
				Vector3 shootPos = new Vector3(transform.position.x + Mathf.Cos(targetRotation)*6, transform.position.y + Mathf.Sin(targetRotation)*6, transform.position.z);
				
				GameObject shot = (GameObject)Instantiate(GameSpace.instance.cannonShotPrefab, shootPos, Quaternion.identity);
				CannonShot cs = shot.GetComponent<CannonShot>();
				Vector2 calcPos = cs.Init(target);
				// The shot takes this turret's side.
				cs.enemy = enemy;

				AudioController.Play("CannonShot");
			}
		}
		else if(recharge > 0)
		{
			recharge--;
		}
	}

	
	public override void DestroyUnit(bool editMode = false)
	{

		
		base.DestroyUnit(editMode);
	}
	
	public override string GetDataName()
	{
		return "PhalanxStructure";
	}
	
	public override void ReadData(NBT.Tags.Tag tag)
	{
		base.ReadData(tag);
		// "R" and "BR" match the keys written in WriteData.
		recharge = (int)tag["R"];
		barrel.rotation = (Quaternion)tag["BR"];
		
		
	}
	
	public override void ReadDataLate()
	{

	}
	
	public override NBT.Tags.TagCompound WriteData()
	{
		NBT.Tags.TagCompound tag = base.WriteData();

		tag.Add("R", new NBT.Tags.TagInt(recharge));
		tag.Add("BR", new NBT.Tags.TagQuaternion(barrel.rotation));

		
		
		return tag;
	}

	
	
	
}
