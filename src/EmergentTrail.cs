/*
 * Draws one fading square trail mark as a quad in arrays owned by an EmergentTrails. Init takes a
 * quad number and the shared arrays, writes the quad's triangles and corners, and appends the
 * trail to the owner's doubly linked list. GameUpdate fades its color on each call. When its age
 * reaches maxAge, DestroyTrail parks the quad, returns its number to the owner, unlinks the trail
 * and pushes the object onto the owner's trailStack for reuse through Init.
 */
using UnityEngine;

public class EmergentTrail {
    [System.NonSerialized]
    public EmergentTrail prev;
    [System.NonSerialized]
    public EmergentTrail next;
    public EmergentTrails owner;

    public int num;

    /// <summary>
    /// This is the distance from the center to each corner, so each side of the square is size ×
    /// √2.
    /// </summary>
    public float size = GameSpace.GRID_SIZEHALF * 1.7f;

    private int updateCount = 0;
    private int maxAge;
    private bool enemy;
    public bool dead = false;
    private int creationUpdateCount = 0;

    private Vector2[] uv;
    private Vector3[] vs;
    private Color32[] colors;

    public void Init(EmergentTrails owner, int num, Vector3 position, float rotation, int maxAge, bool enemy, Vector2[] uv, int[] ts, Vector3[] vs, Color32[] colors)
    {
        creationUpdateCount = GameSpace.instance.updateCount;
        dead = false;
        updateCount = 0;
        this.owner = owner;
        this.num = num;
        this.maxAge = maxAge;
        this.enemy = enemy;
        this.uv = uv;
        this.vs = vs;
        this.colors = colors;

        ts[num * 6] = num * 4;
        ts[num * 6 + 1] = num * 4 + 2;
        ts[num * 6 + 2] = num * 4 + 1;
        ts[num * 6 + 3] = num * 4 + 2;
        ts[num * 6 + 4] = num * 4;
        ts[num * 6 + 5] = num * 4 + 3;

        // Corners lie at −135°, −45°, 45° and 135° from rotation, which is in radians. Example:
        // rotation 0 with size 1 gives about (−0.71,−0.71), (0.71,−0.71), (0.71,0.71) and
        // (−0.71,0.71) around position.
        vs[num * 4] = new Vector3(
            position.x + Mathf.Cos(rotation - 135 * Mathf.Deg2Rad) * size,
            position.y + Mathf.Sin(rotation - 135 * Mathf.Deg2Rad) * size,
            position.z);
        vs[num * 4 + 1] = new Vector3(
            position.x + Mathf.Cos(rotation - 45 * Mathf.Deg2Rad) * size,
            position.y + Mathf.Sin(rotation - 45 * Mathf.Deg2Rad) * size,
            position.z);
        vs[num * 4 + 2] = new Vector3(
            position.x + Mathf.Cos(rotation + 45 * Mathf.Deg2Rad) * size,
            position.y + Mathf.Sin(rotation + 45 * Mathf.Deg2Rad) * size,
            position.z);
        vs[num * 4 + 3] = new Vector3(
            position.x + Mathf.Cos(rotation + 135 * Mathf.Deg2Rad) * size,
            position.y + Mathf.Sin(rotation + 135 * Mathf.Deg2Rad) * size,
            position.z);

        AddToList();
    }

    public void GameUpdate()
    {
        if (updateCount >= maxAge)
        {
            DestroyTrail();
            return;
        }
        else
        {
            // Alpha falls linearly with age: maxAge 4 gives 1, 0.75, 0.5 and 0.25, then the fifth
            // call destroys the trail; maxAge 0 destroys it on the first call.
            float tweenAmount = 1 - (((float)updateCount) / ((float)maxAge));

            Color c;
            if (enemy)
            {
                c = new Color(1, 0.55f, 0.2f, tweenAmount);
            }
            else
            {
                c = new Color(0.2f, 0.7f, 1, tweenAmount);
            }
            colors[num * 4] = c;
            colors[num * 4 + 1] = c;
            colors[num * 4 + 2] = c;
            colors[num * 4 + 3] = c;
        }
        updateCount++;
    }

    public void DestroyTrail()
    {
        // A second destroy only logs, so the quad is never pushed back twice.
        if (dead)
        {
            Debug.Log(
                "REDUNDANT Destroyed EmergentTrail" + num);
            return;
        }
        // Collapses the quad to zero height far to the left, out of view.
        vs[num * 4] = new Vector3(-10000, 0, 0);
        vs[num * 4 + 1] = new Vector3(-9999, 0, 0);
        vs[num * 4 + 2] = new Vector3(-9999, 0, 0);
        vs[num * 4 + 3] = new Vector3(-10000, 0, 0);

        owner.PushQuad(num);
        dead = true;

        RemoveFromList();

        uv = null;
        vs = null;
        colors = null;

        owner.trailStack.Push(this);
    }

    private void AddToList()
    {
        if (owner.trailTail == null)
        {
            owner.trailHead = this;
            owner.trailTail = this;
        }
        else
        {
            prev = owner.trailTail;
            owner.trailTail.next = this;
            owner.trailTail = this;
        }
    }

    private void RemoveFromList()
    {

        if (this == owner.trailHead)
        {
            owner.trailHead = next;
        }
        if (this == owner.trailTail)
        {
            owner.trailTail = prev;
        }

        if (prev != null)
        {
            prev.next = next;
        }
        if (next != null)
        {
            next.prev = prev;
        }
        // Clearing the links lets a pooled trail re-enter the list cleanly through AddToList.
        prev = null;
        next = null;
    }
}
