using System;
using System.Text;

/// <summary>
/// Light obfuscation for texts kept in PlayerPrefs, such as the saved game and the auth token.
/// The result is Base64, so it is safe to store anywhere a string goes.
/// </summary>
public static class XORCipher
{
    private const string key = "FabrykaSamochodow";

    public static string Encrypt(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text)));
    }

    public static string Decrypt(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text)));
    }

    private static byte[] Xor(byte[] bytes)
    {
        byte[] keyBytes = Encoding.UTF8.GetBytes(key);
        byte[] result = new byte[bytes.Length];
        for (int i = 0; i < bytes.Length; i++)
        {
            result[i] = (byte)(bytes[i] ^ keyBytes[i % keyBytes.Length]);
        }
        return result;
    }
}
