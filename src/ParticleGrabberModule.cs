/*
 * Pulls particles toward a ship module by adding force vectors into a per-team grid of force
 * cells. It also keeps a queue of stored particle properties, which is saved, reloaded and
 * released as particles when the module is destroyed. Each game update compares the module's cell,
 * its rotation, the command module's grabber mode and its stun count with the previous update. On
 * any change it subtracts the field it last added and then, unless the mode is OFF or the ship is
 * stunned, adds a fresh one. Modes ON and IN give a radial pull, and mode ON adds a forward beam.
 */
using NBT.Tags;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ParticleGrabberModule : Module
{
	/// <summary>
	/// Base number of stored particles that fills the indicator; an installed amp gem adds
	/// AMP_STORE_BONUS, giving 550.
	/// </summary>
	private int MAX_PARTICLES = 300;

	/// <summary>
	/// Field radius in grid cells: the radial pull covers cells closer than R to the centre, and
	/// the beam runs R + 1 steps.
	/// </summary>
	[System.NonSerialized]
	public int R = 20;

	/// <summary>
	/// Scales every force the field writes: radial cells get STRENGTH divided by their distance,
	/// and beam cells get it whole or split at 45 degrees.
	/// </summary>
	[System.NonSerialized]
	public float STRENGTH = 0.18f;

	private int RECHARGE_COUNT = 6;

	public GameObject indicator;
	public GameObject aimLinePrefab;

	private const int AMP_STORE_BONUS = 250;

	/// <summary>
	/// Cell and rotation seen at the previous update, compared each update to detect movement or
	/// turning.
	/// </summary>
	private int lastCellX = -1;
	private int lastCellY = -1;
	private Quaternion lastRotation;
	/// <summary>
	/// True while a field is in the grid; DeployField uses it to refuse a second deploy, or an
	/// undeploy when nothing is there.
	/// </summary>
	private bool deployed = false;
	/// <summary>
	/// Stun count from the previous update; any change in it makes GameUpdate remove the field and
	/// decide again whether to redeploy.
	/// </summary>
	private int lastStunnedCount = -1;
	/// <summary>
	/// Cell, rotation and mode of the field now added to the grid. Undeploying replays these exact
	/// inputs so the subtraction cancels the earlier addition; an x of -1 means no field is in
	/// place.
	/// </summary>
	private int fieldDeployedX = -1;
	private int fieldDeployedY = -1;
	private Quaternion fieldDeployedRotation;
	private ParticleGrabberModule.FIRE_MODE fieldDeployedFireMode = ParticleGrabberModule.FIRE_MODE.OFF;
	private int recharge;
	private int[] deployedFields;

	public static int WIDTH = ShipPlan.GetModuleWidth(ShipPlan.ModuleType.PARTICLEGRABBER);
	public static int HEIGHT = ShipPlan.GetModuleHeight(ShipPlan.ModuleType.PARTICLEGRABBER);

	/// <summary>
	/// Stored particle properties in arrival order; the indicator size is their count over the
	/// capacity.
	/// </summary>
	private Queue<ParticleGrabberModule.ParticleParams> containedParticles = new Queue<ParticleGrabberModule.ParticleParams>();

	public override void Init(ShipPlan shipPlan, int anchorCellX, int anchorCellY)
	{
		// A grabber holds no ammo; its footprint and cost come from the shared ShipPlan tables.
		this.footprintWidth = ParticleGrabberModule.WIDTH;
		this.footprintHeight = ParticleGrabberModule.HEIGHT;
		MAX_AMMO = 0;
		BUILD_COST = ShipPlan.moduleCosts[(int)ShipPlan.ModuleType.PARTICLEGRABBER];

		base.Init(shipPlan, anchorCellX, anchorCellY);

		UpdateIndicator();
	}

	public enum FIRE_MODE { ON, IN, OFF };

	/// <summary>
	/// Scales the indicator to the stored fraction of capacity. For example, 150 particles with no
	/// amp gem gives 150 / 300 = 0.5 on x and y. Without a command module, the amp bonus is not
	/// counted.
	/// </summary>
	private void UpdateIndicator()
	{
		float maxParts = MAX_PARTICLES;
		if (this.commandModule != null)
		{
			if (this.commandModule.IsAmpGemInstalled())
			{
				maxParts += AMP_STORE_BONUS;
			}
		}

		float amt = ((float)containedParticles.Count / maxParts);
		this.indicator.transform.localScale = new Vector3(amt, amt, 1);
	}

	/// <summary>
	/// Fields are left untouched while the module is still being built; the indicator, the recharge
	/// countdown and the stun-count snapshot update either way.
	/// </summary>
	public override void GameUpdate()
	{
		base.GameUpdate();

		if (this.dead)
		{
			return;
		}

		if (!this.isBuilding)
		{
			if (cellX != lastCellX || cellY != lastCellY || this.transform.rotation != lastRotation ||
				this.commandModule.particleGrabbersMode != fieldDeployedFireMode || this.commandModule.stunnedCount != lastStunnedCount)
			{
				// The old field is removed first, using the recorded position, rotation and mode
				// rather than the current ones, so the grid returns to its state before that field
				// was added. DeployField returns at once if nothing is deployed.
				DeployField(fieldDeployedX, fieldDeployedY, fieldDeployedRotation, false);

				// A fresh field goes down only when grabbers are switched on and no stun is
				// active; otherwise the module stays without a field until a later change.
				if(this.commandModule.particleGrabbersMode != ParticleGrabberModule.FIRE_MODE.OFF && this.commandModule.stunnedCount == 0)
				{
					DeployField(cellX, cellY, this.transform.rotation, true);
				}
			}

			int capacity = MAX_PARTICLES;
			if (this.commandModule.IsAmpGemInstalled())
			{
				capacity += AMP_STORE_BONUS;
			}

			// Snapshot taken after redeploying, so the next update compares against the position
			// the field now reflects.
			lastCellX = cellX;
			lastCellY = cellY;
			lastRotation = this.transform.rotation;
		}

		UpdateIndicator();

		if (this.recharge > 0)
		{
			this.recharge--;
		}

		lastStunnedCount = this.commandModule.stunnedCount;
	}

	/// <summary>
	/// Walks the (2R + 1) by (2R + 1) square around the centre cell and touches only cells strictly
	/// inside radius R, skipping the centre itself where the distance is zero. Each vector points
	/// at the centre with length STRENGTH / distance. For a cell 3 to the right, x is -3 / 9 * 0.18
	/// = -0.06.
	/// </summary>
	private void DeployRadialField(int gameSpaceX, int gameSpaceY, bool deploy)
	{
		for(int y = gameSpaceY - R; y <= gameSpaceY + R; y++)
		{
			for(int x = gameSpaceX - R; x <= gameSpaceX + R; x++)
			{
				if(x >= 0 && y >= 0 && x < GameSpace.GRID_MODULEGRIDWIDTH && y < GameSpace.GRID_MODULEGRIDHEIGHT)
				{
					int distSqr = (gameSpaceX - x) * (gameSpaceX - x) + (gameSpaceY - y) * (gameSpaceY - y);
					if(distSqr < R * R && distSqr > 0)
					{
						float deltaX = gameSpaceX - x;
						float deltaY = gameSpaceY - y;
						deltaX = (deltaX) / (distSqr) * STRENGTH;
						deltaY = (deltaY) / (distSqr) * STRENGTH;
						SetFieldCell(x, y, deltaX, deltaY, deploy);
					}
				}
			}
		}
	}

	/// <summary>
	/// Projects a beam five cells wide along the module's z rotation, stepping one grid size at a
	/// time from the centre of the start cell for R + 1 steps. At each step, the centre cell and
	/// one cell to either side push straight ahead, and the cells two out on either side push ahead
	/// at 45 degrees toward the centre line. With zero rotation the beam runs along +x, and the
	/// cell two above gets (0.707, -0.707) * STRENGTH.
	/// </summary>
	private void DeployProjectionField(int gameSpaceX, int gameSpaceY, Quaternion rotation, bool deploy, ParticleGrabberModule.FIRE_MODE mode)
	{
		float vx = rotation.eulerAngles.z * Mathf.Deg2Rad;
		float fieldX = Mathf.Cos(vx);
		float fieldY = Mathf.Sin(vx);
		float leftrightX = Mathf.Cos(vx + Mathf.PI / 2) * GameSpace.GRID_SIZE;
		float leftrightY = Mathf.Sin(vx + Mathf.PI / 2) * GameSpace.GRID_SIZE;
		float worldX = gameSpaceX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
		float worldY = gameSpaceY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
		for(int i = 0; i <= R; i++)
		{
			float x = worldX + fieldX * i * GameSpace.GRID_SIZE;
			float y = worldY + fieldY * i * GameSpace.GRID_SIZE;
			// Cells come from truncating world position over grid size, so steps that land in the
			// same cell add their forces together there.
			int cellX = (int)(x / GameSpace.GRID_SIZE);
			int cellY = (int)(y / GameSpace.GRID_SIZE);

			SetFieldCell(cellX, cellY, fieldX * STRENGTH, fieldY * STRENGTH, deploy);
			SetFieldCell((int)((x + leftrightX) / GameSpace.GRID_SIZE), (int)((y + leftrightY) / GameSpace.GRID_SIZE),
				fieldX * STRENGTH, fieldY * STRENGTH, deploy);
			SetFieldCell((int)((x - leftrightX) / GameSpace.GRID_SIZE), (int)((y - leftrightY) / GameSpace.GRID_SIZE),
				fieldX * STRENGTH, fieldY * STRENGTH, deploy);
			SetFieldCell((int)((x + leftrightX * 2) / GameSpace.GRID_SIZE), (int)((y + leftrightY * 2) / GameSpace.GRID_SIZE),
				Mathf.Cos(vx - Mathf.PI/4) * STRENGTH, Mathf.Sin(vx - Mathf.PI/4) * STRENGTH, deploy);
			SetFieldCell((int)((x - leftrightX * 2) / GameSpace.GRID_SIZE), (int)((y - leftrightY * 2) / GameSpace.GRID_SIZE),
				Mathf.Cos(vx + Mathf.PI/4) * STRENGTH, Mathf.Sin(vx + Mathf.PI/4) * STRENGTH, deploy);
		}
	}

	/// <summary>
	/// Adds or removes the module's whole field and records what now lies in the grid. Deploying
	/// reads the command module's current mode, while undeploying reads the mode stored when the
	/// field was added. This way, switching the grabbers to OFF still removes the beam that mode ON
	/// placed.
	/// </summary>
	private void DeployField(int gameSpaceX, int gameSpaceY, Quaternion rotation, bool deploy)
	{
		// Nowhere to deploy yet.
		if(gameSpaceX < 0) return;

		// Don't deploy something twice/undeploy nonexistant fields.
		if(deploy && deployed) return;
		if(!deploy && !deployed) return;
		deployed = deploy;

		// Identify information about fields to deploy / undeploy
		if (deploy)
		{
			// Deploy new field
			if (commandModule.particleGrabbersMode == ParticleGrabberModule.FIRE_MODE.ON || commandModule.particleGrabbersMode == ParticleGrabberModule.FIRE_MODE.IN)
			{
				DeployRadialField(gameSpaceX, gameSpaceY, deploy);
			}

			if (commandModule.particleGrabbersMode == ParticleGrabberModule.FIRE_MODE.ON)
			{
				DeployProjectionField(gameSpaceX, gameSpaceY, rotation, deploy, commandModule.particleGrabbersMode);
			}
		}
		else
		{
			// Undeploy old field
			if (fieldDeployedFireMode == ParticleGrabberModule.FIRE_MODE.ON)
			{
				DeployProjectionField(gameSpaceX, gameSpaceY, rotation, deploy, fieldDeployedFireMode);
			}

			if (fieldDeployedFireMode == ParticleGrabberModule.FIRE_MODE.ON || fieldDeployedFireMode == ParticleGrabberModule.FIRE_MODE.IN)
			{
				DeployRadialField(gameSpaceX, gameSpaceY, deploy);
			}
		}

		if (deploy)
		{
			this.fieldDeployedX = gameSpaceX;
			this.fieldDeployedY = gameSpaceY;
			this.fieldDeployedRotation = rotation;
		}
		else
		{
			this.fieldDeployedX = -1;
			this.fieldDeployedY = -1;
			this.fieldDeployedRotation = Quaternion.identity;
		}

		// Stored on both paths; after an undeploy it holds the current mode, so GameUpdate does
		// not see the same mode change again on the next update.
		this.fieldDeployedFireMode = this.commandModule.particleGrabbersMode;
	}

	// Update a single cell's grav vector to reflect addition / removal
	// of a field at its cell
	private void SetFieldCell(int i, int j, float deltaX, float deltaY, bool deploy)
	{
		// Cell invalid.
		if(i < 0 || j < 0 || i >= GameSpace.GRID_MODULEGRIDWIDTH || j >= GameSpace.GRID_MODULEGRIDHEIGHT) return;
		
		// The grid is stored row by row, so cell (i, j) sits at i + j * width. Enemy modules write
		// into the blue field and all others into the red one.
		Vector3 newchange = new Vector3(deltaX, deltaY, 0);
		Vector3 result;
		if (this.enemy)
		{
			result = GameSpace.instance.fields.blueModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH];
		}
		else
		{
			result = GameSpace.instance.fields.redModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH];
		}

		if(deploy)
			result += newchange;
		else
			result -= newchange;
		
		// Components within 0.00001 of zero are snapped to exactly zero, so a field that is added
		// and later removed leaves no float residue in the cell.
		if(result.x > -0.00001f && result.x < 0.00001f)
		{
			if(result.y > -0.00001f && result.y < 0.00001f)
			{
				result = Vector3.zero;
			}
			else
			{
				result = new Vector3(0, result.y, 0);
			}
		}
		else
		{
			if(result.y > -0.00001f && result.y < 0.00001f)
			{
				result = new Vector3(result.x, 0, 0);
			}
		}

		if (this.enemy)
		{
			GameSpace.instance.fields.blueModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH] = result;
		}
		else
		{
			GameSpace.instance.fields.redModuleForceVectorField[i + j * GameSpace.GRID_MODULEGRIDWIDTH] = result;
		}
	}
	
	/// <summary>
	/// Removes the field, then releases each stored particle at a random offset of up to two grid
	/// cells on x and y, with zero velocity and the module's team. Only the stored particle type is
	/// passed on; the other stored properties are not applied here.
	/// </summary>
	public override void DestroyModule(bool editMode = false)
	{
		DeployField(fieldDeployedX, fieldDeployedY, fieldDeployedRotation, false);
		
		//unload contained particles
		foreach (ParticleParams parms in this.containedParticles)
		{
			//create particle
			GameSpace.instance.particles.CreateParticle(
				this.transform.position.x + (float)((GameSpace.instance.RandDouble() * 2 - 1) * GameSpace.GRID_SIZE * 2),
				this.transform.position.y + (float)((GameSpace.instance.RandDouble() * 2 - 1) * GameSpace.GRID_SIZE * 2),
				Vector3.zero, parms.particleType, this.enemy);
		}
		
		base.DestroyModule(editMode);
	}
	public override string GetDataName()
	{
		return ShipPlan.ModuleType.PARTICLEGRABBER.ToString();
	}

	//READ PARTICLE AND FIELD INFO FROM NBT FILE
	public override void ReadData(Tag tag)
	{
		base.ReadData(tag);
		
		// The recharge count and the stored particle list are both optional; a missing CP leaves
		// the queue as it is.
		if(((TagCompound)tag).Contains("R"))
		{
			this.recharge = (int)tag["R"];
		}

		if(((TagCompound)tag).Contains("CP"))
		{
			TagList list = (TagList)tag["CP"];
			
			foreach (Tag t in list)
			{
				ParticleParams p = new ParticleParams();
				
				p.ReadData(t);
				
				containedParticles.Enqueue(p);
			}
		}

		// Reloading puts the field back at the module's current cell whenever the mode is not OFF;
		// commandModule must already be set, because it is read here.
		if (commandModule.particleGrabbersMode != ParticleGrabberModule.FIRE_MODE.OFF)
		{
			DeployField(cellX, cellY, this.transform.rotation, true);
		}
		
		UpdateIndicator();
	}
	
	//WRITE PARTICLE AND FIELD INFO TO NBT FILE
	public override TagCompound WriteData()
	{
		// Always writes both R and CP, even when CP is an empty list, matching the keys that
		// ReadData checks.
		TagCompound tag = base.WriteData();
		
		tag.Add("R", new TagInt(this.recharge));
		
		TagList list = new TagList(TagType.TAG_COMPOUND);
		
		foreach (ParticleParams p in containedParticles)
		{
			TagCompound t = p.WriteData();
			
			list.Add(t);
		}
		
		tag.Add("CP", list);
		
		return tag;
	}


	/// <summary>
	/// Snapshot of a particle's physics and lifetime settings. It can be copied from a Particle,
	/// applied back to one, and saved under one-letter NBT keys.
	/// </summary>
	private class ParticleParams
	{
		public float mass;
		public float dragAmt;
		public Particle.InteractionType interactionType;
		public bool ignorePlasma;
		public float ATTRACTION_FACTOR;
		public Particle.ParticleType particleType;
		public float terminationDistance;
		public int terminationTime;
		public bool terminateOnEmptyPlasma;
		public bool destroyAtEdge;
		public int maxAge;
		public float health;

		public ParticleParams()
		{
		}

		public ParticleParams(Particle p)
		{
			this.mass = p.mass;
			this.dragAmt = p.dragAmt;
			this.interactionType = p.interactionType;
			this.ignorePlasma = p.ignorePlasma;
			this.ATTRACTION_FACTOR = p.ATTRACTION_FACTOR;
			this.particleType = p.particleType;
			this.terminationDistance = p.terminationDistance;
			this.terminationTime = p.terminationTime;
			this.terminateOnEmptyPlasma = p.terminateOnEmptyPlasma;
			this.destroyAtEdge = p.destroyAtEdge;
			this.maxAge = p.maxAge;
			this.health = p.health;
		}

		public void AssignToParticle(Particle p)
		{
			p.mass = this.mass;
			p.dragAmt = this.dragAmt;
			p.interactionType = this.interactionType;
			p.ignorePlasma = this.ignorePlasma;
			p.ATTRACTION_FACTOR = this.ATTRACTION_FACTOR;
			p.particleType = this.particleType;
			p.terminationDistance = this.terminationDistance;
			p.terminationTime = this.terminationTime;
			p.terminateOnEmptyPlasma = this.terminateOnEmptyPlasma;
			p.destroyAtEdge = this.destroyAtEdge;
			p.maxAge = this.maxAge;
			p.health = this.health;
		}

		/// <summary>
		/// Every key except h must be present, since each is cast without a check. Booleans are
		/// bytes where any nonzero value means true, and a missing h gives health 1.
		/// </summary>
		public void ReadData(Tag tag)
		{
			this.mass = (float)tag["m"];
			this.dragAmt = (float)tag["d"];
			this.interactionType = (Particle.InteractionType)(int)tag["i"];
			this.ignorePlasma = (((byte)tag["g"]) != 0);
			this.ATTRACTION_FACTOR = (float)tag["A"];
			this.particleType = (Particle.ParticleType)(int)tag["p"];
			this.terminationDistance = (float)tag["t"];
			this.terminationTime = (int)tag["e"];
			this.terminateOnEmptyPlasma = (((byte)tag["r"]) != 0);
			this.destroyAtEdge = (((byte)tag["s"]) != 0);
			this.maxAge = (int)tag["a"];

			if(((TagCompound)tag).Contains("h"))
			{
				this.health = (float)tag["h"];
			}
			else
			{
				this.health = 1;
			}
		}

		/// <summary>
		/// Booleans are written as the bytes 1 or 0, the form ReadData expects.
		/// </summary>
		public TagCompound WriteData()
		{
			TagCompound tag = new TagCompound();
			
			tag.Add("m", new TagFloat(this.mass));
			tag.Add("d", new TagFloat(this.dragAmt));
			tag.Add("i", new TagInt((int)this.interactionType));
			tag.Add("g", new TagByte(this.ignorePlasma ? (byte)1 : (byte)0));
			tag.Add("A", new TagFloat(this.ATTRACTION_FACTOR));
			tag.Add("p", new TagInt((int)this.particleType));
			tag.Add("t", new TagFloat(this.terminationDistance));
			tag.Add("e", new TagInt(this.terminationTime));
			tag.Add("r", new TagByte(this.terminateOnEmptyPlasma ? (byte)1 : (byte)0));
			tag.Add("s", new TagByte(this.destroyAtEdge ? (byte)1 : (byte)0));
			tag.Add("a", new TagInt(this.maxAge));
			tag.Add("h", new TagFloat(this.health));
			
			return tag;
		}
	}
}
