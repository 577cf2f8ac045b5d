/*
 * Homing projectile that picks a random unit of the opposing team, flies straight at it at
 * MOVE_SPEED per game tick, and stuns it on arrival for a time scaled by its own remaining health.
 * It joins GameSpace.stunners in Awake and leaves the list in DestroyUnit. Each tick it also
 * resizes itself from age and health and redraws a ring of lightning bolts. The target is held as
 * an object because it may be a command module or a unit, and it is saved by UID under ut or mt.
 */
using UnityEngine;
using System.Collections.Generic;
using NBT.Tags;

public class Stunner : UnitManager {

	private const float MOVE_SPEED = 1.0f;
    private const int SCALE_TIME = 30;

	public Lightning effectLightning;


    /// <summary>
    /// Stun length at full health. HitTarget scales it by health/maxHealth, so half health gives
    /// 225.
    /// </summary>
    private int STUN_AMOUNT = 450; // default


    /// <summary>
    /// Set by HitTarget, so a stunner that reached its target is removed without the explosion and
    /// destroyed sound.
    /// </summary>
    private bool suppressDestroyedEffects = false;
	private float lightningAngleOffset = 0;

    [System.NonSerialized]
    public object target = null;


	public override bool enemy 
    {
		get { return base.enemy; }
		set { 
            base.enemy = value;
		    GetComponent<tk2dSprite>().color = (enemy ?
                                            new Color(1,0.5f,0.5f)
                                            : new Color(0.13f,0.13f,0.8f));
    	}
    }
	
    /// <summary>
    /// Awake runs inside Instantiate, so the stunner is already in GameSpace.stunners, with enemy
    /// false, when target is assigned.
    /// </summary>
    public static Stunner CreateStunner(Vector3 startLocation, object target)
    {
        GameObject go = (GameObject) Instantiate(GameSpace.instance.stunnerPrefab, startLocation, Quaternion.identity);
        Stunner s = go.GetComponent<Stunner>();
        s.target = target;


        AudioController.Play("StunnerLaunch");

        return s;
    }


    public override void Awake()
    {
        base.Awake();

        GameSpace.instance.stunners.Add(this);
        isBuilding = false;
        // Zero scale lets UpdateScale grow the stunner in over SCALE_TIME ticks.
        transform.localScale = new Vector3(0f, 0f, 1f);
        enemy = false;
        hasDragFields = true;
    }

    // Use this for initialization
    public override void Start()
    {
        base.Start();
        enemy = enemy; // trigger setting enemy color
    }
    
    private void UpdateScale()
    {
        // Size is an age ramp times a health factor running from 0.4 to 1. At tick 15 with half
        // health, baseScale 0.5 and scaleAdj 0.7 give 0.35. After 30 ticks at full health it is 1.
        float scaleAdj = 0.4f + (0.6f * (health / maxHealth));

        if (updateCount <= SCALE_TIME)
        {
            float baseScale = updateCount / (float)SCALE_TIME;
            transform.localScale = new Vector3(baseScale * scaleAdj, baseScale * scaleAdj, 1);
        }
        else
        {
            transform.localScale = new Vector3(scaleAdj, scaleAdj, 1);
        }
    }

	// in game space
	public override void GameUpdate()
    {
        base.GameUpdate();

        UpdateScale();


        // target Management
        if(target != null)
        {
            // Dropping a dead target sends the code below straight to FindTarget in the same tick.
            if (target is CommandModule && (target as CommandModule).dead == true)
            {
                target = null;
            }
            if (target is UnitManager && (target as UnitManager).dead == true)
            {
                target = null;
            }
        }

        // seek or find again (multiple reasons here but whatever)
        if (target != null)
        {
            Vector3 tpos;
            if (target is CommandModule)
            {
                tpos = (target as CommandModule).transform.position;
            }
            else if (target is UnitManager)
            {
                tpos = (target as UnitManager).transform.position;
            }
            else           
                tpos = transform.position; // default (error) - no motion
            

            // Comparing squared distance with MOVE_SPEED squared avoids a square root. Within one
            // step the stunner hits, otherwise it moves one step along the angle to the target. A
            // target of neither known type gives tpos equal to its own position, and that counts
            // as a hit.
            float tdx = tpos.x - transform.position.x;
            float tdy = tpos.y - transform.position.y;
            float tdistSq = (tdx * tdx) + (tdy * tdy);

            float angle = Mathf.Atan2(tdy, tdx);
            if(tdistSq <= (MOVE_SPEED*MOVE_SPEED))
            {
                HitTarget();
            }
            else
            {
                float tDelX = Mathf.Cos(angle);
                float tDelY = Mathf.Sin(angle);
                transform.position = new Vector3(transform.position.x + (tDelX * MOVE_SPEED), transform.position.y + (tDelY * MOVE_SPEED), transform.position.z);
            }
        }
        else
        {
            // FindTarget receives the team to attack, the opposite of this stunner's. When it
            // returns null the stunner stays put and searches again next tick.
            target = FindTarget(!enemy);
        }
        
        effectLightning.ClearBolts();
        effectLightning.DISPLACEMENT = 6f;
        effectLightning.LINEWIDTH = 0.25f;

        // Twelve bolts spaced 30 degrees apart run from the centre to a radius of 18 times the
        // current scale, each multiplied by RandFloat. The whole ring turns 0.05 radians per tick.
        float lR = 18*transform.localScale.x;

        for (int i = 0; i < 12; ++i)
        {
            float lAngle = lightningAngleOffset + (Mathf.PI * 2 * (i / 12f));
            effectLightning.DrawBolt(0, 0, Mathf.Cos(lAngle) * lR * GameSpace.instance.RandFloat(), Mathf.Sin(lAngle) * lR * GameSpace.instance.RandFloat());
        }
        lightningAngleOffset -= 0.05f;
    }

