/*
 * Builds a chain of bonded particles that trails from the module. Every few updates it spawns a
 * particle at the module, bonds it to the previous anchor particle and makes it the new anchor,
 * which is pinned to the module's position each update. Production needs the recharge timer at
 * zero, ammo of at least AMMO_USE, and a chain shorter than CHAIN_LEN. The anchor's UID is saved
 * so the chain stays attached after a reload.
 */
using UnityEngine;

public class ParticleMakerModule : Module
{
	[System.NonSerialized]
	public float AMMO_USE = 0.2f;

	[System.NonSerialized]
	public int PRODUCTION_TIME = 8;

	[System.NonSerialized]
	public int CHAIN_LEN = 25; //MAX LENGTH OF A CHAIN - EDIT FOR GAMEPLAY

	[System.NonSerialized]
	public float BOND_DISTANCE = 10f;

	[System.NonSerialized]
	public float BOND_STIFFNESS = 1.0f;

	private int rechargeCount;

	private Particle anchoredParticle;

	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.PARTICLEMAKER);

	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.PARTICLEMAKER);

	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY)
	{
		this.footprintWidth = ParticleMakerModule.WIDTH;
		this.footprintHeight = ParticleMakerModule.HEIGHT;

		MAX_AMMO = AMMO_USE;
		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.PARTICLEMAKER];

		base.Init(shipPlan, anchorCellX, anchorCellY);
	}

	public override void GameUpdate()
	{
		base.GameUpdate();

		if (this.dead)
		{
			return;
		}

		// The timer is set to PRODUCTION_TIME and then decremented at the end of the same update,
		// so with 8, a new particle appears every 8 updates.
		if (this.rechargeCount == 0 && this.ammo >= this.AMMO_USE)
		{
			int chainLength = GetChainLength(); //check current chain length

			if(chainLength < this.CHAIN_LEN) //if less than max allowed length - add particle and reset timer
			{
				this.rechargeCount = this.PRODUCTION_TIME; //reset production timer

				float x = this.transform.position.x;
				float y = this.transform.position.y;

				Particle par = Particles.instance.CreateParticle(x, y, Vector3.zero, Particle.ParticleType.FREE, this.enemy); //produce a FREE particle
				if(par != null && !par.dead && !par.shouldDestroy)
				{
					if(this.enemy)
					{
						// Enemy particles start with 20 plasma.
						par.plasma = 20;
					}
					if (this.anchoredParticle != null && !this.anchoredParticle.dead && !this.anchoredParticle.shouldDestroy)
					{
						// The bond does not break on stretch, so the chain holds together however
						// far it is pulled.
						Bond b = Bonds.instance.CreateBond(this.anchoredParticle, par, true, this.BOND_DISTANCE); //create a bond to last particle (anchoredParticle)
						b.breakOnStretch = false;
						b.STIFFNESS = this.BOND_STIFFNESS;
					}
					this.anchoredParticle = par; //set new anchoredParticle pointer
				}
			}
		}

		if (this.anchoredParticle != null)
		{
			if (!this.anchoredParticle.dead && !this.anchoredParticle.shouldDestroy)
			{
				// Pinning the newest particle to the module keeps the head of the chain there
				// while older links trail behind.
				this.anchoredParticle.SetPosition(this.transform.position);
			}
		}

		if (this.rechargeCount > 0)
		{
			this.rechargeCount--;
		}
	}

	/// <summary>
	/// Counts particles along the bond path from the anchor. It marks each particle with
	/// particleMakerChainScanned and steps to the first bonded neighbour not yet marked, so a
	/// branch adds only the link taken. The walk stops at 1000 particles and logs when it reaches
	/// that cap.
	/// </summary>
	private int GetChainLength()
	{
		if (this.anchoredParticle == null)
		{
			return 0;
		}
		
		int length = 0;
		Particle p2 = anchoredParticle;

		p2.particleMakerChainScanned = true;
		
		while(p2 != null && length < 1000) //no more than 1k chain allowed - error safety
		{			
			length++; //particle found - increment length counter
			
			var nmap = p2.GetNeighborsByBond(); //gets the particles bonded to p2
			p2 = null;
			
			if (nmap.Count > 0)
			{
				foreach(Particle par in nmap)
				{
					if(!par.particleMakerChainScanned)
					{
						p2 = par;
						p2.particleMakerChainScanned = true;
						break;
					}
				}
			}
		}
		
		if (length >= 1000)
		{
			Debug.Log("Safety Count violation in ParticleMakerModule.GetChainLength()");
		}
		
		return length;	
	}

	public override void DestroyModule(bool editMode = false)
	{
		base.DestroyModule(editMode);
	}

	public override string GetDataName()
	{
		return ShipPlan.ModuleType.PARTICLEMAKER.ToString();
	}

	public override void ReadData(NBT.Tags.Tag tag)
	{
		base.ReadData(tag);

		this.rechargeCount = (int)tag["R"];

		if(((NBT.Tags.TagCompound)tag).Contains("A"))
		{
			// The anchor is resolved from its saved UID; a result that is not a Particle leaves
			// the anchor null. R has no presence check, so it must be present.
			this.anchoredParticle = GameSpace.instance.particles.GetParticleByUIDLoad((int)tag["A"]) as Particle;
		}
	}

	public override NBT.Tags.TagCompound WriteData()
	{
		NBT.Tags.TagCompound tag = base.WriteData();
		tag.Add("R", new NBT.Tags.TagInt(this.rechargeCount));
		if(this.anchoredParticle != null)
		{
			tag.Add("A", new NBT.Tags.TagInt(this.anchoredParticle.UID));
		}

		return tag;
	}
}
