using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;

namespace Torritix.Obviria.UserSettings.Configuration.Utilities
{
    /// <summary>
    /// Catalog locations given in the user settings: hosted URIs (pre-signed links that carry their expiry time in an
    /// "se" or "Expires" query value) and the file names they stand for.
    /// </summary>
    public static class UserSettingsHelperUtility
    {
        private static readonly string[] ExpiryKeys = { "se", "Expires" };

        public static bool CheckIfPathIsHostedURI(string path)
        {
            return Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && !uri.IsFile
                && ExpiryKeys.Any(key => HttpUtility.ParseQueryString(uri.Query)[key] != null);
        }

        /// <summary>The link's expiry time (local); DateTime.MinValue when it names none that can be read.</summary>
        public static DateTime GetExpiryTimeOfHosteUrl(string path)
        {
            if (!Uri.TryCreate(path, UriKind.Absolute, out Uri uri))
            {
                return DateTime.MinValue;
            }
            var query = HttpUtility.ParseQueryString(uri.Query);
            foreach (string key in ExpiryKeys)
            {
                string value = query[key];
                if (value == null)
                {
                    continue;
                }
                if (long.TryParse(value, out long seconds))
                {
                    return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
                }
                if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime time))
                {
                    return time.ToLocalTime();
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>The file name a path or URL names (a hosted URI's query is left out); null for no path.</summary>
        public static string GetFileNameFromString(string path, bool isHostedUri)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            if (Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && !uri.IsFile)
            {
                return Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath));
            }
            return Path.GetFileName(path);
        }
    }
}