    public static object FindTarget(bool enemy)
    {
        List<object> potentialTargets = new List<object>();

        foreach (CommandModule cm in GameSpace.instance.commandModules)
        {
            if (cm.enemy == enemy)
            {
                if (cm.builtAmt > 0 || !cm.isBuilding)  // cm is at least built or not in the building process (allows stunning a CM that has been disabled by the stunner)
                {
                    potentialTargets.Add(cm);
                }
            }
        }

        foreach (EnergyMine em in GameSpace.instance.energyMines)
        {
            if (em.enemy == enemy)
            {
                potentialTargets.Add(em);
            }
        }

        foreach (LandEnergyMine lem in GameSpace.instance.landEnergyMines)
        {
            if (lem.enemy == enemy)
            {
                potentialTargets.Add(lem);
            }
        }


        foreach (Doppel d in GameSpace.instance.doppels)
        {
            if (d.enemy == enemy)
            {
                potentialTargets.Add(d);
            }
        }

        
        if (potentialTargets.Count == 0)
            return null;


        // GameSpace's Rand, taken modulo the candidate count, picks one entry. Candidates are the
        // command modules, energy mines, land energy mines and doppels of the requested team, with
        // command modules added only when the condition above holds.
        int index = GameSpace.instance.Rand() % potentialTargets.Count;

        return (object) potentialTargets[index];
    }

    private void HitTarget()
    {

        if (target != null)
        {
            if (target is CommandModule && (target as CommandModule).dead == false)
            {
                (target as CommandModule).Stun((int)((health/maxHealth) * STUN_AMOUNT));
            }
            if (target is UnitManager && (target as UnitManager).dead == false)
            {
                (target as UnitManager).Stun((int)((health / maxHealth) * STUN_AMOUNT));
            }
        }

        AudioController.Play("StunnerHit");

        // The stunner is destroyed by its own hit, and in play the mission stats still count it as
        // destroyed.
        suppressDestroyedEffects = true;
        DestroyUnit(false);

    }
    
    public override void DestroyUnit(bool editMode = false)
    {                
        if(editMode == false)
        {
	        if(!suppressDestroyedEffects)
	        {
                GameObject.Instantiate(GameSpace.instance.mediumExplosionPrefab, new Vector3(transform.position.x, transform.position.y, -10), Quaternion.identity);
                AudioController.Play("StunnerDestroyed");
            }

            GameSpace.instance.missionStats.StunnerDestroyed(enemy);
        }

		base.DestroyUnit(editMode);
        GameSpace.instance.stunners.Remove(this);
    }

    public override string GetDataName()
    {
        return "Stunner";
    }

    public override void ReadData(NBT.Tags.Tag tag)
    {
        base.ReadData(tag);

        lateData = tag;
        
        // Applying scale straight away replaces the zero scale that Awake gave the restored
        // stunner.
        UpdateScale();
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();

        // If both keys were present, mt would win. WriteData writes at most one of them.
        if ((lateData as TagCompound).Contains("ut"))
        {
            target = UnitManager.GetUnitByUID((int)lateData["ut"]);
        }
        if ((lateData as TagCompound).Contains("mt"))
        {
            target = Module.GetModuleByUID((int)lateData["mt"]);
        }
        
        lateData = null;
    }

    public override NBT.Tags.TagCompound WriteData()
    {
        TagCompound tag = base.WriteData();

        if(target != null)
        {
            // UnitManager is tested first, so ut is used whenever the target is a UnitManager.
            if(target is UnitManager)
            {
                tag["ut"] = new TagInt((target as UnitManager).UID);
            }
            else if(target is CommandModule)
            {
                tag["mt"] = new TagInt((target as CommandModule).UID);
            }
        }

        return tag;
    }
}
