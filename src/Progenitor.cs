/*
 * Runs a stationary goal unit that anchors a side. Destroying an enemy one outside edit mode also
 * destroys every other live goal enemy and every live enemy energy mine. Destroying a player one
 * calls MissionComplete with false. The enemy setter colors the sprite and point light by side,
 * and each update the light is shown or hidden to match the point-light setting. IsAnyBodyNearby
 * reports whether an opposing command module lies within the recall range, measured in grid cells.
 */
using NBT;
using NBT.Tags;
using UnityEngine;

public class Progenitor : UnitManager
{
    int recallRange = 25;

    public Light light;

    /// <summary>
    /// Every side change recolors the unit, so light must be assigned before the first set, which
    /// happens in Awake.
    /// </summary>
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

    public override void Awake()
    {
        maxHealth = 5f;
        energyBarY = -18;
        healthBarY = -20;
        base.Awake();

        moveable = false;

        GameSpace.instance.progenitors.Add(this);

        latheCanTarget = true;
        // New progenitors start on the enemy side.
        enemy = true;
        isGoal = true;
    }

    public override void Start()
    {
        base.Start();

        isBuilding = false;

        SetColor();

        if (enemy)
        {
            isGoal = true;
        }
    }

    void SetColor()
    {
        if (enemy)
        {
            GetComponent<tk2dSprite>().color = new Color(1, 0.5f, 0.5f);
            light.color = new Color(1, 0.5f, 0.5f);
        }
        else
        {
            GetComponent<tk2dSprite>().color = new Color(0.4f, 0.4f, 1f);
            light.color = new Color(0.3f, 0.3f, 1f);
        }
    }

    public override void GameUpdate()
    {
        base.GameUpdate();

        if (GameSettings.pointLights && !light.gameObject.activeSelf)
        {
            light.gameObject.SetActive(true);
        }
        else if (!GameSettings.pointLights && light.gameObject.activeSelf)
        {
            light.gameObject.SetActive(false);
        }
    }

    public bool IsAnyBodyNearby()
    {
        // Compares squared distances in cells, so 25 becomes 625. A module 15 cells across and 20
        // up gives 225 + 400 = 625 and counts as nearby.
        int range = recallRange * recallRange;

        foreach (CommandModule cm in GameSpace.instance.commandModules)
        {
            // Only modules on the other side count.
            if (cm.enemy != enemy)
            {
                float x = cm.cellX - gameSpaceX;
                float y = cm.cellY - gameSpaceY;

                float dist = x * x + y * y;

                if (dist <= range)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public override void DestroyUnit(bool editMode = false)
    {
        base.DestroyUnit(editMode);
        GameSpace.instance.progenitors.Remove(this);

        if (!editMode)
        {
            if (enemy)
            {
                // Copies goalEnemies into an array first, so destroying units does not walk the
                // live collection. The progenitor itself and units already dead are skipped.
                object[] goalEnemies = new object[GameSpace.instance.goalEnemies.Count];
                GameSpace.instance.goalEnemies.CopyTo(goalEnemies);
                foreach (object obj in goalEnemies)
                {
                    if (obj == this)
                    {
                        continue;
                    }
                    else
                    {
                        if (obj is UnitManager)
                        {
                            if (!(obj as UnitManager).dead)
                            {
                                (obj as UnitManager).DestroyUnit(editMode);
                            }
                        }
                    }
                }

                // Takes the same kind of snapshot for energy mines; only live enemy mines are
                // destroyed.
                EnergyMine[] energyMines = new EnergyMine[GameSpace.instance.energyMines.Count];
                GameSpace.instance.energyMines.CopyTo(energyMines);
                foreach (EnergyMine em in energyMines)
                {
                    if (em.enemy && !em.dead)
                    {
                        em.DestroyUnit(editMode);
                    }
                }
            }
            else
            {
                GameSpace.instance.MissionComplete(false);
            }

            // Spawns five giant explosions, one on the unit and one 30 px away in each axis
            // direction, all at z -10.
            GameObject.Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(transform.position.x, transform.position.y, -10), Quaternion.identity);
            GameObject.Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(transform.position.x - 30, transform.position.y, -10), Quaternion.identity);
            GameObject.Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(transform.position.x + 30, transform.position.y, -10), Quaternion.identity);
            GameObject.Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(transform.position.x, transform.position.y - 30, -10), Quaternion.identity);
            GameObject.Instantiate(GameSpace.instance.giantExplosionPrefab, new Vector3(transform.position.x, transform.position.y + 30, -10), Quaternion.identity);
            AudioController.Play("GiantExplosion");

            if (enemy)
            {
                GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.GOOD, "ENEMY PROGENITOR DESTROYED", transform.position);
            }
            else
            {
                GameEventManager.instance.AddEventAtPixel(GameEventManager.EVENT_TYPE.BAD, "PROGENITOR DESTROYED", transform.position);
            }
        }
    }

    public override UnitManager CreateClonedUnit(int cellX, int cellY)
    {
        // Clones are built at the given cell through the game controls' progenitor factory.
        return GameSpace.instance.gameControls.CreateProgenitor(cellX, cellY);
    }

    public override void CloneUnitSettings(UnitManager um)
    {
        base.CloneUnitSettings(um);
        Progenitor ufp = um as Progenitor;
    }

    #region IO

    public override string GetDataName()
    {
        return "Progenitor";
    }

    public override void ReadData(NBT.Tags.Tag tag)
    {
        base.ReadData(tag);
        // Kept only until ReadDataLate clears it; no progenitor fields are saved beyond the base
        // data.
        lateData = tag;
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();
        lateData = null;
    }

    public override TagCompound WriteData()
    {
        NBT.Tags.TagCompound tagCompound = base.WriteData();

        return tagCompound;
    }

    #endregion
}
