/*
 * Computes a file's MD5 digest as uppercase hex without dashes and compares it to an expected
 * value ignoring case.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Torritix.Obviria.Verification
{
    public static class Md5Hash
    {
        public static string GetMD5HashString(string path)
        {
            using(StreamReader fileStream = new StreamReader(path))
            {
                using (MD5 md5 = MD5.Create())
                {
                    // Hashes the reader's underlying stream directly, so no text decoding touches
                    // the bytes.
                    return BitConverter.ToString(md5.ComputeHash(fileStream.BaseStream)).Replace("-", "");
                }
            }
        }

        public static bool Verify(string expected, string path)
        {
            string hash = GetMD5HashString(path);

            return string.Equals(expected, hash, StringComparison.OrdinalIgnoreCase);
        }
    }
}
