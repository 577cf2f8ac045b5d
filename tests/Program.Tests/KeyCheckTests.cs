using Xunit;

// Issue 7: the key checks stay in force: no key passes.
public class KeyCheckTests
{
    [Fact]
    public void GameKeyIsRefused()
    {
        uint keyHash, keyCheck;
        Assert.False(Encoder.CheckKey("ABCD-EFGH-IJKL-MNOP", out keyHash, out keyCheck));
    }

    [Fact]
    public void CNKeyIsRefused()
    {
        uint version, score;
        Assert.False(CNEncoder.CheckKey("ABCD-EFGH-IJKL-MNOP", out version, out score));
    }
}
