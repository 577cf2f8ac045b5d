using UnityEngine;
using System;
using System.Collections.Generic;
#if !NETFX_CORE
using Debug = UnityEngine.Debug;
#endif

public class TiconParticleBurst : UnitManager {

    #region Attributes

    [NonSerialized] public int burstAmt = 800;

    [NonSerialized] public Particle.ParticleType particleType = Particle.ParticleType.SQUARE;

    [NonSerialized] public float terminationDistance = 0;

    [NonSerialized] public int terminationTime = 3600;

    [NonSerialized] public float maxParticleSpeed = 0.75f;

    [NonSerialized] public int targetProbability = 0;
    [NonSerialized] public int emitterTargetProbability = 0;
    [NonSerialized] public int shipTargetProbability = 0;
    [NonSerialized] public bool destroyAtEdge = false;

    [NonSerialized] public float createPlasmaProbability = 0;

    public tk2dSprite cover;

    [NonSerialized] public bool latheDestroys = false;

    [NonSerialized] public bool latheFlips = true;

    private float lastRate = -1;
    #endregion

    #region Properties

    public override bool enemy {
        set {
            base.enemy = value;
            SetColor();
        }
        get { return base.enemy; }
    }

    public override bool visible {
        set {
            base.visible = value;
        }
        get { return base.visible; }
    }

    #endregion

    #region Methods

    void SetColor() {
        if (enemy) {
            cover.color = new Color(1.0f, 0.2f, 0.2f);
            cover.gameObject.SetActive(true);
        } else {
            cover.gameObject.SetActive(false);
        }
    }
        
    public override void Awake() {
        base.Awake();
        this.isBuilding = false;
        this.latheCanTarget = false;
        this.isGoal = false;
        this.createFootprint = true;

        this.packReceiver = new UnitPackReceiver(this);
        packReceiver.energyStorePackRequestRate = 15;

        GameSpace.instance.ticonParticleBursts.Add(this);
    }

    public override void Start() {
        base.Start();
    }

    public override void Update() {
        base.Update();
    }

    public override void GameUpdate() {
        base.GameUpdate();

        if (packReceiver != null) {
            packReceiver.RequestPack();
        }

        if (energyStore >= MAX_ENERGY) {
            Fire();
        }
    }

    public void Fire() {
        if (burstAmt > 4000) burstAmt = 4000;
        float startX = transform.position.x;
        float startY = transform.position.y;
        for (int i = 0; i < burstAmt; i++) {
            Particle p = Particles.instance.CreateParticle(
                startX + GameSpace.instance.RandFloat() * 2 - 1,
                startY + GameSpace.instance.RandFloat() * 2 - 1,
                Vector3.zero,
                particleType,
                enemy,
                this,
                false
            );

            if (p != null) {
                SetParticleAttributes(p);
                p.FindTargetObject((float) targetProbability / 100, (float) shipTargetProbability / 100, (float) emitterTargetProbability / 100);
            }
        }
        DestroyUnit();
    }

    void SetParticleAttributes(Particle p) {
        p.destroyAtEdge = destroyAtEdge;
        if (enemy) {
            p.plasma = 20;
        }
        p.terminationDistance = terminationDistance;
        p.terminationTime = terminationTime;
        p.MAX_DELTA = maxParticleSpeed;
        p.returnWhenOwnerRecalls = true;
        p.destroyOnContact = true;

		p.createPlasmaProbability = createPlasmaProbability;
        // Default particle health.
        if      (p.particleType == Particle.ParticleType.TRIANGLE) { p.health = GameSpace.instance.particle1Health; }
        else if (p.particleType == Particle.ParticleType.SQUARE)   { p.health = GameSpace.instance.particle2Health; }
        else                                                       { p.health = GameSpace.instance.particle0Health; }
    }

