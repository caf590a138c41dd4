using System;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    public enum VersionCompareResult
    {
        VersionEqual,
        VersionGreater,
        VersionLess,
        VersionError
    }

    /// <summary>Compares dotted versions part by part: numerically where both parts are numbers, else as text.</summary>
    public static class Versioning
    {
        /// <summary>How <paramref name="version"/> compares with <paramref name="other"/>; VersionError when either is empty.</summary>
        public static VersionCompareResult VersionCompare(string version, string other)
        {
            if (string.IsNullOrWhiteSpace(version) || string.IsNullOrWhiteSpace(other))
            {
                return VersionCompareResult.VersionError;
            }
            string[] parts = version.Trim().Split('.');
            string[] otherParts = other.Trim().Split('.');
            for (int i = 0; i < Math.Max(parts.Length, otherParts.Length); i++)
            {
                string part = i < parts.Length ? parts[i] : "0";
                string otherPart = i < otherParts.Length ? otherParts[i] : "0";
                int result = long.TryParse(part, out long number) && long.TryParse(otherPart, out long otherNumber)
                    ? number.CompareTo(otherNumber)
                    : string.Compare(part, otherPart, StringComparison.OrdinalIgnoreCase);
                if (result != 0)
                {
                    return result > 0 ? VersionCompareResult.VersionGreater : VersionCompareResult.VersionLess;
                }
            }
            return VersionCompareResult.VersionEqual;
        }
    }
}
