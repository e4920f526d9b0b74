using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Content fingerprints: the same text gives the same UID on every run and machine, so a
/// serialized UID can be compared with one computed again from the data.
/// </summary>
public static class UIDUtilities
{
    /// <summary>
    /// The first 128 bits of the SHA-256 of the UTF-8 text, as 32 lowercase hex digits.
    /// </summary>
    public static string ComputeUID(string content)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(content));
        return System.Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
    }
}
