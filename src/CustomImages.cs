/*
 * Maps custom image names to UV rectangles in 2048-pixel atlases and holds up to 326 loaded unit
 * textures, copying each one into its atlas slot. Slots 0 to 162 go into the main custom atlas and
 * slots 163 to 325 into the pp atlas at the same position, both laid out by GetTextureCoords.
 * Images arrive from files or saved tag data through SetUnitImage, which replaces any previous
 * texture and paints the atlas slot; clearing a slot paints it white instead. WriteData stores
 * every non-empty slot as PNG keyed by slot number, in the form ReadData reads back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using NBT.Tags;

public class CustomImages  {
    // I've made this array because it's easier to read and spot mistakes in it IMO.
    public String[] customImageNames = {
        "NONE",
        "DEFAULT",
        "CustomEmitter",
        "CustomSporeTower",
        "CustomRunnerNest",
        "Custom0",
        "Custom1",
        "Custom2",
        "Custom3",
        "Custom4",
        "Custom5",
        "Custom6",
        "Custom7",
        "Custom8",
        "Custom9",
        "Custom10",
        "Custom11",
        "Custom12",
        "Custom13",
        "Custom14",
        "Custom15",
        "Custom16",
        "Custom17",
        "Custom18",
        "Custom19",
        "Custom20",
        "Custom21",
        "Custom22",
        "Custom23",
        "Custom24",
        "Custom25",
        "Custom26",
        "Custom27",
        "Custom28",
        "Custom29",
        "Custom30",
        "Custom31",
        "Custom32",
        "Custom33",
        "Custom34",
        "Custom35",
        "Custom36",
        "Custom37",
        "Custom38",
        "Custom39",
        "Custom40",
        "Custom41",
        "Custom42",
        "Custom43",
        "Custom44",
        "Custom45",
        "Custom46",
        "Custom47",
        "Custom48",
        "Custom49",
        "Custom50",
        "Custom51",
        "Custom52",
        "Custom53",
        "Custom54",
        "Custom55",
        "Custom56",
        "Custom57",
        "Custom58",
        "Custom59",
        "Custom60",
        "Custom61",
        "Custom62",
        "Custom63",
        "Custom64",
        "Custom65",
        "Custom66",
        "Custom67",
        "Custom68",
        "Custom69",
        "Custom70",
        "Custom71",
        "Custom72",
        "Custom73",
        "Custom74",
        "Custom75",
        "Custom76",
        "Custom77",
        "Custom78",
        "Custom79",
        "Custom80",
        "Custom81",
        "Custom82",
        "Custom83",
        "Custom84",
        "Custom85",
        "Custom86",
        "Custom87",
        "Custom88",
        "Custom89",
        "Custom0_128",
        "Custom1_128",
        "Custom2_128",
        "Custom3_128",
        "Custom4_128",
        "Custom5_128",
        "Custom6_128",
        "Custom7_128",
        "Custom8_128",
        "Custom9_128",
        "Custom10_128",
        "Custom11_128",
        "Custom12_128",
        "Custom13_128",
        "Custom14_128",
        "Custom15_128",
        "Custom16_128",
        "Custom17_128",
        "Custom18_128",
        "Custom19_128",
        "Custom20_128",
        "Custom21_128",
        "Custom22_128",
        "Custom23_128",
        "Custom24_128",
        "Custom25_128",
        "Custom26_128",
        "Custom27_128",
        "Custom28_128",
        "Custom29_128",
        "Custom30_128",
        "Custom31_128",
        "Custom32_128",
        "Custom33_128",
        "Custom34_128",
        "Custom35_128",
        "Custom36_128",
        "Custom37_128",
        "Custom38_128",
        "Custom39_128",
        "Custom40_128",
        "Custom41_128",
        "Custom42_128",
        "Custom43_128",
        "Custom44_128",
        "Custom0_256",
        "Custom1_256",
        "Custom2_256",
        "Custom3_256",
        "Custom4_256",
        "Custom5_256",
        "Custom6_256",
        "Custom7_256",
        "Custom8_256",
        "Custom9_256",
        "Custom10_256",
        "Custom11_256",
        "Custom12_256",
        "Custom13_256",
        "Custom14_256",
        "Custom15_256",
        "Custom16_256",
        "Custom17_256",
        "Custom18_256",
        "Custom19_256",
        "Custom20_256",
        "Custom21_256",
        "Custom22_256",
        "Custom23_256",
        "Custom24_256",
        "Custom25_256",
        "Custom26_256",
        "Custom27_256",
        "Custom0pp",
        "Custom1pp",
        "Custom2pp",
        "Custom3pp",
        "Custom4pp",
        "Custom5pp",
        "Custom6pp",
        "Custom7pp",
        "Custom8pp",
        "Custom9pp",
        "Custom10pp",
        "Custom11pp",
        "Custom12pp",
        "Custom13pp",
        "Custom14pp",
        "Custom15pp",
        "Custom16pp",
        "Custom17pp",
        "Custom18pp",
        "Custom19pp",
        "Custom20pp",
        "Custom21pp",
        "Custom22pp",
        "Custom23pp",
        "Custom24pp",
        "Custom25pp",
        "Custom26pp",
        "Custom27pp",
        "Custom28pp",
        "Custom29pp",
        "Custom30pp",
        "Custom31pp",
        "Custom32pp",
        "Custom33pp",
        "Custom34pp",
        "Custom35pp",
        "Custom36pp",
        "Custom37pp",
        "Custom38pp",
        "Custom39pp",
        "Custom40pp",
        "Custom41pp",
        "Custom42pp",
        "Custom43pp",
        "Custom44pp",
        "Custom45pp",
        "Custom46pp",
        "Custom47pp",
        "Custom48pp",
        "Custom49pp",
        "Custom50pp",
        "Custom51pp",
        "Custom52pp",
        "Custom53pp",
        "Custom54pp",
        "Custom55pp",
        "Custom56pp",
        "Custom57pp",
        "Custom58pp",
        "Custom59pp",
        "Custom60pp",
        "Custom61pp",
        "Custom62pp",
        "Custom63pp",
        "Custom64pp",
        "Custom65pp",
        "Custom66pp",
        "Custom67pp",
        "Custom68pp",
        "Custom69pp",
        "Custom70pp",
        "Custom71pp",
        "Custom72pp",
        "Custom73pp",
        "Custom74pp",
        "Custom75pp",
        "Custom76pp",
        "Custom77pp",
        "Custom78pp",
        "Custom79pp",
        "Custom80pp",
        "Custom81pp",
        "Custom82pp",
        "Custom83pp",
        "Custom84pp",
        "Custom85pp",
        "Custom86pp",
        "Custom87pp",
        "Custom88pp",
        "Custom89pp",
        "Custom0_128pp",
        "Custom1_128pp",
        "Custom2_128pp",
        "Custom3_128pp",
        "Custom4_128pp",
        "Custom5_128pp",
        "Custom6_128pp",
        "Custom7_128pp",
        "Custom8_128pp",
        "Custom9_128pp",
        "Custom10_128pp",
        "Custom11_128pp",
        "Custom12_128pp",
        "Custom13_128pp",
        "Custom14_128pp",
        "Custom15_128pp",
        "Custom16_128pp",
        "Custom17_128pp",
        "Custom18_128pp",
        "Custom19_128pp",
        "Custom20_128pp",
        "Custom21_128pp",
        "Custom22_128pp",
        "Custom23_128pp",
        "Custom24_128pp",
        "Custom25_128pp",
        "Custom26_128pp",
        "Custom27_128pp",
        "Custom28_128pp",
        "Custom29_128pp",
        "Custom30_128pp",
        "Custom31_128pp",
        "Custom32_128pp",
        "Custom33_128pp",
        "Custom34_128pp",
        "Custom35_128pp",
        "Custom36_128pp",
        "Custom37_128pp",
        "Custom38_128pp",
        "Custom39_128pp",
        "Custom40_128pp",
        "Custom41_128pp",
        "Custom42_128pp",
        "Custom43_128pp",
        "Custom44_128pp",
        "Custom0_256pp",
        "Custom1_256pp",
        "Custom2_256pp",
        "Custom3_256pp",
        "Custom4_256pp",
        "Custom5_256pp",
        "Custom6_256pp",
        "Custom7_256pp",
        "Custom8_256pp",
        "Custom9_256pp",
        "Custom10_256pp",
        "Custom11_256pp",
        "Custom12_256pp",
        "Custom13_256pp",
        "Custom14_256pp",
        "Custom15_256pp",
        "Custom16_256pp",
        "Custom17_256pp",
        "Custom18_256pp",
        "Custom19_256pp",
        "Custom20_256pp",
        "Custom21_256pp",
        "Custom22_256pp",
        "Custom23_256pp",
        "Custom24_256pp",
        "Custom25_256pp",
        "Custom26_256pp",
        "Custom27_256pp"
    };
    /// <summary>
    /// Keys are upper-cased names; values are rectangles in atlas fractions, that is, pixels
    /// divided by 2048.
    /// </summary>
    public Dictionary<string, Rect> uvsDict = new Dictionary<string, Rect>();
    /// <summary>
    /// One slot per atlas position, 326 = 2 × 163; a null entry means the slot has no custom
    /// texture.
    /// </summary>
    private List<Texture2D> customUnitImages;

    public CustomImages()
    {
        // The list is filled with nulls so that slots can be assigned by index.
        customUnitImages = new List<Texture2D>(326);
        for (int i = 0; i < 326; i++)
        {
            customUnitImages.Add(null);
        }
        // count is the position in customImageNames: 0 to 4 are the header images, 5 to 167 the
        // 163 plain names, and 168 to 330 the same 163 names with a pp suffix.
        int count = 0;
        foreach (string customImageName in customImageNames)
        {
            if (customImageName == "NONE")
            {
                // NONE gets a negative, zero-size rectangle that lies outside the atlas.
                uvsDict[customImageName.ToUpper()] = new Rect(-1, -1, 0, 0);
            }
            else if (customImageName == "DEFAULT")
            {
                // The header images are 64-pixel squares on the row at y 3, at x 3, 70, 137 and
                // 204.
                uvsDict[customImageName.ToUpper()] = new Rect(3f / 2048f, 3f / 2048f, 64f / 2048f, 64f / 2048f);
            }
            else if (customImageName == "CustomEmitter")
            {
                uvsDict[customImageName.ToUpper()] = new Rect(70f / 2048f, 3f / 2048f, 64f / 2048f, 64f / 2048f);
            }
            else if (customImageName == "CustomSporeTower")
            {
                uvsDict[customImageName.ToUpper()] = new Rect(137f / 2048f, 3f / 2048f, 64f / 2048f, 64f / 2048f);
            }
            else if (customImageName == "CustomRunnerNest")
            {
                uvsDict[customImageName.ToUpper()] = new Rect(204f / 2048f, 3f / 2048f, 64f / 2048f, 64f / 2048f);
            }
            else if (count >= 5) // 5 is the start of a custom image
            {
                int x, y, width, height;
                // nn numbers the custom names from Custom0, and subtracting 163 gives each pp name
                // its plain twin's coordinates. Example: Custom2_128pp is at count 260, so nn is
                // 255 and then 92, which GetTextureCoords places at x 265, y 271, 128 by 128,
                // stored as Rect(265/2048, 271/2048, 128/2048, 128/2048).
                int nn = count - 5;
                if (nn >= 163) //163 is the start of the indexes of the pp names.
                {
                    nn = nn - 163;
                }
                GetTextureCoords(nn, out x, out y, out width, out height);
                uvsDict[customImageName.ToUpper()] = new Rect((x / 2048f), (y / 2048f), (width / 2048f), (height / 2048f));
            }
            count++;
        }
    }

    /// <summary>
    /// Packs three bands of rows with a 3-pixel margin and gap. Numbers 0 to 89 are 64-pixel
    /// squares, 30 per row at stride 67, on rows y 70, 137 and 204. Numbers 90 to 134 are 128-pixel
    /// squares, 15 per row at stride 131, on y 271, 402 and 533. Numbers 135 to 162 are 256-pixel
    /// squares, 7 per row at stride 259, on y 664, 923, 1182 and 1441. Example: 31 gives x 70, y
    /// 137.
    /// </summary>
    private void GetTextureCoords(int imageNumber, out int x, out int y, out int width, out int height)
    {
        if (imageNumber < 30)
        {
            x = 3 + imageNumber * 67;
            y = 70;
            width = 64;
            height = 64;
        }
        else if (imageNumber < 60)
        {
            x = 3 + (imageNumber - 30) * 67;
            y = 137;
            width = 64;
            height = 64;
        }
        else if (imageNumber < 90)
        {
            x = 3 + (imageNumber - 60) * 67;
            y = 204;
            width = 64;
            height = 64;
        }
        else if (imageNumber < 105)
        {
            // Example: 95 is the sixth 128-pixel image, so x is 3 + 5 × 131 = 658 on row y 271.
            x = 3 + (imageNumber - 90) * 131;
            y = 271;
            width = 128;
            height = 128;
        }
        else if (imageNumber < 120)
        {
            x = 3 + (imageNumber - 105) * 131;
            y = 402;
            width = 128;
            height = 128;
        }
        else if (imageNumber < 135)
        {
            x = 3 + (imageNumber - 120) * 131;
            y = 533;
            width = 128;
            height = 128;
        }
        else if (imageNumber < 142)
        {
            x = 3 + (imageNumber - 135) * 259;
            y = 664;
            width = 256;
            height = 256;
        }
        else if (imageNumber < 149)
        {
            x = 3 + (imageNumber - 142) * 259;
            y = 923;
            width = 256;
            height = 256;
        }
        else if (imageNumber < 156)
        {
            x = 3 + (imageNumber - 149) * 259;
            y = 1182;
            width = 256;
            height = 256;
        }
        else if (imageNumber < 163)
        {
            x = 3 + (imageNumber - 156) * 259;
            y = 1441;
            width = 256;
            height = 256;
        }
        else
        {
            // Reached only for numbers above 162; every caller here subtracts 163 first, so slots
            // 0 to 325 never land here.
            x = 0;
            y = 0;
            width = 64;
            height = 64;
        }
    }

    /// <summary>
    /// Returns true once the file is read and passed on, even if the bytes do not decode as an
    /// image; a read failure, such as a missing file, only logs its stack trace and returns false.
    /// </summary>
    public bool LoadUnitImage(int imageNumber, string fileName)
    {
        try
        {
            byte[] fileData = File.ReadAllBytes(fileName);
            SetUnitImage(imageNumber, fileData);
            return true;
        }
        catch (Exception ex)
        {
            Debug.Log(ex.StackTrace);
            return false;
        }
    }

    public Texture2D GetUnitImage(int imageNumber)
    {
        // Numbers outside 0 to 325 throw from the List indexer.
        return customUnitImages[imageNumber];
    }

    /// <summary>
    /// Case-insensitive linear search. The result counts the five header names, so Custom0 returns
    /// 5 while the constructor's nn for it is 0. A null name throws.
    /// </summary>
    public int GetIndexFromName(string name)
    {
        for (int i = 0; i < customImageNames.Length; i++)
        {
            if (customImageNames[i].ToUpper() == name.ToUpper())
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the live list itself, so changes made through it affect this object's slots.
    /// </summary>
    public List<Texture2D> GetUnitImages()
    {
        return customUnitImages;
    }

    public void RemoveUnitImage(int imageNumber)
    {
        // Removing also paints the atlas slot white instead of only emptying the list entry.
        SetUnitImage(imageNumber, null);
    }

    private void SetUnitImage(int imageNumber, byte[] data)
    {
        // The old texture is destroyed first, whatever the new data turns out to be.
        if (customUnitImages[imageNumber] != null)
        {
            // UnloadUnusedAssets lets Unity free assets that are no longer referenced after the
            // destroy.
            UnityEngine.Object.Destroy(customUnitImages[imageNumber]);
            customUnitImages[imageNumber] = null;
            Resources.UnloadUnusedAssets();
        }
        Texture2D texture2D = null;
        
        if (data != null)
        {
            // LoadImage resizes the texture to the decoded image, so the initial 2 by 2 size does
            // not matter.
            texture2D = new Texture2D(2, 2, TextureFormat.ARGB32, true);
            if (texture2D.LoadImage(data))
            {
                // When decoding fails, the slot is left empty and nothing is written into the
                // atlas.
                customUnitImages[imageNumber] = texture2D;
                SetUnitImageInAtlas(imageNumber, texture2D);
            }
        }
        else
        {
            customUnitImages[imageNumber] = null;
            // Clearing writes a white square into the atlas. Below 60 it is 64 px; otherwise it
            // matches the slot size.
            int slotX, slotY, slotWidth, slotHeight;
            // Numbers from 163 upward map to the same coordinates as their plain twin.
            GetTextureCoords(imageNumber < 163 ? imageNumber : imageNumber - 163, out slotX, out slotY, out slotWidth, out slotHeight);
            if (imageNumber < 60) //CUSTOM_USE_64_COUNT
            {
                texture2D = new Texture2D(64, 64, TextureFormat.ARGB32, true);
            }
            else
            {
                texture2D = new Texture2D(slotWidth, slotHeight, TextureFormat.ARGB32, true);
            }
            for (int y = 0; y < texture2D.height; y++)
            {
                for (int x = 0; x < texture2D.width; x++)
                {
                    texture2D.SetPixel(x, y, new Color(1, 1, 1, 1));
                }
            }
            SetUnitImageInAtlas(imageNumber, texture2D);
            // The white texture only serves as a pixel source and is destroyed right after
            // copying.
            UnityEngine.Object.Destroy(texture2D);
            Resources.UnloadUnusedAssets();
        }
    }

    private void SetUnitImageInAtlas(int imageNumber, Texture2D tex)
    {
        Texture2D atlas = null;
        // Slots below 163 go to the main atlas; the rest go to the pp atlas at the slot number
        // minus 163.
        if (imageNumber < 163)
        {
            atlas = GameSpace.instance.customImageAtlas;
        }
        else
        {
            atlas = GameSpace.instance.customImagePPAtlas;
        }
        try
        {
            int x, y, width, height;
            GetTextureCoords(imageNumber < 163 ? imageNumber : imageNumber - 163, out x, out y, out width, out height);

            // The source texture is written at its own size, cut to the slot size so it stays
            // within its slot; any exception is only logged.
            int w = Mathf.Min(tex.width, width);
            int h = Mathf.Min(tex.height, height);
            // Example: a 300 by 200 image in a 128 slot copies only its lower-left 128 by 128
            // pixels, while a 50 by 50 image fills the slot's lower-left 50 by 50 and leaves the
            // rest as it was. Apply then uploads the atlas to the GPU.
            atlas.SetPixels(x, y, w, h, tex.GetPixels(0, 0, w, h));
            atlas.Apply();
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }
    }

    public void ReadData(TagCompound tag)
    {
        // Each key must be a decimal slot number, since int.Parse throws otherwise; slots absent
        // from the tag keep their current image.
        foreach (KeyValuePair<string, Tag> kv in tag)
        {
            int num = int.Parse(kv.Key);
            SetUnitImage(num, (byte[])kv.Value);
        }
    }

    public TagCompound WriteData()
    {
        var tag = new TagCompound();
        // Only filled slots are written, as PNG under the slot number, which is the form ReadData
        // expects.
        for (int imageNumber = 0; imageNumber < customUnitImages.Count; imageNumber++)
        {
            if (customUnitImages[imageNumber] != null)
            {
                tag[imageNumber.ToString()] = new TagByteArray(customUnitImages[imageNumber].EncodeToPNG());
            }
        }
        return tag;
    }
}