    public override bool Damage(float amt) {
        if (latheDestroys) {
            destroyOnZeroHealth = true;
            bool d = base.Damage(amt);
            // Add Event
            if (d) {
                if (enemy) {
                    GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "ENEMY DERELICT DESTROYED", transform.position);
                } else {
                    GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.BAD, "DERELICT STRUCTURE DESTROYED", transform.position);
                }
            }
            return d;
        } else if (latheFlips) {
            destroyOnZeroHealth = false;
            bool d = base.Damage(amt);
            if (d) {
                enemy = !enemy;
                health = maxHealth;
            }
            return false;
        } else {
            return false;
        }
    }

    public override void DestroyUnit(bool editMode = false) {
        if (!dead) {
            GameSpace.instance.ticonParticleBursts.Remove(this);
            base.DestroyUnit(editMode);
            if (!editMode) {
                GameObject.Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(transform.position.x, transform.position.y, -10), Quaternion.identity);
                AudioController.Play ("GiantExplosion");
                if (!latheDestroys) {
                    if (enemy) {
                        GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "ENEMY DERELICT ACTIVATED", transform.position);
                    } else {
                        GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.BAD, "DERELICT STRUCTURE ACTIVATED", transform.position);
                    }
                }
            }
        }
    }

    public override UnitManager CreateClonedUnit(int cellX, int cellY) {
        return GameSpace.instance.gameControls.CreateTiconParticleBurst(cellX, cellY);
    }

    public override void CloneUnitSettings(UnitManager um) {
        base.CloneUnitSettings(um);
        TiconParticleBurst tpb = um as TiconParticleBurst;
        tpb.burstAmt = burstAmt;
        tpb.particleType = particleType;
        tpb.terminationDistance = terminationDistance;
        tpb.terminationTime = terminationTime;
        tpb.maxParticleSpeed = maxParticleSpeed;

        tpb.targetProbability = targetProbability;
        tpb.emitterTargetProbability = emitterTargetProbability;
        tpb.shipTargetProbability = shipTargetProbability;
        tpb.destroyAtEdge = destroyAtEdge;
        tpb.createPlasmaProbability = createPlasmaProbability;
        tpb.latheDestroys = latheDestroys;
        tpb.latheFlips = latheFlips;
    }

    public override string GetDataName() {
        return "TiconParticleBurst";
    }

    public override void ReadData(NBT.Tags.Tag tag) {
        base.ReadData(tag);
        if ((tag as NBT.Tags.TagCompound).Contains("bua")) burstAmt = (int) tag["bua"];
        if ((tag as NBT.Tags.TagCompound).Contains("pat")) particleType = (Particle.ParticleType)(int) tag["pat"];
        if ((tag as NBT.Tags.TagCompound).Contains("td"))  terminationDistance = (float) tag["td"];
        if ((tag as NBT.Tags.TagCompound).Contains("tt"))  terminationTime = (int) tag["tt"];
        if ((tag as NBT.Tags.TagCompound).Contains("mps")) maxParticleSpeed = (float) tag["mps"];

        if ((tag as NBT.Tags.TagCompound).Contains("tp")) targetProbability = (int) tag["tp"];
        if ((tag as NBT.Tags.TagCompound).Contains("etp")) emitterTargetProbability = (int) tag["etp"];
        if ((tag as NBT.Tags.TagCompound).Contains("Stp")) shipTargetProbability = (int) tag["Stp"];
        if ((tag as NBT.Tags.TagCompound).Contains("dae")) destroyAtEdge = (((byte) tag["dae"]) == 0 ? false : true);
        if ((tag as NBT.Tags.TagCompound).Contains("cPp")) createPlasmaProbability = (float) tag["cPp"];
        if ((tag as NBT.Tags.TagCompound).Contains("tpb_d")) latheDestroys = (((byte) tag["tpb_d"]) == 0 ? false : true);
        if ((tag as NBT.Tags.TagCompound).Contains("tpb_p")) latheFlips = (((byte) tag["tpb_p"]) == 0 ? false : true);

        this.createFootprint = true;

        lateData = tag;
    }
    public override void ReadDataLate() {
        base.ReadDataLate();

        lateData = null;

        enemy = enemy;
    }
    public override NBT.Tags.TagCompound WriteData() {
        NBT.Tags.TagCompound tag = base.WriteData();
        tag.Add("bua", new NBT.Tags.TagInt(burstAmt));
        tag.Add("pat", new NBT.Tags.TagInt((int) particleType));
        tag.Add("td", new NBT.Tags.TagFloat(terminationDistance));
        tag.Add("tt", new NBT.Tags.TagInt(terminationTime));
        tag.Add("mps", new NBT.Tags.TagFloat(maxParticleSpeed));

        tag.Add("tp", new NBT.Tags.TagInt(targetProbability));
        tag.Add("etp", new NBT.Tags.TagInt(emitterTargetProbability));
        tag.Add("Stp", new NBT.Tags.TagInt(shipTargetProbability));
        tag.Add("dae", new NBT.Tags.TagByte(destroyAtEdge ? (byte)1 : (byte)0));
        tag.Add("cPp", new NBT.Tags.TagFloat(createPlasmaProbability));

        tag["tpb_d"] = new NBT.Tags.TagByte(latheDestroys ? (byte)1 : (byte)0);
        tag["tpb_p"] = new NBT.Tags.TagByte(latheFlips ? (byte)1 : (byte)0);

        return tag;
    }
    #endregion
}
