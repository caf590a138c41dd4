/*
 * Hashes a file's bytes with an algorithm from a caller-supplied factory and compares the result
 * to an expected hex string, ignoring case, so lowercase expected values also match.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Torritix.Obviria.Verification
{
    internal static class HashProvider
    {
        public static string ComputeHash(string path, Func<HashAlgorithm> algorithmFactory)
        {
            using (HashAlgorithm algorithm = algorithmFactory())

            using (FileStream fileStream = File.OpenRead(path))
            {
                // BitConverter yields "0A-FF"; removing the dashes gives "0AFF", uppercase.
                return BitConverter.ToString(algorithm.ComputeHash(fileStream)).Replace("-", "");
            }
        }

        internal static bool Verify(string expected, string path, Func<HashAlgorithm> algorithmFactory)
        {
            string hash = ComputeHash(path, algorithmFactory);

            return string.Equals(expected, hash, StringComparison.OrdinalIgnoreCase);
        }
    }
}
