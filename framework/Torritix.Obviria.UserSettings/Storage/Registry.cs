using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Torritix.Obviria.Storage
{
    /// <summary>Values kept for the configured custom catalogs.</summary>
    public static class Registry
    {
        /// <summary>
        /// The SHA-256 (hex) of each path that is a readable file (local or UNC); other paths (URLs, missing files) have none.
        /// </summary>
        public static Dictionary<string, string> CalculateHash(string[] paths)
        {
            var hashes = new Dictionary<string, string>();
            foreach (string path in paths ?? Array.Empty<string>())
            {
                try
                {
                    if (Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && uri.IsFile && File.Exists(uri.LocalPath))
                    {
                        using (FileStream file = File.OpenRead(uri.LocalPath))
                        {
                            hashes[path] = Convert.ToHexString(SHA256.HashData(file));
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                }
            }
            return hashes;
        }
    }
}
