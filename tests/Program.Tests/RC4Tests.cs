using System;
using System.Text;
using Xunit;

// Issue 5: score and corporation-name uploads are RC4 of the UTF-8 text, posted as lowercase hex.
public class RC4Tests
{
    [Fact]
    public void UploadHexDecipheredWithTheSameKeyGivesTheTextBack()
    {
        // The published RC4 test vector: what a standard RC4 on the server reads.
        Assert.Equal("bbf316e8d940af0ad3", RC4.GetHexFromBytes(RC4.Cipher("Key", "Plaintext")));

        string data = "Acme Corp\nJane\n1\n" + SimpleMD5.Hash(Encoding.UTF8.GetBytes("Acme Corp\nJane\n1\n"));
        string hex = RC4.GetHexFromBytes(RC4.Cipher("RC4_KEY_PLACEHOLDER", data));
        Assert.Matches("^[0-9a-f]+$", hex);

        // RC4 with the same key again: XOR with the same key stream (the cipher of NULs).
        byte[] sent = Convert.FromHexString(hex);
        byte[] stream = RC4.Cipher("RC4_KEY_PLACEHOLDER", new string('\0', sent.Length));
        byte[] back = new byte[sent.Length];
        for (int i = 0; i < sent.Length; i++)
            back[i] = (byte)(sent[i] ^ stream[i]);
        Assert.Equal(data, Encoding.UTF8.GetString(back));
    }
}
