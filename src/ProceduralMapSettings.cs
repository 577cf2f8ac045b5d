using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

/// <summary>
/// The settings a Simulacrum mission is generated from. Their compact binary encoding is the
/// mission code: it is shared as Base64 text, kept in the Simulacrum history, and MD5-hashed into
/// the mission GUID, so the same settings always give the same bytes.
/// Encoding (version 1, little-endian): version byte, the three seeds (int), width, height,
/// multiplier X and Y (short), the byte settings in field order, the inventory length and its
/// bytes, then a CRC-32 of everything before it. A code that is damaged, of another version or
/// with a value out of range is refused and leaves the settings as they were.
/// </summary>
public class ProceduralMapSettings
{
    const byte VERSION = 1;

    // seeds
    public int mapLandSeed, mapPlayerSeed, mapEnemySeed;

    // land, sizes in cells
    public short mapWidth, mapHeight;
    public short mapMultiplierX, mapMultiplierY;
    public byte mapCutoff, mapPanX, mapPanY, mapAmplitude;

    // player; locations are boxes 0-7 or 99 (anywhere)
    public byte playerLocation;
    public byte energySources, energySourceRate, energyPods, ampGems;
    public byte playerEmitters, playerEmitterRate, ampGemFactory, plasma, playerLandStruc, emergent;

    // enemy; location 8 means anywhere outside the player's box
    public byte enemyLocation;
    public byte enemyEnergySources, enemyEnergySourceRate, enemyMinesBuilt;
    public byte emitters, emitterDifficulty, stunnerSpawners, enemyLandStruc, enemyEmergent, enemyStruc;
    public byte doppelSpawners, doppelType, doppelDifficulty;
    public byte shipSpawners, shipType, shipDifficulty;

    // one stock ship id (0-15, 0 = empty) per inventory slot
    public byte[] shipInventory = new byte[INVENTORY_SLOTS];

    const int INVENTORY_SLOTS = 24;

    // The byte settings, in encoding order.
    static readonly string[] byteFields = new string[]
    {
        "mapCutoff", "mapPanX", "mapPanY", "mapAmplitude",
        "playerLocation", "energySources", "energySourceRate", "energyPods", "ampGems",
        "playerEmitters", "playerEmitterRate", "ampGemFactory", "plasma", "playerLandStruc", "emergent",
        "enemyLocation", "enemyEnergySources", "enemyEnergySourceRate", "enemyMinesBuilt",
        "emitters", "emitterDifficulty", "stunnerSpawners", "enemyLandStruc", "enemyEmergent", "enemyStruc",
        "doppelSpawners", "doppelType", "doppelDifficulty",
        "shipSpawners", "shipType", "shipDifficulty"
    };

    // The full range of the settings that have one (inclusive); used by RandomizeSetting(-1, -1)
    // and checked when a code is read.
    static readonly Dictionary<string, int[]> naturalRanges = new Dictionary<string, int[]>()
    {
        {"mapPanX", new int[] {0, 255}},
        {"mapPanY", new int[] {0, 255}},
        {"emergent", new int[] {0, 5}},
        {"enemyMinesBuilt", new int[] {0, 1}},
        {"emitterDifficulty", new int[] {0, 3}},
        {"enemyEmergent", new int[] {0, 5}},
        {"enemyStruc", new int[] {0, 1}},
        {"doppelType", new int[] {0, 18}},
        {"doppelDifficulty", new int[] {0, 3}},
        {"shipType", new int[] {0, 18}},
        {"shipDifficulty", new int[] {0, 3}},
    };

    // The mission maker's standard layout 2, as ship ids.
    static readonly byte[] defaultInventory = new byte[] { 1, 1, 2, 2, 14, 14, 6, 15, 7, 4 };

    /// <summary>
    /// Sets every setting to its default. With all, the seeds and the ship inventory are reset
    /// too; without, they are kept (the editor's "reset" keeps the map seeds and the fleet).
    /// </summary>
    public void Defaults(bool all)
    {
        if (all)
        {
            mapLandSeed = 0;
            mapPlayerSeed = 0;
            mapEnemySeed = 0;
            shipInventory = new byte[INVENTORY_SLOTS];
            Array.Copy(defaultInventory, shipInventory, defaultInventory.Length);
        }

        mapWidth = 256;
        mapHeight = 144;
        mapMultiplierX = 64;
        mapMultiplierY = 64;
        mapCutoff = 40;
        mapPanX = 0;
        mapPanY = 0;
        mapAmplitude = 40;

        playerLocation = 0;
        energySources = 4;
        energySourceRate = 3;
        energyPods = 2;
        ampGems = 1;
        playerEmitters = 0;
        playerEmitterRate = 10;
        ampGemFactory = 0;
        plasma = 0;
        playerLandStruc = 10;
        emergent = 1;

        enemyLocation = 4;
        enemyEnergySources = 2;
        enemyEnergySourceRate = 2;
        enemyMinesBuilt = 1;
        emitters = 4;
        emitterDifficulty = 1;
        stunnerSpawners = 1;
        enemyLandStruc = 5;
        enemyEmergent = 1;
        enemyStruc = 1;
        doppelSpawners = 0;
        doppelType = 0;
        doppelDifficulty = 1;
        shipSpawners = 0;
        shipType = 0;
        shipDifficulty = 1;
    }

    /// <summary>
    /// Energy the covered land yields in a mission of this size: 30 (the game's standard) for the
    /// standard 256x144 map, in proportion to the map area.
    /// </summary>
    public float GetLandEnergyTotal()
    {
        return 30f * ((float)mapWidth * (float)mapHeight) / (256f * 144f);
    }

