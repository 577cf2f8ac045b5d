/*
 * Shows a translucent placement preview of a ship plan and decides whether it fits where it
 * stands. Init counts the nonzero hull cells and CreateQuads builds one four-vertex quad per cell,
 * shaped by GetCornersOfQuad and laid out so the command module cell is centred on the local
 * origin. When building, Init also attaches a module range indicator. While enabled, the ghost
 * sits in GameSpace's shipGhosts list and keeps one aim line per particle grabber, which Update
 * points along the ghost's facing. IsValidLocation tests every hull cell, plus a one-cell border,
 * against the grid bounds, unit footprints, land and the occupied map, and SetValidLocationColor
 * tints the result green or red. ReadData and WriteData persist the transform and the material
 * colour.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShipGhostDisplay : MonoBehaviour
{
    public GameObject moduleRangeIndicatorPrefab;

    [System.NonSerialized]
    public ShipPlan shipPlan;

    /// <summary>
    /// Mesh buffers sized in CreateQuads: four vertices, UVs and colours, plus six triangle
    /// indices, for each nonzero hull cell.
    /// </summary>
    private Mesh lmesh;
    private Vector3[] vs;
    private int[] ts;
    private Vector2[] uv;
    private Color32[] colors;

    /// <summary>
    /// Hull dimensions copied in CreateQuads; zero until Init runs.
    /// </summary>
    [System.NonSerialized]
    public int width;

    [System.NonSerialized]
    public int height;

    [System.NonSerialized]
    public bool dirty;

    [System.NonSerialized]
    public OBBCollision obbCollider;

    // The AimLines for any particle grabbers in the plan.
    //
    private List<AimLineManager> aimLines;

    private bool buildingGhost;
    /// <summary>
    /// Set once CheckAimLines has seen a plan with a module list; until then Update keeps retrying.
    /// </summary>
    private bool checkedAimLines;

    [System.NonSerialized]
    public OffsetTransform2D offsetTransform;

    public int largestDimension
    {
        get
        {
            // Returns the larger hull dimension, e.g. 5 for a 5×3 hull.
            return (width > height) ? width : height;
        }
    }

    private ModuleRangeIndicator mri;
    /// <summary>
    /// Visibility state tracked by SetInvisible, which uses it to skip redundant changes.
    /// </summary>
    private bool invisible;

    // Awake.
    //
    private void Awake()
    {
    }

    // OnEnable.
    //
    private void OnEnable()
    {
        // Registers this ghost only if GameSpace's list exists; re-enabling also turns back on the
        // aim lines that OnDisable switched off.
        if (GameSpace.instance.shipGhosts != null)
        {
            GameSpace.instance.shipGhosts.Add(this);
        }

        if (aimLines != null)
        {
            foreach (AimLineManager aimLine in aimLines)
            {
                if (!aimLine.enabled)
                {
                    aimLine.enabled = true;
                }
            }
        }
    }

    // OnDisable.
    //
    private void OnDisable()
    {
        // Checks GameSpace.instance itself as well as the list before removing, unlike OnEnable.
        if (GameSpace.instance != null &&
            GameSpace.instance.shipGhosts != null)
        {
            GameSpace.instance.shipGhosts.Remove(this);
        }

        if (aimLines != null)
        {
            foreach (AimLineManager aimLine in aimLines)
            {
                if (aimLine.enabled)
                {
                    aimLine.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// A set, so adding the same path twice keeps only one entry.
    /// </summary>
    private HashSet<ShipGhostPath> shipGhostPaths = new HashSet<ShipGhostPath>();

    public void AddShipGhostPath(ShipGhostPath sgp)
    {
        shipGhostPaths.Add(sgp);
    }

    public void RemoveShipGhostPath(ShipGhostPath sgp)
    {
        shipGhostPaths.Remove(sgp);
    }

    // cellX
    //
    public int cellX
    {
        get
        {
            // Truncates toward zero. For example, with a grid size of 100, x = 250 gives 2 and x =
            // -50 gives 0, not -1.
            return (int)(offsetTransform.position.x / GameSpace.GRID_SIZE);
        }
    }

    // cellY
    //
    public int cellY
    {
        get
        {
            return (int)(offsetTransform.position.y / GameSpace.GRID_SIZE);
        }
    }

    // DestroyShipGhost
    //
    public void DestroyShipGhost()
    {
        // Aim lines are instantiated with no parent, so they are not children of this object and
        // must be destroyed separately.
        if (aimLines != null)
        {
            foreach (AimLineManager aimLine in aimLines)
            {
                Destroy(aimLine.gameObject);
            }

            aimLines = null;
        }

        Destroy(gameObject);
    }

    public void Init(ShipPlan shipPlan, bool building)
    {
        this.buildingGhost = building;

        lmesh = new Mesh();

        this.shipPlan = shipPlan;

        // Counts the same nonzero cells that CreateQuads fills, so the buffers it allocates are
        // exactly full; both tests must stay in step.
        int quadCount = 0;
        for (int y = 0; y < shipPlan.GetHullHeight(); y++)
        {
            for (int x = 0; x < shipPlan.GetHullWidth(); x++)
            {
                if (shipPlan.hullPlan[x, y] != 0)
                {
                    quadCount++;
                }
            }
        }

        CreateQuads(quadCount);

        // Wraps the transform with the plan's centre offset from the command module.
        offsetTransform = new OffsetTransform2D(transform, shipPlan.GetCenterOffsetFromCommandModule());

        // Display the module range indicator.
        //
        if (building)
        {
            // The indicator is parented to the ghost with no local rotation and a small z offset
            // of 0.05, and its ranges are flagged dirty before the refresh so they are rebuilt
            // from the plan's modules.
            mri = Object.Instantiate(moduleRangeIndicatorPrefab).GetComponent<ModuleRangeIndicator>();
            mri.gameObject.SetActive(true);
            mri.transform.SetParent(this.transform);
            mri.transform.localRotation = Quaternion.identity;
            mri.transform.localPosition = new Vector3(0, 0, 0.05f);
            mri.dirtyRanges = true;
            mri.RefreshModulePlanRangeIndicators(shipPlan.modules, shipPlan);
            mri.Show();
        }

        // If the plan has no module list yet, checkedAimLines stays false and Update calls this
        // again.
        CheckAimLines();
    }

    private void CheckAimLines()
    {
        if (shipPlan != null &&
            shipPlan.modules != null)
        {
            // Marks the check as done before looping, so later Update calls do not create
            // duplicate aim lines.
            checkedAimLines = true;
            foreach (ShipPlan.ModulePlan module in shipPlan.modules)
            {
                if (module.moduleType == ShipPlan.ModuleType.PARTICLEGRABBER)
                {
                    if (aimLines == null)
                    {
                        aimLines = new List<AimLineManager>();
                    }

                    // Creates one aim line per particle grabber module, linked through modulePlan
                    // so Update can find that module's position.
                    AimLineManager aimLine = Object.Instantiate(GameSpace.instance.aimLinePrefab).GetComponent<AimLineManager>();
                    aimLines.Add(aimLine);

                    aimLine.modulePlan = module;
                }
            }
        }
    }

    // Update.
    //
    private void Update()
    {
        if (mri != null)
        {
            // Re-parents and re-places the indicator whenever its parent is no longer this ghost,
            // and calls Show on every Update.
            if (mri.transform.parent != this.transform)
            {
                mri.transform.SetParent(this.transform);
                mri.transform.localRotation = Quaternion.identity;
                mri.transform.localPosition = new Vector3(0, 0, 0.05f);
            }
            mri.Show();
        }

        if (checkedAimLines == false)
        {
            CheckAimLines();
        }

        // Update aimLines.
        //
        if (aimLines != null &&
            shipPlan != null)
        {
            foreach (AimLineManager aimLine in aimLines)
            {
                // Rotates the module's local offset by the ghost's z angle using the standard 2D
                // rotation; for example, offset (1, 0) at 90° becomes (0, 1).
                float angle = this.transform.eulerAngles.z * Mathf.Deg2Rad;
                Vector2 offset = ModuleRangeIndicator.GetModulePlanLocalPosition(aimLine.modulePlan, shipPlan);

                float x = offset.x * Mathf.Cos(angle) - offset.y * Mathf.Sin(angle);
                float y = offset.y * Mathf.Cos(angle) + offset.x * Mathf.Sin(angle);

                var start = new Vector3(this.transform.position.x + x,
                                           this.transform.position.y + y,
                                           0.0f);
                // The line runs 3000 units from the module's world position along the ghost's
                // facing direction (cos, sin), so every aim line is parallel to the ghost's
                // rotation.
                var end = new Vector3(start.x + Mathf.Cos(angle) * 3000f,
                                         start.y + Mathf.Sin(angle) * 3000f,
                                         0.0f);
                aimLine.SetPositions(start, end, 1.0f);
            }
        }
    }

    public Vector3 GetPosition()
    {
        return this.transform.position;
    }

    private float alphaColor = 0.5f;

    // SetInvisible.
    //
    public void SetInvisible(bool val)
    {
        // Returns early when the state is unchanged, so the material is touched only on a real
        // change.
        if (val == true &&
            invisible == true)
        {
            // Value is already true.
            return;
        }
        else if (val == false &&
                 invisible == false)
        {
            // Value is already false.
            return;
        }

        invisible = val;
        // Stored so SetValidLocationColor reuses the same alpha, keeping an invisible ghost
        // invisible when it is re-tinted.
        alphaColor = (val == true) ? 0f : 0.5f;

        Color c = GetComponent<Renderer>().material.color;
        // Keeps the current RGB and changes only the alpha.
        GetComponent<Renderer>().material.color = new Color(c.r, c.g, c.b, alphaColor);
    }

    // GetInvisible.
    //
    public bool GetInvisible()
    {
        return invisible;
    }

    /// <summary>
    /// Read by ListContainsAny through another command module's shipGhost to decide whether that
    /// occupant may be ignored.
    /// </summary>
    public bool colorIsRed;

    public void SetValidLocationColor(object optionalExclusionObject = null, List<object> optionalExclusionObjects = null)
    {
        if (IsValidLocation(optionalExclusionObject, optionalExclusionObjects))
        {
            GetComponent<Renderer>().material.color = new Color(0.25f, 1.0f, 0.25f, alphaColor); // Green
            colorIsRed = false;
        }
        else
        {
            GetComponent<Renderer>().material.color = new Color(1.0f, 0.0f, 0.0f, alphaColor); // Red
            colorIsRed = true;
        }
    }

    // IsValidLocation.
    //
    public bool IsValidLocation(object optionalExclusionObject = null, List<object> optionExclusionObjects = null)
    {
        // Tests the ghost's current world position.
        return IsValidLocation(this.transform.position.x, this.transform.position.y,
                               optionalExclusionObject, optionExclusionObjects);
    }

    // IsValidLocation.
    //
    public bool IsValidLocation(float locX, float locY, object optionalExclusionObject, List<object> optionalExclusionObjects)
    {
        int width = shipPlan.GetHullWidth();
        int height = shipPlan.GetHullHeight();

        float angle = this.transform.eulerAngles.z * Mathf.Deg2Rad;
        float s = Mathf.Sin(angle);
        float c = Mathf.Cos(angle);

        // Scans from -1 to width/height inclusive, a one-cell ring around the hull. A border cell
        // takes the type of its adjacent edge cell, so a filled edge cell also needs the cell
        // beyond it to be free. The four corner cells of the ring keep type 0 and are skipped.
        // Example: for x = -1, y = 0 the code reads hullPlan[0, 0].
        for (int y = -1; y <= height; y++)
        {
            for (int x = -1; x <= width; x++)
            {
                int hullType = 0;

                // Check the cell at x, y.
                //
                if (x >= 0 && y >= 0 && x < width && y < height)
                {
                    hullType = shipPlan.hullPlan[x, y];
                }
                else
                {
                    // Check for cell to left or right beyond the grid bounds.
                    if (y >= 0 && y < height)
                    {
                        if (x == -1)
                        {
                            hullType = shipPlan.hullPlan[x + 1, y];
                        }
                        else if (x == width)
                        {
                            hullType = shipPlan.hullPlan[x - 1, y];
                        }
                    }

                    // Check for cell above or below beyond the grid bounds.
                    if (x >= 0 && x < width)
                    {
                        if (y == -1)
                        {
                            hullType = shipPlan.hullPlan[x, y + 1];
                        }
                        else if (y == height)
                        {
                            hullType = shipPlan.hullPlan[x, y - 1];
                        }
                    }
                }

                // Check for a valid hull type.
                if (hullType > 0)
                {
                    // Offsets are measured from the command module, whose cell CreateQuads centres
                    // on the ghost's origin.
                    int hx = x - shipPlan.commandModuleX;
                    int hy = y - shipPlan.commandModuleY;

                    // Next, check to see if the hull cell for this ghost is off of the grid.
                    int cellX = (int)(locX / GameSpace.GRID_SIZE) + (int)(hx * c - hy * s);
                    int cellY = (int)(locY / GameSpace.GRID_SIZE) + (int)(hx * s + hy * c);

                    if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
                    {
                        return false;
                    }

                    // Recomputed by adding the rotated offset in world units before dividing. This
                    // can differ from the first result: with locX/size at 2.6 and an offset of
                    // 0.7, the first gives 2 + 0 = 2 and this gives 3.3 → 3. This index is the one
                    // used for the occupancy lookups.
                    cellX = (int)((locX + (hx * c - hy * s) * GameSpace.GRID_SIZE) / GameSpace.GRID_SIZE);
                    cellY = (int)((locY + (hx * s + hy * c) * GameSpace.GRID_SIZE) / GameSpace.GRID_SIZE);

                    if (cellX >= 0 && cellY >= 0 && cellX < GameSpace.GRID_WIDTH && cellY < GameSpace.GRID_HEIGHT)
                    {
                        // Rejects any cell holding a unit footprint or nonzero land data.
                        if (GameSpace.instance.unitFootprintCounts[cellX + cellY * GameSpace.GRID_WIDTH] > 0)
                        {
                            return false;
                        }

                        if (Land.instance.landData[cellX + cellY * GameSpace.GRID_WIDTH] != 0)
                        {
                            return false;
                        }

                        // Check for objects on the ground within the bounds of this hull cell.
                        //
						HashSet<object> occupiedSet = GameSpace.instance.occupiedMap[cellX + cellY * GameSpace.GRID_WIDTH];
                        // An occupied cell rejects the location unless it contains the single
                        // exclusion object, or ListContainsAny matches the exclusion list.
                        if (occupiedSet != null &&
                            occupiedSet.Count > 0)
                        {
                            if (optionalExclusionObject == null ||
                                (optionalExclusionObject != null && !occupiedSet.Contains(optionalExclusionObject)))
                            {
                                if (optionalExclusionObjects == null ||
                                    (optionalExclusionObjects != null && !ListContainsAny(optionalExclusionObjects, occupiedSet)))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when the second index falls outside the grid even though the
                        // first was inside.
                        return false;
                    }
                }
            }
        }

        return true;
    }

    // ListContainsAny
    //
    private bool ListContainsAny(List<object> list, HashSet<object> set)
    {
        // Returns true on the first object found in both the list and the set. A CommandModule
        // counts only if its own ghost is not red, so an occupant whose ghost is itself invalid
        // still blocks.
        foreach (object o in set)
        {
            if (list.Contains(o) == true)
            {
                if (!(o is CommandModule) || (o as CommandModule).shipGhost.colorIsRed == false)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Gives the four corners, in cell-local units from 0 to GRID_SIZE; type n and type n + 10
    /// share the same shape. Type 1 is the full square (0,0), (G,0), (G,G), (0,G). The other types
    /// move one or two corners to the cell centre: type 2 moves the (G,G) corner, giving a
    /// triangle, and type 6 collapses two corners there. Any other value makes a zero-area quad.
    /// </summary>
    public static void GetCornersOfQuad(int hullType, out float x0, out float y0, out float x1, out float y1, out float x2, out float y2, out float x3, out float y3)
    {
        if (hullType == 1 || hullType == 11)
        {
            x0 = 0;
            y0 = 0;
            x1 = GameSpace.GRID_SIZE;
            y1 = 0;
            x2 = GameSpace.GRID_SIZE;
            y2 = GameSpace.GRID_SIZE;
            x3 = 0;
            y3 = GameSpace.GRID_SIZE;
        }
        else if (hullType == 2 || hullType == 12)
        {
            x0 = 0;
            y0 = 0;
            x1 = GameSpace.GRID_SIZE;
            y1 = 0;
            x2 = GameSpace.GRID_SIZEHALF;
            y2 = GameSpace.GRID_SIZEHALF;
            x3 = 0;
            y3 = GameSpace.GRID_SIZE;
        }
        else if (hullType == 3 || hullType == 13)
        {
            x0 = 0;
            y0 = 0;
            x1 = GameSpace.GRID_SIZE;
            y1 = 0;
            x2 = GameSpace.GRID_SIZE;
            y2 = GameSpace.GRID_SIZE;
            x3 = GameSpace.GRID_SIZEHALF;
            y3 = GameSpace.GRID_SIZEHALF;
        }
        else if (hullType == 4 || hullType == 14)
        {
            x0 = GameSpace.GRID_SIZEHALF;
            y0 = GameSpace.GRID_SIZEHALF;
            x1 = GameSpace.GRID_SIZE;
            y1 = 0;
            x2 = GameSpace.GRID_SIZE;
            y2 = GameSpace.GRID_SIZE;
            x3 = 0;
            y3 = GameSpace.GRID_SIZE;
        }
        else if (hullType == 5 || hullType == 15)
        {
            x0 = 0;
            y0 = 0;
            x1 = GameSpace.GRID_SIZEHALF;
            y1 = GameSpace.GRID_SIZEHALF;
            x2 = GameSpace.GRID_SIZE;
            y2 = GameSpace.GRID_SIZE;
            x3 = 0;
            y3 = GameSpace.GRID_SIZE;
        }
        else if (hullType == 6 || hullType == 16)
        {
            x0 = 0;
            y0 = 0;
            x1 = GameSpace.GRID_SIZE;
            y1 = 0;
            x2 = GameSpace.GRID_SIZEHALF;
            y2 = GameSpace.GRID_SIZEHALF;
            x3 = GameSpace.GRID_SIZEHALF;
            y3 = GameSpace.GRID_SIZEHALF;
        }
        else if (hullType == 7 || hullType == 17)
        {
            x0 = GameSpace.GRID_SIZEHALF;
            y0 = GameSpace.GRID_SIZEHALF;
            x1 = GameSpace.GRID_SIZE;
            y1 = 0;
            x2 = GameSpace.GRID_SIZE;
            y2 = GameSpace.GRID_SIZE;
            x3 = GameSpace.GRID_SIZEHALF;
            y3 = GameSpace.GRID_SIZEHALF;
        }
        else if (hullType == 8 || hullType == 18)
        {
            x0 = GameSpace.GRID_SIZEHALF;
            y0 = GameSpace.GRID_SIZEHALF;
            x1 = GameSpace.GRID_SIZEHALF;
            y1 = GameSpace.GRID_SIZEHALF;
            x2 = GameSpace.GRID_SIZE;
            y2 = GameSpace.GRID_SIZE;
            x3 = 0;
            y3 = GameSpace.GRID_SIZE;
        }
        else if (hullType == 9 || hullType == 19)
        {
            x0 = 0;
            y0 = 0;
            x1 = GameSpace.GRID_SIZEHALF;
            y1 = GameSpace.GRID_SIZEHALF;
            x2 = GameSpace.GRID_SIZEHALF;
            y2 = GameSpace.GRID_SIZEHALF;
            x3 = 0;
            y3 = GameSpace.GRID_SIZE;
        }
        else
        {
            x0 = 0;
            y0 = 0;
            x1 = 0;
            y1 = 0;
            x2 = 0;
            y2 = 0;
            x3 = 0;
            y3 = 0;
        }
    }

    // CreateQuads.
    //
    private void CreateQuads(int quadCount)
    {
        width = shipPlan.GetHullWidth();
        height = shipPlan.GetHullHeight();

        int numTiles = quadCount;
        uv = new Vector2[4 * numTiles];
        ts = new int[6 * numTiles];
        vs = new Vector3[4 * numTiles];
        colors = new Color32[4 * numTiles];

        Color newColor = new Color32(255, 255, 255, 255);

        // Centres the command module cell on the local origin. For example, with commandModuleX =
        // 2 and a grid size of 1, the offset is -2.5, so cell 2 spans -0.5 to 0.5.
        float xOffsetHull = -shipPlan.commandModuleX * GameSpace.GRID_SIZE - GameSpace.GRID_SIZEHALF;
        float yOffsetHull = -shipPlan.commandModuleY * GameSpace.GRID_SIZE - GameSpace.GRID_SIZEHALF;

        int index = 0;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int hullType = shipPlan.hullPlan[x, y];
                if (hullType != 0)
                {
                    uv[index * 4 + 0] = new Vector2(0f, 0f);
                    uv[index * 4 + 1] = new Vector2(1f, 0f);
                    uv[index * 4 + 2] = new Vector2(1f, 1f);
                    uv[index * 4 + 3] = new Vector2(0f, 1f);

                    // Two triangles per quad sharing the diagonal from vertex 0 to vertex 2.
                    ts[index * 6 + 0] = index * 4 + 0;
                    ts[index * 6 + 1] = index * 4 + 2;
                    ts[index * 6 + 2] = index * 4 + 1;
                    ts[index * 6 + 3] = index * 4 + 2;
                    ts[index * 6 + 4] = index * 4 + 0;
                    ts[index * 6 + 5] = index * 4 + 3;

                    // Vertex colours are plain white; the visible tint comes from the material
                    // colour set elsewhere.
                    colors[index * 4 + 0] = newColor;
                    colors[index * 4 + 1] = newColor;
                    colors[index * 4 + 2] = newColor;
                    colors[index * 4 + 3] = newColor;

                    float ox = xOffsetHull + x * GameSpace.GRID_SIZE;
                    float oy = yOffsetHull + y * GameSpace.GRID_SIZE;

                    float x0, y0, x1, y1, x2, y2, x3, y3;
                    ShipGhostDisplay.GetCornersOfQuad(hullType, out x0, out y0, out x1, out y1, out x2, out y2, out x3, out y3);

                    // Places each corner at the cell's origin; collapsed corners share a position,
                    // producing triangles.
                    vs[index * 4 + 0] = new Vector3(ox +x0, oy + y0, 0);
                    vs[index * 4 + 1] = new Vector3(ox + x1, oy + y1, 0);
                    vs[index * 4 + 2] = new Vector3(ox + x2, oy + y2, 0);
                    vs[index * 4 + 3] = new Vector3(ox + x3, oy + y3, 0);

                    index++;
                }
            }
        }

        lmesh.vertices = vs;
        lmesh.uv = uv;
        lmesh.triangles = ts;
        lmesh.colors32 = colors;

        // Bounds are set explicitly to cover the full hull rectangle in local space, with zero
        // depth.
        lmesh.bounds = new Bounds(new Vector3(xOffsetHull + (width * GameSpace.GRID_SIZE / 2), yOffsetHull + (height * GameSpace.GRID_SIZE) / 2, 0),
                                 new Vector3((width * GameSpace.GRID_SIZE), (height * GameSpace.GRID_SIZE), 0));

        // Assigns the mesh to the MeshFilter, which is needed for the hull to be drawn.
        GetComponent<MeshFilter>().mesh = lmesh;
    }

    // ReadData.
    //
    public virtual void ReadData(NBT.Tags.Tag tag)
    {
        // Expects the keys p, r, R, G, B and A exactly as WriteData writes them.
        this.transform.position = (Vector3)tag["p"];
        this.transform.rotation = (Quaternion)tag["r"];
        Color c = new Color((float)tag["R"], (float)tag["G"], (float)tag["B"], (float)tag["A"]);
        GetComponent<Renderer>().material.color = c;
    }

    // WriteData.
    //
    public virtual NBT.Tags.TagCompound WriteData()
    {
        // Saves the world position, rotation and material colour. The invisible flag is not
        // written; only the colour's alpha carries it.
        return new NBT.Tags.TagCompound
        {
            { "p", new NBT.Tags.TagVector3(this.transform.position) },
            { "r", new NBT.Tags.TagQuaternion(this.transform.rotation) },
            { "R", new NBT.Tags.TagFloat(GetComponent<Renderer>().material.color.r) },
            { "G", new NBT.Tags.TagFloat(GetComponent<Renderer>().material.color.g) },
            { "B", new NBT.Tags.TagFloat(GetComponent<Renderer>().material.color.b) },
            { "A", new NBT.Tags.TagFloat(GetComponent<Renderer>().material.color.a) },
        };
    }
}
