/*
 * Answers yes-or-no questions about files: whether they carry any Authenticode signature, whether
 * a signer's subject carries one of a fixed set of CN values, whether their hash matches, and
 * whether a path is in a fixed list of directories or executables. The static constructor expands
 * and normalises each path entry once, so later checks are case-insensitive whole-path matches.
 * Signature checks go through Authenticode.GetSigningInfo: an ExternalException from
 * WinVerifyTrust becomes false, and other exceptions are traced and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace Torritix.Obviria.Verification
{
    public static class VerificationProvider
    {
        /// <summary>
        /// A signer matches when its subject has the pair's key and one of that key's values equals
        /// the pair's value, ignoring case in both.
        /// </summary>
        private static readonly List<KeyValuePair<string, string>> attributesTorritixSigned;

        private static readonly List<string> protectedLocation;

        private static readonly List<string> allowedProcess;

        static VerificationProvider()
        {
            attributesTorritixSigned = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("CN", "Torritix"),
                new KeyValuePair<string, string>("CN", "Torritix Inc"),
                new KeyValuePair<string, string>("CN", "Torritix Inc."),
                new KeyValuePair<string, string>("CN", "Torritix Technologies Inc.")
            };
			protectedLocation = new List<string>() {};
			allowedProcess = new List<string>() {
				@"%windir%\System32\wbem\WmiPrvSE.exe",
			};

			// Each entry becomes an absolute path here, with variables such as %windir% expanded,
			// because the lookups below compare against these exact strings.
			for (int i = 0; i < protectedLocation.Count; i++)
			{
				protectedLocation[i] = Path.GetFullPath(Environment.ExpandEnvironmentVariables(protectedLocation[i]));
			}

			for (int i = 0; i < allowedProcess.Count; i++)
			{
				allowedProcess[i] = Path.GetFullPath(Environment.ExpandEnvironmentVariables(allowedProcess[i]));
			}
		}

		/// <summary>
		/// Splits the subject on commas and each part on '=', keeping only parts with exactly one
		/// '='. Repeated keys collect into one list, so "CN=A, CN=B" gives CN -&gt; [A, B]. A value
		/// holding a comma is split across parts, and a part holding a second '=' is dropped.
		/// </summary>
		private static IReadOnlyDictionary<string, List<string>> ParseCertificate(X509Certificate2 certificate)
        {
            Dictionary<string, List<string>> attributes = new Dictionary<string, List<string>>();

            var pairs = from item in certificate.Subject.Split(',')
                        let values = item.Split('=')
                        where values.Length == 2
                        select values;

            foreach (var values in pairs)
            {
                string key = values[0].Trim();

                string value = values[1].Trim();

                if (attributes.ContainsKey(key))
                {
                    attributes[key].Add(value);
                }
                else
                {
                    attributes.Add(key, new List<string> { value });
                }
            }

            return attributes;
        }

        /// <summary>
        /// True when any signer's parsed subject is non-empty and satisfies predicate.
        /// WinVerifyTrust failures give false; other exceptions, such as ArgumentException for a
        /// missing file, are rethrown after tracing.
        /// </summary>
        private static bool Exist(string path, Predicate<IReadOnlyDictionary<string, List<string>>> predicate)
        {
            if(predicate == null)
            {
                throw new ArgumentNullException("Invalid predicate");
            }

            try
            {
                var authenticode = new Authenticode(path);
				return authenticode.GetSigningInfo().Select(signature => ParseCertificate(signature.Certificate))
					.Where(attributes => attributes.Count > 0)
					.Any(predicate.Invoke);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);

                if(ex is ExternalException)
                {
                    return false;
                }

                throw;
            }
        }

        public static bool VerifyHash(string path, string hashValue, HashType hashType)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (string.IsNullOrWhiteSpace(hashValue))
            {
                throw new ArgumentNullException(nameof(hashValue));
            }

            if (File.Exists(path) == false)
            {
                throw new ArgumentException($"File '{path}' does not exists");
            }

            // The map is rebuilt on each call; a value outside it, such as (HashType)7, throws
            // NotImplementedException.
            if (!new Dictionary<HashType, Func<HashAlgorithm>>
            {
#pragma warning disable CS0618 // MD5 and SHA1 are obsolete but still accepted by this API
                { HashType.MD5, MD5.Create },
                { HashType.SHA1, SHA1.Create },
#pragma warning restore CS0618
                { HashType.SHA256, SHA256.Create },
                { HashType.SHA384, SHA384.Create },
                { HashType.SHA512, SHA512.Create }
            }.TryGetValue(hashType, out Func<HashAlgorithm> algorithmFactory))
            {
                throw new NotImplementedException("Invalid hashType");
            }

            return HashProvider.Verify(hashValue, path, algorithmFactory);
        }

        /// <summary>
        /// A file that WinVerifyTrust rejects returns false instead of having its signers counted;
        /// a path that does not exist throws ArgumentException.
        /// </summary>
        public static bool IsSigned(string path)
        {
            try
            {
                var authenticode = new Authenticode(path);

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
            return Exist(pathName, item => attributesTorritixSigned.Any(pair => item.Any(attr => attr.Key.Equals(pair.Key, StringComparison.OrdinalIgnoreCase) && attr.Value.Contains(pair.Value, StringComparer.OrdinalIgnoreCase))));
        }

        public static bool IsProtectedLocation(string pathName)
        {
            // Compares the file's parent directory, so only files directly inside a listed
            // directory match, not files in its subdirectories.
            string fullPath = Path.GetDirectoryName(Path.GetFullPath(pathName));
            return protectedLocation.Any(item => item.Equals(fullPath, StringComparison.InvariantCultureIgnoreCase));
        }

        public static bool IsAllowedProcess(string pathName)
        {
            // A relative path resolves against the current directory first; the match is on the
            // whole path, ignoring case.
            string fullPathName = Path.GetFullPath(pathName);

            return allowedProcess.Any(item => item.Equals(fullPathName, System.StringComparison.InvariantCultureIgnoreCase));
        }
    }


}
