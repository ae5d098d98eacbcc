/*
 * Saves and restores the application's Settings.Default through an AES-encrypted text file.
 * ExportSettings writes each setting as a Name=value line, encrypts the text and stores it as hex.
 * ImportSettings reverses this, converts each known value back to its property type and saves.
 * Both paths use the same key and IV fields, so files only round-trip between builds that share
 * them.
 */
using RenneRia.Properties;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RenneRia
{
    public static class SettingsManager
    {
        /// <summary>
        /// The UTF-8 bytes of this string are the AES key, and Aes accepts only 16-, 24- or 32-byte
        /// keys.
        /// </summary>
        private static readonly byte[] encryptionKey = Encoding.UTF8.GetBytes("Your_32_Character_Secret_Key_123");
        /// <summary>
        /// AES requires a 16-byte IV, and Encrypt and Decrypt must use the same one for a file to
        /// decrypt.
        /// </summary>
        private static readonly byte[] iv = Encoding.UTF8.GetBytes("Your16CharInitVe");

        public static void ExportSettings(string filePath)
        {
            var settings = RenneRia.Properties.Settings.Default;
            var sb = new StringBuilder();

            foreach (System.Configuration.SettingsProperty prop in settings.Properties)
            {
                // A null setting value is written as an empty value, for example "Name=".
                string value = settings[prop.Name]?.ToString() ?? string.Empty;
                sb.AppendLine($"{prop.Name}={value}");
            }

            // Each byte becomes two uppercase hex digits with the dashes removed, for example
            // 0x0A, 0xFF → "0AFF".
            string encryptedText = BitConverter.ToString(Encrypt(sb.ToString())).Replace("-", "");
            File.WriteAllText(filePath, encryptedText);
        }

        public static void ImportSettings(string filePath)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException("Settings file not found.");

            // Blank lines are dropped, and both CRLF and LF endings are accepted.
            string[] lines = Decrypt(HexStringToBytes(File.ReadAllText(filePath)))
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

            var settings = RenneRia.Properties.Settings.Default;

            foreach (var line in lines)
            {
                // Splitting at the first '=' only keeps any later '=' in the value: "a=b=c" gives
                // key "a" and value "b=c".
                var parts = line.Split(new[] { '=' }, 2);
                if (parts.Length == 2)
                {
                    string key = parts[0];
                    string value = parts[1];

                    // Keys with no matching setting are skipped silently.
                    if (settings.Properties[key] != null)
                    {
                        // ChangeType parses using the current culture and throws if the text does
                        // not fit the property type.
                        settings[key] = Convert.ChangeType(value, settings.Properties[key].PropertyType);
                    }
                }
            }

            settings.Save();
        }

        private static byte[] Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = encryptionKey;
                aes.IV = iv;
                using (var msEncrypt = new MemoryStream())
                using (var csEncrypt = new CryptoStream(msEncrypt, aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (var swEncrypt = new StreamWriter(csEncrypt))
                {
                    swEncrypt.Write(plainText);
                    // Closing the writer flushes the final padded block into the MemoryStream
                    // before ToArray reads it.
                    swEncrypt.Close();
                    return msEncrypt.ToArray();
                }
            }
        }

        private static string Decrypt(byte[] cipherText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = encryptionKey;
                aes.IV = iv;
                using (var msDecrypt = new MemoryStream(cipherText))
                using (var csDecrypt = new CryptoStream(msDecrypt, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var srDecrypt = new StreamReader(csDecrypt))
                {
                    return srDecrypt.ReadToEnd();
                }
            }
        }

        private static byte[] HexStringToBytes(string hex)
        {
            // Reads two characters per byte, so a trailing odd character is ignored: "ABC" yields
            // one byte, 0xAB.
            return Enumerable.Range(0, hex.Length / 2)
                .Select(x => Convert.ToByte(hex.Substring(x * 2, 2), 16))
                .ToArray();
        }
    }
}
