using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MD5 as 32 lowercase hex digits. Mission GUIDs and request checksums are made with it, so the
/// format must not change.
/// </summary>
public static class SimpleMD5
{
    public static string Hash(byte[] data)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] digest = md5.ComputeHash(data);
            StringBuilder sb = new StringBuilder(32);
            foreach (byte b in digest)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Hash of the text's UTF-8 bytes.
    /// </summary>
    public static string Hash(string text)
    {
        return Hash(Encoding.UTF8.GetBytes(text));
    }
}
