/*
 * Encodes settings that differ from the defaults, flips one bit of the encoding, and checks that
 * ReadEncoding of that Base64 returns false while a default object's encoding stays byte-for-byte
 * the same.
 */
using System;
using Xunit;

// A damaged mission code (Base64 of GetEncodingData) is refused and changes nothing.
public class ProceduralMapSettingsTests
{
    static ProceduralMapSettings Custom()
    {
        ProceduralMapSettings s = new ProceduralMapSettings();
        s.Defaults(true);
        s.mapLandSeed = 123456;
        s.mapEnemySeed = -7;
        s.mapWidth = 300;
        s.emitters = 9;
        s.doppelType = 18;
        s.shipInventory[20] = 15;
        return s;
    }

    [Fact]
    public void DamagedCodeIsRefusedAndChangesNothing()
    {
        byte[] data = Custom().GetEncodingData();
        // Flipping bit 2 of byte 10 needs the encoding to be at least 11 bytes long, or this line
        // throws.
        data[10] ^= 0x04;
        ProceduralMapSettings r = new ProceduralMapSettings();
        r.Defaults(true);
        byte[] before = r.GetEncodingData();
        Assert.False(r.ReadEncoding(Convert.ToBase64String(data)));
        Assert.Equal(before, r.GetEncodingData());
    }
}
