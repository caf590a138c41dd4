/*
 * Provides static checks on files: a hash comparison, whether a file has any Authenticode signer,
 * whether a signer's subject matches a fixed list of CN names, and whether a path lies in a listed
 * directory or names a listed executable. The static constructor builds the lists once, expanding
 * environment variables and normalizing each entry to a full path. Later comparisons can therefore
 * be case-insensitive string equality on full paths. Signature checks go through Authenticode and
 * turn its ExternalException into false, while other exceptions pass through.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Torritix.Obviria.Verification
{
    public static class VerificationProvider
    {
        private static readonly List<KeyValuePair<string, string>> attributesTorritixSigned;
        private static readonly List<string> protectedLocation;
        private static readonly List<string> allowedProcess;

        static VerificationProvider()
        {
            // Key and value pairs that IsTorritixSigned looks for in a signer subject: the key
            // matches ignoring case, and the value must equal one of that key's values ignoring
            // case.
            attributesTorritixSigned = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("CN", "Torritix"),
                new KeyValuePair<string, string>("CN", "Torritix Inc"),
                new KeyValuePair<string, string>("CN", "Torritix Inc."),
                new KeyValuePair<string, string>("CN", "Torritix Technologies Inc."),
            };

            // Empty as initialized, so IsProtectedLocation returns false for any path it can
            // resolve.
            protectedLocation = new List<string>
            {
            };

            allowedProcess = new List<string>
            {
                $@"%windir%\System32\wbem\WmiPrvSE.exe"
            };

            // Entries are stored expanded and full so they compare directly with Path.GetFullPath
            // results; for example %windir% becomes the Windows directory.
            for (int i = 0; i < protectedLocation.Count; i++)
            {
                protectedLocation[i] = Path.GetFullPath(Environment.ExpandEnvironmentVariables(protectedLocation[i]));
            }

            for (int i = 0; i < allowedProcess.Count; i++)
            {
                allowedProcess[i] = Path.GetFullPath(Environment.ExpandEnvironmentVariables(allowedProcess[i]));
            }
        }

        #region Utilities

        private static IReadOnlyDictionary<string, List<string>> ParseCertificate(X509Certificate2 certificate)
        {
            var subjectName = new Dictionary<string, List<string>>();

            // Splits the subject on commas outside quotes, then each part at its first '=',
            // dropping parts with no '=' or an empty key; for example CN="A, B", O=X gives CN with
            // value A, B and O with value X.
            var attributes = SplitOutsideQuotes(certificate.Subject, ',')
                                        .Select(item => new { Item = item, Index = item.IndexOf('=') })
                                        .Where(entry => entry.Index > 0)
                                        .Select(entry => new[] { entry.Item.Substring(0, entry.Index), entry.Item.Substring(entry.Index + 1) });

            foreach (var pair in attributes)
            {
                var key = pair[0].Trim();
                var value = Unquote(pair[1].Trim());

                // Repeated keys, such as several OU entries, collect all their values in order.
                if (subjectName.ContainsKey(key))
                {
                    subjectName[key].Add(value);
                }
                else
                {
                    subjectName.Add(key, new List<string> { value });
                }
            }

            return subjectName;
        }

        private static List<string> SplitOutsideQuotes(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            var quoted = false;

            foreach (var c in text)
            {
                // A quote flips the quoted state but is still kept in the part for Unquote to
                // strip later; a doubled quote flips the state twice and leaves it unchanged.
                if (c == '"')
                {
                    quoted = !quoted;
                }

                if (c == separator && !quoted)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }

            // The last part is added after the loop, so an empty subject yields one empty part,
            // which ParseCertificate then drops because it has no '='.
            parts.Add(current.ToString());
            return parts;
        }

        private static string Unquote(string value)
        {
            // Only a value wrapped in quotes at both ends changes: the outer quotes are removed
            // and each doubled quote becomes one.
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                return value.Substring(1, value.Length - 2).Replace("\"\"", "\"");
            }

            return value;
        }

        private static bool Exist(string path, Predicate<IReadOnlyDictionary<string, List<string>>> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("Invalid predicate");
            }

            try
            {
                var authenticode = new Authenticode(path);
                // True when the parsed subject of any signature, with at least one attribute,
                // satisfies the predicate.
                return authenticode.GetSigningInfo()
                    .Select(signature => ParseCertificate(signature.Certificate))
                    .Where(attributes => attributes.Count > 0)
                    .Any(predicate.Invoke);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                // Trust failures become false; anything else, such as the ArgumentException from
                // Authenticode for a missing file, is rethrown after tracing.
                if (ex is ExternalException)
                {
                    return false;
                }
                throw;
            }
        }

        #endregion

        public static bool VerifyHash(string path, string hashValue, HashType hashType)
        {
            // Blank arguments and missing files are rejected before any hashing starts.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (string.IsNullOrWhiteSpace(hashValue))
            {
                throw new ArgumentNullException(nameof(hashValue));
            }

            if (!File.Exists(path))
            {
                throw new ArgumentException($"File '{path}' does not exists");
            }

            // Maps each supported HashType to its factory; HashProvider creates and disposes one
            // algorithm instance per call.
            var factories = new Dictionary<HashType, Func<HashAlgorithm>>
            {
                {HashType.MD5, MD5.Create},
                {HashType.SHA1, SHA1.Create},
                {HashType.SHA256, SHA256.Create},
                {HashType.SHA384, SHA384.Create},
                {HashType.SHA512, SHA512.Create},
            };

            if (!factories.TryGetValue(hashType, out Func<HashAlgorithm> algorithmFactory))
            {
                // Any HashType without an entry in the map throws.
                throw new NotImplementedException("Invalid hashType");
            }
            return HashProvider.Verify(hashValue, path, algorithmFactory);
        }

        public static bool IsSigned(string path)
        {
            try
            {
                var authenticode = new Authenticode(path);
                // True when at least one signer certificate was found; trust failures give false
                // through the catch below.
                return authenticode.GetSigningInfo().Count > 0;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                if (ex is ExternalException)
                {
                    return false;
                }
                throw;
            }
        }

        public static bool IsTorritixSigned(string pathName)
        {
            // Matches when some signer subject has a listed key whose values include the paired
            // name exactly, ignoring case; Contains here is the list lookup with a comparer, so a
            // name that merely contains a listed one does not match.
            return Exist(pathName, item => attributesTorritixSigned.Any(pair =>
                                            item.Any(attr =>
                                                attr.Key.Equals(pair.Key, StringComparison.OrdinalIgnoreCase) &&
                                                attr.Value.Contains(pair.Value, StringComparer.OrdinalIgnoreCase))));
        }

        public static bool IsProtectedLocation(string pathName)
        {
            // Compares the directory holding the file, not the file path itself, with the stored
            // directories.
            var fullPath = Path.GetDirectoryName(Path.GetFullPath(pathName));
            return protectedLocation.Any(item => item.Equals(fullPath, StringComparison.InvariantCultureIgnoreCase));
        }

        public static bool IsAllowedProcess(string pathName)
        {
            // The argument is made full, but its environment variables are not expanded; a
            // relative path is resolved against the current directory.
            var fullPathName = Path.GetFullPath(pathName);
            return allowedProcess.Any(item => item.Equals(fullPathName, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
