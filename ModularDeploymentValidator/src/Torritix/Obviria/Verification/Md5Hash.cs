using Torritix.Obviria.FrameworkCore.Storage;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Torritix.Obviria.Verification
{
    public static class Md5Hash
    {
        /// <summary>
        /// Return hashed string
        /// </summary>
        /// <param name="path">file name</param>
        /// <returns>MD5 hash</returns>
        public static string GetMD5HashString(string path)
        {
            // Only the underlying stream is hashed, so raw bytes are used and text decoding has no
            // effect.
            using (var reader = new StreamReader(path))
            using (var md5Hash = MD5.Create())
            {
                var hash = md5Hash.ComputeHash(reader.BaseStream);

                // Return the hexadecimal string.
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        /// <summary>
        /// Comparison for hashes
        /// </summary>
        /// <param name="expected">expected hash</param>
        /// <param name="path">file to hash and compare</param>
        public static bool Verify(string expected, string path)
        {
            // Throws if the file cannot be opened; a null expected never matches.
            var actual = GetMD5HashString(path);
            return string.Equals(expected, actual, StringComparison.OrdinalIgnoreCase);
        }
    }

}
