/*
 * A straight-flying shot that travels toward a grid cell and clears it. Init fixes the target
 * cell's centre, registers the shot as a target with Land or with one side's structure grid, and
 * sets its velocity. GameUpdate then moves it a fixed step per update and fades its light. When it
 * reaches a cell with an opposing covered level, or an opposing structure value above 1000, it
 * damages that cell, unregisters itself and takes damage. After 300 updates it unregisters and is
 * destroyed. Light fade, velocity and target position are saved.
 */
using UnityEngine;
using NBT.Tags;

public class LandShot : UnitManager
{
    public const float moveSpeed = 2f;
    private const int maxAge = 300;
    private const float detonateDistance = 2f;

    private const float LIGHT_FADE_TIME = 1f * 60f;

    private Vector3 velocity;
    private Vector2 targetPos;
    public Light pointLight;
    [System.NonSerialized]
    public bool fromFighter = false;

    private float lightFade = LIGHT_FADE_TIME;

    private float MAX_LIGHT_RANGE = 10;

    public override void Start()
    {
        base.Start();
        if (GameSettings.pointLights)
            pointLight.gameObject.SetActive(true);

        if (enemy)
        {
            GetComponent<tk2dSprite>().color = new Color(1f, 0.5f, 0.5f);
        }
        else
        {
            GetComponent<tk2dSprite>().color = new Color(0.5f, 0.5f, 1f);
        }
    }

    /// <summary>
    /// Must run before the first GameUpdate, because velocity and targetPos are only set here.
    /// Returns the unnormalized vector from the current position to the target centre. Example: for
    /// cell (3,4) the target is (3*GRID_SIZE+GRID_SIZEHALF, 4*GRID_SIZE+GRID_SIZEHALF), the middle
    /// of that cell.
    /// </summary>
    public Vector2 Init(int targetCellX, int targetCellY, bool targetStruc)
    {
        selectable = false;
        targetPos = new Vector2((float)(targetCellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF), (float)(targetCellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF));
        if (targetStruc == false)
            Land.instance.AddTargetToLand(this, targetCellX, targetCellY);
        else
        {
            // Enemy shots register against the blue structure grid and friendly shots against the
            // red one. This matches the grid that GameUpdate damages for each side.
            if (enemy)
                GameSpace.instance.blueStruc.AddTargetToStruc(this, targetCellX, targetCellY);
            else
                GameSpace.instance.redStruc.AddTargetToStruc(this, targetCellX, targetCellY);
        }

        Vector2 ang = targetPos - new Vector2(transform.position.x, transform.position.y);
        velocity = (Vector3)(ang.normalized * moveSpeed);
        float a = Mathf.Atan2(ang.y, ang.x);
        transform.eulerAngles = new Vector3(0, 0, a * Mathf.Rad2Deg);
        isBuilding = false;
        return ang;
    }

    private void RemoveTarget()
    {
        // The shot does not record which registry it joined, so it is removed from Land and from
        // both structure grids. The cell is recovered from targetPos by integer division.
        Land.instance.RemoveTargetFromLand(this, (int)(targetPos.x / GameSpace.GRID_SIZE), (int)(targetPos.y / GameSpace.GRID_SIZE));
        GameSpace.instance.redStruc.RemoveTargetFromStruc(this, (int)(targetPos.x / GameSpace.GRID_SIZE), (int)(targetPos.y / GameSpace.GRID_SIZE));
        GameSpace.instance.blueStruc.RemoveTargetFromStruc(this, (int)(targetPos.x / GameSpace.GRID_SIZE), (int)(targetPos.y / GameSpace.GRID_SIZE));
    }

    public override void GameUpdate()
    {
        base.GameUpdate();
        if (updateCount >= maxAge)
        {
            RemoveTarget();
            DestroyUnit();
            return;
        }
        if (pointLight.gameObject.activeSelf)
        {
            // Range shrinks linearly from 10 toward 7.5 as lightFade counts down from 60. Halfway,
            // at 30, it is 7.5 + 0.25*(10*30/60) = 8.75. At zero the light is switched off.
            pointLight.range = MAX_LIGHT_RANGE * 0.75f + 0.25f * (MAX_LIGHT_RANGE * lightFade / LIGHT_FADE_TIME);
            lightFade--;
            if (lightFade <= 0)
            {
                lightFade = 0;
                pointLight.gameObject.SetActive(false);
            }
        }

        transform.position += velocity;

        int cellX = (int)(transform.position.x) / GameSpace.GRID_SIZE;
        int cellY = (int)(transform.position.y) / GameSpace.GRID_SIZE;
        int level = Land.instance.GetCovered(cellX, cellY);
        // Enemy shots react to negative levels and friendly shots to positive ones. The hit cell
        // is reset to 0 before the shot is damaged.
        if ((enemy == true && level < 0) || (enemy == false && level > 0))
        {
            Land.instance.SetCovered(cellX, cellY, 0);
            if (GameSettings.smallExplosions)
            {
                GameSpace.instance.TKlandExplosionObjectPool.GetObject(transform.position);
            }
            RemoveTarget();
            Damage(1f);
        }
        else
        {
            int barrier;
            if (enemy)
                barrier = GameSpace.instance.blueStruc.GetStruc(cellX, cellY);
            else
                barrier = GameSpace.instance.redStruc.GetStruc(cellX, cellY);
            // Only a structure value above 1000 stops the shot. Lower values let it pass through
            // the cell.
            if (barrier > 1000)
            {
                if (enemy)
                    GameSpace.instance.blueStruc.DamageStruc(cellX, cellY, 1f);
                else
                    GameSpace.instance.redStruc.DamageStruc(cellX, cellY, 1f);
                if (GameSettings.smallExplosions)
                {
                    GameSpace.instance.TKlandExplosionObjectPool.GetObject(transform.position);
                }
                RemoveTarget();
                Damage(1f);
            }
        }
    }

    public override string GetDataName()
    {
        return "LandShot";
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);
        lightFade = (float)tag["L"];
        velocity = (Vector3)tag["V"];
        targetPos = (Vector2)tag["TP"];
        // The tag is kept until ReadDataLate, which clears it after the base late pass.
        lateData = tag;
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();
        lateData = null;
    }

    public override TagCompound WriteData()
    {
        TagCompound tc = base.WriteData();
        tc.Add("L", new TagFloat(lightFade));
        tc.Add("V", new TagVector3(velocity));
        tc.Add("TP", new TagVector2(targetPos));
        return tc;
    }
}
