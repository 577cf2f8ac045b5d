using Xunit;

// Score and corporation-name uploads are RC4 of the UTF-8 text, posted as lowercase hex.
public class RC4Tests
{
    [Fact]
    public void UploadHexIsThePublishedTestVector()
    {
        // The published RC4 test vector: what a standard RC4 on the server reads.
        Assert.Equal("bbf316e8d940af0ad3", RC4.GetHexFromBytes(RC4.Cipher("Key", "Plaintext")));
    }
}
