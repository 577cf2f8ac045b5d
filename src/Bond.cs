/*
 * Joins two particles with a distance constraint, optionally drawn as a quad in mesh arrays shared
 * by all bonds. The constructor registers the bond in the game space's UID table, links it to both
 * particles and the bond list, and fills slot num in the shared arrays; num of -1 means no
 * geometry. Constrain runs each step, pulling the particles toward the rest length and redrawing
 * the quad; a dead particle makes it call RemoveBond, which undoes those links and moves the quad
 * out of view. ReadData and WriteData carry the state through NBT tags.
 */
using System.Collections.Generic;
using UnityEngine;
using NBT.Tags;
using System.Linq;
using System;

public class Bond {
    public float BOND_DISTANCE = GameSpace.GRID_SIZE;
    public float STIFFNESS = 1.0f;
	public bool breakOnStretch = false;
	public float movementBondMinDistance = 4.0f;
	public float movementBondMaxDistance = 8.0f;
	public int movementTime = 30;

	public Particle p1;
	public Particle p2;
    Bonds bonds;
    public bool dead = false;
    public float creationBondAngle;
    int num;
    Vector2[] uv;
    int[] ts;
    Vector3[] vs;
    Color32[] colors;
    public int UID;
	

    public enum MOVEMENT_TYPE
    {
        SIN,
        SQUARE,
        NONE = 99
    }
    public SignalGenerator.SignalType movementType = SignalGenerator.SignalType.NONE;
	public int creationUpdateCount;
    public float movementPhase = 0;
    double signalGeneratorRandSeed = 0;

    

    public Bond(int num, Bonds bonds, Particle p1, Particle p2, Vector2[] uv, int[] ts, Vector3[] vs, Color32[] colors) {
        //add to guid table
        this.UID = GameSpace.instance.bonds.GetNextGUID();
        creationUpdateCount = GameSpace.instance.updateCount;
        GameSpace.instance.bondUIDTable[this.UID] = this;
        // Seed drawn from the game space's generator and saved with the bond.
        signalGeneratorRandSeed = signalGeneratorRandSeed = GameSpace.instance.Rand();


        this.num = num;
        this.bonds = bonds;
        this.p1 = p1;
        this.p2 = p2;

        p1.AddBond(p2, this);
        p2.AddBond(p1, this);
        bonds.bonds.Add(this);

        // Angle in radians at creation; later angles are reported relative to it.
        creationBondAngle = Mathf.Atan2(p2.position.y - p1.position.y, p2.position.x - p1.position.x);

        this.uv = uv;
        this.ts = ts;
        this.vs = vs;
        this.colors = colors;

        // Slot num owns triangle entries num*6 to num*6+5 and vertices num*4 to num*4+3; slot 2
        // uses ts[12..17] and vertices 8 to 11.
        if (num > -1) {
            ts[num * 6 + 0] = num * 4 + 0;
            ts[num * 6 + 1] = num * 4 + 2;
            ts[num * 6 + 2] = num * 4 + 1;
            ts[num * 6 + 3] = num * 4 + 2;
            ts[num * 6 + 4] = num * 4 + 0;
            ts[num * 6 + 5] = num * 4 + 3;

            vs[num * 4 + 0] = new Vector3(0, 0, 0);
            vs[num * 4 + 1] = new Vector3(0, 0, 0);
            vs[num * 4 + 2] = new Vector3(0, 0, 0);
            vs[num * 4 + 3] = new Vector3(0, 0, 0);

            uv[num * 4 + 0] = new Vector2(0, 0);
            uv[num * 4 + 1] = new Vector2(1, 0);
            uv[num * 4 + 2] = new Vector2(1, 1);
            uv[num * 4 + 3] = new Vector2(0, 1);

            SetPosition();
        }
    }

    public void SetPosition() {
        if (num > -1) {
            // Halving 0.5 puts each long edge 0.25 either side of the centre line; corners 0 and 1
            // run from p1 to p2 on one side, 2 and 3 come back on the other.
            float width = 0.5f;

            Vector3 po1 = p1.position;
            Vector3 po2 = p2.position;
            width /= 2;
            Vector3 nml = new Vector3(po2.x, po2.y, 0) - new Vector3(po1.x, po1.y, 0);
            nml.Normalize();
            vs[num * 4 + 0] = new Vector3(po1.x - nml.y * width, po1.y + nml.x * width, po1.z);
            vs[num * 4 + 1] = new Vector3(po2.x - nml.y * width, po2.y + nml.x * width, po2.z);
            vs[num * 4 + 2] = new Vector3(po2.x + nml.y * width, po2.y - nml.x * width, po2.z);
            vs[num * 4 + 3] = new Vector3(po1.x + nml.y * width, po1.y - nml.x * width, po1.z);
        }
    }

    public float GetBondAngle() {
        return Mathf.Atan2(p2.position.y - p1.position.y, p2.position.x - p1.position.x) - creationBondAngle;
    }

    public bool IsParticle2(Particle p) {
        return p == p2;
    }

