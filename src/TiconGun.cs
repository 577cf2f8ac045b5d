/*
 * Runs a defense cannon that stores energy, spends AMMO_USE per shot, and on each game update
 * picks a target within FIRE_RANGE cells: enemy particles, covered land or enemy structures, in an
 * order chosen by targetParticlesFirst. The loading flag switches between firing and refilling.
 * While loading, the gun greys its sprite, skips firing and requests energy packs every update,
 * and it leaves loading only when energy is full. While CheckCoveredLand reports true, the gun
 * does not fire and its red label reads OVER MIRE. Damage either destroys the gun or flips its
 * side, depending on latheDestroys and latheFlips. Settings are copied to clones, and settings
 * plus firing state are saved under tg_ keys.
 */
using UnityEngine;
using NBT;
using UnityEngine.UI;

public class TiconGun : UnitManager
{
	public tk2dSprite mainSprite;
	public tk2dSprite cover;
	public tk2dSprite barrel;
	[System.NonSerialized]
	public float AMMO_USE = 0.5f;
	[System.NonSerialized]
	public int FIRE_RANGE = 40;
	[System.NonSerialized]
	public int RECHARGE_TIME = 3;
	[System.NonSerialized]
	public int energyRequestInterval = 5;
	[System.NonSerialized]
	public bool targetParticlesFirst = true;
	[System.NonSerialized]
    public bool latheDestroys = false;
	[System.NonSerialized]
	public bool latheFlips = true;
	[System.NonSerialized]
	public float shotHealth = 1f;

	private int recharge;
	private int lastfire;
	Text inGameText;
	float lastRate = -1f;
	/// <summary>
	/// The value -1 matches neither state, so the first GameUpdate always writes the label. After
	/// that, the label is only touched when the state changes.
	/// </summary>
	int lastOverEnemyMire = -1;
	bool _loading = false;

	bool loading
	{
		get
		{
			return _loading; 
		}
		set
		{
			// The sprite color changes only on a real transition: grey while loading and white
			// otherwise.
			if(value != _loading)
			{
				if(value)
					mainSprite.color = new Color(0.5f, 0.5f, 0.5f);
				else
					mainSprite.color = new Color(1f, 1f, 1f);
			}
			_loading = value;
		}
	}

	public override bool enemy
	{
		get
		{
			return base.enemy;
		}
		set
		{
			base.enemy = value;
			SetColor();
		}
	}

	public override bool visible
	{
		get
		{
			return base.visible;
		}
		set
		{
			base.visible = value;
		}
	}
	private void SetColor()
	{
		// Only the barrel shows the side: red for enemy and white for friendly.
		if( enemy )
			barrel.GetComponent<tk2dSprite>().color = new Color(1f, 0.2f, 0.2f);
		else
			barrel.GetComponent<tk2dSprite>().color = Color.white;
	}

