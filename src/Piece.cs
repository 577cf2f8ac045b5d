/*
 * A square-grid building piece. It is built up by receiving packets, heals while it is linked to a
 * central core, and joins nearby packet receivers by creating PacketPath objects. Awake sets up
 * its id, its sprite and a health bar. Start registers the piece in the GameSpace lists, stamps
 * its footprint into pieceGrid and calls HookUp to make paths. Each GameUpdate can raise at most
 * one pending packet request, throttled by a countdown, and ApplyPacket adds health to the piece
 * or its attachment until BUILD_COST. CrawlConnected spreads dispatcher and distance entries over
 * the path graph, and DestroyPiece undoes the registration, the paths and the footprint.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class Piece : MonoBehaviour, IPacketPathConnectable, IPacketReceiver {

    /// <summary>
    /// Healing in GameUpdate is clamped to this value, and ApplyPacket sets health to it when a
    /// build finishes, even though BUILD_COST is larger by default.
    /// </summary>
    [System.NonSerialized]
    public float MAX_HEALTH = 2;
    [System.NonSerialized]
    public float HEAL_RATE = 0.003f;
    [System.NonSerialized]
    public int BUILD_COST = 3;

    [NonSerialized]
    public int UID; //unique id
    [NonSerialized]
    public SpriteRenderer spriteRenderer;

    [NonSerialized]
    public bool REQUEST_PACKETS = true;
    [NonSerialized]
    public PieceAttachment attachment;

    [NonSerialized]
    public int packetRequestTime;
    [NonSerialized]
    public int PACKET_REQUEST_RATE = 15;

    /// <summary>
    /// Reach for paths to PacketReceiverModule targets: 40 grid cells, compared squared in
    /// CheckPath.
    /// </summary>
    static float PATH_TO_SHIP_DISTANCE = GameSpace.GRID_SIZE * 40;

    [NonSerialized]
    public int width = 1;
    [NonSerialized]
    public int height = 1;

    [NonSerialized]
    public bool dead = false;

    private CentralCore centralCore;
    private List<PacketPath> paths;

    /// <summary>
    /// Count of requests not yet served. RequestPacket only creates a request while this is 0, and
    /// AssignPacket lowers it.
    /// </summary>
    private int packetRequestSize = 0;
    /// <summary>
    /// Updates left before another request is allowed. Each request resets it to
    /// PACKET_REQUEST_RATE, and GameUpdate counts it down only while no request is pending.
    /// </summary>
    private int packetRequestDelay;
    /// <summary>
    /// Packets on their way. They are added to health when deciding whether more are needed, so
    /// in-flight packets are not requested twice.
    /// </summary>
    private int assignedPackets = 0;

    [NonSerialized]
    public List<Tuple<IPacketDispatcher, float>> packetDispatchers;

    private Bar healthBar;

    //Position methods
    
    public int pieceX {
        // Divides the world x by the piece size in world units and truncates toward zero to get
        // the pieceGrid column.
        get { return (int)(this.transform.position.x / (GameSpace.PIECESIZE * GameSpace.GRID_SIZE)); }
    }
    /// <summary>
    /// Returns the Y index of this piece in the pieceGrid. 
    /// </summary>
    public int pieceY {
        get { return (int)(this.transform.position.y / (GameSpace.PIECESIZE * GameSpace.GRID_SIZE)); }
    }

    public int cellX {
        // Same truncation, but per grid cell, so one piece spans PIECESIZE cells.
        get { return (int)(this.transform.position.x / GameSpace.GRID_SIZE); }
    }

    public int cellY {
        get { return (int)(this.transform.position.y / GameSpace.GRID_SIZE); }
    }

    private float _health;
    public float health {
        get { return _health; }
        // Besides storing the value, the setter hides the bar while building or at full health,
        // and otherwise shows it and updates its fill.
        set {
            _health = value;
            if (healthBar != null) {
                if (isBuilding || _health >= MAX_HEALTH - float.Epsilon) {
                    //this fixes the weird floating problem
                    if (healthBar.gameObject.activeSelf) {
                        healthBar.gameObject.SetActive(false);
                    }
                } else {
                    if (!healthBar.gameObject.activeSelf) {
                        healthBar.gameObject.SetActive(true);
                    }
                    healthBar.SetValue(_health, MAX_HEALTH);
                }
            }
        }
    }

    bool _isBuilding;
    /// <summary>
    /// The setter uses spriteRenderer without a null check, so Awake has to assign the renderer
    /// before the first assignment; while building, the sprite is drawn at half alpha.
    /// </summary>
    public virtual bool isBuilding {
        get { return _isBuilding; }
        set {
            _isBuilding = value;
            if(!_isBuilding) {
                spriteRenderer.color = new Color(1, 1, 1, 1);
            } else {
                spriteRenderer.color = new Color(1, 1, 1, 0.5f);
            }
        }
    }

    /// <summary>
    /// Same values as (pieceX, pieceY), packed for footprint and grid lookups.
    /// </summary>
    public Tuple<int, int> piecePosition {
        get { return new Tuple<int, int>((int)(this.transform.position.x / (GameSpace.PIECESIZE * GameSpace.GRID_SIZE)), (int)(this.transform.position.y / (GameSpace.PIECESIZE * GameSpace.GRID_SIZE))); }
    }

    protected virtual void Awake() {
        UID = GameSpace.instance.GetNextGUID();
        // Must come before isBuilding is set on the next line, because the setter writes to
        // spriteRenderer's colour.
        spriteRenderer = GetComponent<SpriteRenderer>();
        this.isBuilding = true;
        paths = new List<PacketPath>();
        packetDispatchers = new List<Tuple<IPacketDispatcher, float>>();
        // GetPossiblePaths compares this name to "Piece" and "CentralCore" to pick link rules, so
        // renaming changes which receivers connect.
        this.name = "Piece";

        healthBar = ((GameObject)Instantiate(GameSpace.instance.barPrefab)).GetComponent<Bar>();
        healthBar.transform.parent = this.transform;
        // The bar spans the piece's full width in world units and is shifted by half of that width
        // on both axes from the piece's origin.
        healthBar.width = width * GameSpace.GRID_SIZE * GameSpace.PIECESIZE;
        healthBar.height = 2;
        healthBar.transform.localPosition = new Vector3(-healthBar.width / 2, -healthBar.width / 2, -1.1f);
        healthBar.GetComponent<SpriteRenderer>().color = new Color(0, 1, 0);
    }

    protected virtual void Start() {
        // Being in packetReceivers lets other pieces' GetPossiblePaths find this one.
        GameSpace.instance.packetReceivers.Add(this);
        GameSpace.instance.pieces.Add(this);
        SetFootprint(true);
        HookUp();
    }

    public virtual void DestroyPiece() {
        // The dead flag makes repeated calls do nothing, for example when damage and another
        // destroy path both fire.
        if(dead) {
            return;
        }
        if(paths.Count > 0) {
            // Paths are copied first so the loop is not disturbed if DestroyPath removes entries
            // from paths.
            PacketPath[] t = new PacketPath[paths.Count];
            paths.CopyTo(t);
            foreach(PacketPath p in t) {
                p.DestroyPath();
            }
        }
        SetFootprint(false);
        dead = true;
        GameSpace.instance.packetReceivers.Remove(this);
        GameSpace.instance.pieces.Remove(this);
        if(attachment != null) {
            attachment.DestroyAttachment();
        }
        Poolable p2 = GameSpace.instance.bigExplosionObjectPool.GetObject(this.transform.position, false);
        // Scales the explosion to the footprint, so a 3x3 piece gets a 3x3 explosion.
        p2.transform.localScale = new Vector3(this.width, this.height, 1);
        Destroy(this.gameObject);
    }

    public virtual void GameUpdate() {
        if (dead) {
            return;
        }
        // Cores, and pieces with a finished port attachment, recompute their links every update;
        // other pieces link only once, in Start.
        if (this is CentralCore || (attachment != null && attachment is PortAttachment && !attachment.isBuilding)) {
            HookUp();
        }
        RequestPacket();
        if(packetRequestSize == 0 && packetRequestDelay > 0) {
            packetRequestDelay--;
        }

        if(attachment != null) {
            attachment.GameUpdate();
        }

        // Healing needs a core link. At HEAL_RATE 0.003 per update, going from 1 to 2 health takes
        // 334 updates.
        if(health < MAX_HEALTH && centralCore != null) {
            health += HEAL_RATE;
            if(health > MAX_HEALTH) {
                health = MAX_HEALTH;
            }
        }
    }

    protected virtual void BuildComplete() {
    }

    /// <summary>
    /// Breadth-first walk over receivers joined by paths, starting at this piece and optionally
    /// stamping cc as their core. Each neighbour gets this attachment appended with distance
    /// queueDistance plus the path length, unless its last entry is already this attachment. That
    /// check doubles as the visited mark. Example: A to B with length 10, then B to C with length
    /// 5, gives B 10 and C 15. Building receivers and PacketReceiverModules get an entry but are
    /// not expanded further.
    /// </summary>
    public void CrawlConnected(CentralCore cc) {
        int count = 0;

        IPacketReceiver pr;
        Queue<IPacketReceiver> q = new Queue<IPacketReceiver>();
        q.Enqueue(this);
        if (cc != null) {
            SetCentralCore(cc);
        }
        do {
            count++;
            pr = q.Dequeue();
            List<Tuple<IPacketDispatcher, float>> pds = pr.GetPacketDispatchers(); 
            float queueDistance;
            // A receiver's own distance is reused only if its newest entry came from this crawl;
            // otherwise it counts as 0, as for the start piece.
            if (pds.Count > 0 && pds[pds.Count - 1].Item1 == this.attachment) {
                queueDistance = pds[pds.Count - 1].Item2;
            } else {
                queueDistance = 0;
            }
            List<PacketPath> ps = pr.GetPaths();
            foreach (PacketPath p in ps) {
                IPacketReceiver other = p.GetOtherEnd(pr);
                List<Tuple<IPacketDispatcher, float>> othersPDs = other.GetPacketDispatchers();
                if (othersPDs.Count == 0 || othersPDs[othersPDs.Count - 1].Item1 != this.attachment) {
                    float pathDistance = p.GetPathDistance();
                    if (cc != null) {
                        other.SetCentralCore(cc);
                    }
                    other.AddPacketDispatcher(new Tuple<IPacketDispatcher, float>(attachment as IPacketDispatcher, queueDistance + pathDistance));
                    if (!other.IsBuilding() && !(other is PacketReceiverModule)) {
                        q.Enqueue(other);
                    }
                }
            }
        } while (q.Count > 0 && count < 99999);
        if(count >= 99998) {
            Debug.Log("CrawlConnected overflow");
        }
    }

    /// <summary>
    /// Checks the collision. Only hits particles
    /// </summary>
    public virtual void CheckCollision(Particle callingParticle) {
        int myCellX = (int)(this.transform.position.x / GameSpace.GRID_SIZE); 
        int myCellY = (int)(this.transform.position.y / GameSpace.GRID_SIZE);

        //dirty fix for now. Check neighboring cells for particles within 2 of my grid cell.
        int xOffset;
        Particle hitObject;
        for (xOffset = -2; xOffset <= 2; xOffset++) {
            hitObject = CellContainsParticle(myCellX + xOffset, myCellY);
            if (hitObject != null) {
                HitParticle(hitObject);
            }
            if (xOffset != 0) {
                hitObject = CellContainsParticle(myCellX, myCellY + xOffset);
                if (hitObject != null) {
                    HitParticle(hitObject);
                }
            }

        }

    }
    /// <summary>
    /// Finds the first enemy particle which is in particleObject.particleGrid[cx+cy*GameSpace.GRID_WIDTH]
    /// </summary>
    /// <returns>The particle.</returns>
    /// <param name="cx">Cx.</param>
    /// <param name="cy">Cy.</param>
    protected Particle CellContainsParticle(int cx, int cy) {
        
        if (cx < 0 || cy < 0 || cx >= GameSpace.GRID_WIDTH || cy >= GameSpace.GRID_HEIGHT) {
            return null;
        }
        List<ParticleBase> l = GameSpace.instance.particles.particleGrid[cx + cy * GameSpace.GRID_WIDTH];
        if (l.Count > 0) {
            foreach (Particle p in l) {
                if (p.enemy) {
                    return p;
                }
            }
        }
        return null;
        
    }

    /// <summary>
    /// Damage applies even while building, but a piece under construction does not destroy the
    /// particle that hit it.
    /// </summary>
    protected virtual void HitParticle(Particle p) {
        if (!IsBuilding()) {
            p.DestroyParticle(false, false);
        }
        Damage(1);
    }

    /// <summary>
    /// Health is set to 0 before DestroyPiece so the bar never shows a negative value.
    /// </summary>
    protected virtual void Damage(float amt) {
        this.health -= amt;
        if (health <= 0) {
            health = 0;
            DestroyPiece();
        }
    }

    /// <summary>
    /// Writes this piece (or null) into every pieceGrid cell of its width x height block. Integer
    /// halving centres odd sizes: width 3 covers x-1..x+1, while width 2 covers x-1..x.
    /// </summary>
    private void SetFootprint(bool set) {
        int halfWidth = width / 2;
        int halfHeight = height / 2;
        Tuple<int, int> pos = this.piecePosition;
        //In cases of even numbered wdith or height, this creates a bias towards the top left
        for (int y = pos.Item2 - halfHeight; y < (pos.Item2) - halfHeight + height; y++) {
            for (int x = pos.Item1 - halfWidth; x < (pos.Item1) - halfWidth + width; x++) {
                    if(set) {
                        GameSpace.instance.pieceGrid[x + y * GameSpace.PIECE_GRIDWIDTH] = this;
                    } else {
                        GameSpace.instance.pieceGrid[x + y * GameSpace.PIECE_GRIDWIDTH] = null;
                    }
            }
        }
    }

    //Packet Receiver
    public bool RequestPacket() {
        if(!this.enabled) {
            return false;
        }
        if (!REQUEST_PACKETS) {
            return false;
        }
        bool request = false;

        if (packetRequestSize > 0) {
            return false;
        }
        if(packetRequestDelay > 0) {
            return false;
        }
        if (isBuilding && health + assignedPackets < BUILD_COST) {
            request = true;
        } else if (attachment != null && attachment.isBuilding && attachment.health + assignedPackets < attachment.BUILD_COST) {
            request = true;
        }
        if (request) {
            packetRequestSize++;
            packetRequestTime = GameSpace.instance.updateCount;
            packetRequestDelay = PACKET_REQUEST_RATE;
        }
        return request;
    }

    public int GetUID() {
        return UID;
    }

    /// <summary>
    /// Turns a pending request into an assigned packet; the request count is never lowered below 0.
    /// </summary>
    public void AssignPacket() {
        if (packetRequestSize > 0) {
            packetRequestSize--;
        }
        assignedPackets++;
    }

    public void UnassignPacket() {
        if (assignedPackets > 0) {
            assignedPackets--;
        }
    }

    public int GetPacketRequestTime() {
        return packetRequestTime;
    }

    /// <summary>
    /// Uses the same need test as RequestPacket but ignores pending requests and the delay. With
    /// the default rate of 15, a piece that needs packets reports 30 / 15 = 2.
    /// </summary>
    public float GetEnergyDemand() {
        float val = 0;
        if (isBuilding && health + assignedPackets < BUILD_COST) {
            val = 30f / PACKET_REQUEST_RATE;
        } else if (attachment != null && attachment.isBuilding && attachment.health + assignedPackets < attachment.BUILD_COST) {
            val = 30f / PACKET_REQUEST_RATE;
        }
        return val;
    }

    public bool NeedsPacket() {
        return packetRequestSize > 0;
    }

    /// <summary>
    /// Each packet adds one health. Reaching BUILD_COST resets health to MAX_HEALTH and ends the
    /// build, so with defaults the health steps 0, 1, 2, 3 and ends at 2. When the piece itself is
    /// finished, packets go to the attachment while its health is below its BUILD_COST.
    /// </summary>
    public virtual void ApplyPacket(Packet p) {
        if (health < BUILD_COST && isBuilding) {
            health++;
            if (health >= BUILD_COST) {
                // Health is set while isBuilding is still true, so the setter hides the bar rather
                // than showing a full one.
                health = MAX_HEALTH;
                if (isBuilding) {
                    isBuilding = false;
                }
                BuildComplete();
            }
        } else if (attachment != null && attachment.health < attachment.BUILD_COST) {
            attachment.health++;
            if (attachment.health >= attachment.BUILD_COST) {
                attachment.health = attachment.MAX_HEALTH;
                if (attachment.isBuilding) {
                    attachment.isBuilding = false;
                }
                attachment.BuildComplete();
            }
        }
    }

    public void SetCentralCore(CentralCore core) {
        centralCore = core;
    }

    public CentralCore GetCentralCore() {
        return centralCore;
    }

    public List<PacketPath> GetPaths() {
        return paths;
    }
    public void RemovePath(PacketPath p) {
        paths.Remove(p);
    }

    public void AddPath(PacketPath p) {
        paths.Add(p);
    }

    public void AddPacketDispatcher(Tuple<IPacketDispatcher, float> d) {
        packetDispatchers.Add(d);
    }

    public List<Tuple<IPacketDispatcher, float>> GetPacketDispatchers() {
        return packetDispatchers;
    }

    public Vector3 GetPosition() {
        return this.transform.position;
    }

    public string GetName() {
        return this.transform.name;
    }

    public bool IsDead() {
        return dead;
    }

    public bool IsBuilding() {
        return isBuilding;
    }

    /// <summary>
    /// Checks for other packetReceivers it should attach to.
    /// </summary>
    public void HookUp() {
        // Same condition as in GameUpdate: only cores and pieces with a finished port may link to
        // PacketReceiverModule targets.
        bool hookupToShips = this is CentralCore || (attachment != null && attachment is PortAttachment && !attachment.isBuilding);
        List<IPacketReceiver> possPaths = GetPossiblePaths(this.name, this.transform.position.x, this.transform.position.y, hookupToShips);

        //Remove unused paths.
        PacketPath[] pps = new PacketPath[paths.Count];
        paths.CopyTo(pps);
        foreach (PacketPath p in pps) {
            if (!possPaths.Contains(p.GetOtherEnd(this))) {
                p.DestroyPath();
            }
        }
        foreach (IPacketReceiver r in possPaths) {
            if (GetPathTo(r) == null && r != (IPacketReceiver)this) {
                ConnectToPacketReceiver(r);
            }
        }
    }

    /// <summary>
    /// Link rules by source name. "Piece" links to any Piece. "CentralCore" links to Pieces but
    /// skips receivers named "CentralModule". With hookupToShips, either source also takes
    /// PacketReceiverModules. Any other source name gets no candidates. Dead receivers are dropped
    /// before the distance test.
    /// </summary>
    public static List<IPacketReceiver> GetPossiblePaths(string source, float sourceX, float sourceY, bool hookupToShips) {
        List<IPacketReceiver> ret = new List<IPacketReceiver>();
        foreach (IPacketReceiver p in GameSpace.instance.packetReceivers) {
            if (source == "CentralCore" && p.GetName() == "CentralModule") {
                continue;
            }
            if (source == "Piece" && p is Piece || (source == "CentralCore" && p is Piece) || (hookupToShips && (source == "Piece" || source == "CentralCore") && p is PacketReceiverModule)) {
                bool checkPath = false;
                if (p != null && !p.IsDead()) {
                    checkPath = CheckPath(source, sourceX, sourceY, p);
                }
                if (checkPath) {
                    ret.Add(p);
                }
            }
        }
        return ret;
    }

    public PacketPath GetPathTo(IPacketReceiver pr) {
        foreach (PacketPath p in paths) {
            if (p.GetOtherEnd(this) == pr) {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Each new path is registered at both ends, and only paths to modules are marked visible.
    /// </summary>
    private void ConnectToPacketReceiver(IPacketReceiver pr) {
        if (pr == null) {
            Debug.Log("Trying to connect to a null packet receiver");
            return;
        }

        GameObject go = (GameObject)Instantiate(GameSpace.instance.packetPathPrefab);
        go.name = "PacketPath";
        PacketPath p = go.GetComponent<PacketPath>();
        p.visible = pr is PacketReceiverModule;
        p.startUnit = this;
        p.endUnit = pr;
        this.AddPath(p);
        pr.AddPath(p);
    }

    /// <summary>
    /// Compares squared distances. Let P be one piece in world units. Modules are accepted within
    /// 40 grid cells. Any link that involves a core allows 4P² + P² = 5P², so an offset of (2, 1)
    /// pieces qualifies. Otherwise the limit is P², so only orthogonal neighbours one piece away
    /// qualify, since a diagonal gives 2P².
    /// </summary>
    private static bool CheckPath(string source, float sourceX, float sourceY, IPacketReceiver target) {
        Vector3 targetPos = target.GetPosition();
        float dx = targetPos.x - sourceX;
        float dy = targetPos.y - sourceY;
        float dSquared = (dx * dx) + (dy * dy);
        if (target is PacketReceiverModule) {
            return dSquared <= PATH_TO_SHIP_DISTANCE * PATH_TO_SHIP_DISTANCE;
        }
        if (source == "CentralCore" || target is CentralCore) {
            return dSquared <= 2 * GameSpace.PIECESIZE * GameSpace.GRID_SIZE * (2 * GameSpace.PIECESIZE * GameSpace.GRID_SIZE) + GameSpace.PIECESIZE * GameSpace.GRID_SIZE * (GameSpace.PIECESIZE * GameSpace.GRID_SIZE);
        } else {
            return dSquared <= GameSpace.PIECESIZE * GameSpace.GRID_SIZE * (GameSpace.PIECESIZE * GameSpace.GRID_SIZE);
        }
    }

    public override string ToString() {
        return string.Format("[Piece: isBuilding={0}, piecePosition={1}]", isBuilding, piecePosition);
    }

}
