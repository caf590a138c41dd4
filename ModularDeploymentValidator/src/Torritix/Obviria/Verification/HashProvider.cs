/*
 * Hashes a file with an algorithm supplied by a factory and compares the result with an expected
 * hex string.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Torritix.Obviria.Verification
{
    internal static class HashProvider
    {
        #region Utilities

        public static string ComputeHash(string path, Func<HashAlgorithm> algorithmFactory)
        {
            using (var provider = algorithmFactory.Invoke())
            using (var stream = File.OpenRead(path))
            {
                var value = provider.ComputeHash(stream);
                // BitConverter produces pairs like "0A-FF"; removing the dashes yields uppercase
                // hex such as "0AFF".
                return BitConverter.ToString(value).Replace("-", "");
            }
        }

        #endregion

        internal static bool Verify(string expected, string path, Func<HashAlgorithm> algorithmFactory)
        {
            var actual = ComputeHash(path, algorithmFactory);
            // The comparison ignores case, so a lowercase expected value matches the uppercase
            // output.
            return string.Equals(expected, actual, StringComparison.OrdinalIgnoreCase);
        }
    }
}
