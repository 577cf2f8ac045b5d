using UnityEngine;

/// <summary>
/// One fading segment of a stream in the owner's shared trail mesh. A segment runs from the end of
/// the stream's previous segment to where the source was when it was made, so the segments of one
/// stream join up. Instances are recycled through owner.trailStack.
/// </summary>
public class Trail {
    [System.NonSerialized]
    public Trail prev;
    [System.NonSerialized]
    public Trail next;
    public Trails owner;

    public int num;

    /// <summary>
    /// The transform whose movement this segment follows. A later segment only joins this one
    /// while it is alive and still belongs to the same source.
    /// </summary>
    public Transform source;
    public Vector3 start;
    public Vector3 end;
    public float width;
    public int style;
    public bool dead = false;

    private int updateCount = 0;
    private int maxAge;
    private Color color;

    private Vector3[] vs;
    private Color32[] colors;

    public void Init(Trails owner, int num, Transform source, Vector3 start, Vector3 end, float width, int style, int maxAge, Color color, Vector3[] vs, Color32[] colors)
    {
        this.owner = owner;
        this.num = num;
        this.source = source;
        this.start = start;
        this.end = end;
        this.width = width;
        this.style = style;
        this.maxAge = maxAge;
        this.color = color;
        this.vs = vs;
        this.colors = colors;
        dead = false;
        updateCount = 0;

        // A quad from start to end, width wide, with the side offset perpendicular to the
        // segment. A zero-length segment gets a square of the same width.
        Vector3 dir = new Vector3(end.x - start.x, end.y - start.y, 0);
        if (dir.sqrMagnitude < 0.0001f) {
            dir = new Vector3(1, 0, 0);
        } else {
            dir.Normalize();
        }
        float w = width / 2f;
        vs[num * 4] = new Vector3(start.x + dir.y * w, start.y - dir.x * w, start.z);
        vs[num * 4 + 1] = new Vector3(start.x - dir.y * w, start.y + dir.x * w, start.z);
        vs[num * 4 + 2] = new Vector3(end.x - dir.y * w, end.y + dir.x * w, end.z);
        vs[num * 4 + 3] = new Vector3(end.x + dir.y * w, end.y - dir.x * w, end.z);
        SetAlpha(1f);

        AddToList();
    }

    /// <summary>
    /// Alpha falls linearly from 1 towards 0 over maxAge updates; the segment is removed on the
    /// update after that.
    /// </summary>
    public void GameUpdate()
    {
        if (updateCount >= maxAge) {
            DestroyTrail();
            return;
        }
        SetAlpha(1f - ((float)updateCount) / ((float)maxAge));
        updateCount++;
    }

    private void SetAlpha(float alpha)
    {
        Color c = new Color(color.r, color.g, color.b, color.a * alpha);
        colors[num * 4] = c;
        colors[num * 4 + 1] = c;
        colors[num * 4 + 2] = c;
        colors[num * 4 + 3] = c;
    }

    public void DestroyTrail()
    {
        if (dead) {
            return;
        }
        // The freed quad is parked off-screen so it draws nothing until it is reused.
        vs[num * 4] = new Vector3(-10000, 0, 0);
        vs[num * 4 + 1] = new Vector3(-9999, 0, 0);
        vs[num * 4 + 2] = new Vector3(-9999, 0, 0);
        vs[num * 4 + 3] = new Vector3(-10000, 0, 0);
        colors[num * 4] = new Color32(0, 0, 0, 0);
        colors[num * 4 + 1] = new Color32(0, 0, 0, 0);
        colors[num * 4 + 2] = new Color32(0, 0, 0, 0);
        colors[num * 4 + 3] = new Color32(0, 0, 0, 0);

        owner.PushQuad(num);
        dead = true;
        source = null;

        RemoveFromList();

        vs = null;
        colors = null;

        owner.trailStack.Push(this);
    }

    private void AddToList()
    {
        if (owner.trailTail == null) {
            owner.trailHead = this;
            owner.trailTail = this;
        } else {
            prev = owner.trailTail;
            owner.trailTail.next = this;
            owner.trailTail = this;
        }
    }

    private void RemoveFromList()
    {
        if (this == owner.trailHead) {
            owner.trailHead = next;
        }
        if (this == owner.trailTail) {
            owner.trailTail = prev;
        }
        if (prev != null) {
            prev.next = next;
        }
        if (next != null) {
            next.prev = prev;
        }
        prev = null;
        next = null;
    }
}
