/*
 * A stationary spawner, enemy by default, that spreads infection onto the land at its own cell at
 * an adjustable rate. Each GameUpdate adds rate to an accumulator, calls Land.InfectLand once per
 * 30 accumulated, and spins its two arm sprites in opposite directions. A floating UI text shows
 * the rate and follows the unit in Update. The enemy, visible and latheCanTarget setters keep
 * colours, arm renderers and the no-target marker in step with those flags. Rate and accumulator
 * are saved, and ReadDataLate reapplies the colouring after loading.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Rendering;
using NBT.Tags;


public class MireSpawner : UnitManager
{
    public GameObject top;
    public GameObject arms1, arms2;
    public GameObject latheNoTargetGO;

    private float accumulated = 0;

    [NonSerialized]
    public float rate = 4f;
    /// <summary>
    /// Starts at -1 so the first GameUpdate refreshes the text for any non-negative rate.
    /// </summary>
    private float lastRate = -1f;

    private Text inGameText;

    public override bool enemy
    {
        get { return base.enemy; }

        set
        {
            base.enemy = value;
            SetColor();
        }
    }
    public override bool visible
    {
        get { return base.visible; }

        set
        {
            base.visible = value;
            arms1.GetComponent<Renderer>().enabled = value;
            arms2.GetComponent<Renderer>().enabled = value;
        }
    }

    private void SetColor()
    {
        tk2dSprite baseS = GetComponent<tk2dSprite>();
        tk2dSprite arms1S = arms1.GetComponent<tk2dSprite>();
        tk2dSprite arms2S = arms2.GetComponent<tk2dSprite>();

        Color color;
        if (enemy)
            color = new Color(1f, 0.2f, 0.2f);
        else
            color = new Color(0.5f, 0.5f, 1);

        baseS.color = color;
        arms1S.color = color;
        arms2S.color = color;
    }


    public override bool latheCanTarget
    {
        get { return base.latheCanTarget; }
        set
        {
            base.latheCanTarget = value;
            if (latheCanTarget)
                latheNoTargetGO.SetActive(false);
            else
                latheNoTargetGO.SetActive(true);
        }
    }
    public override void Awake()
    {
        base.Awake();
        isBuilding = false;
        latheCanTarget = true;

        // Goes through the setter, so the enemy colour is applied on creation.
        enemy = true;

        isGoal = true;
    }

    public override void Start()
    {
        base.Start();
        // The rate is truncated, not rounded, to two decimals: 4.567 becomes (int)456.7 = 456,
        // then 4.56.
        SetInGameText((int)(rate * 100) / 100f + "");
    }

    public override void Update()
    {
        base.Update();

        if (inGameText != null)
        {
            if (visible)
                inGameText.rectTransform.localPosition = this.transform.position + new Vector3(0, 10, 0);
            else
                inGameText.rectTransform.localPosition = new Vector3(-99999, 0, 0);
        }
    }

    public override void GameUpdate()
    {
        base.GameUpdate();

        if (rate != lastRate)
        {
            SetInGameText((int)(rate * 100) / 100f + "");
            lastRate = rate;
        }

        accumulated += rate;

        // Leftovers carry across updates. With rate 4, accumulated reaches 32 after 8 updates,
        // infects once and keeps 2. A rate of 60 or more infects at least twice in every update.
        while (accumulated >= 30)
        {
            Land.instance.InfectLand(gameSpaceX, gameSpaceY, enemy);
            accumulated -= 30;
        }

        arms1.transform.Rotate(0, 0, 2f);
        arms2.transform.Rotate(0, 0, -2f);
    }

    private void SetInGameText(string val)
    {
        if (inGameText == null)
        {
            // Created on first use and parented to the shared in-game canvas. DestroyUnit destroys
            // it together with the unit.
            inGameText = Instantiate<Text>(GameSpace.instance.inGameTextPrefab);
            inGameText.transform.SetParent(GameSpace.instance.inGameCanvas.transform);
            inGameText.text = string.Empty;
            inGameText.color = Color.white;
        }
        inGameText.text = val;
    }

    public override void DestroyUnit(bool editMode = false)
    {
        if (dead)
            return;

        base.DestroyUnit(editMode);

        if (inGameText != null)
            Destroy(inGameText.gameObject);

        // Edit-mode removal skips the explosion, sound and event message.
        if (!editMode)
        {
            Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(transform.position.x, transform.position.y, -10), Quaternion.identity);
            AudioController.Play("GiantExplosion");
            if (enemy)
                GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "ENEMY MIRE SPAWNER DESTROYED", transform.position);
            else
                GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.BAD, "MIRE SPAWNER DESTROYED", transform.position);
        }
    }

    public override UnitManager CreateClonedUnit(int cellX, int cellY)
    {
        return GameSpace.instance.gameControls.CreateMireSpawner(cellX, cellY);
    }

    public override void CloneUnitSettings(UnitManager um)
    {
        base.CloneUnitSettings(um);
        MireSpawner sm = um as MireSpawner;

        sm.rate = rate;
    }

    public override string GetDataName()
    {
        return "MireSpawner";
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);
        rate = (float)tag["mSR"];
        accumulated = (float)tag["mSA"];
        lateData = tag;
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();

        lateData = null;

        // Self-assignment runs the setter, which reapplies the colour for the loaded side.
        enemy = enemy;
    }

    public override TagCompound WriteData()
    {
        TagCompound tc = base.WriteData();

        tc["mSR"] = new TagFloat(rate);
        tc["mSA"] = new TagFloat(accumulated);

        return tc;
    }
}
