/*
 * Checks that a caller-supplied path resolves to a place under the app's local or install folder,
 * and returns the path with the spelling found on disk. Each overload taking a directory and a
 * name rejects a rooted name, combines a relative one with the directory, and delegates to the
 * single-path overload. ValidateExistedFilePath requires the file to exist, matching its name
 * case-insensitively among the directory's files. ValidatePath requires only the directory to
 * exist, and rebuilds the file name from its printable ASCII characters that are valid in paths.
 * Every failure, including any exception, is reported as false with an empty out value.
 */
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Obviria.Logger;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LorveVan
{
    public sealed class PathValidator : IPathValidator
    {
        /// <summary>
        /// Captured once, when the type is initialized; later changes to ApplicationData are not
        /// seen.
        /// </summary>
        private static readonly string _LocalFolder = ApplicationData.LocalFolder;
        private static readonly string _InstallFolder = ApplicationData.InstallFolder;
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PathValidator));

        public bool ValidateExistedFilePath(string directory, string fileName, out string canonicalFilePath, bool checkDirectory = true)
        {
            // Rooted names are refused because Path.Combine would return a rooted second argument
            // as-is, replacing the directory; '..' segments pass here and are resolved by
            // GetFullPath in the callee.
            if (!Path.IsPathRooted(fileName))
            {
                return ValidateExistedFilePath(Path.Combine(directory, fileName), out canonicalFilePath, checkDirectory);
            }
            canonicalFilePath = "";
            return false;
        }

        public bool ValidateExistedFilePath(string filePath, out string canonicalFilePath, bool checkDirectory = true)
        {
            canonicalFilePath = "";
            try
            {
                // GetFullPath resolves '.' and '..' first, so the folder check runs on the final
                // location; for example, C:\App\Local\..\x.txt is checked as C:\App\x.txt.
                var fullPath = Path.GetFullPath(filePath);
                var fileName = Path.GetFileName(fullPath);
                var directoryName = Path.GetDirectoryName(fullPath) ?? "";
                if (checkDirectory && !IsValidDirectory(directoryName))
                {
                    _Logger.Error($"ValidateExistedFilePath: {filePath} doesn't under {_LocalFolder} or {_InstallFolder}. Access denied.");
                    return false;
                }
                // Scanning the listing, rather than testing existence, lets the result carry the
                // on-disk spelling of the name; a missing directory throws and lands in the catch.
                foreach (var existFilePath in Directory.EnumerateFiles(directoryName))
                {
                    var existFileName = Path.GetFileName(existFilePath) ?? "";

                    // The comparison is invariant and ignores case: a request for DATA.JSON
                    // matches data.json and returns the path spelled data.json.
                    if (String.Compare(existFileName, fileName, true, CultureInfo.InvariantCulture) == 0)
                    {
                        canonicalFilePath =existFilePath;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"ValidateExistedFilePath: Failed to validate existed file path: {filePath}", ex);
                return false;
            }

            return false;
        }

        public bool ValidatePath(string directory, string fileName, out string canonicalFilePath, bool checkDirectory = true)
        {
            if (!Path.IsPathRooted(fileName))
            {
                return ValidatePath(Path.Combine(directory, fileName), out canonicalFilePath, checkDirectory);
            }
            canonicalFilePath = "";
            return false;
        }

        public bool ValidatePath(string filePath, out string canonicalFilePath, bool checkDirectory = true)
        {
            canonicalFilePath = "";
            try
            {
                var fullPath = Path.GetFullPath(filePath);
                var fileName = Path.GetFileName(fullPath);
                var directoryName = Path.GetDirectoryName(fullPath) ?? "";
                if (checkDirectory && !IsValidDirectory(directoryName))
                {
                    _Logger.Error($"ValidatePath: {filePath} doesn't under {_LocalFolder} or {_InstallFolder}. Access denied.");
                    return false;
                }
                // A name made up only of dropped characters, or an empty name from a path ending
                // in a separator, fails here.
                if (string.IsNullOrEmpty(RemoveInvalidPathCharacters(fileName)))
                {
                    return false;
                }
                // The directory is confirmed by listing its parent with the directory's own name
                // as the search pattern, which yields the existing entry with its on-disk
                // spelling.
                var parentDirectory = Path.GetDirectoryName(directoryName) ?? "";
                if (!string.IsNullOrEmpty(parentDirectory))
                {
                    foreach (var existPath in Directory.EnumerateDirectories(parentDirectory, Path.GetFileName(directoryName)))
                    {
                        // Only a full-path match that ignores case is taken, and its spelling
                        // becomes the prefix of the result.
                        if (string.Compare(directoryName, existPath, true, CultureInfo.InvariantCulture) == 0)
                        {
                            // The result uses the filtered file name, so the returned path can
                            // differ from the request when characters were dropped.
                            canonicalFilePath = Path.Combine(existPath, RemoveInvalidPathCharacters(fileName));
                            break;
                        }
                    }
                }
                else
                {
                    // With no parent, the directory is a drive root such as C:\, so it is matched
                    // against the logical drive list instead.
                    foreach (var existPath in Directory.GetLogicalDrives())
                    {
                        if (string.Compare(existPath, directoryName, true, CultureInfo.InvariantCulture) == 0)
                        {
                            canonicalFilePath = Path.Combine(existPath, RemoveInvalidPathCharacters(fileName));
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"ValidatePath: Failed to validate file path: {filePath}", ex);
                return false;
            }

            // Empty here means no matching directory or drive was found; the file itself need not
            // exist.
            return !string.IsNullOrEmpty(canonicalFilePath);
        }

        private static string RemoveInvalidPathCharacters(string fileName)
        {
            // The map is rebuilt on every call: the kept codes are 32 through 126, minus any
            // returned by GetInvalidPathChars. A tab (9) or a non-ASCII letter is removed, so
            // "é.txt" becomes ".txt".
            var invalidPathCharMap = Array.ConvertAll(Path.GetInvalidPathChars(), c => (int)c).ToList();
            var validCharMap = Enumerable.Range(32, 127 - 32).Except(invalidPathCharMap).ToDictionary(x => x, x => x);
            var validName = new StringBuilder();
            foreach (var c in fileName)
            {
                // The char converts implicitly to its int code for the dictionary lookup.
                if (validCharMap.TryGetValue(c, out var validC))
                {
                    validName.Append((char)validC);
                }
            }
            return validName.ToString();
        }

        private static bool IsValidDirectory(string directory)
        {
            // A prefix test on the full directory path against the two permitted folders,
            // bounded at a directory separator.
            return IsUnderFolder(directory, _LocalFolder) || IsUnderFolder(directory, _InstallFolder);
        }

        private static bool IsUnderFolder(string directory, string folder)
        {
            // Trailing separators are trimmed from the folder, so both C:\Data and C:\Data\ work
            // as roots. The separator appended for StartsWith keeps C:\DataOther from passing as
            // under C:\Data. All comparisons here are case-sensitive.
            var root = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return directory == folder || directory == root || directory.StartsWith(root + Path.DirectorySeparatorChar);
        }
    }
}