	public override void Awake()
	{
		base.Awake();
		MAX_ENERGY = 50f;
		isBuilding = false;
		latheCanTarget = false;
		isGoal = false;
		createFootprint = true;
		// The label is created here rather than on demand, and its red color is fixed. The gun is
		// added to ticonGuns here and removed again in DestroyUnit.
		packReceiver = new UnitPackReceiver(this);
		GameSpace.instance.ticonGuns.Add(this);

		inGameText = Instantiate(GameSpace.instance.inGameTextPrefab);
		inGameText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);
		inGameText.text = string.Empty;
		inGameText.color = Color.red;
	}

	// called at the end of Awake
	public override void Start()
	{
		base.Start();
		// The pack receiver's request rate is taken from energyRequestInterval when the unit
		// starts.
		packReceiver.energyStorePackRequestRate = energyRequestInterval;
	}

	public override void Update()
	{
		base.Update();
		if(inGameText != null)
			inGameText.rectTransform.localPosition = transform.position + new Vector3(0, 15, 0);
	}

	public override void GameUpdate()
	{
		base.GameUpdate();

		bool overEnemyMire = CheckCoveredLand();
		if(overEnemyMire)
		{
			if(lastOverEnemyMire != 1)
			{
				inGameText.text = "OVER MIRE";
				lastOverEnemyMire = 1;
			}
		}
		else if(lastOverEnemyMire != 0)
		{
			inGameText.text = string.Empty;
			lastOverEnemyMire = 0;
		}

		// Because of short-circuiting, FireWeapon runs only when the gun is neither loading nor
		// over mire. This means the recharge countdown also pauses during those states.
		if((loading == false && overEnemyMire == false) && FireWeapon())
			lastfire = updateCount;

		// These rules set the loading state. Energy within 0.01 of MAX_ENERGY ends loading, and
		// empty energy starts it. Partial energy starts loading only after 90 updates without a
		// shot, so an idle gun tops itself up. Once loading starts, only a full store ends it.
		if(Mathf.Abs(MAX_ENERGY - energyStore) < 0.01f)
			loading = false;
		else if(energyStore <= 0)
			loading = true;
		else
		{
			if(updateCount - lastfire >= 90)
				loading = true;
		}

		if(packReceiver != null && loading)
			packReceiver.RequestPack();
	}

	public override void DestroyUnit(bool editMode = false)
	{
		// An already-dead gun returns at once, so the list removal, label cleanup and explosion
		// happen only once.
		if (dead)
			return;
		GameSpace.instance.ticonGuns.Remove(this);
		if (inGameText != null)
			Destroy(inGameText.gameObject);

		base.DestroyUnit(editMode);
		if (editMode == false)
		{
			UnityEngine.Object.Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(transform.position.x, transform.position.y, -10), Quaternion.identity);
			AudioController.Play("GiantExplosion");

			if (enemy)
				GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "ENEMY DEFENSE CANNON DESTROYED", transform.position);
			else
				GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.BAD, "DEFENSE CANNON DESTROYED", transform.position);
		}
	}

	bool FireWeapon()
	{
		if(recharge > 0)
		{
			recharge--;
			return false;
		}

		// The two targeting orders differ only in where particles are searched: first, or after
		// land and structures. Each search stops at the first hit, spends ammo, and returns true
		// so GameUpdate records lastfire.
		if(recharge <= 0 && energyStore >= AMMO_USE)
		{
			int radius = 0;
			int range = FIRE_RANGE;
			if(enemy == false)
				range += 2 * radius;

			if(targetParticlesFirst)
			{
				ParticleBase targetParticle = Ship.FindNearestEnemy(transform, range, !enemy, true, false);
				if(targetParticle != null)
				{
					FireAtParticle(targetParticle);
					return true;
				}
				int landX, landY;
				// The grid cell is taken by truncating localPosition divided by GRID_SIZE. A landX
				// of -1 means no covered land was found in range.
				Land.instance.GetNearestCoveredLand(enemy, (int)(transform.localPosition.x / GameSpace.GRID_SIZE), (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, -1, out landX, out landY);
				if(landX != -1)
				{
					FireAtLand(landX, landY);
					return true;
				}
				int strucX, strucY;
				// An enemy gun searches blueStruc and a friendly gun searches redStruc. A strucX
				// of -1 means no structure was found.
				if(enemy)
					GameSpace.instance.blueStruc.GetNearestStruc((int)(transform.localPosition.x / GameSpace.GRID_SIZE), (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, true, out strucX, out strucY);
				else
					GameSpace.instance.redStruc.GetNearestStruc((int)(transform.localPosition.x / GameSpace.GRID_SIZE), (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, true, out strucX, out strucY);
				if(strucX != -1)
				{
					FireAtStruc(strucX, strucY);
					return true;
				}

				return false;
			}

			int landX2, landY2;
			Land.instance.GetNearestCoveredLand(enemy, (int)(transform.localPosition.x / GameSpace.GRID_SIZE), (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, -1, out landX2, out landY2);
			if(landX2 != -1)
			{
				FireAtLand(landX2, landY2);
				return true;
			}
			int strucX2, strucY2;
			if(enemy)
				GameSpace.instance.blueStruc.GetNearestStruc((int)(transform.localPosition.x / GameSpace.GRID_SIZE), (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, true, out strucX2, out strucY2);
			else
				GameSpace.instance.redStruc.GetNearestStruc((int)(transform.localPosition.x / GameSpace.GRID_SIZE), (int)(transform.localPosition.y / GameSpace.GRID_SIZE), range, true, out strucX2, out strucY2);
			if(strucX2 != -1)
			{
				FireAtStruc(strucX2, strucY2);
				return true;
			}

			ParticleBase targetParticle2 = Ship.FindNearestEnemy(transform, range, !enemy, true, false);
			if(targetParticle2 != null)
			{
				FireAtParticle(targetParticle2);
				return true;
			}

			return false;
		}

		return false;
	}

	void FireAtParticle(ParticleBase target)
	{
		recharge = RECHARGE_TIME;
		energyStore -= AMMO_USE;

		float predictTime;
		// The aim point comes from Util.PredictiveTarget, using a shot speed of 4 and the target's
		// velocity estimated from its last displacement.
		Vector2 targetpos = Util.PredictiveTarget(new Vector2(transform.position.x, transform.position.y),
												  new Vector2(target.position.x, target.position.y),
												  4f,
												  new Vector2(target.position.x - target.lastPosition.x, target.position.y - target.lastPosition.y),
												  out predictTime);
		Vector2 diff = targetpos - new Vector2(transform.position.x, transform.position.y);
		float angle = Mathf.Atan2(diff.y, diff.x);
		barrel.transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
		// Shots start 6 units along the aim angle. Example: an aim vector of (0, 10) gives angle
		// π/2, a barrel rotation of 90 degrees and a muzzle at (x, y + 6).
		Vector3 gunPos = new Vector3(transform.position.x + Mathf.Cos(angle) * 6, transform.position.y + Mathf.Sin(angle) * 6, transform.position.z);

		CannonShot cannonShot = CannonShot.GetCannonShot(gunPos, enemy);
		Vector2 actualpos = cannonShot.Init(target);
		cannonShot.maxHealth = shotHealth;
		cannonShot.health = shotHealth;
		// Only shots with health above 2 draw a trail.
		if(shotHealth > 2)
			cannonShot.createTrail = true;

		AudioController.Play("TiconGunShot");
	}

	void FireAtLand(int landX, int landY)
	{
		recharge = RECHARGE_TIME;
		energyStore -= AMMO_USE;

		// The gun aims at the centre of the target cell: the cell index times GRID_SIZE plus
		// GRID_SIZEHALF.
		Vector2 diff = new Vector2(landX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, landY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF) - new Vector2(transform.position.x, transform.position.y);
		float angle = Mathf.Atan2(diff.y, diff.x);
		barrel.transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
		Vector3 gunPos = new Vector3(transform.position.x + Mathf.Cos(angle) * 6, transform.position.y + Mathf.Sin(angle) * 6, transform.position.z);

		GameObject go = (GameObject)Instantiate(GameSpace.instance.landShotPrefab, gunPos, Quaternion.identity);
		LandShot landShot = go.GetComponent<LandShot>();
		// The third Init argument is false for land and true in FireAtStruc, where the same
		// LandShot prefab is used for structures.
		Vector2 actualpos = landShot.Init(landX, landY, false);
		landShot.enemy = enemy;
		landShot.maxHealth = shotHealth;
		landShot.health = shotHealth;

		AudioController.Play("TiconGunShot");
	}

	void FireAtStruc(int strucX, int strucY)
	{
		recharge = RECHARGE_TIME;
		energyStore -= AMMO_USE;

		Vector2 diff = new Vector2(strucX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, strucY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF) - new Vector2(transform.position.x, transform.position.y);
		float angle = Mathf.Atan2(diff.y, diff.x);
		barrel.transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
		Vector3 gunPos = new Vector3(transform.position.x + Mathf.Cos(angle) * 6, transform.position.y + Mathf.Sin(angle) * 6, transform.position.z);

		GameObject go = (GameObject)Instantiate(GameSpace.instance.landShotPrefab, gunPos, Quaternion.identity);
		LandShot landShot = go.GetComponent<LandShot>();
		landShot.enemy = enemy;
		Vector2 actualpos = landShot.Init(strucX, strucY, true);

		AudioController.Play("LandShot");
	}

    public override bool Damage(float amt)
    {
	    // latheDestroys is checked first, so it wins if both flags are set. With neither flag set,
	    // damage is ignored and false is returned.
	    if(latheDestroys)
        {
            destroyOnZeroHealth = true;
	        return base.Damage(amt);
        }
	    if(latheFlips)
	    {
            // With flipping, destroyOnZeroHealth is cleared before the base call. If base.Damage
            // reports death, the gun plays a sound, posts a conversion event, switches side (which
            // repaints the barrel), refills its health and returns false, so callers treat it as
            // still alive.
            destroyOnZeroHealth = false;
            bool dead = base.Damage(amt);
            if(dead)
            {
                if(enemy)
                {
                    AudioController.Play("EmitterFlippedGood");
                    GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "ENEMY DEFENSE CANNON CONVERTED", transform.position);
                }
                else
                {
                    AudioController.Play("EmitterFlippedBad");
                    GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.BAD, "DEFENSE CANNON CONVERTED", transform.position);
                }
                enemy = !enemy;
                health = maxHealth;
            }
            return false;
	    }
        return false;
    }

	public override UnitManager CreateClonedUnit(int cellX, int cellY)
	{
		return GameSpace.instance.gameControls.CreateTiconGun(cellX, cellY);
	}

	public override void CloneUnitSettings(UnitManager um)
	{
		// Only configuration is copied. Runtime state such as recharge, lastfire and loading is
		// not copied.
		base.CloneUnitSettings(um);

		TiconGun tb = um as TiconGun;
		tb.AMMO_USE = this.AMMO_USE;
		tb.FIRE_RANGE = this.FIRE_RANGE;
		tb.RECHARGE_TIME = this.RECHARGE_TIME;
		tb.energyRequestInterval = this.energyRequestInterval;
		tb.targetParticlesFirst = this.targetParticlesFirst;
        tb.latheDestroys = this.latheDestroys;
		tb.latheFlips = this.latheFlips;
		tb.shotHealth = this.shotHealth;
	}

	public override string GetDataName()
	{
		return "TiconGun";
	}

	public override void ReadData(NBT.Tags.Tag tag)
	{
		base.ReadData(tag);

		// Each key is optional, and a missing key keeps the current value.
		if((tag as NBT.Tags.TagCompound).Contains("tg_a"))
			AMMO_USE = (float)tag["tg_a"];

		if((tag as NBT.Tags.TagCompound).Contains("tg_s"))
			shotHealth = (float)tag["tg_s"];

		if((tag as NBT.Tags.TagCompound).Contains("tg_f"))
			FIRE_RANGE = (int)tag["tg_f"];

		if((tag as NBT.Tags.TagCompound).Contains("tg_r"))
			RECHARGE_TIME = (int)tag["tg_r"];

		if((tag as NBT.Tags.TagCompound).Contains("tg_e"))
			energyRequestInterval = (int)tag["tg_e"];

		if((tag as NBT.Tags.TagCompound).Contains("tg_t"))
			targetParticlesFirst = (byte)tag["tg_t"] == 0 ? false : true;

		if((tag as NBT.Tags.TagCompound).Contains("tg_c"))
			recharge = (int)tag["tg_c"];

		if((tag as NBT.Tags.TagCompound).Contains("tg_l"))
			loading = (byte)tag["tg_l"] == 0 ? false : true;

		if((tag as NBT.Tags.TagCompound).Contains("tg_i"))
			lastfire = (int)tag["tg_i"];

        if((tag as NBT.Tags.TagCompound).Contains("tg_d"))
            latheDestroys = (byte)tag["tg_d"] == 0 ? false : true;

        if((tag as NBT.Tags.TagCompound).Contains("tg_p"))
			latheFlips = (byte)tag["tg_p"] == 0 ? false : true;

		// The footprint flag is forced on after loading, whatever the base data held.
		createFootprint = true;

		lateData = tag;
	}
	// NOTE: initialize references to attached objects here
	public override void ReadDataLate()
	{
		base.ReadDataLate();

		// NOTE: MUST BE LAST IN ReadDataLate!!!!!!!!!
		lateData = null;

		// This self-assignment runs the enemy setter so the barrel tint matches the loaded side.
		enemy = enemy;
	}

	public override NBT.Tags.TagCompound WriteData()
	{
		NBT.Tags.TagCompound tag = base.WriteData();

		// The indexer sets every key on each save, including the runtime recharge, loading and
		// last-fire values.
		tag["tg_a"] = new NBT.Tags.TagFloat(AMMO_USE);
		tag["tg_s"] = new NBT.Tags.TagFloat(shotHealth);
		tag["tg_f"] = new NBT.Tags.TagInt(FIRE_RANGE);
		tag["tg_r"] = new NBT.Tags.TagInt(RECHARGE_TIME);
		tag["tg_e"] = new NBT.Tags.TagInt(energyRequestInterval);
		tag["tg_t"] = new NBT.Tags.TagByte(targetParticlesFirst == true ? (byte)1 : (byte)0);
		tag["tg_c"] = new NBT.Tags.TagInt(recharge);
		tag["tg_l"] = new NBT.Tags.TagByte(loading == true ? (byte)1 : (byte)0);
		tag["tg_i"] = new NBT.Tags.TagInt(lastfire);
        tag["tg_d"] = new NBT.Tags.TagByte(latheDestroys == true ? (byte)1 : (byte)0);
        tag["tg_p"] = new NBT.Tags.TagByte(latheFlips == true ? (byte)1 : (byte)0);
		
		return tag;
	}
}
