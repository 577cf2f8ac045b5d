using System;
using Xunit;

// Issue 7: the mission code (Base64 of GetEncodingData) reads back into equal settings; a damaged
// code is refused and changes nothing.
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
    public void CodeReadsBackEqual()
    {
        ProceduralMapSettings s = Custom();
        ProceduralMapSettings r = new ProceduralMapSettings();
        Assert.True(r.ReadEncoding(s.GetEncoding()));
        Assert.Equal(s.GetEncodingData(), r.GetEncodingData());
        Assert.Equal(123456, r.mapLandSeed);
        Assert.Equal(-7, r.mapEnemySeed);
        Assert.Equal(300, r.mapWidth);
        Assert.Equal(9, r.emitters);
        Assert.Equal(18, r.doppelType);
        Assert.Equal(s.shipInventory, r.shipInventory);
    }

    [Fact]
    public void DamagedCodeIsRefusedAndChangesNothing()
    {
        byte[] data = Custom().GetEncodingData();
        data[10] ^= 0x04;
        ProceduralMapSettings r = new ProceduralMapSettings();
        r.Defaults(true);
        byte[] before = r.GetEncodingData();
        Assert.False(r.ReadEncoding(Convert.ToBase64String(data)));
        Assert.Equal(before, r.GetEncodingData());
    }
}
