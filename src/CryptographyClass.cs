/*
 * Encrypts and decrypts byte arrays with AES in CBC mode. Both directions build the cipher from
 * the same fixed key and IV, so Decrypt reverses only what Encrypt produced. Bytes from anything
 * else throw CryptographicException on padding.
 */
using System.Security.Cryptography;
using System.Text;

namespace Modules.Helpers
{
    /// <summary>
    /// Encrypts the serialized saved game, the copy sent to the server and to the cloud.
    /// </summary>
    public static class CryptographyClass
    {
        private const string key = "FabrykaSamochodowZapisGryKlucz01";
        private const string initializationVector = "FabrykaWektorIV!";

        public static byte[] Encrypt(byte[] data)
        {
            using (Aes aes = CreateAes())
            {
                return aes.EncryptCbc(data, aes.IV);
            }
        }

        public static byte[] Decrypt(byte[] data)
        {
            using (Aes aes = CreateAes())
            {
                return aes.DecryptCbc(data, aes.IV);
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            // Aes accepts only 16, 24 or 32-byte keys and a 16-byte IV, so changing either
            // string's byte length makes these setters throw.
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = Encoding.UTF8.GetBytes(initializationVector);
            return aes;
        }
    }
}
