/*
 * Keeps two per-cell integer grids, terrain level and decay, and keeps the quads of 16 child
 * submeshes in step with them. The submeshes form a 4x4 arrangement of 126-cell blocks.
 * Single-cell setters ignore out-of-range cells and touch a quad only when the value changes. The
 * bulk loaders rewrite every quad and then call UpdateSubmeshes. WriteData and ReadData store the
 * grids and settings under an NBT "Plasma" compound.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NBT.Tags;

/// <summary>
/// Holds terrain data and manages the painting of this information. Also manages the decay of terrain.
/// </summary>
public class Plasma : MonoBehaviour {
    public static Plasma instance;

    [NonSerialized]
	public float BLUESPEEDPERCENT = 0.1f;
    [NonSerialized]
    public float REDSPEEDPERCENT = 0.1f;

    /// <summary>
    /// True if terrain placed over decayed terrain removes the decay instead of adding terrain
    /// </summary>
    [NonSerialized]
    public bool BLUECANDECAY = true;
    [NonSerialized]
    public bool REDCANDECAY = true;

    private int updateCount;

    [NonSerialized]
    public int[] terrainData;
    [NonSerialized]
    public int[] terrainDecayData;

    [NonSerialized]
    public int BLUE_DECAY_MAX = 120;
    [NonSerialized]
    public int RED_DECAY_MAX = 120;

    PlasmaSubmesh[] submeshes;

    void Awake() {
        instance = this;
        terrainData = new int[GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT];
        terrainDecayData = new int[GameSpace.GRID_WIDTH * GameSpace.GRID_HEIGHT];
        // Children must be named "PlasmaSubmesh0" through "PlasmaSubmesh15"; index i = subX + subY
        // * 4.
        submeshes = new PlasmaSubmesh[16];
        for (int i = 0; i < submeshes.Length; i++) {
            submeshes[i] = base.transform.FindChild("PlasmaSubmesh" + i).GetComponent<PlasmaSubmesh>();
        }
    }

    void Start() {
    }

    /// <summary>
    /// Out-of-range cells read as 0, the same as empty terrain.
    /// </summary>
    public int GetTerrain(int cellX, int cellY) {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT) {
            return 0;
        }
        return terrainData[cellX + cellY * GameSpace.GRID_WIDTH];
    }


    public void SetTerrain(int cellX, int cellY, int t) {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT) {
            return;
        }

        // Unchanged values skip the quad update.
        if(terrainData[cellX + cellY * GameSpace.GRID_WIDTH] != t) {
            terrainData[cellX + cellY * GameSpace.GRID_WIDTH] = t;
            UpdateTerrainQuad(cellX, cellY);
        }
    }

    public int GetTerrainDecay(int cellX, int cellY) {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT) {
            return 0;
        }
        return terrainDecayData[cellX + cellY * GameSpace.GRID_WIDTH];
    }

    public void SetTerrainDecay(int cellX, int cellY, int td) {
        if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT) {
            return;
        }

        if (terrainDecayData[cellX + cellY * GameSpace.GRID_WIDTH] != td) {
            terrainDecayData[cellX + cellY * GameSpace.GRID_WIDTH] = td;
            UpdateTerrainQuad(cellX, cellY);
        }
    }

    private void UpdateTerrainQuad(int cellX, int cellY) {
        int t = terrainData[cellX + cellY * GameSpace.GRID_WIDTH];
        int td = terrainDecayData[cellX + cellY * GameSpace.GRID_WIDTH];

        SetSubmeshQuadNEW(cellX, cellY, t, td);

    }

    public void ClearTerrain() {
        // Goes through SetTerrain, so only cells that were non-zero get their quads rewritten.
        for (int y = 0; y < GameSpace.GRID_HEIGHT; y++) {
            for (int x = 0; x < GameSpace.GRID_WIDTH; x++) {
                SetTerrain(x, y, 0);
            }
        }
    }
    public void ClearTerrainDecay() {
        for (int y = 0; y < GameSpace.GRID_HEIGHT; y++) {
            for (int x = 0; x < GameSpace.GRID_WIDTH; x++) {
                SetTerrainDecay(x, y, 0);
            }
        }
    }

    /// <summary>
    /// Sets the submesh quad NEW. This function was implemented so I didn't have to replace all the references to the old function. Blarg
    /// </summary>
    private void SetSubmeshQuadNEW(int cellX, int cellY, int terrain, int terrainDecay) {
        if (cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT || cellX < 0 || cellY < 0) {
            return;
        }
        // Example: cell (130, 5) gives subX 1, subY 0, subID 1, and local quad (4, 5).
        int subX = cellX / 126;
        int subY = cellY / 126;
        int subID = (subX) + (subY) * 4;
        submeshes[subID].SetQuadNEW(cellX - subX * 126, cellY - subY * 126, terrain, terrainDecay);
    }

    private void SetSubmeshQuad(int cellX, int cellY, int plasma, int power, int barrier) {
        int subX = cellX / 126;
        int subY = cellY / 126;
        int subID = (subX) + (subY) * 4;
        submeshes[subID].SetQuad(cellX - subX * 126, cellY - subY * 126, plasma, power, barrier);
    }

    public void UpdateSubmeshes() {
        for (int i = 0; i < 16; i++) {
            submeshes[i].UpdateMesh();
        }
    }

    /// <summary>
    /// Sets the terrain data, but also fixes the quads. 
    /// </summary>
    public void SetTerrainData(int[] terrainData) {
        terrainData.CopyTo(this.terrainData, 0);
        for (int i = 0; i < terrainData.Length; i++) {
            int x = i % GameSpace.GRID_WIDTH;
            int y = i / GameSpace.GRID_WIDTH;
            SetSubmeshQuadNEW(x, y, terrainData[x + y * GameSpace.GRID_WIDTH], 
                                    terrainDecayData[x + y * GameSpace.GRID_WIDTH]);
        }
        UpdateSubmeshes();
    }

    /// <summary>
    /// Two layouts are accepted. If key "p" exists, terrain comes from "b" and decay from "p", with
    /// terrain capped at 3. Otherwise terrain comes from "t" and decay from "d", as WriteData
    /// writes them. Settings that are absent keep their current values. The loaded arrays replace
    /// the fields, and the redraw loop runs over their length.
    /// </summary>
    public void ReadData(Tag baseTag) {
        TagCompound saveData = (TagCompound)baseTag["Plasma"];

        if (saveData.Contains("p")) {
            terrainData = (int[])saveData["b"];
            terrainDecayData = (int[])saveData["p"];

            for(int i = 0; i < terrainData.Length; i++) {
                if(terrainData[i] > 3) {
                    terrainData[i] = 3;
                }
            }
        } else {
            terrainData = (int[])saveData["t"];
            terrainDecayData = (int[])saveData["d"];
        }

        if (saveData.Contains("BS")) {
            BLUESPEEDPERCENT = (float)saveData["BS"];
        }
        if (saveData.Contains("RS")) {
            REDSPEEDPERCENT = (float)saveData["RS"];
        }
        if (saveData.Contains("BCD")) {
            // Any non-zero byte reads as true.
            BLUECANDECAY = ((byte)saveData["BCD"]) == 0 ? false : true;
        }
        if (saveData.Contains("RCD")) {
            REDCANDECAY = ((byte)saveData["RCD"]) == 0 ? false : true;
        }
        if (saveData.Contains("BD")) {
            BLUE_DECAY_MAX = (int)saveData["BD"];
        }
        if (saveData.Contains("RD")) {
            RED_DECAY_MAX = (int)saveData["RD"];
        }

        for (int i = 0; i < terrainData.Length; i++) {
            int x = i % GameSpace.GRID_WIDTH;
            int y = i / GameSpace.GRID_WIDTH;
            SetSubmeshQuadNEW(x, y, terrainData[x + y * GameSpace.GRID_WIDTH],
                                    terrainDecayData[x + y * GameSpace.GRID_WIDTH]);
        }
        UpdateSubmeshes();
    }

    /// <summary>
    /// Always writes the "t" and "d" layout and all six settings, so ReadData takes its second
    /// branch for this data.
    /// </summary>
    public void WriteData(TagCompound baseTag) {
        TagCompound saveData = new TagCompound();
        saveData.Add("t", new TagIntArray(terrainData));
        saveData.Add("d", new TagIntArray(terrainDecayData));
        saveData.Add("BS", new TagFloat(BLUESPEEDPERCENT));
        saveData.Add("RS", new TagFloat(REDSPEEDPERCENT));
        saveData.Add("BCD", new TagByte(BLUECANDECAY ? (byte)1 : (byte)0));
        saveData.Add("RCD", new TagByte(REDCANDECAY ? (byte)1 : (byte)0));
        saveData.Add("BD", new TagInt(BLUE_DECAY_MAX));
        saveData.Add("RD", new TagInt(RED_DECAY_MAX));

        baseTag.Add("Plasma", saveData);
    }
}
