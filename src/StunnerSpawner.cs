/*
 * Runs a spawner that waits through an initial countdown measured in game updates, then launches
 * waves of Stunners at a fixed interval and shows a countdown label above itself. GameUpdate
 * drives both the label text and the firing. When a firing tick finds no target,
 * fireStunnerWhenReady stays set, so every later tick retries until at least one Stunner is
 * created. Side color and the lathe-no-target marker are refreshed through property setters, which
 * is why ReadDataLate reassigns enemy after loading. Wave settings and the pending-fire flag are
 * copied to clones and saved as NBT tags.
 */
using UnityEngine;
using NBT;

public class StunnerSpawner : UnitManager {
	public GameObject top;
	public GameObject arms1;
	public GameObject arms2;

	public override bool enemy
	{
		get
		{
			return base.enemy;
		}
		set
		{
			base.enemy = value;
			// The base value is stored first, so SetColor reads the new side when it tints the top
			// sprite.
			SetColor();
		}
	}

	// all units must have this switch to quickly hide or show in edit mode
	public override bool visible
	{
		get
		{
			return base.visible;
		}
		set
		{
			base.visible = value;
			// The two arm objects have their own renderers, which are hidden and shown here
			// together with the base visibility.
			arms1.GetComponent<Renderer>().enabled = value;
			arms2.GetComponent<Renderer>().enabled = value;
		}
	}
	private void SetColor()
	{
		// Enemy spawners get a red tint and friendly ones a light blue tint.
		tk2dSprite sprite = top.GetComponent<tk2dSprite>();
		if( enemy )
			sprite.color = new Color(1f, 0.2f, 0.2f);
		else
			sprite.color = new Color(0.5f, 0.5f, 1f);
	}

	public GameObject latheNoTargetGO;

	public override bool latheCanTarget
	{
		get
		{
			return base.latheCanTarget;
		}
		set
		{
			base.latheCanTarget = value;
			// The marker object is active only while the lathe cannot target this unit.
			if( latheCanTarget )
				latheNoTargetGO.SetActive(false);
			else
				latheNoTargetGO.SetActive(true);
		}
	}

	// used to set default values
	public override void Awake()
	{
		base.Awake();
		// Assigning through the properties runs their setters: enemy = true tints the top sprite
		// red, and latheCanTarget = true hides the marker.
		isBuilding = false;
		latheCanTarget = true;
		enemy = true;
		isGoal = true;
	}

	// called at the end of Awake
	public override void Start()
	{
		base.Start();
	}

	UnityEngine.UI.Text inGameText;
	[System.NonSerialized]
	public int stunnerWaveInitialDelay = 30 * 60 * 3;    // 180 seconds
	[System.NonSerialized]
	public int stunnerWaveDelay = 30 * 60 * 2;           // 120 seconds
	[System.NonSerialized]
	public int stunnerWaveCount = 2;

	public override void Update()
	{
		base.Update();
		if(inGameText != null)
		{
			if (visible)
			{
				// The label follows the unit 15 units above it. When the unit is hidden, the label
				// is moved far off screen instead of being disabled.
				inGameText.rectTransform.localPosition = transform.position + new Vector3(0, 15, 0);
			}
			else
			{
				inGameText.rectTransform.localPosition = new Vector3(-99999, 0, 0);
			}
		}
	}

	bool fireStunnerWhenReady = false;

	public override void GameUpdate()
	{
		base.GameUpdate();

		// The first wave fires on the update where updateCount equals this value, which is 5401
		// with the default settings.
		int firstFireTime = stunnerWaveInitialDelay + 1;

		if (stunnerWaveCount > 0) 
		{
            int diff;
            if (updateCount < firstFireTime)
                diff = firstFireTime - updateCount;
            else
            {
                // The delay is clamped to at least 30 before any modulo. The firing block below
                // runs only under the same conditions that reach this branch, so its modulo always
                // sees the clamped delay.
                if (stunnerWaveDelay <= 30)
                    stunnerWaveDelay = 30;
                // Example with a delay of 3600: at updateCount = firstFireTime + 100, diff = 3600
                // - 100 = 3500 updates, shown as about 116.7 seconds. On the firing tick itself
                // diff is the full 3600, so the label shows the time to the next wave.
                diff = stunnerWaveDelay - ((updateCount - firstFireTime) % stunnerWaveDelay);
            }

			// The label is only written while waves remain, so with a count of 0 it keeps its last
			// text or is never created.
			SetInGameText("Stunner\n[" + stunnerWaveCount + " in " + GameSpace.GetTimeStringSeconds(diff / 30f, false) + " sec]");
		}
        
        if (stunnerWaveCount > 0 && updateCount >= firstFireTime)
        {
            int wavefiretime = (updateCount - firstFireTime) % stunnerWaveDelay;

            // fire at the prescribed interval or when we already know we want to fire but can't
            if(fireStunnerWhenReady || wavefiretime == 0)
            {
                // The flag is raised before the loop and cleared by any successful launch. If
                // every FindTarget call returns null, it stays true and the next tick fires again,
                // even though that tick is off the interval.
                fireStunnerWhenReady = true;
                for(int index = 0; index < stunnerWaveCount; ++index)
                {
                    // do NOT target enemy neutral defense buildings
                    object target = Stunner.FindTarget(!enemy);
                    if(target != null)
                    {
                        Stunner s = Stunner.CreateStunner(transform.position, target);
                        // Each Stunner takes on the spawner's side.
                        s.enemy = enemy;
                        fireStunnerWhenReady = false;
                    }
                }
            }
        }

		// The arms turn in opposite directions, 2 degrees per game update.
		arms1.transform.Rotate(0, 0, 2);
		arms2.transform.Rotate(0, 0, -2);
	}