    static FieldInfo Field(string name)
    {
        return typeof(ProceduralMapSettings).GetField(name, BindingFlags.Public | BindingFlags.Instance);
    }

    /// <summary>
    /// Sets one setting to a random value in [min, max) (UnityEngine.Random). With -1, -1 the
    /// setting's whole range is used. "doppelBehavior" and "shipBehavior" are the difficulty
    /// settings, which pick the spawned ships' behaviours.
    /// </summary>
    public void RandomizeSetting(string fieldName, int min, int max)
    {
        if (fieldName == "doppelBehavior") fieldName = "doppelDifficulty";
        else if (fieldName == "shipBehavior") fieldName = "shipDifficulty";

        FieldInfo f = Field(fieldName);
        if (f == null || (f.FieldType != typeof(byte) && f.FieldType != typeof(short)))
        {
            Debug.LogError("RandomizeSetting: unknown setting " + fieldName);
            return;
        }

        if (min == -1 && max == -1)
        {
            int[] range;
            if (!naturalRanges.TryGetValue(fieldName, out range))
            {
                Debug.LogError("RandomizeSetting: no full range for " + fieldName);
                return;
            }
            min = range[0];
            max = range[1] + 1;
        }

        int val = UnityEngine.Random.Range(min, max);
        if (f.FieldType == typeof(byte))
        {
            f.SetValue(this, (byte)Mathf.Clamp(val, 0, 255));
        }
        else
        {
            f.SetValue(this, (short)Mathf.Clamp(val, short.MinValue, short.MaxValue));
        }
    }

    public string GetEncoding()
    {
        return Convert.ToBase64String(GetEncodingData());
    }

    public byte[] GetEncodingData()
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        w.Write(VERSION);
        w.Write(mapLandSeed);
        w.Write(mapPlayerSeed);
        w.Write(mapEnemySeed);
        w.Write(mapWidth);
        w.Write(mapHeight);
        w.Write(mapMultiplierX);
        w.Write(mapMultiplierY);
        foreach (string name in byteFields)
        {
            w.Write((byte)Field(name).GetValue(this));
        }
        byte[] inv = shipInventory ?? new byte[0];
        int invLength = Mathf.Min(inv.Length, 255);
        w.Write((byte)invLength);
        w.Write(inv, 0, invLength);
        w.Flush();
        byte[] body = ms.ToArray();
        w.Write(Crc32(body, body.Length));
        w.Flush();
        return ms.ToArray();
    }

    /// <summary>
    /// Reads a pasted or stored mission code. False, and nothing changed, when it is not a valid
    /// code.
    /// </summary>
    public bool ReadEncoding(string data)
    {
        if (data == null)
        {
            return false;
        }
        byte[] bytes;
        try
        {
            bytes = Convert.FromBase64String(data.Trim());
        }
        catch (FormatException)
        {
            return false;
        }
        return ReadEncodingData(bytes);
    }

    public bool ReadEncodingData(byte[] data)
    {
        // version, 3 ints, 4 shorts, the bytes, the inventory length, the CRC
        int fixedLength = 1 + 12 + 8 + byteFields.Length + 1;
        if (data == null || data.Length < fixedLength + 4)
        {
            return false;
        }
        int bodyLength = data.Length - 4;
        if (BitConverter.ToUInt32(data, bodyLength) != Crc32(data, bodyLength))
        {
            return false;
        }

        ProceduralMapSettings s = new ProceduralMapSettings();
        BinaryReader r = new BinaryReader(new MemoryStream(data, 0, bodyLength));
        if (r.ReadByte() != VERSION)
        {
            return false;
        }
        s.mapLandSeed = r.ReadInt32();
        s.mapPlayerSeed = r.ReadInt32();
        s.mapEnemySeed = r.ReadInt32();
        s.mapWidth = r.ReadInt16();
        s.mapHeight = r.ReadInt16();
        s.mapMultiplierX = r.ReadInt16();
        s.mapMultiplierY = r.ReadInt16();
        foreach (string name in byteFields)
        {
            Field(name).SetValue(s, r.ReadByte());
        }
        int invLength = r.ReadByte();
        if (bodyLength != fixedLength + invLength)
        {
            return false;
        }
        s.shipInventory = r.ReadBytes(invLength);

        if (!s.Valid())
        {
            return false;
        }

        // Accepted: copy everything over.
        foreach (FieldInfo f in typeof(ProceduralMapSettings).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            f.SetValue(this, f.GetValue(s));
        }
        return true;
    }

    bool Valid()
    {
        if (mapWidth < 16 || mapWidth > 1000 || mapHeight < 16 || mapHeight > 1000)
        {
            return false;
        }
        if (playerLocation > 8 && playerLocation != 99)
        {
            return false;
        }
        if (enemyLocation > 8 && enemyLocation != 99)
        {
            return false;
        }
        foreach (KeyValuePair<string, int[]> kvp in naturalRanges)
        {
            int v = (byte)Field(kvp.Key).GetValue(this);
            if (v < kvp.Value[0] || v > kvp.Value[1])
            {
                return false;
            }
        }
        foreach (byte b in shipInventory)
        {
            if (b > 15)
            {
                return false;
            }
        }
        return true;
    }

    static uint Crc32(byte[] data, int length)
    {
        uint crc = 0xFFFFFFFF;
        for (int i = 0; i < length; i++)
        {
            crc ^= data[i];
            for (int k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
        }
        return ~crc;
    }
}
