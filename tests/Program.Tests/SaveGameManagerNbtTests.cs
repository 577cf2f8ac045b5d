/*
 * Round-trips a compound holding one of each NBT tag type through SaveGameManager's file format
 * and checks that each value reads back equal. Save writes the type byte, the name "root" and the
 * compound into memory, then WriteData stores it under persistentDataPath. Load reverses this,
 * skipping the type byte and name before it parses the compound. The test also reads the raw file
 * to confirm that the gzip header follows the length prefix.
 */
using System;
using System.IO;
using NBT.Tags;
using UnityEngine;
using Xunit;

// Saves are a named NBT root compound stored by SaveGameManager.WriteData/ReadData
// as [int32 length][gzip of the root].
public class SaveGameManagerNbtTests
{
    static TagCompound EveryTag()
    {
        // The list tag is created with cTagCompound as its element type, so the loop in the test
        // can read each element as a compound.
        return new TagCompound {
            { "b", new TagByte(7) }, { "s", new TagShort(-300) }, { "i", new TagInt(123456) },
            { "l", new TagLong(1L << 40) }, { "f", new TagFloat(1.5f) }, { "d", new TagDouble(2.25) },
            { "t", new TagString("héllo") }, { "ba", new TagByteArray(new byte[] { 1, 2, 3 }) },
            { "ia", new TagIntArray(new[] { 4, 5 }) }, { "fa", new TagFloatArray(new[] { 0.5f }) },
            { "sa", new TagStringArray(new[] { "a", "b" }) }, { "v2", new TagVector2(new Vector2(1, 2)) },
            { "v3", new TagVector3(new Vector3(1, 2, 3)) }, { "q", new TagQuaternion(new Quaternion(0, 0, 0, 1)) },
            { "v2a", new TagVector2Array(new[] { new Vector2(3, 4) }) },
            { "v3a", new TagVector3Array(new[] { new Vector3(5, 6, 7) }) },
            { "list", new TagList(Tag.cTagCompound) { new TagCompound { { "x", new TagInt(9) } } } },
        };
    }

    // As SaveGameManager's savers do: type byte, root name, compound; then WriteData to a file.
    static string Save(TagCompound root)
    {
        MemoryStream ms = new MemoryStream();
        ms.WriteByte(Tag.cTagCompound);
        TagString.WriteString(ms, "root");
        root.writeTag(ms);
        // A new GUID in each file name keeps every saved file apart from the others in the shared
        // data folder.
        string path = Path.Combine(Application.persistentDataPath, "nbt-" + Guid.NewGuid().ToString("N") + ".dat");
        SaveGameManager.WriteData(ms.ToArray(), path, true, false);
        return path;
    }

    // As SaveGameManager's loaders do: ReadData, then type byte, root name, compound.
    static TagCompound Load(string path)
    {
        MemoryStream input = new MemoryStream(SaveGameManager.ReadData(path));
        // The type byte and root name are read only to move the stream forward; Load doesn't check
        // their values.
        input.ReadByte();
        TagString.ReadString(input);
        return new TagCompound(input);
    }

    [Fact]
    public void EveryTagTypeReadsBackEqual()
    {
        string path = Save(EveryTag());
        using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
        {
            // Skips the int32 length so that the next two bytes are the start of the gzip stream.
            r.ReadInt32();
            Assert.Equal(0x1f, r.ReadByte()); // gzip magic after the length
            Assert.Equal(0x8b, r.ReadByte());
        }
        TagCompound t = Load(path);
        Assert.Equal(7, (int)t["b"]);
        Assert.Equal(-300, (int)t["s"]);
        Assert.Equal(123456, (int)t["i"]);
        Assert.Equal(1L << 40, (long)t["l"]);
        Assert.Equal(1.5f, (float)t["f"]);
        Assert.Equal(2.25, (double)t["d"]);
        Assert.Equal("héllo", (string)t["t"]);
        Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])t["ba"]);
        Assert.Equal(new[] { 4, 5 }, (int[])t["ia"]);
        Assert.Equal(new[] { 0.5f }, (float[])t["fa"]);
        Assert.Equal(new[] { "a", "b" }, (string[])t["sa"]);
        Assert.Equal(new Vector2(1, 2), (Vector2)t["v2"]);
        Assert.Equal(new Vector3(1, 2, 3), (Vector3)t["v3"]);
        Assert.Equal(new Quaternion(0, 0, 0, 1), (Quaternion)t["q"]);
        Assert.Equal(new Vector2(3, 4), ((Vector2[])t["v2a"])[0]);
        Assert.Equal(new Vector3(5, 6, 7), ((Vector3[])t["v3a"])[0]);
        TagList list = (TagList)t["list"];
        // The list was built with exactly one compound, so the loop below checks that single
        // element.
        Assert.Single(list);
        foreach (TagCompound c in list)
            Assert.Equal(9, (int)c["x"]);
    }
}
