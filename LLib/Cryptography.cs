/*
 * Computes hexadecimal digest strings from text: SHA-256 over UTF-8 bytes as uppercase hex, and
 * MD5 over ASCII bytes as lowercase hex.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LLib
{
    public static class Cryptography
    {
        /// <summary>
        /// Sha256文字列を返す
        /// </summary>
        /// <param name="text">暗号化する文字列</param>
        /// <returns>暗号化された文字列</returns>
        public static string Sha256Hash(string text)
        {
            // Null or empty text returns an empty string without hashing. BitConverter gives pairs
            // such as "AB-CD", so stripping the dashes leaves 64 uppercase hex characters.
            return string.IsNullOrEmpty(text) ? string.Empty : BitConverter.ToString(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
        }

        public static string MD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                // ASCII encoding turns each non-ASCII character into '?', so inputs that differ
                // only there hash alike.
                var bytes = Encoding.ASCII.GetBytes(input);
                var hash = md5.ComputeHash(bytes);

                var builder = new StringBuilder();
                for (var i = 0; i < hash.Length; i++)
                {
                    // The "x2" format writes each byte as two lowercase hex digits, 32 characters
                    // for the 16-byte digest.
                    builder.Append(hash[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
