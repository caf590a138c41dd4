using System;
using System.IO;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.Utility
{
    /// <summary>
    /// The update service's folders, and checks of the file, folder and URL paths it is given.
    /// </summary>
    public static class FilePathUtility
    {
        public enum PathValidationResult
        {
            ValidationSucceeded,
            Success = ValidationSucceeded,
            InvalidPath,
            InvalidExtension,
            UncNotAllowed,
            HttpNotAllowed,
            NotFound
        }

        /// <summary>The folder of the running service.</summary>
        public static string UpdateServiceFullPath => AppContext.BaseDirectory;

        /// <summary>The service's working folder for catalogs and inventory files.</summary>
        public static string TempPath => CreatedFolder(Path.Combine(Path.GetTempPath(), "Torritix", "UpdateService"));

        /// <summary>The folder update packages write their logs to.</summary>
        public static string UpdatePackageLogPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "UpdateService", "Log");

        public static bool CheckFileExists(string path, Action<Exception> exceptionReporter = null, bool allowUncPath = false)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(path) && (allowUncPath || !new Uri(Path.GetFullPath(path)).IsUnc) && File.Exists(path);
            }
            catch (Exception ex)
            {
                exceptionReporter?.Invoke(ex);
                return false;
            }
        }

        public static bool ExtensionMatch(string extension, string expected)
        {
            return string.Equals(extension?.TrimStart('.'), expected?.TrimStart('.'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Checks a folder path; <paramref name="validPath"/> is the full path.</summary>
        public static PathValidationResult ValidateDirectoryPath(string path, out string validPath, bool allowUncPath = false, Action<Exception> exceptionReporter = null, bool checkExistence = false)
        {
            validPath = null;
            try
            {
                if (string.IsNullOrWhiteSpace(path) || Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && !uri.IsFile)
                {
                    return PathValidationResult.InvalidPath;
                }
                validPath = Path.GetFullPath(path);
                if (!allowUncPath && new Uri(validPath).IsUnc)
                {
                    return PathValidationResult.UncNotAllowed;
                }
                return !checkExistence || Directory.Exists(validPath) ? PathValidationResult.ValidationSucceeded : PathValidationResult.NotFound;
            }
            catch (Exception ex)
            {
                exceptionReporter?.Invoke(ex);
                return PathValidationResult.InvalidPath;
            }
        }

        /// <summary>
        /// Checks a file path or URL: its extension must be one of <paramref name="validExtensions"/>; http(s) URLs
        /// only with <paramref name="allowHttp"/>, UNC paths only with <paramref name="allowUncPath"/>.
        /// </summary>
        public static PathValidationResult ValidateFilePath(string path, out string validPath, out bool isUri, out bool isUnc, bool allowUncPath = false,
            string[] validExtensions = null, Action<Exception> exceptionReporter = null, bool checkExistence = true, bool allowHttp = false)
        {
            validPath = null;
            isUri = false;
            isUnc = false;
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out Uri uri))
                {
                    return PathValidationResult.InvalidPath;
                }
                isUri = uri.IsAbsoluteUri && !uri.IsFile;
                if (isUri)
                {
                    if (!allowHttp || uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                    {
                        return PathValidationResult.HttpNotAllowed;
                    }
                    validPath = uri.AbsoluteUri;
                }
                else
                {
                    validPath = Path.GetFullPath(uri.IsAbsoluteUri ? uri.LocalPath : path);
                    isUnc = new Uri(validPath).IsUnc;
                    if (isUnc && !allowUncPath)
                    {
                        return PathValidationResult.UncNotAllowed;
                    }
                    if (checkExistence && !File.Exists(validPath))
                    {
                        return PathValidationResult.NotFound;
                    }
                }
                string extension = Path.GetExtension(isUri ? uri.AbsolutePath : validPath);
                if (validExtensions != null && !validExtensions.Any(valid => ExtensionMatch(extension, valid)))
                {
                    return PathValidationResult.InvalidExtension;
                }
                return PathValidationResult.ValidationSucceeded;
            }
            catch (Exception ex)
            {
                exceptionReporter?.Invoke(ex);
                return PathValidationResult.InvalidPath;
            }
        }

        /// <summary>Checks a file path to write to; <paramref name="validPath"/> is its full path, and its folder is created when missing.</summary>
        public static PathValidationResult ValidateOutputPath(string path, out string validPath)
        {
            validPath = null;
            PathValidationResult result = ValidateDirectoryPath(Path.GetDirectoryName(path), out string folder);
            if (result == PathValidationResult.ValidationSucceeded)
            {
                CreatedFolder(folder);
                validPath = Path.Combine(folder, Path.GetFileName(path));
            }
            return result;
        }

        private static string CreatedFolder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
