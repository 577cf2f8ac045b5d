/*
 * An add-on built on top of a piece, with its own health and build cost. In Start it looks up the
 * piece under it in pieceGrid and links both ways, or destroys itself if that cell is empty. Its
 * health is raised through the parent's ApplyPacket, its GameUpdate runs from the parent's, and it
 * removes itself once it has no parent.
 */
using System;

using UnityEngine;

public class PieceAttachment : MonoBehaviour {

    [NonSerialized]
    public Piece parent;

    [NonSerialized]
    public SpriteRenderer spriteRenderer;

    [NonSerialized]
    public float health;
    [NonSerialized]
    public float MAX_HEALTH = 2;
    [NonSerialized]
    public int BUILD_COST = 5;

    /// <summary>
    /// Guards DestroyAttachment against running twice.
    /// </summary>
    protected bool dead = false;

    //Position methods
    public int pieceX {
        get { return (int)(this.transform.position.x / (GameSpace.PIECESIZE * GameSpace.GRID_SIZE)); }
    }

    public int pieceY {
        get { return (int)(this.transform.position.y / (GameSpace.PIECESIZE * GameSpace.GRID_SIZE)); }
    }

    public int cellX {
        get { return (int)(this.transform.position.x / GameSpace.GRID_SIZE); }
    }

    public int cellY {
        get { return (int)(this.transform.position.y / GameSpace.GRID_SIZE); }
    }

    bool _isBuilding;
    public virtual bool isBuilding {
        get { return _isBuilding; }
        set {
            _isBuilding = value;
            // Fetched here so the setter also works if it runs before spriteRenderer has been
            // assigned.
            if(spriteRenderer == null) {
                spriteRenderer = GetComponent<SpriteRenderer>();
            }
            if(!_isBuilding) {
                spriteRenderer.color = new Color(1, 1, 1, 1);
            } else {
                spriteRenderer.color = new Color(1, 1, 1, 0.5f);
            }
        }
    }

    protected virtual void Awake() {
        spriteRenderer = GetComponent<SpriteRenderer>();
        this.isBuilding = true;
    }

    protected virtual void Start() {
        // Only the piece cell under the attachment's own position is checked, so any piece whose
        // footprint covers that cell becomes the parent.
        int pieceX = (int)(this.transform.position.x / (GameSpace.GRID_SIZE * GameSpace.PIECESIZE));
        int pieceY = (int)(this.transform.position.y / (GameSpace.GRID_SIZE * GameSpace.PIECESIZE));
        Piece p = GameSpace.instance.pieceGrid[pieceX + pieceY * GameSpace.PIECE_GRIDWIDTH];
        if (p == null) {
            DestroyAttachment();
            return;
        }
        this.parent = p;
        this.parent.attachment = this;
    }

    public virtual void BuildComplete() {
    }

    public virtual void GameUpdate() {
        if (parent == null) {
            DestroyAttachment();
            return;
        }
    }

    /// <summary>
    /// Clears the parent's link first, so the parent stops forwarding updates and packets to this
    /// object.
    /// </summary>
    public virtual void DestroyAttachment() {
        if(dead) {
            return;
        }
        dead = true;
        if (parent != null) {
            parent.attachment = null;
        }
        Destroy(this.gameObject);
    }
}