	void SetInGameText(string val)
	{
		// The label is created on first use, so a spawner that never shows a countdown has no
		// label object to clean up.
		if (inGameText == null)
		{
			inGameText = Instantiate(GameSpace.instance.inGameTextPrefab);
			inGameText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);
			inGameText.text = string.Empty;
			inGameText.color = Color.white;
		}
		inGameText.text = val;
	}

	public override void DestroyUnit(bool editMode = false)
	{
		// Teardown runs only while dead is false. Edit-mode removal skips the explosion, the sound
		// and the event message.
		if (dead == false)
		{
			base.DestroyUnit(editMode);
			if (inGameText != null)
				Destroy(inGameText.gameObject);
			if (editMode == false)
			{
				UnityEngine.Object.Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(transform.position.x, transform.position.y, -10), Quaternion.identity);
				AudioController.Play("GiantExplosion");

				if (enemy)
					GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "ENEMY STUNNER SPAWNER DESTROYED", transform.position);
				else
					GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.BAD, "STUNNER SPAWNER DESTROYED", transform.position);
			}
		}
	}

	public override UnitManager CreateClonedUnit(int cellX, int cellY)
	{
		return GameSpace.instance.gameControls.CreateStunnerSpawner(cellX, cellY);
	}

	public override void CloneUnitSettings(UnitManager um)
	{
		base.CloneUnitSettings(um);

		// um is expected to come from CreateClonedUnit. The as cast yields null for any other
		// type.
		StunnerSpawner tb = um as StunnerSpawner;
		tb.fireStunnerWhenReady = fireStunnerWhenReady;
		tb.stunnerWaveCount = stunnerWaveCount;
		tb.stunnerWaveInitialDelay = stunnerWaveInitialDelay;
		tb.stunnerWaveDelay = stunnerWaveDelay;
	}

	public override string GetDataName()
	{
		return "StunnerSpawner";
	}

	public override void ReadData(NBT.Tags.Tag tag)
	{
		base.ReadData(tag);

		// Each key is optional. A missing key leaves the field at its current value, which is the
		// initializer default on a fresh unit.
		if((tag as NBT.Tags.TagCompound).Contains("fswr"))
		{
			fireStunnerWhenReady = (byte)tag["fswr"] == 0 ? false : true;
		}
		if((tag as NBT.Tags.TagCompound).Contains("stwc"))
		{
			stunnerWaveCount = (int)tag["stwc"];
		}
		if((tag as NBT.Tags.TagCompound).Contains("stwid"))
		{
			stunnerWaveInitialDelay = (int)tag["stwid"];
		}
		if((tag as NBT.Tags.TagCompound).Contains("stwd"))
		{
			stunnerWaveDelay = (int)tag["stwd"];
		}

		// The tag is kept for ReadDataLate, which clears it once it is no longer needed.
		lateData = tag;
	}
	// NOTE: initialize references to attached objects here
	public override void ReadDataLate()
	{
		base.ReadDataLate();

		// NOTE: MUST BE LAST IN ReadDataLate!!!!!!!!!
		lateData = null;

		// This self-assignment runs the enemy setter, so the loaded side repaints the top sprite.
		enemy = enemy;
	}

	public override NBT.Tags.TagCompound WriteData()
	{
		NBT.Tags.TagCompound tag = base.WriteData();

		tag.Add("stwc", new NBT.Tags.TagInt(stunnerWaveCount));
		tag.Add("stwid", new NBT.Tags.TagInt(stunnerWaveInitialDelay));
		tag.Add("stwd", new NBT.Tags.TagInt(stunnerWaveDelay));
		// fswr is written only when the flag is true. ReadData leaves the flag at its default
		// false when the key is absent, so both states load back correctly.
		if( fireStunnerWhenReady )
			tag.Add("fswr", new NBT.Tags.TagByte(fireStunnerWhenReady == true ? (byte)1 : (byte)0));

			return tag;
	}
}
