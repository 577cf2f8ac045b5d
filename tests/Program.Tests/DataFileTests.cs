using Xunit;

public class DataFileTests
{
    [Fact]
    public void StockShipLoadsIntoBuildShipData()
    {
        int[,] hull;
        int cx, cy;
        BuildShipData bsd = ShipBrowserPanel.GetShipData("LATHE", out hull, out cx, out cy);
        Assert.Equal("LATHE", bsd.shipName);
        Assert.Equal(1, hull[cx, cy]);
        Assert.Contains(bsd.modulePlans, m => m.moduleType == ShipPlan.ModuleType.LATHE);
    }

    [Fact]
    public void EmbeddedMissionPreloadsItsSizeAndGuid()
    {
        int w, h;
        string version, title, desc, guid;
        SaveGameManager.PreLoadMissionEmbedded(out w, out h, out version, out title, out desc, out guid, "1Story");
        Assert.Equal(192, w);
        Assert.Equal(128, h);
        Assert.Equal("1Story", guid);
        Assert.False(string.IsNullOrEmpty(title));
    }
}
