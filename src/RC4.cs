using System.Text;

/// <summary>
/// The RC4 stream cipher used to wrap score and corporation-name submissions, and the hex form
/// they are posted in.
/// </summary>
public static class RC4
{
    /// <summary>
    /// Enciphers the UTF-8 bytes of data with the UTF-8 bytes of key. Running the result through
    /// RC4 again with the same key gives the data back.
    /// </summary>
    public static byte[] Cipher(string key, string data)
    {
        return Cipher(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(data));
    }

    private static byte[] Cipher(byte[] key, byte[] data)
    {
        // Key scheduling.
        byte[] s = new byte[256];
        for (int i = 0; i < 256; i++)
        {
            s[i] = (byte)i;
        }
        int j = 0;
        for (int i = 0; i < 256; i++)
        {
            j = (j + s[i] + key[i % key.Length]) & 255;
            byte t = s[i];
            s[i] = s[j];
            s[j] = t;
        }

        // Keystream XOR data.
        byte[] result = new byte[data.Length];
        int a = 0;
        int b = 0;
        for (int n = 0; n < data.Length; n++)
        {
            a = (a + 1) & 255;
            b = (b + s[a]) & 255;
            byte t = s[a];
            s[a] = s[b];
            s[b] = t;
            result[n] = (byte)(data[n] ^ s[(s[a] + s[b]) & 255]);
        }
        return result;
    }

    /// <summary>
    /// Two lowercase hex digits per byte, in order.
    /// </summary>
    public static string GetHexFromBytes(byte[] data)
    {
        StringBuilder sb = new StringBuilder(data.Length * 2);
        foreach (byte b in data)
        {
            sb.Append(b.ToString("x2"));
        }
        return sb.ToString();
    }
}