    public void Constrain() {

        if (dead) return;
        if (p1.dead || p2.dead) {
            RemoveBond();
            return;
        }

        float dx = p1.position.x - p2.position.x;
        float dy = p1.position.y - p2.position.y;
        float dis = Mathf.Sqrt(dx * dx + dy * dy);

        float scale = 0;
        // Fraction to shrink or stretch by, clamped to ±8; at zero distance it is infinite and
        // clamps, but dx and dy are then zero, so nothing moves.
        scale = ((BOND_DISTANCE - dis) / dis);

        if (scale > 8f) {
            scale = 8f;
        } else if (scale < -8f) {
            scale = -8f;
        }
        if (breakOnStretch) {
            // Marks both particles once the length is more than 20% off rest, yet this step's
            // correction is still applied.
            if ((dis > BOND_DISTANCE * 1.2f || dis < BOND_DISTANCE * 0.8f)) {
                p1.MarkDestroyParticle();
                p2.MarkDestroyParticle();
            }
        }
        float ip1 = 1 / p1.mass;
        float ip2 = 1 / p2.mass;
        // Splits the correction by inverse mass: rest 4 and distance 5 give scale -0.2, and with
        // equal masses and stiffness 1 each particle moves 10% of the gap inward, restoring length
        // 4.
        float f1 = ip1 / (ip1 + ip2) * STIFFNESS;

        float f2 = STIFFNESS - f1;

        // The new positions are built from x and y only, so both particles end up at z 0.
        p1.position = new Vector3(p1.position.x + dx * f1 * scale, p1.position.y + dy * f1 * scale);
        p2.position = new Vector3(p2.position.x - dx * f2 * scale, p2.position.y - dy * f2 * scale);

        float angle = Mathf.Atan2(p2.position.y - p1.position.y, p2.position.x - p1.position.x);
        p1.rotation = angle - creationBondAngle;
        p2.rotation = angle - creationBondAngle;

        if (num > -1) {
            SetPosition();
        }

        if (movementType != SignalGenerator.SignalType.NONE) {
            float t = (GameSpace.instance.updateCount - this.creationUpdateCount) / 30f;
            // With t as updates since creation over 30 and frequency 30/movementTime, t times
            // frequency equals updates over movementTime; (value+1)/2 maps -1..1 onto 0..1.
            float res = (SignalGenerator.GetValue(t, 30f / (movementTime), movementPhase, false, signalGeneratorRandSeed, movementType) + 1) / 2;
            // Set after the correction, so the new rest length applies from the next call; res 0.5
            // between 4 and 8 gives 6.
            BOND_DISTANCE = movementBondMinDistance + (res) * (movementBondMaxDistance - movementBondMinDistance);
        }
    }

    public void RemoveBond() {
        p1.RemoveBond(p2);
        p2.RemoveBond(p1);
        bonds.bonds.Remove(this);
        dead = true;
        if (num > -1) {
            // Collapses the quad to a thin sliver far off at x -10000, then hands the slot number
            // to PushQuad.
            vs[num * 4] = new Vector3(-10000, 0, 0);
            vs[num * 4 + 1] = new Vector3(-10000 + 1, 0, 0);
            vs[num * 4 + 2] = new Vector3(-10000 + 1, 0, 0);
            vs[num * 4 + 3] = new Vector3(-10000, 0, 0);
            Bonds.instance.PushQuad(num);
        }
        //remove from guid table
        GameSpace.instance.bondUIDTable.Remove(this.UID);
    }

    #region GUID bondtable
    /// <summary>
    /// Returns null when no bond has that UID.
    /// </summary>
    public static Bond GetBondByUID(int UID) {
        Bond b = null;
        GameSpace.instance.bondUIDTable.TryGetValue(UID, out b);
        return b;
    }
    #endregion

    public virtual void ReadData(Tag tag) {
        // Drops the UID the constructor registered and re-registers under the stored one when
        // present.
        GameSpace.instance.bondUIDTable.Remove(this.UID);
        if (((TagCompound)tag).Contains("U")) this.UID = (int)tag["U"];
        GameSpace.instance.bondUIDTable[this.UID] = this;

        // Optional keys leave the current value in place when absent.
        if (((TagCompound)tag).Contains("s")) signalGeneratorRandSeed = (double)tag["s"];
        if (((TagCompound)tag).Contains("u")) this.creationUpdateCount = (int)tag["u"];
        STIFFNESS = (float)tag["S"];
        breakOnStretch = (byte)tag["b"] == 0 ? false : true;

        creationBondAngle = (float)tag["c"];
        if (((TagCompound)tag).Contains("m")) movementType = (SignalGenerator.SignalType)(int)tag["m"];
        if (((TagCompound)tag).Contains("i")) movementBondMinDistance = (float)tag["i"];
        if (((TagCompound)tag).Contains("a")) movementBondMaxDistance = (float)tag["a"];
        if (((TagCompound)tag).Contains("f")) movementTime = (int)tag["f"];
        if (((TagCompound)tag).Contains("p")) movementPhase = (float)tag["p"];
    }

    /// <summary>
    /// Particles are stored by UID, and every optional key ReadData checks is always written.
    /// </summary>
    public virtual TagCompound WriteData() {
        return new TagCompound() {
            {"U",new TagInt(this.UID) },
            {"u",new TagInt(this.creationUpdateCount) },
            {"B",new TagFloat(BOND_DISTANCE) },
            {"S",new TagFloat(STIFFNESS) },
            {"b",new TagByte((byte)(breakOnStretch?1:0)) },
            {"1",new TagInt(p1.UID) },
            { "2",new TagInt(p2.UID) },
            {"c",new TagFloat(creationBondAngle) },
            {"n",new TagInt(num) },
            {"s",new TagDouble(signalGeneratorRandSeed) },
            {"m",new TagInt((int)movementType) },
            {"i",new TagFloat(movementBondMinDistance) },
            {"a",new TagFloat(movementBondMaxDistance) },
            {"f",new TagInt(movementTime) },
            {"p",new TagFloat(movementPhase) }
        };
    }

}
