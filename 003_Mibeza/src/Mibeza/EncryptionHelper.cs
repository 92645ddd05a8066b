/*
 * Turns a string into Base64 text by AES-encrypting it with the class's fixed Key and IV, and
 * reverses that. Both methods read the same two fields, so DecryptAES restores only text that
 * EncryptAES produced with those values. The StreamWriter and StreamReader defaults handle the
 * text as UTF-8.
 */
using System.IO;
using System.Security.Cryptography;

namespace Mibeza
{
    public static class EncryptionHelper
    {
        // In practice you should securly store this key
        private static readonly byte[] Key = new byte[32]; // <AES_KEY_PLACEHOLDER>

        private static readonly byte[] IV = new byte[16]; // <AES_IV_PLACEHOLDER>

        public static string EncryptAES(string stringToEncrypt) {
            byte[] encrypted;
                        
            using (Aes aes = Aes.Create()) {
                aes.Key = Key;
                aes.IV = IV;
                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream msEncrypt = new MemoryStream()) {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt)) {
                            swEncrypt.Write(stringToEncrypt);
                        }

                        // ToArray is read only after the StreamWriter is disposed, because
                        // disposing it also closes the CryptoStream, which writes the final padded
                        // block; reading earlier would lose that block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            return System.Convert.ToBase64String(encrypted);
        }


        public static string DecryptAES(string stringToDecrypt) {
            byte[] received;

            try {
                received = System.Convert.FromBase64String(stringToDecrypt);
            }
            catch (System.FormatException) {
                // Input that is not valid Base64 is returned unchanged instead of decrypted, so
                // for example a value containing '!' passes straight through.
                return stringToDecrypt;
            }

            string decryptedData;

            using (Aes aes = Aes.Create()) {
                aes.Key = Key;
                aes.IV = IV;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream msDecrypt = new MemoryStream(received)) {
                    // Valid Base64 that EncryptAES did not produce is not caught here, and the
                    // cipher stream may throw when it checks the padding.
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt)) {
                            decryptedData = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return decryptedData;
        }
    }
}
