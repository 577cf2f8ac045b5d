/*
 * Runs pooled emergent units that wander the grid, grow by merging with allies and fight opposing
 * particles. GetEmergent reuses a pooled instance or instantiates the prefab and sets side and
 * health. Init then registers the unit in the shared GameSpace lists and UID table and gives heads
 * a VirtualParticle that carries their combat health. Each update, non-heads fade while heads
 * move, bounce off edges and steer at cell centres; CheckCollision then damages enemies or merges
 * allies. DestroyEmergent unregisters the unit and pushes it back onto the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using NBT;
using NBT.Tags;

public class Emergent : UnitManager
{
    public bool head;
    public tk2dSprite mainSprite;
    public tk2dSprite topSprite;
    public GameObject cube;
    private float deltaX;
    private float deltaY;
    [System.NonSerialized]
    public VirtualParticle virtualPart;
    /// <summary>
    /// Set once the particle's health reaches 74.9% of the side's max; it is only reset by
    /// GetEmergent or by loaded data.
    /// </summary>
    bool mature;
    float spin;

	/// <summary>
	/// Initial scales for heads and other emergents; for heads, SetColor replaces this scale on
	/// every update once a VirtualParticle exists.
	/// </summary>
	float headScale = 1.7f;
	float normalScale = 1f;

    /// <summary>
    /// Per-update fade fraction for non-head emergents, also reused as the tolerance for detecting
    /// a cell centre.
    /// </summary>
    private const float FADE_RATE = 0.01f;
    /// <summary>
    /// Search distance in cells used by TurnToTarget along the row and column.
    /// </summary>
    private int RANGE = 20;

    private const bool poolable = true;

    public Emergent()
		: base()
	{
	}

	public static Emergent GetEmergent(Vector3 startPos, bool enemy, bool head)
	{
		Emergent returnEmergent = null;
		// Prefers a pooled instance; its dead flag is cleared before reuse.
		if (GameSpace.instance.emergentPoolStack.Count > 0)
		{
			returnEmergent = GameSpace.instance.emergentPoolStack.Pop();
            returnEmergent.dead = false;
		}
		else
		{
			GameObject newEmergentGO = (GameObject)GameObject.Instantiate(GameSpace.instance.emergentPrefab, startPos, Quaternion.identity);
			newEmergentGO.name = "Emergent";
			returnEmergent = newEmergentGO.GetComponent<Emergent>();
		}
        returnEmergent.enemy = enemy;
        returnEmergent.head = head;
		returnEmergent.transform.position = startPos;
        int max = enemy ? GameSpace.instance.maxRedEmergentHealth : GameSpace.instance.maxBlueEmergentHealth;
        int start = enemy ? GameSpace.instance.startRedEmergentHealth : GameSpace.instance.startBlueEmergentHealth;
        // Health starts at the smaller of the side's max and start values; for example max 100 and
        // start 40 gives 40.
        returnEmergent.maxHealth = (max < start ? max : start);
        returnEmergent.health = returnEmergent.maxHealth;
        returnEmergent.mature = false;
		returnEmergent.Init();
		return returnEmergent;
	}

    public void Init()
    {

        selectable = false;
        isBuilding = false;
        realisticMovement = false;
        // These registrations are undone by DestroyEmergent, so each Init must be paired with that
        // call before the instance is reused.
        GameSpace.instance.units.Add(this);
        if (enemy)
        {
            GameSpace.instance.redEmergents.Add(this);
        }
        else
        {
            GameSpace.instance.blueEmergents.Add(this);
        }




        // The UID entry is added only if missing, so an existing entry for the same UID is kept.
        if (!GameSpace.instance.unitUIDTable.ContainsKey(UID))
            GameSpace.instance.unitUIDTable[UID] = this;


        GetComponent<Renderer>().enabled = true;


        // Only heads get a VirtualParticle. A pooled instance lost its particle in
        // DestroyEmergent, so a new one is made, starting at maxHealth and reporting hits through
        // HitCallback.
        if (head && virtualPart == null)
        {
            virtualPart = new VirtualParticle();
            virtualPart.Init(Particles.instance, enemy, transform.position, HitCallback);
            virtualPart.holder = this;
            virtualPart.health = maxHealth;
        }
        SetColor();

		if (head)
		{
			transform.localScale = new Vector3(headScale,headScale,1);
			topSprite.gameObject.SetActive(false);
		}
		else
		{
			transform.localScale = new Vector3(normalScale,normalScale,1);
			topSprite.gameObject.SetActive(false);
		}

        Color c;
        if (enemy)
        {
            c = new Color(1, 0.5f, 0.3f, 1);
        }
        else
        {
            c = new Color(0.2f, 0.7f, 1f, 1);
        }
        // The main sprite is made fully transparent, so the visible colour comes from the cube's
        // vertex colours: orange-red for the enemy side, blue otherwise.
        mainSprite.color = new Color(1,1,1,0);
        Mesh mesh = cube.GetComponent<MeshFilter>().mesh;
        Color[] colors = new Color[mesh.vertices.Length];

        for (int i = 0; i < mesh.vertices.Length; i++)
            colors[i] = c;

        mesh.colors = colors;
    }

    /// <summary>
    /// Reports damage taken as the smaller of the hit and the unit's health. A particle already at
    /// or below zero health destroys the emergent as a non-merged loss; otherwise the hit is
    /// applied to the particle.
    /// </summary>
    public float HitCallback(VirtualParticle vp, float damageAmt)
    {
        float tookDamage = (damageAmt < health) ? damageAmt : health;
        if (vp.health <= 0)
        {
            DestroyEmergent(false);
        }
        else
        {
            vp.Damage(damageAmt);
        }
        return tookDamage;
    }

    /// <summary>
    /// Direction codes: 0 is +x, 1 is +y, 2 is -x, and 3 or any other value is -y, each at
    /// moveSpeed.
    /// </summary>
    private void SetDirectionFromInt(int r)
    {
        if (r == 0)
        {
            deltaX = moveSpeed;
            deltaY = 0;
        }
        else if (r == 1)
        {
            deltaX = 0;
            deltaY = moveSpeed;
        }
        else if (r == 2)
        {
            deltaX = -moveSpeed;
            deltaY = 0;
        }
        else
        {
            deltaX = 0;
            deltaY = -moveSpeed;
        }
    }

    /// <summary>
    /// Returns the one direction pointing away from the target cell along the axis with the larger
    /// distance; equal distances use the y axis.
    /// </summary>
    private int DirectionToAvoid(int targetCell)
    {
        int tX = targetCell % GameSpace.GRID_WIDTH;
        int tY = (int)(targetCell / GameSpace.GRID_WIDTH);

        float diffX = (tX - gameSpaceX);
        float diffY = (tY - gameSpaceY);


        if (Mathf.Abs(diffX) > Mathf.Abs(diffY))
        {
            if (diffX > 0)
                return 2;
            else
                return 0;
        }
        else
        {
            if (diffY > 0)
                return 3;
            else
                return 1;
        }

    }

    /// <summary>
    /// Decodes the cell index as x = cell % GRID_WIDTH and y = cell / GRID_WIDTH. For each axis it
    /// returns the direction pointing away from the target, or -1 when aligned on that axis. For
    /// example, target (10,5) seen from (4,5) gives dir1 2 and dir2 -1.
    /// </summary>
    private void DirectionsToAvoid(int targetCell, out int dir1, out int dir2)
    {
        int tX = targetCell % GameSpace.GRID_WIDTH;
        int tY = (int)(targetCell / GameSpace.GRID_WIDTH);

        float diffX = (tX - gameSpaceX);
        float diffY = (tY - gameSpaceY);

        if (diffX > 0)
        {
            dir1 = 2;
        }
        else if (diffX < 0)
        {
            dir1 = 0;
        }
        else
        {
            dir1 = -1;
        }

        if (diffY > 0)
        {
            dir2 = 3;
        }
        else if (diffY < 0)
        {
            dir2 = 1;
        }
        else
        {
            dir2 = -1;
        }


    }

    public void ChooseDirection()
    {

        int d1 = -1;
        int d2 = -1;
        // Only particle-bearing heads steer by a side target. Red uses its target cell, blue
        // prefers the manual rally point over its target cell, and negative cells mean no target.
        if (virtualPart != null)
        {
            if (enemy)
            {
                if (GameSpace.instance.redEmergentTargetCell >= 0)
					DirectionsToAvoid(GameSpace.instance.redEmergentTargetCell, out d1, out d2);
            }
            else if (!enemy)
            {
                if (GameSpace.instance.blueEmergentManualRallyPoint >= 0)
					DirectionsToAvoid(GameSpace.instance.blueEmergentManualRallyPoint, out d1, out d2);
				else if (GameSpace.instance.blueEmergentTargetCell >= 0)
					DirectionsToAvoid(GameSpace.instance.blueEmergentTargetCell, out d1, out d2);
            }
        }
        // Avoidance applies only when d1 is set; if the target is in the same column, d1 is -1 and
        // the pick is fully random.
        if (d1 < 0)
        {
            SetDirectionFromInt(GameSpace.instance.Rand() % 4);
        }
        else
        {
            int r = d1;
            // Draws random directions until one is neither avoided direction, giving up after 100
            // draws, so an avoided direction can remain. In the example above the result is 0, 1
            // or 3, never moving away.
            for (int i = 0; (r == d1 || r == d2) && i < 100; i++) //prevent endless loop
            {
                r = GameSpace.instance.Rand() % 4;
            }

            SetDirectionFromInt(r);
        }

        UpdateRotation();
    }

    public void SetDirection(float deltaX, float deltaY)
    {
        this.deltaX = deltaX;
        this.deltaY = deltaY;
        UpdateRotation();
    }



    /// <summary>
    /// Points the unit along its movement using atan2 of the deltas, and tumbles the cube a little
    /// on every call.
    /// </summary>
    public void UpdateRotation()
    {
        float rotationZ = (Mathf.Atan2(deltaY, deltaX));
        transform.eulerAngles = new Vector3(0, 0, rotationZ * Mathf.Rad2Deg);
        cube.transform.Rotate(3, 3, 0);
    }

    private bool TurnToTarget()
    {
        int nearestTarget = int.MaxValue;
        int targetX = -1;
        int targetY = -1;
        // Scans offsets from -RANGE to RANGE-1 along the row and column, skipping the unit's own
        // cell and off-grid cells. Ties in distance go to the first match, so a negative offset
        // beats its positive twin and the row beats the column; hits at -3 and +3 pick -3.
        for (int i = -RANGE; i < RANGE; i++)
        {

            if (i == 0)
                continue;

            int x = gameSpaceX + i;
            int y = gameSpaceY;
            if (x >= 0 && x < GameSpace.GRID_WIDTH && y >= 0 && y < GameSpace.GRID_HEIGHT)
                CheckForTarget(i, x, y, ref nearestTarget, ref targetX, ref targetY);

            x = gameSpaceX;
            y = gameSpaceY + i;
            if (x >= 0 && x < GameSpace.GRID_WIDTH && y >= 0 && y < GameSpace.GRID_HEIGHT)
                CheckForTarget(i, x, y, ref nearestTarget, ref targetX, ref targetY);

        }
        // A found target lies on the same row or column, so only one axis differs, and the unit
        // heads along that axis toward it.
        if(targetX != -1)
        {
            if(targetX > gameSpaceX)
            {
                SetDirectionFromInt(0);
            }
            else if(targetX < gameSpaceX)
            {
                SetDirectionFromInt(2);
            }
            else if(targetY > gameSpaceY)
            {
                SetDirectionFromInt(1);
            }
            else
            {
                SetDirectionFromInt(3);
            }
            return true;
        }

        return false;
    }

    private void CheckForTarget(int i, int cellX, int cellY, ref int nearestTarget,ref int targetX, ref int targetY)
    {
        // A cell counts if it holds any particle other than this one that is neither an ally
        // unable to merge (either side at max health) nor an ally inside its own side's command
        // module.
        List<ParticleBase> cell = Particles.instance.virtualParticleGrid[cellX + cellY * GameSpace.GRID_WIDTH];
        if(cell != null && cell.Count > 0)
        {
            bool visible = false;

            foreach (ParticleBase part in cell)
            {
                //don't count self
                if (part == virtualPart)
                    continue;
				int maxHealth = (enemy ? GameSpace.instance.maxRedEmergentHealth : GameSpace.instance.maxBlueEmergentHealth);
				//skip full-strength allies that cannot merge
				if (part.enemy == enemy && (this.virtualPart.health >= maxHealth || part.health >= maxHealth))
				{
					continue;
				}

                //dont check emergents inside of ships
                if (part is VirtualParticle && (part as VirtualParticle).commandModule != null && (part as VirtualParticle).commandModule.enemy == enemy)
                    continue;

                visible = true;
                break;

            }

            // Keeps only the closest visible cell by absolute offset.
            if (visible && Mathf.Abs(i) < nearestTarget)
            {
                targetX = cellX;
                targetY = cellY;
                nearestTarget = Mathf.Abs(i);
            }
        }
    }


    public override void GameUpdate()
    {
        base.GameUpdate();
        if (dead)
            return;
        SetColor();


        // Non-head emergents take FADE_RATE (1%) of maxHealth as damage each update.
        if(!head)
        {
            Damage(FADE_RATE * maxHealth);
        }
        else
        {
            // Velocity is reversed only when moving outward at an edge cell, so the unit bounces
            // off the grid borders.
            if (deltaX < 0 && gameSpaceX <= 0)
            {
                deltaX = -deltaX;
            }
            else if (deltaX > 0 && gameSpaceX >= GameSpace.GRID_WIDTH - 1)
            {
                deltaX = -deltaX;
            }

            if (deltaY < 0 && gameSpaceY <= 0)
            {
                deltaY = -deltaY;
            }
            else if (deltaY > 0 && gameSpaceY >= GameSpace.GRID_HEIGHT - 1)
            {
                deltaY = -deltaY;
            }
            UpdateRotation();
            transform.position = new Vector3(transform.position.x + deltaX, transform.position.y + deltaY, 0);


            // On entering a new cell, a trail is drawn at the centre of the cell just left, turned
            // to the current heading.
            if (gameSpaceX != lastGameSpaceX || gameSpaceY != lastGameSpaceY)
            {
                if (GameSettings.trails)
                {
                    GameSpace.instance.emergentTrails.CreateTrail(
                        new Vector3(lastGameSpaceX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF,
                            lastGameSpaceY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, 0),
                        transform.eulerAngles.z * Mathf.Deg2Rad,
                        80, enemy);
                }

            }


            if (virtualPart != null)
            {
                // Steering decisions happen only when both coordinates are within FADE_RATE past a
                // cell centre, which keeps turns on the grid.
                float r = transform.position.x - GameSpace.GRID_SIZEHALF;
                if (r % GameSpace.GRID_SIZE < FADE_RATE)
                {
                    r = transform.position.y - GameSpace.GRID_SIZEHALF;
                    if (r % GameSpace.GRID_SIZE < FADE_RATE)
                    {
                        if (!TurnToTarget())
                        {
                            // The chance to change course falls as health rises, from 0.8 when
                            // empty to 0.15 at full; health 50 of max 100 gives 0.8 - 0.325 =
                            // 0.475. A max below 1 is raised to 1 so the division stays valid.
                            int maxHealth = (enemy ? GameSpace.instance.maxRedEmergentHealth : GameSpace.instance.maxBlueEmergentHealth);
                            if (maxHealth < 1) maxHealth = 1;
                            float per = (float)(virtualPart.health) / (float)maxHealth;

                            if (per > 1) per = 1;
                            float chanceToChangeDirection = 0.8f - (0.65f * per);

                            if (GameSpace.instance.RandFloat() <= chanceToChangeDirection)
                            {
                                // Snaps to the exact cell centre before the new direction, so
                                // movement stays on grid lines.
                                transform.position = new Vector3(
                                    gameSpaceX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF,
                                    gameSpaceY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF,
                                    0);
                                ChooseDirection();
                            }
                        }
                    }

                }
            }

        }

        if (virtualPart != null)
        {
            // CheckCollision may destroy this emergent and clear virtualPart, hence the second
            // null check before maturity is updated.
            virtualPart.SetPosition(transform.position);
            CheckCollision();
            if (virtualPart != null)
            {
                int tmpMaxHealth = (enemy ? GameSpace.instance.maxRedEmergentHealth : GameSpace.instance.maxBlueEmergentHealth);
                if (tmpMaxHealth < 1) tmpMaxHealth = 1;
                if (virtualPart.health >= (tmpMaxHealth * 0.749f))
                {
                    mature = true;
                }
            }
        }
    }

    private void CheckCollision()
    {
        if (dead || virtualPart == null)
            return;
        int cellX = (int)(virtualPart.position.x / GameSpace.GRID_SIZE);
        int cellY = (int)(virtualPart.position.y / GameSpace.GRID_SIZE);

        // Uses the particle's own grid cell; the list is copied to an array because damage and
        // merges can change it during the loop.
        List<ParticleBase> cell = virtualPart.owner.virtualParticleGrid[cellX + cellY * GameSpace.GRID_WIDTH];

        if (cell != null && cell.Count > 0)
        {
            ParticleBase[] array = cell.ToArray();
            foreach (ParticleBase particle in array)
            {
                // Stops once this emergent has merged away or been destroyed.
                if (virtualPart == null)
                    return;
                if (!(particle is VirtualParticle))
                    continue;
                if ((particle as VirtualParticle).enemy != enemy)
                {
                    //ONLY ALLOW EMERGENTS TO HIT SHIPS LIKE THIS
                    if ((particle as VirtualParticle).commandModule != null)
                    {
                        (particle as VirtualParticle).HitByEmergent(this);
                        continue;
                    }

                    // Each side takes the other's health from before the exchange; 30 against 20
                    // means the other takes 30 damage and this one takes 20.
                    float particleHealth = (particle as VirtualParticle).health;
                    particle.Damage(virtualPart.health);
                    virtualPart.Damage(particleHealth);
                    continue;
                }
                if (particle != virtualPart && virtualPart != null)
                {
                    // Merges only with other emergents that are not inside their own side's
                    // command module, and only when neither is already at max health.
                    if (!((particle as VirtualParticle).holder is Emergent))
                        continue;

                    //Don't merge with emergent in regen box
                    if (((particle as VirtualParticle).commandModule != null && (particle as VirtualParticle).commandModule.enemy == enemy))
                        continue;

                    float particleHealth = (particle as VirtualParticle).health;
                    float myHealth = virtualPart.health;

					int maxHealth = (enemy ? GameSpace.instance.maxRedEmergentHealth : GameSpace.instance.maxBlueEmergentHealth);
					if (particleHealth >= maxHealth || myHealth >= maxHealth)
					{
						continue;
					}

					// The larger absorbs the smaller, capped at max. With max 100, this at 70 and
					// the other at 40, the sum of 110 exceeds 100, so the other is removed as
					// merged and this one gets 30 as negative damage. Equal health makes this one
					// the absorbed side.
					if (myHealth > particleHealth)
					{
						float merge = myHealth + particleHealth > maxHealth ? maxHealth - myHealth : particleHealth;
						((particle as VirtualParticle).holder as Emergent).DestroyEmergent(true);
						virtualPart.Damage(-merge);
					}
					else
					{
						float merge = particleHealth + myHealth > maxHealth ? maxHealth - particleHealth : myHealth;
						DestroyEmergent(true);
						particle.Damage(-merge);
					}
                }
            }
        }
    }


    private void SetColor()
    {
        if (virtualPart != null)
        {

            // Scale grows with particle health as 1 + health/25, capped at 3, so 25 gives 2 and 50
            // or more gives 3.
            float scaleVal = 1.0f + (virtualPart.health / 25.0f);
            if (scaleVal > 3)
            {
                scaleVal = 3;
            }
            gameObject.transform.localScale = new Vector3(scaleVal, scaleVal, 1);
        }
    }

    public override void DestroyUnit(bool editMode = false)
    {
        // Any destruction from outside counts as a loss, not a merge.
        DestroyEmergent(false);
    }

    /// <summary>
    /// A merged removal shows a different explosion and skips the sound and mission stats. Either
    /// way the unit is parked off-screen, hidden and reset, removed from the lists and UID table,
    /// and pushed onto the pool for GetEmergent.
    /// </summary>
    public void DestroyEmergent(bool merged)
    {
        if (virtualPart != null)
            virtualPart.DestroyVirtualParticle();
        virtualPart = null;
        if (!merged)
        {
            if (GameSettings.smallExplosions)
            {
                GameSpace.instance.TKexplosion2ObjectPool.GetObject(transform.position, false);
            }
            AudioController.Play("EmergentExplosion");
            
            GameSpace.instance.missionStats.EmergentDestroyed(enemy);
        }
        else
        {
            GameSpace.instance.TKexplosionObjectPool.GetObject(transform.position, false);
        }
        UndeployDragField();
        transform.position = new Vector3(-10000, 0, 0);
        GetComponent<Renderer>().enabled = false;
        updateCount = 0;
        lastPosition = new Vector3(-1, -1, -1);
        GameSpace.instance.units.Remove(this);
        if (enemy)
        {
            GameSpace.instance.redEmergents.Remove(this);
        }
        else
        {
            GameSpace.instance.blueEmergents.Remove(this);
        }

        if (GameSpace.instance.unitUIDTable.ContainsKey(UID))
            GameSpace.instance.unitUIDTable.Remove(UID);

        GameSpace.instance.emergentPoolStack.Push(this);
    }

    #region Serialize

    public override string GetDataName()
    {
        return "Emergent";
    }

    public override void ReadData(Tag tag)
    {
        base.ReadData(tag);
        // Units saved without EH load as heads; non-heads start with zero health.
        transform.rotation = (Quaternion)tag["R"];
        if ((tag as TagCompound).Contains("EH"))
        {
            head = ((byte)tag["EH"] != 0);
        }
        else
        {
            head = true;
        }
        if (!head)
        {
            health = 0;
        }
        deltaX = (float)tag["DX"];
        deltaY = (float)tag["DY"];

        // Init registers the unit and, for heads, creates the particle whose health EVPH then
        // sets.
        Init();

        if ((tag as TagCompound).Contains("EVPH"))
        {
            virtualPart.health = (float)tag["EVPH"];
        }
        if ((tag as TagCompound).Contains("MA"))
        {
            mature = ((byte)tag["MA"] != 0);
        }
        // Recomputes the rotation from the loaded deltas, replacing the stored rotation.
        SetDirection(deltaX, deltaY);
        SetColor();
        lateData = tag;
    }

    public override void ReadDataLate()
    {
        base.ReadDataLate();
        lateData = null;
    }

    public override TagCompound WriteData()
    {
        TagCompound tag = base.WriteData();
        tag.Add("R", new TagQuaternion(transform.rotation));
        tag.Add("DX", new TagFloat(deltaX));
        tag.Add("DY", new TagFloat(deltaY));
        tag.Add("EH", new TagByte((byte)(head ? 1 : 0)));
        // EVPH is written only when a particle exists, and ReadData reads it only when present.
        if (virtualPart != null)
            tag.Add("EVPH", new TagFloat(virtualPart.health));
        tag.Add("MA", new TagByte((byte)(mature ? 1 : 0)));
        return tag;
    }
    #endregion
}
